/*
 * Creates, fetches and saves the two PeoplePickerSettings objects that are stored as named
 * children of a web application, and joins values into comma-separated strings. The two getters
 * create a missing object on demand and then read it back from the web application. New objects
 * copy their search scope from the web application's built-in people picker settings. Their
 * default selection set lists every PeopleEditor account type name.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using System;

namespace PeopleFinderTest
{
  public static class Common
  {
    /// <summary>
    /// Creates the common settings before the admin settings. Each creator returns early when its
    /// object already exists, so repeated calls add nothing.
    /// </summary>
    public static void CreatePersistentObjects(SPWebApplication webApp)
    {
      createCommonSettings(webApp);
      createAdminSettings(webApp);
    }

    public static void UpdatePersistentObject(SPWebApplication webApp, PeoplePickerSettings settings)
    {
      // Saves the child object first and then its parent web application.
      settings.Update();
      webApp.Update();
    }

    /// <summary>
    /// Joins the Value of each selected item with commas. For example, selected "User" and
    /// "SPGroup" build "User,SPGroup," and trimming gives "User,SPGroup". With nothing selected the
    /// result is an empty string.
    /// </summary>
    public static string CreateStringFromSelections(ListItemCollection items)
    {
      string s = "";
      foreach (ListItem item in items)
      {
        if(item.Selected)
        {
          s += string.Format("{0},", item.Value);
        }
      }
      s = s.TrimEnd(Globals.Delimiter);
      return s;
    }

    public static PeoplePickerSettings CommonPeoplePickerSettings(SPWebApplication webApp)
    {
      // When the object is missing, it is created and then fetched again, so the caller gets the
      // stored instance.
      PeoplePickerSettings pps = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
      if(pps == null)
      {
        createCommonSettings(webApp);
        pps= webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
      }

      return pps;
    }

    public static PeoplePickerSettings AdminPeoplePickerSettings(SPWebApplication webApp)
    {
      PeoplePickerSettings pps = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
      if (pps == null)
      {
        createAdminSettings(webApp);
        pps = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
      }

      return pps;
    }

    private static void createCommonSettings(SPWebApplication webApp)
    {
      PeoplePickerSettings pps = webApp.GetChild<PeoplePickerSettings>(Globals.CommonSettingsName);
      if (pps == null)
      {
        SPPeoplePickerSettings settings = webApp.PeoplePickerSettings;
        // The four-argument constructor marks this object as the Common user type.
        pps = new PeoplePickerSettings(Globals.CommonSettingsName, webApp, defaultSelectionSet, settings.OnlySearchWithinSiteCollection);
        pps.Update();
        webApp.Update();
      }
    }

    private static void createAdminSettings(SPWebApplication webApp)
    {
      PeoplePickerSettings pps = webApp.GetChild<PeoplePickerSettings>(Globals.AdminSettingsName);
      if (pps == null)
      {
        SPPeoplePickerSettings settings = webApp.PeoplePickerSettings;
        // Admin settings start out applying to site collection administrators.
        pps = new PeoplePickerSettings(Globals.AdminSettingsName, 
                                       webApp, 
                                       PeoplePickerSettings.AdminType.SiteAdmin, 
                                       defaultSelectionSet, 
                                       settings.OnlySearchWithinSiteCollection);
        pps.Update();
        webApp.Update();
      }
    }

    #region Helpers
    /// <summary>
    /// Builds "A,B,C" from all names of PeopleEditor.AccountType, so the default allows every
    /// account type and always passes CheckSelectionSet.
    /// </summary>
    private static string defaultSelectionSet
    {
      get
      {
        string s = "";
        string[] names = System.Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
        foreach (string s1 in names)
        {
          s += string.Format("{0},", s1);
        }
        // Removes the trailing comma that the loop leaves behind.
        s=s.TrimEnd(Globals.Delimiter);
        return s;
      }
    }
    #endregion
  }
}
