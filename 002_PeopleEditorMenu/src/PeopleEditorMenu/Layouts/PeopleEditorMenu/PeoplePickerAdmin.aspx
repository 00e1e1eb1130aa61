<%@ Page Language="C#" Inherits="PeopleEditorMenu.Layouts.PeopleEditorMenu.PeoplePickerAdmin" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<body>
<form runat="server">
    <h1>People Picker Settings</h1>
    <asp:Label ID="lblErrorMessage" runat="server" />
    <p>Web application: <SharePoint:WebApplicationSelector ID="Selector" runat="server" OnContextChange="OnContextChange" /></p>
    <p>Only search within the site collection:</p>
    <asp:RadioButtonList ID="rblOnlySearchWithinSiteCollection" runat="server">
        <asp:ListItem Value="true">Yes</asp:ListItem>
        <asp:ListItem Value="false">No</asp:ListItem>
    </asp:RadioButtonList>
    <p>Account types for users:</p>
    <asp:CheckBoxList ID="cblSelectionSetCommon" runat="server" />
    <p>Administrators:</p>
    <asp:RadioButtonList ID="rblAdminType" runat="server" />
    <p>Account types for administrators:</p>
    <asp:CheckBoxList ID="cblSelectionSetElevated" runat="server" />
    <asp:Button ID="BtnOK" runat="server" Text="OK" OnClick="BtnOK_Click" />
</form>
</body>
</html>
