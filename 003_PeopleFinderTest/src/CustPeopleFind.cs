/*
 * A PeopleEditor that picks its SelectionSet from stored settings after the base load. The admin
 * settings apply when the current user matches the stored admin type: a site collection admin for
 * SiteAdmin, a web admin for WebAdmin. Every other user gets the common settings.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace PeopleFinderTest
{
  public class CustPeopleFind : PeopleEditor
  {
    protected override void OnLoad(System.EventArgs e)
    {
      base.OnLoad(e);

      bool adminPeoplePickerSettingValid = false;

      // Both settings objects are fetched on every load, and any missing one is created here.
      PeoplePickerSettings commonPeoplePickerSettings = Common.CommonPeoplePickerSettings(SPContext.Current.Site.WebApplication);
      PeoplePickerSettings adminPeoplePickerSettings = Common.AdminPeoplePickerSettings(SPContext.Current.Site.WebApplication);
      
      if (PeoplePickerSettings.AdminType.SiteAdmin == adminPeoplePickerSettings.TypeOfAdmin)
      {
        if (SPContext.Current.Web.UserIsSiteAdmin)
        {
          adminPeoplePickerSettingValid = true;
        }
      }
      if (PeoplePickerSettings.AdminType.WebAdmin == adminPeoplePickerSettings.TypeOfAdmin) 
      {
        if (SPContext.Current.Web.UserIsWebAdmin)
        {
          adminPeoplePickerSettingValid = true;
        }
      }

      // The flag stays false when the user lacks the role that TypeOfAdmin names.
      if (adminPeoplePickerSettingValid)
      {
        SelectionSet = adminPeoplePickerSettings.SelectionSet;
      }
      else
      {
        SelectionSet = commonPeoplePickerSettings.SelectionSet;
      }
    }
  }
}
