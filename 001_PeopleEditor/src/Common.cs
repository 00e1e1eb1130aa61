/*
 * Keeps two named settings objects as persisted children of a web application, one for ordinary
 * users and one for administrators, and builds the comma-separated account-type strings they hold.
 * The public getters look a settings object up by name. When it is absent, they create it and look
 * it up again, so callers get the stored instance. Creation gives each new object every
 * account-type name plus the web application's own search-within-site-collection flag, then saves
 * the object and the web application.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace PeopleEditor
{
    public static class Common
    {
        /// <summary>
        /// Can be called repeatedly, because each helper returns without change when its named
        /// object already exists.
        /// </summary>
        public static void CreatePersistentObjects(SPWebApplication webApp)
        {
            createCommonSettings(webApp);
            createAdminSettings(webApp);
        }

        /// <summary>
        /// Call this after changing SelectionSet or TypeOfAdmin. The child is saved before its
        /// parent web application.
        /// </summary>
        public static void UpdatePersistentObject(SPWebApplication webApp, PeoplePickerSettings settings)
        {
            settings.Update();
            webApp.Update();
        }

        /// <summary>
        /// Joins the values of selected items with commas. Example: items A (selected), B (not) and
        /// C (selected) give "A,C,", which TrimEnd turns into "A,C". With nothing selected the
        /// result is the empty string, which the settings constructors reject as a selection set.
        /// </summary>
        public static string CreateStringFromSelections(ListItemCollection items)
        {
            string selections = "";

            foreach (ListItem item in items)
            {
                if (item.Selected)
                {
                    selections += string.Format("{0},", item.Value);
                }
            }

            selections = selections.TrimEnd(Globals.Delimiter);

            return selections;
        }

        public static PeoplePickerSettings CommonPeoplePickerSettings(SPWebApplication webApp)
        {
            PeoplePickerSettings commonSettings = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
            if (commonSettings == null)
            {
                createCommonSettings(webApp);
                // Read again after creation so the returned object is the one stored under the web
                // application.
                commonSettings = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
            }

            return commonSettings;

        }

        public static PeoplePickerSettings AdminPeoplePickerSettings(SPWebApplication webApp)
        {
            PeoplePickerSettings adminSettings = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
            if (adminSettings == null)
            {
                createAdminSettings(webApp);
                adminSettings = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
            }

            return adminSettings;
        }

        private static void createCommonSettings(SPWebApplication webApp)
        {
            PeoplePickerSettings commonSettings = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
            // Checked again here because CreatePersistentObjects reaches the private creators
            // without a prior lookup.
            if (commonSettings == null)
            {
                // Copy the persistent settings in the Central Admin WebApplication object for People Picker
                // but make sure not to assign anything to this object otherwise it will change
                // the settings in the Central Admin settings object as well
                SPPeoplePickerSettings centralAdminSettings = webApp.PeoplePickerSettings;

                // Only the flag is read from the web application's built-in picker settings.
                // Nothing is written back to them.
                commonSettings = new PeoplePickerSettings(Globals.CommonSettingsName,
                                                          webApp,
                                                          defaultSelectionSet,
                                                          centralAdminSettings.OnlySearchWithinSiteCollection);
                // Saved here so the getters can find it when they look it up again by name.
                commonSettings.Update();
                webApp.Update();
            }
        }

        private static void createAdminSettings(SPWebApplication webApp)
        {
            PeoplePickerSettings adminSettings = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
            if (adminSettings == null)
            {
                // Copy the persistent settings in the Central Admin WebApplication object for People Picker
                // but make sure not to assign anything to this object otherwise it will change
                // the settings in the Central Admin settings object as well
                SPPeoplePickerSettings centralAdminSettings = webApp.PeoplePickerSettings;

                // Created as a site-administrator configuration. While TypeOfAdmin stays
                // SiteAdmin, CustPeopleFind applies its SelectionSet only to users for whom
                // UserIsSiteAdmin is true.
                adminSettings = new PeoplePickerSettings(Globals.AdminSettingsName,
                                                         webApp,
                                                         PeoplePickerSettings.AdminType.SiteAdmin,
                                                         defaultSelectionSet,
                                                         centralAdminSettings.OnlySearchWithinSiteCollection);
                adminSettings.Update();
                webApp.Update();
            }
        }

        /// <summary>
        /// Every name of the PeopleEditor AccountType enum, joined by commas in the order
        /// Enum.GetNames returns them. New settings therefore start with all account types allowed,
        /// and this string always passes CheckSelectionSet.
        /// </summary>
        private static string defaultSelectionSet
        {
            get
            {
                string selectionSets = "";

                string[] all = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
                foreach (string s in all)
                {
                    selectionSets += string.Format("{0},", s);
                }

                selectionSets = selectionSets.TrimEnd(Globals.Delimiter);

                return selectionSets;
            }
        }
    }
}
