<%@ Page Language="C#" Inherits="ValdaRex.StartupScreen" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Print Release</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="form1" runat="server">
<% if (Key == "Error") { %>
  <p id="message"><%= Server.HtmlEncode(Session["Message"] as string ?? "") %></p>
<% } else { %>
  <script type="text/javascript">location.href = "StartupScreen.aspx?License=Ok";</script>
<% } %>
</form>
</body>
</html>
