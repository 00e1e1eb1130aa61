/*
 * Checks a feature's receiver, its two settings objects and its picker control against web
 * applications kept in private farms. Activate adds the feature to the web application before
 * calling the receiver, and the admin page and PeopleFinderTest tests use it too. Stored settings
 * come back from GetChild as copies, so a test changes a copy and hands it to
 * Common.UpdatePersistentObject before the next picker or read is expected to see the change.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PeopleEditor;
using PeopleEditor.Features.Feature1;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001: the feature, the picker and the rules they rest on.
    /// </summary>
    public class PeopleEditorTests
    {
        /// <summary>
        /// The four AccountType names in enum order, joined with commas and no spaces: the set
        /// activation is expected to store for both kinds of user.
        /// </summary>
        internal const string AllTypes = "User,DL,SecGroup,SPGroup";

        /// <summary>
        /// Activates the feature as SharePoint does: added to the web application, then its receiver called.
        /// </summary>
        internal static SPFeatureReceiverProperties Activate(SPWebApplication webApp, SPFeatureReceiver receiver, Guid featureId)
        {
            SPFeature feature = new SPFeature(webApp, featureId);
            webApp.Features.Add(feature);
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties { Feature = feature };
            receiver.FeatureActivated(properties);
            // Returned so a test can hand the same properties to FeatureDeactivating.
            return properties;
        }

        /// <summary>
        /// Subclassed only to reach the protected OnLoad; SPContext.Current is thread-static, so
        /// the context set here is the one OnLoad sees on this thread.
        /// </summary>
        private class Picker : CustPeopleFind
        {
            public Picker(SPWebApplication webApp, bool siteAdmin, bool webAdmin)
            {
                SPContext.Current = new SPContext
                {
                    Site = webApp.Sites[0],
                    Web = new SPWeb { UserIsSiteAdmin = siteAdmin, UserIsWebAdmin = webAdmin }
                };
                OnLoad(EventArgs.Empty);
            }
        }

        [Fact]
        public void ActivationMapsThePickerAndCreatesBothSettings()
        {
            // A private farm keeps this application out of SPFarm.Local, which the admin page
            // tests list.
            SPWebApplication webApp = new SPWebApplication("web", new SPFarm());
            // Set before activation so the checks on both settings show the flag is copied from
            // the web application.
            webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection = true;

            Activate(webApp, new Feature1EventReceiver(), Globals.FeatureID);

            SPWebConfigModification mod = Assert.Single(webApp.WebConfigModifications);
            Assert.Equal("configuration/system.web/pages/tagMapping", mod.Path);
            Assert.Equal(Globals.FeatureID.ToString(), mod.Owner);
            // Name keys the tagMapping element by both attributes and Value is that element; the
            // mapped type is CustPeopleFind qualified with its assembly's full name, so the
            // expected text follows the assembly's version.
            Assert.Equal("add[@tagType='Microsoft.SharePoint.WebControls.PeopleEditor'][@mappedTagType='PeopleEditor.CustPeopleFind,"
                + typeof(CustPeopleFind).Assembly.FullName + "']", mod.Name);
            Assert.Equal("<add tagType=\"Microsoft.SharePoint.WebControls.PeopleEditor\" mappedTagType=\"PeopleEditor.CustPeopleFind,"
                + typeof(CustPeopleFind).Assembly.FullName + "\" />", mod.Value);
            PeoplePickerSettings common = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
            Assert.Equal(PeoplePickerSettings.UserType.Common, common.SettingsForUserType);
            Assert.Equal(AllTypes, common.SelectionSet);
            Assert.True(common.OnlySearchWithinSiteCollection);
            PeoplePickerSettings admin = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
            Assert.Equal(PeoplePickerSettings.UserType.Admin, admin.SettingsForUserType);
            Assert.Equal(PeoplePickerSettings.AdminType.SiteAdmin, admin.TypeOfAdmin);
            Assert.Equal(AllTypes, admin.SelectionSet);
            Assert.True(admin.OnlySearchWithinSiteCollection);
        }

        [Fact]
        public void DeactivationRemovesItsModificationsRestoresTheScopeAndDeletesTheSettings()
        {
            SPWebApplication webApp = new SPWebApplication("web", new SPFarm());
            // Owned by another, so deactivation must leave it; only entries owned by this
            // feature's Id are to go.
            SPWebConfigModification other = new SPWebConfigModification { Owner = "another feature" };
            webApp.WebConfigModifications.Add(other);
            webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection = true;
            SPFeatureReceiverProperties properties = Activate(webApp, new Feature1EventReceiver(), Globals.FeatureID);
            // Changed after activation: the true expected after deactivation can only come from
            // what activation stored.
            webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection = false;

            new Feature1EventReceiver().FeatureDeactivating(properties);

            // Same rather than Equal: the untouched instance itself must remain.
            Assert.Same(other, Assert.Single(webApp.WebConfigModifications));
            Assert.True(webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection);
            Assert.Null(webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName));
            Assert.Null(webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName));
        }

        [Fact]
        public void PickerSearchesTheAdminSetOnlyForTheConfiguredKindOfAdmin()
        {
            SPWebApplication webApp = new SPWebApplication("web", new SPFarm());

            Picker picker = new Picker(webApp, false, false);

            Assert.Equal("Custom People Editor", picker.DialogTitle);
            Assert.Equal(AllTypes, picker.SelectionSet);
            // Nothing was activated, so these reads succeed only if the first picker created both
            // settings when they were missing.
            PeoplePickerSettings common = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
            PeoplePickerSettings admin = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
            common.SelectionSet = "User";
            Common.UpdatePersistentObject(webApp, common);
            admin.SelectionSet = "SPGroup";
            Common.UpdatePersistentObject(webApp, admin);
            // TypeOfAdmin starts as SiteAdmin: a site and web admin gets the admin set "SPGroup",
            // a web admin alone the common "User".
            Assert.Equal("SPGroup", new Picker(webApp, true, true).SelectionSet);
            Assert.Equal("User", new Picker(webApp, false, true).SelectionSet);
            admin.TypeOfAdmin = PeoplePickerSettings.AdminType.WebAdmin;
            // The copy still holds "SPGroup", so storing it again only switches the kind of admin;
            // now being web admin alone decides.
            Common.UpdatePersistentObject(webApp, admin);
            Assert.Equal("SPGroup", new Picker(webApp, false, true).SelectionSet);
            Assert.Equal("User", new Picker(webApp, true, false).SelectionSet);
        }

        [Fact]
        public void SettingsTakeOnlySetsOfAccountTypeNames()
        {
            SPWebApplication webApp = new SPWebApplication("web", new SPFarm());

            // The order given is kept, not sorted.
            Assert.Equal("SPGroup,User", new PeoplePickerSettings("c", webApp, "SPGroup,User", false).SelectionSet);
            Assert.Equal("DL", new PeoplePickerSettings("a", webApp, PeoplePickerSettings.AdminType.WebAdmin, "DL", false).SelectionSet);
            // "Group" is no account type name and fails whether it comes first or last; null is
            // refused too, by both constructors.
            foreach (string set in new[] { "User,Group", "Group,User", null })
            {
                Assert.Throws<ArgumentException>(() => new PeoplePickerSettings("c", webApp, set, false));
                Assert.Throws<ArgumentException>(() => new PeoplePickerSettings("a", webApp, PeoplePickerSettings.AdminType.SiteAdmin, set, false));
            }
        }

        [Fact]
        public void SelectionsJoinTheSelectedValues()
        {
            // Each item has a text and a value; only the values of selected items are joined.
            ListItemCollection items = new ListItemCollection
            {
                new ListItem("Users", "User") { Selected = true },
                new ListItem("Lists", "DL"),
                new ListItem("Groups", "SPGroup") { Selected = true }
            };

            Assert.Equal("User,SPGroup", Common.CreateStringFromSelections(items));
            // A ListItem built from one string starts unselected, so nothing is joined.
            Assert.Equal("", Common.CreateStringFromSelections(new ListItemCollection { new ListItem("DL") }));
        }

        [Fact]
        public void CreatingTheSettingsAgainKeepsTheStoredOnes()
        {
            SPWebApplication webApp = new SPWebApplication("web", new SPFarm());
            PeoplePickerSettings common = Common.CommonPeoplePickerSettings(webApp);
            PeoplePickerSettings admin = Common.AdminPeoplePickerSettings(webApp);
            common.SelectionSet = "User";
            Common.UpdatePersistentObject(webApp, common);
            admin.SelectionSet = "DL";
            Common.UpdatePersistentObject(webApp, admin);

            // Creating the settings again, as activation does, must leave the changed sets stored.
            Common.CreatePersistentObjects(webApp);

            Assert.Equal("User", Common.CommonPeoplePickerSettings(webApp).SelectionSet);
            Assert.Equal("DL", Common.AdminPeoplePickerSettings(webApp).SelectionSet);
        }
    }
}
