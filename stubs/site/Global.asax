<%-- Stand-in for SharePoint, which can't run here: a farm of two web applications, each with its root site. --%>
<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        new SPWebApplication("SharePoint - 80", SPFarm.Local);
        new SPWebApplication("SharePoint - 8081", SPFarm.Local);
    }
</script>
