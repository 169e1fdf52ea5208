<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.Install.Info" %>
<!DOCTYPE html>
<html>
<head><title>Application settings</title></head>
<body>
<form id="form1" runat="server">
  <h1><asp:Label ID="Label1" runat="server" Text="Application settings" /></h1>
  <p><asp:Label ID="Label4" runat="server" Text="Name" /> <asp:TextBox ID="txtName" runat="server" ReadOnly="true" /></p>
  <p><asp:Label ID="Label5" runat="server" Text="URL" /> <asp:TextBox ID="txtURL" runat="server" ReadOnly="true" /></p>
  <p><asp:Label ID="Label6" runat="server" Text="Authentication application" /> <asp:TextBox ID="txtAuthApp" runat="server" ReadOnly="true" /></p>
  <p><asp:Label ID="Label7" runat="server" Text="Login page" /> <asp:TextBox ID="txtStaticPage" runat="server" ReadOnly="true" /></p>
  <p><asp:Label ID="Label8" runat="server" Text="Authentication server" /> <asp:TextBox ID="txtServer" runat="server" ReadOnly="true" /></p>
  <p><asp:Label ID="Label9" runat="server" Text="Port" /> <asp:TextBox ID="txtPort" runat="server" ReadOnly="true" /></p>
  <p><asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click" /></p>
</form>
</body>
</html>
