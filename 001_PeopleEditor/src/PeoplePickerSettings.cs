/*
 * Stores one people-picker configuration as a persisted child of a web application. It records
 * which account types the picker may search, whether search is limited to the site collection, and
 * whether it applies to ordinary users or administrators. Each constructor checks the selection
 * set against the AccountType enum names before storing it. Update saves the fields marked
 * Persisted. The user type and search flag are fixed at construction, while SelectionSet and
 * TypeOfAdmin can be changed and saved later.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace PeopleEditor
{
    public class PeoplePickerSettings : SPPersistedObject
    {
        /// <summary>
        /// Parameterless constructor used when the object is loaded back from storage.
        /// </summary>
        public PeoplePickerSettings() { }

        /// <summary>
        /// Builds the settings for ordinary users. TypeOfAdmin keeps its default, SiteAdmin, the
        /// first enum member.
        /// </summary>
        public PeoplePickerSettings(string name,
                                    SPPersistedObject parent,
                                    string selectionSet,
                                    bool onlySearchWithinSiteCollection)
            : base(name, parent)
        {
            if (name == null)
            {
                throw new ArgumentException("Name is null!");
            }
            if (parent == null)
            {
                throw new ArgumentException("Parent webapplication is null!");
            }
            if (selectionSet == null)
            {
                throw new ArgumentException("SelectionSet is null!");
            }
            if (!CheckSelectionSet(selectionSet))
            {
                throw new ArgumentException("Invalid SelectionSet value(s)!");
            }

            _settingsForUserType = UserType.Common;
            _onlySearchWithinSiteCollection = onlySearchWithinSiteCollection;
            SelectionSet = selectionSet;
        }

        /// <summary>
        /// Builds the administrator settings. typeOfAdmin decides whether CustPeopleFind tests the
        /// user with UserIsSiteAdmin or UserIsWebAdmin.
        /// </summary>
        public PeoplePickerSettings(string name,
                                    SPPersistedObject parent,
                                    AdminType typeOfAdmin,
                                    string selectionSet,
                                    bool onlySearchWithinSiteCollection)
            : base(name, parent)
        {
            if (name == null)
            {
                throw new ArgumentException("Name is null!");
            }
            if (parent == null)
            {
                throw new ArgumentException("Parent webapplication is null!");
            }
            if (selectionSet == null)
            {
                throw new ArgumentException("SelectionSet is null!");
            }
            if (!CheckSelectionSet(selectionSet))
            {
                throw new ArgumentException("Invalid SelectionSet value(s)!");
            }

            _settingsForUserType = UserType.Admin;
            TypeOfAdmin = typeOfAdmin;
            _onlySearchWithinSiteCollection = onlySearchWithinSiteCollection;
            SelectionSet = selectionSet;
        }

        /// <summary>
        /// Returns true only if every comma-separated token exactly matches an AccountType name,
        /// case-sensitive and without trimming. Example: with names X and Y, "X,Y" passes, "X, Y"
        /// fails on " Y", and "" fails because Split yields one empty token. The loop stops at the
        /// first unknown token, and its false result is returned.
        /// </summary>
        private bool CheckSelectionSet(string selectionSet)
        {
            string[] arr = selectionSet.Split(Globals.Delimiter);
            string[] names = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
            bool exists = false;
            foreach (string s in arr)
            {
                exists = false;

                foreach (string name in names)
                {
                    if (s == name)
                    {
                        exists = true;
                    }
                }

                if (!exists)
                {
                    break;
                }
            }

            return exists;
        }

        public enum UserType
        {
            Common,
            Admin
        }

        public enum AdminType
        {
            SiteAdmin,
            WebAdmin
        };

        /// <summary>
        /// Update writes the Persisted fields to the configuration store, and they are restored
        /// when the object is read back.
        /// </summary>
        [Persisted]
        private UserType _settingsForUserType;

        [Persisted]
        private AdminType _typeOfAdmin;

        [Persisted]
        private string _selectionSet;

        [Persisted]
        private bool _onlySearchWithinSiteCollection;

        public UserType SettingsForUserType
        {
            get
            {
                return _settingsForUserType;
            }
        }

        public AdminType TypeOfAdmin
        {
            get
            {
                return _typeOfAdmin;
            }
            set
            {
                _typeOfAdmin = value;
            }
        }

        public string SelectionSet
        {
            get
            {
                return _selectionSet;
            }
            set
            {
                // No validation here, so a value assigned after construction is stored as given.
                _selectionSet = value;
            }
        }

        /// <summary>
        /// Read-only, set once from the constructor argument.
        /// </summary>
        public bool OnlySearchWithinSiteCollection
        {
            get
            {
                return _onlySearchWithinSiteCollection;
            }
        }
    }
}
