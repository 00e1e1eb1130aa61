<%-- Stand-in for a SharePoint page with a people picker, which can't run here. It sets SPContext.Current for
     the user that the request names, and creates the control that the web application's tagMapping
     modification maps PeopleEditor to, as ASP.NET's tagMapping does; without one, a plain PeopleEditor. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Import Namespace="System.Web.Compilation" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
    SPWebApplication webApp;

    void Page_Init(object sender, EventArgs e)
    {
        webApp = Selector.CurrentItem;
        string admin = Request["admin"];
        SPContext.Current = new SPContext
        {
            Site = webApp.Sites[0],
            Web = new SPWeb { UserIsSiteAdmin = admin == "site", UserIsWebAdmin = admin == "site" || admin == "web" }
        };
        Type type = typeof(PeopleEditor);
        foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
        {
            XElement add = mod.Path == "configuration/system.web/pages/tagMapping" ? XElement.Parse(mod.Value) : null;
            if (add != null && (string)add.Attribute("tagType") == typeof(PeopleEditor).FullName)
            {
                type = BuildManager.GetType((string)add.Attribute("mappedTagType"), true);
            }
        }
        Picker.Controls.Add((Control)Activator.CreateInstance(type));
    }
</script>
<html>
<body>
<SharePoint:WebApplicationSelector ID="Selector" runat="server" />
<p>User: <a href="?WebApplicationId=<%= webApp.Id %>">member</a>,
   <a href="?WebApplicationId=<%= webApp.Id %>&amp;admin=site">site collection admin</a>,
   <a href="?WebApplicationId=<%= webApp.Id %>&amp;admin=web">web admin</a>
   (now: <%= HttpUtility.HtmlEncode(Request["admin"] ?? "member") %>)</p>
<form runat="server">
    <asp:PlaceHolder ID="Picker" runat="server" />
    (<%= HttpUtility.HtmlEncode(Picker.Controls[0].GetType().FullName) %>)
</form>
</body>
</html>
