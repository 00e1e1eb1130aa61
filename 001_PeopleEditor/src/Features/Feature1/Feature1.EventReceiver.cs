/*
 * Installs and removes the custom people editor for a web application when the feature is
 * activated or deactivated. Activation adds a web.config tagMapping entry that replaces
 * Microsoft.SharePoint.WebControls.PeopleEditor with CustPeopleFind from this assembly, applies
 * it, and creates the two settings objects. Deactivation removes every web.config modification
 * owned by this feature's definition ID, restores the web application's
 * search-within-site-collection flag from the common settings, and deletes both settings objects.
 * The definition ID ties the added modification to its later removal.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections.ObjectModel;

namespace PeopleEditor.Features.Feature1
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("4ae3953e-636c-45aa-98eb-d84d6d48ca47")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast requires the feature's parent to be a web application, so the feature must
            // be scoped to one. Any other parent throws InvalidCastException.
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            // The definition ID string becomes the modification owner and is matched again in
            // retractPeoplePicker.
            deployPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            retractPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
        }

        private void deployPeoplePicker(SPWebApplication webApp, string ownerID)
        {
            // RunWithElevatedPrivileges runs the body under the application pool account.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = webApp.Sites[0])
                {
                    site.AllowUnsafeUpdates = true;
                }

                // create tagMapping
                string typeName = string.Format("PeopleEditor.CustPeopleFind,{0}",
                    Assembly.GetExecutingAssembly().FullName);
                // The XPath name matches an add node by both tagType and mappedTagType, so
                // EnsureChildNode finds an identical existing entry instead of adding a second one
                // on reactivation.
                string name = string.Format("add[@tagType='Microsoft.SharePoint.WebControls.PeopleEditor']" +
                    "[@mappedTagType='{0}']", typeName);
                // This node is inserted under pages/tagMapping when Name matches nothing.
                string val = "<add tagType=\"Microsoft.SharePoint.WebControls.PeopleEditor\"" +
                    " mappedTagType=\"" + typeName + "\" />";

                SPWebConfigModification modification = new SPWebConfigModification
                {
                    Path = Globals.WebConfigModificationTagMappingPath,
                    Name = name,
                    Value = val,
                    Owner = ownerID,
                    Sequence = 1,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                };

                // The web application is saved first, so the change is stored for applying and for
                // removal later. Applying the changes writes web.config on the farm's servers.
                webApp.WebConfigModifications.Add(modification);
                webApp.Update();
                webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();

                // Runs after the tag mapping is applied. Existing settings objects are left
                // unchanged.
                Common.CreatePersistentObjects(webApp);
            });
        }

        private void retractPeoplePicker(SPWebApplication webApp, string ownerID)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // remove tagMapping
                Collection<SPWebConfigModification> modifications = webApp.WebConfigModifications;
                Int32 modCountOld = modifications.Count;
                // Walks backwards so that removing an entry does not shift the indices still to be
                // visited.
                for (Int32 i = modCountOld - 1; i >= 0; i--)
                {
                    SPWebConfigModification mod = modifications[i];
                    // Only entries owned by this feature are removed. Modifications with other
                    // owners stay.
                    if (mod.Owner == ownerID)
                    {
                        modifications.Remove(mod);
                    }
                }
                // Saves and reapplies only when something was removed, so web.config is not
                // rewritten when nothing changed.
                if (modCountOld > modifications.Count)
                {
                    webApp.Update();
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                }

                PeoplePickerSettings commonSettings = webApp.
                    GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);

                if (commonSettings != null)
                {
                    // Copies the common settings' flag back onto the web application's built-in
                    // picker settings before the object is deleted. The final webApp.Update then
                    // saves it.
                    SPPeoplePickerSettings pickerSettings = webApp.PeoplePickerSettings;
                    pickerSettings.OnlySearchWithinSiteCollection = commonSettings.OnlySearchWithinSiteCollection;
                    commonSettings.Delete();
                    commonSettings.Unprovision();
                }

                PeoplePickerSettings adminSettings = webApp.
                    GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);

                if (adminSettings != null)
                {
                    adminSettings.Delete();
                    adminSettings.Unprovision();
                }

                // Saves the web application after both children are removed.
                webApp.Update();
            });
        }
   }
}
