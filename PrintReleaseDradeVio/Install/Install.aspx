<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.Install.Install" %>
<!DOCTYPE html>
<html>
<head><title>Print Release for DradeVio devices</title></head>
<body>
<form id="form1" runat="server">
  <h1><asp:Label ID="Label1" runat="server" Text="Print Release for DradeVio devices" /></h1>
  <p><asp:Label ID="Label2" runat="server" Text="Device IP address" /> <asp:TextBox ID="txtIpAddress" runat="server" /></p>
  <p><asp:Label ID="Label3" runat="server" Text="Administrator password" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
  <p><asp:Button ID="btnGetApps" runat="server" Text="Applications" OnClick="btnGetApps_Click" /></p>
  <p><asp:ListBox ID="appList" runat="server" Rows="6" /></p>
  <p><asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" /> <asp:Button ID="btnSettings" runat="server" Text="Settings" OnClick="btnSettings_Click" /></p>
  <p><asp:Label ID="Label4" runat="server" Text="Application name" /> <asp:TextBox ID="txtName" runat="server" /></p>
  <p><asp:Label ID="Label5" runat="server" Text="Application URL" /> <asp:TextBox ID="txtURL" runat="server" Text="http://[IPAddress]:2526/StartupScreen.aspx" /></p>
  <p><asp:Button ID="btnRegister" runat="server" Text="Register" OnClick="btnRegister_Click" /></p>
  <p><asp:Label ID="Label6" runat="server" Text="Device lock" />
    <asp:DropDownList ID="cmbAuth" runat="server">
      <asp:ListItem Text="On (relay authentication)" Value="Relay" />
      <asp:ListItem Text="Off" Value="Off" />
    </asp:DropDownList>
    <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" /></p>
</form>
</body>
</html>
