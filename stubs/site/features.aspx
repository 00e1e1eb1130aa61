<%-- Stand-in for SharePoint's Manage Web Application Features, which can't run here: the installed
     FEATURES/*/Feature.xml, activated and deactivated on the selected web application by their receivers. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<script runat="server">
    SPWebApplication webApp;

    void Page_Load(object sender, EventArgs e)
    {
        webApp = Selector.CurrentItem;
        string folder = Request.Form["feature"];
        if (folder == null)
        {
            return;
        }
        XElement definition = XElement.Load(Server.MapPath("~/FEATURES/" + Path.GetFileName(folder) + "/Feature.xml"));
        Guid id = new Guid((string)definition.Attribute("Id"));
        SPFeatureReceiver receiver = (SPFeatureReceiver)Assembly.Load((string)definition.Attribute("ReceiverAssembly"))
            .CreateInstance((string)definition.Attribute("ReceiverClass"));
        SPFeature feature = webApp.Features.FirstOrDefault(f => f.DefinitionId == id);
        if (Request.Form["action"] == "Activate" && feature == null)
        {
            feature = new SPFeature(webApp, id);
            webApp.Features.Add(feature);
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
        }
        if (Request.Form["action"] == "Deactivate" && feature != null)
        {
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });
            webApp.Features.Remove(feature);
        }
    }
</script>
<html>
<body>
<h1>Manage Web Application Features</h1>
<SharePoint:WebApplicationSelector ID="Selector" runat="server" />
<% foreach (string dir in Directory.GetDirectories(Server.MapPath("~/FEATURES"))) {
       Guid id = new Guid((string)XElement.Load(Path.Combine(dir, "Feature.xml")).Attribute("Id")); %>
<form method="post">
    <input type="hidden" name="feature" value="<%= HttpUtility.HtmlAttributeEncode(Path.GetFileName(dir)) %>" />
    <%= HttpUtility.HtmlEncode(Path.GetFileName(dir)) %> (<%= id %>):
    <%= webApp.Features.Any(f => f.DefinitionId == id) ? "Active" : "" %>
    <input type="submit" name="action" value="Activate" /> <input type="submit" name="action" value="Deactivate" />
</form>
<% } %>
<h2>Features of <%= HttpUtility.HtmlEncode(webApp.Name) %></h2>
<ul><% foreach (SPFeature feature in webApp.Features) { %><li><%= feature.DefinitionId %></li><% } %></ul>
<h2>WebConfigModifications</h2>
<ul><% foreach (SPWebConfigModification mod in webApp.WebConfigModifications) { %>
    <li><%= HttpUtility.HtmlEncode(mod.Owner + " " + mod.Path + " " + mod.Name + " " + mod.Value) %></li><% } %></ul>
<p>OnlySearchWithinSiteCollection: <%= webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection %></p>
<p><a href="people.aspx?WebApplicationId=<%= webApp.Id %>">People picker</a>,
   <a href="_layouts/PeopleEditorMenu/PeoplePickerAdmin.aspx?WebApplicationId=<%= webApp.Id %>">PeoplePickerAdmin</a>,
   <a href="_layouts/ValleNia/IXNORIAPeoplePickerAdmin.aspx?WebApplicationId=<%= webApp.Id %>">IXNORIAPeoplePickerAdmin</a></p>
</body>
</html>
