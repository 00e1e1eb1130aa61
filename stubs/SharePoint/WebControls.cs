// Stand-in for SharePoint 2010, which can't run here: the controls and the page base that the
// parts build on.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The people picker: a text box shown with its dialog title and the account types it searches.
    /// </summary>
    public class PeopleEditor : WebControl
    {
        public enum AccountType
        {
            User,
            DL,
            SecGroup,
            SPGroup
        }

        public string DialogTitle { get; set; }

        public string SelectionSet { get; set; } = "User";

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"text\" /> <b>{0}</b> searches: <i>{1}</i>",
                HttpUtility.HtmlEncode(DialogTitle), HttpUtility.HtmlEncode(SelectionSet));
        }
    }

    public class LayoutsPageBase : Page { }

    /// <summary>
    /// Picks a web application of the farm: the one whose Id the request names in
    /// WebApplicationId, else the first. Renders a link for each.
    /// </summary>
    public class WebApplicationSelector : WebControl
    {
        public event EventHandler ContextChange;

        public SPWebApplication CurrentItem
        {
            get
            {
                string id = HttpContext.Current.Request["WebApplicationId"];
                return SPFarm.Local.WebApplications.FirstOrDefault(w => w.Id.ToString() == id)
                    ?? SPFarm.Local.WebApplications.FirstOrDefault();
            }
        }

        /// <summary>
        /// A link to another web application opens the page anew with its Id: that is the change.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack && Page.Request["WebApplicationId"] != null && ContextChange != null)
            {
                ContextChange(this, e);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (SPWebApplication webApp in SPFarm.Local.WebApplications)
            {
                writer.Write(webApp == CurrentItem ? "<b>{1}</b> " : "<a href=\"?WebApplicationId={0}\">{1}</a> ",
                    webApp.Id, HttpUtility.HtmlEncode(webApp.Name));
            }
        }
    }
}
