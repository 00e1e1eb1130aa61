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
            // Assumes a feature scoped to a web application, so the parent cast works.
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            // The feature definition id is the owner of the config change, so it can be found
            // again on deactivation.
            deployPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            retractPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
        }

        private void deployPeoplePicker(SPWebApplication webApp, string ownerID)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                webApp.Sites[0].AllowUnsafeUpdates = true;

                // create tagMapping
                string typeName = string.Format("PeopleEditor.CustPeopleFind,{0}",
                    Assembly.GetExecutingAssembly().FullName);
                // Finds the node by both tagType and mappedTagType, so EnsureChildNode adds it
                // only once.
                string name = string.Format("add[@tagType='Microsoft.SharePoint.WebControls.PeopleEditor']" +
                    "[@mappedTagType='{0}']", typeName);
                string val = "<add tagType=\"Microsoft.SharePoint.WebControls.PeopleEditor\"" +
                    " mappedTagType=\"PeopleEditor.CustPeopleFind\" />";

                SPWebConfigModification modification = new SPWebConfigModification
                {
                    Path = Globals.WebConfigModificationTagMappingPath,
                    Name = name,
                    Value = val,
                    Owner = ownerID,
                    Sequence = 1,
                    Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                };

                // Applying the changes writes web.config on the farm's servers. The web
                // application must then be saved so the change is kept for removal later.
                webApp.WebConfigModifications.Add(modification);
                webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                webApp.Update();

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
                // Goes backwards so that removing items does not shift the ones still to be
                // checked.
                for (Int32 i = modCountOld - 1; i >= 0; i--)
                {
                    SPWebConfigModification mod = modifications[i];
                    if (mod.Owner == ownerID)
                    {
                        modifications.Remove(mod);
                    }
                }
                // Apply again only if something was removed.
                if (modCountOld > modifications.Count)
                {
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                    webApp.Update();
                }

                PeoplePickerSettings commonSettings = webApp.
                    GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);

                if (commonSettings != null)
                {
                    // Copies the stored site collection limit back to the web application before
                    // the settings are deleted.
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

                // Saves the web application after its children are removed.
                webApp.Update();
            });
        }
   }
}
