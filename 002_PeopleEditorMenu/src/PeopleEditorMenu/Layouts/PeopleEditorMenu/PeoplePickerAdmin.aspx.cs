/*
 * Admin page for viewing and saving people-picker settings for whichever SharePoint web
 * application the selector points at. On first load, and whenever the selected web application
 * changes, the account-type checkbox lists and admin-type radio list are rebound. OnPreRender then
 * fills them from the stored common and admin settings. OK loads both settings objects again,
 * overwrites their selection sets and admin type from the controls, and saves them. It then writes
 * the site-collection search restriction onto the web application itself. If the web application's
 * features hold no matching definition id, every input is disabled.
 */
using System;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;


namespace PeopleEditorMenu.Layouts.PeopleEditorMenu
{
    public class PeoplePickerAdmin : LayoutsPageBase
    {
        /// <summary>
        /// Filled only by loadStoredSettings and null until it runs; a new page instance is built
        /// for each request, so the values never carry over between postbacks.
        /// </summary>
        private PeopleEditor.PeoplePickerSettings _commonSettings;
        private PeopleEditor.PeoplePickerSettings _adminSettings;
        /// <summary>
        /// Set by OnContextChange within the current request, so OnPreRender reapplies stored
        /// values only on the request where the selection actually changed.
        /// </summary>
        private bool _contextChanged;

        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected WebApplicationSelector Selector;
        protected System.Web.UI.WebControls.RadioButtonList rblOnlySearchWithinSiteCollection;
        protected System.Web.UI.WebControls.CheckBoxList cblSelectionSetCommon;
        protected System.Web.UI.WebControls.RadioButtonList rblAdminType;
        protected System.Web.UI.WebControls.CheckBoxList cblSelectionSetElevated;
        protected System.Web.UI.WebControls.Button BtnOK;

        protected void Page_Load(object sender, EventArgs e) { }

        /// <summary>
        /// Can be null when the selector has nothing selected; only OnContextChange checks for
        /// that.
        /// </summary>
        private SPWebApplication currentWebApplication
        {
            get
            {
                return Selector.CurrentItem;
            }
        }

        /// <summary>
        /// Scans the web application's features and stops at the first one whose definition id
        /// matches.
        /// </summary>
        private bool featureDeployed(SPWebApplication webApp)
        {
            bool featureFound = false;
            SPFeatureCollection features = webApp.Features;
            foreach (SPFeature feature in features)
            {
                if (feature.DefinitionId == PeopleEditor.Globals.FeatureID)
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
            // Hidden at the start of every request, so the message shows only when
            // featureNotLoaded runs during this request's OnPreRender.
            lblErrorMessage.Visible = false;
            if (!IsPostBack)
            {
                OnContextChange(null, null);
                // Binds the lists even when no web application is selected, in which case
                // OnContextChange did nothing.
                initializeControls();
            }
        }

        /// <summary>
        /// Stored values are applied here, after OnLoad has bound the item lists, so selections
        /// land on the freshly bound items. They are applied again after a postback that changed
        /// the web application; on other postbacks the posted control state is kept instead.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!IsPostBack || _contextChanged)
            {
                // Returning here skips loading settings, so the disabled controls are left without
                // selections.
                if (featureDeployed(currentWebApplication) == false) { featureNotLoaded(); return; }

                loadStoredSettings();
                setControlValuesFromStoredSettings();
            }
        }

        /// <summary>
        /// Rebinds the item lists for the newly selected web application, which clears any
        /// selections on them; OnPreRender then fills them from its stored settings.
        /// </summary>
        protected void OnContextChange(object sender, EventArgs e)
        {
            if (currentWebApplication != null)
            {
                initializeControls();
                _contextChanged = true;
            }
        }

        protected void BtnOK_Click(object sender, EventArgs args)
        {
            // Reloaded because the fields start empty on every postback, and this click handler
            // runs before OnPreRender.
            loadStoredSettings();
            _commonSettings.SelectionSet = PeopleEditor.Common.CreateStringFromSelections(cblSelectionSetCommon.Items);
            PeopleEditor.Common.UpdatePersistentObject(currentWebApplication, _commonSettings);

            _adminSettings.SelectionSet = PeopleEditor.Common.CreateStringFromSelections(cblSelectionSetElevated.Items);
            
            PeopleEditor.PeoplePickerSettings.AdminType type = PeopleEditor.PeoplePickerSettings.AdminType.SiteAdmin;
            // An unknown or empty selection falls back to SiteAdmin rather than letting Enum.Parse
            // throw.
            if (Enum.IsDefined(typeof(PeopleEditor.PeoplePickerSettings.AdminType), rblAdminType.SelectedValue))
            {
                type = (PeopleEditor.PeoplePickerSettings.AdminType)Enum.Parse(typeof(PeopleEditor.PeoplePickerSettings.AdminType), rblAdminType.SelectedValue);
            }

            _adminSettings.TypeOfAdmin = type;
            PeopleEditor.Common.UpdatePersistentObject(currentWebApplication, _adminSettings);
            
            // The radio values are lowercase "true"/"false", which Convert.ToBoolean parses
            // regardless of case.
            currentWebApplication.PeoplePickerSettings.OnlySearchWithinSiteCollection = Convert.ToBoolean(rblOnlySearchWithinSiteCollection.SelectedValue);
            // The PeoplePickerSettings change is only persisted once the web application is
            // updated.
            currentWebApplication.Update();
        }

        private void initializeControls()
        {
            loadSelectionSetItems();
            loadAdminTypes();
        }

        private void loadSelectionSetItems()
        {
            // Item values are the AccountType names themselves, which is what stored selection
            // strings are matched against.
            cblSelectionSetCommon.DataSource = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
            cblSelectionSetCommon.DataBind();

            cblSelectionSetElevated.DataSource = Enum.GetNames(typeof(Microsoft.SharePoint.WebControls.PeopleEditor.AccountType));
            cblSelectionSetElevated.DataBind();
        }

        private void loadAdminTypes()
        {
            // Cleared first because this also runs on a context change, and adding items again
            // would otherwise duplicate them.
            rblAdminType.Items.Clear();
            ListItem type = new ListItem("Site admin", PeopleEditor.PeoplePickerSettings.AdminType.SiteAdmin.ToString());
            rblAdminType.Items.Add(type);

            type = new ListItem("Web admin", PeopleEditor.PeoplePickerSettings.AdminType.WebAdmin.ToString());
            rblAdminType.Items.Add(type);
        }

        private void loadStoredSettings()
        {
            _commonSettings = PeopleEditor.Common.CommonPeoplePickerSettings(currentWebApplication);
            _adminSettings = PeopleEditor.Common.AdminPeoplePickerSettings(currentWebApplication);
        }

        private void setControlValuesFromStoredSettings()
        {

            // SelectedValue must equal an item value exactly. bool.ToString gives "True", so it is
            // lowered to "true" to match the lowercase item values.
            rblOnlySearchWithinSiteCollection.SelectedValue = currentWebApplication.PeoplePickerSettings.OnlySearchWithinSiteCollection.ToString().ToLower();
            
            // For example, a stored string holding "User" and "SecGroup" joined by the delimiter
            // checks just those two items. Items are only ever set, never cleared, so this relies
            // on the lists having been freshly bound.
            string[] storedSelectionSet = _commonSettings.SelectionSet.Split(PeopleEditor.Globals.Delimiter);

            foreach(string item in storedSelectionSet)
            {
                foreach(ListItem li in cblSelectionSetCommon.Items)
                {
                    if (li.Value == item)
                        li.Selected = true;
                }
            }

            // TypeOfAdmin.ToString yields the same enum names that loadAdminTypes used as item
            // values.
            rblAdminType.SelectedValue = _adminSettings.TypeOfAdmin.ToString();
            
            storedSelectionSet = _adminSettings.SelectionSet.Split(PeopleEditor.Globals.Delimiter);

            foreach(string item in storedSelectionSet)
            {
                foreach(ListItem li in cblSelectionSetElevated.Items)
                {
                    if (li.Value == item)
                        li.Selected = true;
                }
            }
        }

        private void featureNotLoaded()
        {
            // All inputs and OK are disabled so nothing can be saved for a web application that
            // lacks the feature.
            lblErrorMessage.Text = "The custom people editor has not been deployed to this webapplication yet!";
            lblErrorMessage.Visible = true;

            cblSelectionSetCommon.Enabled = false;
            cblSelectionSetElevated.Enabled = false;
            rblAdminType.Enabled = false;
            rblOnlySearchWithinSiteCollection.Enabled = false;
            BtnOK.Enabled = false;
        }
    }
}
