using System;
using Microsoft.SharePoint;

namespace PeopleEditor
{
    /// <summary>
    /// Tag mapping puts this control in place of every PeopleEditor. It picks the account types
    /// from the stored settings.
    /// </summary>
    public class CustPeopleFind : Microsoft.SharePoint.WebControls.PeopleEditor
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            base.DialogTitle = "Custom People Editor";

            // Admin settings apply only if the user holds the kind of admin right they require;
            // otherwise the common settings are used.
            bool setSelectionSetForAdmin = false;
            // Reading these creates the settings when they are missing.
            PeoplePickerSettings commonSettings = Common.CommonPeoplePickerSettings(SPContext.Current.Site.WebApplication);
            PeoplePickerSettings adminSettings = Common.AdminPeoplePickerSettings(SPContext.Current.Site.WebApplication);

            // check if the user has site admin rights and set the selectionset for this admin
            if (adminSettings.TypeOfAdmin == PeoplePickerSettings.AdminType.SiteAdmin)
            {
                if (SPContext.Current.Web.UserIsSiteAdmin)
                {
                    setSelectionSetForAdmin = true;
                }
            }

            // check if the user has web admin rights and set the selectionset for this admin
            if (adminSettings.TypeOfAdmin == PeoplePickerSettings.AdminType.WebAdmin)
            {
                if (SPContext.Current.Web.UserIsWebAdmin)
                {
                    setSelectionSetForAdmin = true;
                }
            }

            if (setSelectionSetForAdmin)
            {
                // set the accounttypes for the administrator
                base.SelectionSet = adminSettings.SelectionSet;
            }
            else
            {
                // set the accounttypes for a regular user
                base.SelectionSet = commonSettings.SelectionSet;
            }
        }
    }
}
