<%@ Page Language="C#" Inherits="ErrorScreen" %>
<!DOCTYPE html>
<html>
<head><title><%= Server.HtmlEncode(headerText) %></title></head>
<body>
<form id="form1" runat="server">
  <h1><%= Server.HtmlEncode(headerText) %></h1>
  <p id="message"><%= Server.HtmlEncode(bodyText) %></p>
  <a href="<%= previousPage == "AutoLearnCard" ? "AutoLearnCard.aspx" : "LdapLogin.aspx" %>">OK</a>
</form>
</body>
</html>
