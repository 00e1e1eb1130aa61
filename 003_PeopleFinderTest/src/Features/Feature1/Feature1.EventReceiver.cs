/*
 * Feature receiver for a feature whose parent is a web application. On activation, under elevated
 * privileges, it adds a web.config tagMapping that replaces PeopleEditor with CustPeopleFind,
 * saves it, applies it through the farm's web service and then creates both persisted settings
 * objects. On deactivation it removes each modification owned by this feature definition, and
 * reapplies only when something was removed. It then copies the stored search scope back to the
 * built-in settings and deletes both settings objects.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PeopleFinderTest.Features.Feature1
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
      SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;
      // The definition ID string becomes the Owner of the web.config entry, and retraction matches
      // it to find what to remove.
      deployPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
    }


    public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
    {
      SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;
      retractPeoplePicker(webApp, properties.Feature.DefinitionId.ToString());
    }
 
    private void deployPeoplePicker(SPWebApplication webApp, string ownerID)
    {
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        using (SPSite site = webApp.Sites[0])
        {
          site.AllowUnsafeUpdates = true;
        }

        // Assembly-qualified name of CustPeopleFind, built from this assembly's full name.
        string typeName = string.Format("PeopleFinderTest.CustPeopleFind,{0}", Assembly.GetExecutingAssembly().FullName);
        // create a key we can be sure of
        string key = string.Format("add[@tagType='Microsoft.SharePoint.WebControls.PeopleEditor'][@mappedTagType='{0}']",
                                   typeName);


        // create the configuration modifications
        SPWebConfigModification tagdeclaration = new SPWebConfigModification
        {
          Path = Globals.WebConfigModificationTagMappingPath,
          Name = key,
          Value = string.Format("<add tagType=\"Microsoft.SharePoint.WebControls.PeopleEditor\" mappedTagType=\"{0}\" />", typeName),
          Owner = ownerID,
          Sequence = 1,
          Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
        };

        webApp.WebConfigModifications.Add(tagdeclaration);
        // Saved first, so the stored web application holds the new entry when it is applied.
        webApp.Update();
        // Pushes the web application's stored modifications into the web.config files.
        webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications(); 

        // The settings objects are created inside the elevated block, after the mapping is in
        // place.
        Common.CreatePersistentObjects(webApp);
      });
    }

    private void retractPeoplePicker(SPWebApplication webApp, string ownerID)
    {
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        Collection<SPWebConfigModification> modifications = webApp.WebConfigModifications;
        
        int modificationsCount = modifications.Count;
        // Walks backward so that removing an entry does not shift the entries still to be visited.
        for (int i = modificationsCount - 1; i >= 0; i--)
        {
          SPWebConfigModification modification = modifications[i];
          
          // Same Owner value that deployment set, taken from the feature definition ID.
          if (modification.Owner == ownerID)
          {
            modifications.Remove(modification);
          }
        }
        // only update when necessary
        if (modificationsCount > modifications.Count)
        {
          webApp.Update();
          webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications(); 
        }
        
        PeoplePickerSettings ppsCommon = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
        if (null != ppsCommon)
        {
          // set PeoplePickerSettings for webapp
          SPPeoplePickerSettings settings = webApp.PeoplePickerSettings;
          // Restores the stored scope to the built-in settings before deletion. The Update at the
          // end saves it.
          settings.OnlySearchWithinSiteCollection = ppsCommon.OnlySearchWithinSiteCollection;

          // Both objects are removed, so a later activation recreates them with defaults.
          ppsCommon.Delete();
          ppsCommon.Unprovision();
        }
        PeoplePickerSettings ppsAdmin = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
        if (null != ppsAdmin)
        {
          ppsAdmin.Delete();
          ppsAdmin.Unprovision();
        }

        // Runs even when no modification was removed, saving the restored scope.
        webApp.Update();
      });
    }
  }
}
