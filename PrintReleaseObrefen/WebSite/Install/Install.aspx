<%@ Page Language="C#" Inherits="Install_Install" %>
<!DOCTYPE html>
<html>
<head><title>Obrefen device registration</title></head>
<body>
<form id="form1" runat="server">
<fieldset><legend>Device</legend>
  Address <asp:TextBox ID="DevAddrBox" runat="server" />
  User <asp:TextBox ID="UsernameBox" runat="server" Text="admin" />
  Password <asp:TextBox ID="PasswordBox" runat="server" TextMode="Password" />
  <asp:CheckBox ID="chkSSL" runat="server" Text="SSL" /><br />
  <asp:CheckBox ID="TrustCABox" runat="server" Text="Trust an unknown certificate authority" />
  <asp:CheckBox ID="TrustCNBox" runat="server" Text="Trust a certificate for another name" />
  <asp:CheckBox ID="TrustExpirBox" runat="server" Text="Trust a missing certificate" /><br />
  <asp:Button ID="ConnectButton" runat="server" Text="Connect" OnClick="ConnectButton_Click" /><br />
  <asp:Label ID="RegUrlLbl" runat="server" Text="Url:" /><asp:Label ID="lblURL" runat="server" /><br />
  <asp:Label ID="RegVersionLbl" runat="server" Text="Registration API Version:" />
</fieldset>
<fieldset><legend>Registrations (<asp:Label ID="lblTotalCount" runat="server" Text="0" />)</legend>
  <asp:ListBox ID="RegListView1" runat="server" Rows="8" /><br />
  <asp:Button ID="ListButton" runat="server" Text="List" Enabled="false" OnClick="ListButton_Click" />
  <asp:Button ID="NewRegButton" runat="server" Text="New" Enabled="false" OnClick="NewRegButton_Click" />
  <asp:Button ID="ViewRegButton" runat="server" Text="View" Enabled="false" OnClick="ViewRegButton_Click" />
  <asp:Button ID="UpdateRegButton" runat="server" Text="Update" Enabled="false" OnClick="UpdateRegButton_Click" />
  <asp:Button ID="DeleteRegButton" runat="server" Text="Delete" Enabled="false" OnClick="DeleteRegButton_Click" />
</fieldset>
<fieldset><legend>Secure access</legend>
  <asp:DropDownList ID="dropDownSecureAccess" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dropDownSecureAccess_SelectedIndexChanged">
    <asp:ListItem Text="Locked to the authentication server" />
    <asp:ListItem Text="Not locked" />
  </asp:DropDownList>
  Server <asp:TextBox ID="txtServerIP" runat="server" />
  Path <asp:TextBox ID="txtServerPath" runat="server" />
  <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
</fieldset>
</form>
</body>
</html>
