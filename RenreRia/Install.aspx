<%@ Page Language="C#" Inherits="RenreRia.Install" %>
<!DOCTYPE html>
<html>
<head><title>Print Release: device button</title></head>
<body>
<form id="form1" runat="server">
<table id="tbl1" runat="server">
<tr><td><asp:Label ID="DeviceLabel" runat="server" Text="Device model" /></td>
<td><asp:DropDownList ID="ModelList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ModelList_SelectedIndexChanged">
<asp:ListItem Value="select">Select the model</asp:ListItem>
<asp:ListItem Value="1">Class 1 models</asp:ListItem>
<asp:ListItem Value="2">Class 2 models</asp:ListItem>
<asp:ListItem Value="3">Class 3 models</asp:ListItem>
<asp:ListItem Value="unknown">Other model</asp:ListItem>
</asp:DropDownList></td></tr>
<tr><td><asp:Label ID="GroupLabel" runat="server" Text="Device group" Visible="false" /></td>
<td><asp:DropDownList ID="GroupList" runat="server" AutoPostBack="true" Visible="false" OnSelectedIndexChanged="GroupList_SelectedIndexChanged">
<asp:ListItem Value="select">Select the group</asp:ListItem>
<asp:ListItem Value="1">Class 1</asp:ListItem>
<asp:ListItem Value="2">Class 2</asp:ListItem>
<asp:ListItem Value="3">Class 3</asp:ListItem>
</asp:DropDownList></td></tr>
</table>
<table id="tbl2" runat="server">
<tr><td><asp:Label ID="Label1" runat="server" Text="Cluster address" Visible="false" /></td>
<td><asp:TextBox ID="ClusterIP" runat="server" Visible="false" /></td></tr>
<tr><td colspan="2"><asp:Button ID="Button1" runat="server" Text="Write the button file" Enabled="false" OnClick="Button1_Click" /></td></tr>
</table>
</form>
</body>
</html>
