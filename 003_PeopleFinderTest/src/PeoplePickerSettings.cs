/*
 * Stores one people picker configuration as a named child of a web application. It holds the user
 * type, admin type, a comma-separated selection set of account type names and the search scope.
 * Fields marked Persisted are saved by SharePoint on Update. The common and admin constructors
 * differ only in the user type they set and in the admin type. Both reject a null name, parent or
 * selection set, and any set that fails CheckSelectionSet. Afterwards, SettingsForUserType and
 * OnlySearchWithinSiteCollection can only be read.
 */
using Microsoft.SharePoint.Administration;
using System;


namespace PeopleFinderTest
{
  public class PeoplePickerSettings : SPPersistedObject
  {
    #region Nested types
    public enum UserType
    {
      Common,
      Admin
    }

    public enum AdminType
    {
      SiteAdmin,
      WebAdmin
    }
    #endregion

    #region Fields
    [Persisted]
    private UserType _settingsForUserType;
    [Persisted]
    private AdminType _typeOfAdmin;
    [Persisted]
    private string _selectionSet;
    [Persisted]
    private bool _onlySearchWithinSiteCollection;
    #endregion

    #region Constructors
    /// <summary>
    /// SharePoint needs a public parameterless constructor to rebuild the object when loading it.
    /// </summary>
    public PeoplePickerSettings() { }

    public PeoplePickerSettings(string name, SPPersistedObject parent, string selectionSet, bool onlySearchWithinSiteCollection) :
                                base(name, parent)
    {
      // bogus parameters check
      if (null == name) throw new ArgumentException("Name is null!");
      if (null == parent) throw new ArgumentException("Parent webapplication is null!");
      if (null == selectionSet) throw new ArgumentException("SelectionSet is null!");
      // Every comma-separated entry must be a valid account type name.
      if (!CheckSelectionSet(selectionSet)) throw new ArgumentException("Invalid SelectionSet value(s)!");

      _settingsForUserType = UserType.Common;
      _onlySearchWithinSiteCollection = onlySearchWithinSiteCollection;
      SelectionSet = selectionSet;
    }

    public PeoplePickerSettings(string name, SPPersistedObject parent, AdminType typeOfAdmin, string selectionSet, bool onlySearchWithinSiteCollection) :
                                base(name, parent)
    {
      // bogus parameters check
      if (null == name) throw new ArgumentException("Name is null!");
      if (null == parent) throw new ArgumentException("Parent webapplication is null!");
      if (null == selectionSet) throw new ArgumentException("SelectionSet is null!");
      if (!CheckSelectionSet(selectionSet)) throw new ArgumentException("Invalid SelectionSet value(s)!");

      _settingsForUserType = UserType.Admin;
      // Only this constructor sets the admin type. Common objects keep the default SiteAdmin.
      TypeOfAdmin = typeOfAdmin;
      _onlySearchWithinSiteCollection = onlySearchWithinSiteCollection;
      SelectionSet = selectionSet;
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Compares each entry with the AccountType names by exact, case-sensitive match, and stops at
    /// the first miss. Example: "User,SPGroup" gives true and "User,Foo" gives false. "User,"
    /// splits into "User" and "", and the empty entry fails. An empty string also yields one empty
    /// entry and returns false.
    /// </summary>
    private bool CheckSelectionSet(string selectionSet)
    {
      string[] sets = selectionSet.Split(Globals.Delimiter);
      string[] names = System.Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
    
      bool foundName = false;
      
      foreach(string set in sets)
      {
        foundName = false;
        foreach(string s in names)
        {
          if(set == s)
          {
            foundName = true;
          }
        }

        if(!foundName)
        {
          break;
        }
      }

      // Holds the result for the last entry checked, which is true only when every entry matched,
      // because the loop breaks on the first failure.
      return foundName;
    }
    #endregion

    #region Properties
    public UserType SettingsForUserType
    {
      get { return _settingsForUserType;}
    }

    public AdminType TypeOfAdmin
    {
      get { return _typeOfAdmin; }
      set { _typeOfAdmin=value; }
    }

    public string SelectionSet
    {
      get { return _selectionSet; }
      // Unlike the constructors, assigning here runs no CheckSelectionSet.
      set { _selectionSet = value; }
    }

    public bool OnlySearchWithinSiteCollection
    {
      get { return _onlySearchWithinSiteCollection; }
    }

    #endregion
  }
}
