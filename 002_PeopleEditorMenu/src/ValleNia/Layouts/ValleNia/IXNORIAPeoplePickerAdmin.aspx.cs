using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace ValleNia.Layouts.ValleNia
{
        public class IXNORIAPeoplePickerAdmin : LayoutsPageBase
        {
                private PeopleFinderTest.PeoplePickerSettings _commonSettings;
                private PeopleFinderTest.PeoplePickerSettings _adminSettings;
                private bool _contextChanged;

                protected Label lblErrorMessage;
                protected WebApplicationSelector Selector;
                protected RadioButtonList rblOnlySearchWithinSiteCollection;
                protected CheckBoxList cblSelectionSetCommon;
                protected RadioButtonList rblAdminType;
                protected CheckBoxList cblSelectionSetElevated;
                protected Button BtnOK;

                #region Properties

                private SPWebApplication currentWebApplication
                {
                        get { return Selector.CurrentItem; }
                }

                #endregion

                #region Events

                protected void Page_Load(object sender, EventArgs e)
                {
                }

                /// <summary>
                /// Returns true as soon as any feature in the web application's collection has the
                /// expected definition ID; an empty collection gives false.
                /// </summary>
                private bool featureDeployed(SPWebApplication webApp)
                {
                        bool featureFound = false;
                        foreach (SPFeature spFeature in webApp.Features)
                        {
                                if (spFeature.DefinitionId == PeopleFinderTest.Globals.FeatureID)
                                {
                                        featureFound = true;
                                        break;
                                }
                        }
                        return featureFound;
                }

                protected override void OnLoad(EventArgs e)
                {
                        base.OnLoad(e);

                        // Hide the error message right at the start 
                        // (it will be displayed if the feature is not deployed)
                        lblErrorMessage.Visible = false;

                        if (!Page.IsPostBack)
                        {
                                // Called directly so the lists are bound before OnPreRender
                                // selects stored values in them; initializeControls then runs a
                                // second time, which is harmless because DataBind and Items.Clear
                                // rebuild both lists.
                                OnContextChange(null, null);

                                // Initialize the controls
                                initializeControls();
                        }
                }

                protected override void OnPreRender(EventArgs e)
                {
                        base.OnPreRender(e);

                        // Settings are read on the first request and after a postback that
                        // changed the web application; on other postbacks the checkbox and radio
                        // states come from view state, so a refresh here would overwrite the
                        // user's edits before BtnOK_Click reads them.
                        if (!Page.IsPostBack || _contextChanged)
                        {
                                // This check uses whatever web application the selector resolves
                                // to; the controls are disabled rather than hidden so the page
                                // still renders.
                                if (!featureDeployed(currentWebApplication))
                                {
                                        featureNotLoaded();
                                }
                                else
                                {
                                        // Now load the data!
                                        loadStoredSettings();

                                        // Load and change control values
                                        setControlValuesFromStoredSettings();
                                }
                        }
                }

                protected void OnContextChange(object sender, EventArgs e)
                {
                        // The selector can report no web application, and the lists are then left
                        // unbound.
                        if (currentWebApplication != null)
                        {
                                // Refresh the menu control; OnPreRender fills it from the
                                // stored settings.
                                initializeControls();
                                _contextChanged = true;
                        }
                }

                protected void BtnOK_Click(object sender, EventArgs args)
                {
                        // IMPORTANT!
                        // We need to refresh the values first, otherwise
                        // we would be updating the original object with
                        // possibly new values for different site.

                        // Load the settings for the current web application.

                        loadStoredSettings();

                        // Update the settings
                        _commonSettings.SelectionSet = PeopleFinderTest.Common.CreateStringFromSelections(cblSelectionSetCommon.Items);
                        // Each settings object is persisted by its own call; if a later step
                        // throws, the common selection set has already been saved while the admin
                        // settings and search scope have not.
                        PeopleFinderTest.Common.UpdatePersistentObject(currentWebApplication, _commonSettings);

                        // Update elevated admin settings
                        _adminSettings.SelectionSet = PeopleFinderTest.Common.CreateStringFromSelections(cblSelectionSetElevated.Items);
                        PeopleFinderTest.PeoplePickerSettings.AdminType typeOfAdmin = PeopleFinderTest.PeoplePickerSettings.AdminType.SiteAdmin;
                        // A missing or unknown radio selection falls back to SiteAdmin rather than
                        // letting Enum.Parse throw; Enum.IsDefined on a string is case-sensitive
                        // and only matches exact member names.
                        if (Enum.IsDefined(typeof(PeopleFinderTest.PeoplePickerSettings.AdminType), rblAdminType.SelectedValue))
                        {
                                typeOfAdmin = (PeopleFinderTest.PeoplePickerSettings.AdminType)Enum.Parse(typeof(PeopleFinderTest.PeoplePickerSettings.AdminType), rblAdminType.SelectedValue);
                        }
                        _adminSettings.TypeOfAdmin = typeOfAdmin;

                        PeopleFinderTest.Common.UpdatePersistentObject(currentWebApplication, _adminSettings);

                        // Update standard people picker setting
                        currentWebApplication.PeoplePickerSettings.OnlySearchWithinSiteCollection = Convert.ToBoolean(rblOnlySearchWithinSiteCollection.SelectedValue);
                        // Only the web application's own PeoplePickerSettings change needs this
                        // Update; the two settings objects above were already written by
                        // UpdatePersistentObject.
                        currentWebApplication.Update();
                }
                #endregion

                private void initializeControls()
                {
                        // Load the menu with data
                        loadSelectionSetItems();
                        loadAdminTypes();
                }

                private void loadSelectionSetItems()
                {
                        // We need the account type enumeration to get the possible options
                        cblSelectionSetCommon.DataSource = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
                        cblSelectionSetCommon.DataBind();

                        // We need the account type enumeration to get the possible options (for the second checkbox list)
                        cblSelectionSetElevated.DataSource = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
                        cblSelectionSetElevated.DataBind();
                }

                private void loadAdminTypes()
                {
                        // Cleared first because this runs on every context change, and adding
                        // again would duplicate the two entries.
                        rblAdminType.Items.Clear();

                        // Create new plain list item
                        ListItem adminType = new ListItem("Site admin", PeopleFinderTest.PeoplePickerSettings.AdminType.SiteAdmin.ToString());
                        rblAdminType.Items.Add(adminType);

                        adminType = new ListItem("Web admin", PeopleFinderTest.PeoplePickerSettings.AdminType.WebAdmin.ToString());
                        rblAdminType.Items.Add(adminType);
                }

                private void loadStoredSettings()
                {
                        // Load the stored settings for the current web application
                        _commonSettings = PeopleFinderTest.Common.CommonPeoplePickerSettings(currentWebApplication);
                        _adminSettings = PeopleFinderTest.Common.AdminPeoplePickerSettings(currentWebApplication);
                }

                private void setControlValuesFromStoredSettings()
                {
                        // The bool is lowercased because bool.ToString gives "True"/"False" while
                        // the list items are matched against lowercase values; assigning a value
                        // not in the list throws.
                        rblOnlySearchWithinSiteCollection.SelectedValue = currentWebApplication.PeoplePickerSettings.OnlySearchWithinSiteCollection.ToString().ToLower();

                        // Values are matched by exact, case-sensitive name against the AccountType
                        // enum names bound to the list, so a stored name not found there is
                        // ignored. An empty stored string splits into one empty entry that matches
                        // nothing.
                        string[] options = _commonSettings.SelectionSet.Split(PeopleFinderTest.Globals.Delimiter);
                        foreach (string option in options)
                        {
                                // Items are only ever set to selected, never cleared, so this
                                // relies on the list being freshly bound with nothing selected.
                                foreach (ListItem listItem in cblSelectionSetCommon.Items)
                                {
                                        if (listItem.Value == option)
                                        {
                                                listItem.Selected = true;
                                        }
                                }
                        }

                        // Set this value for the radiobutton list
                        rblAdminType.SelectedValue = _adminSettings.TypeOfAdmin.ToString();

                        options = _adminSettings.SelectionSet.Split(PeopleFinderTest.Globals.Delimiter);
                        foreach (string option in options)
                        {
                                foreach (ListItem listItem in cblSelectionSetElevated.Items)
                                {
                                        if (listItem.Value == option)
                                        {
                                                listItem.Selected = true;
                                        }
                                }
                        }
                }

                /// <summary>
                /// The given feature is not deployed but must
                /// be activated first
                /// </summary>
                private void featureNotLoaded()
                {
                        lblErrorMessage.Text = "The IXNORIA PeoplePicker has not been deployed to this webapplication yet!";
                        lblErrorMessage.Visible = true;

                        cblSelectionSetCommon.Enabled = false;
                        cblSelectionSetElevated.Enabled = false;
                        rblAdminType.Enabled = false;
                        rblOnlySearchWithinSiteCollection.Enabled = false;
                        BtnOK.Enabled = false;
                }
        }
}
