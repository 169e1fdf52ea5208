<%@ Page Language="C#" Inherits="ValdaRex.ErrorScreen" %>
<!DOCTYPE html>
<html>
<head runat="server"><title><%= Server.HtmlEncode(headerText) %></title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="form1" runat="server">
  <h1><%= Server.HtmlEncode(headerText) %></h1>
  <p id="message"><%= Server.HtmlEncode(bodyText) %></p>
  <a href="<%= previousPage == "AutoLearnCard" ? "AutoLearnCard.aspx" : "Login.aspx" %>">OK</a>
</form>
</body>
</html>
