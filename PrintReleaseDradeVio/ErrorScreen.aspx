<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.ErrorScreen" %>
<!DOCTYPE html>
<html>
<head><title>Error</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="form1" runat="server">
  <h1><%= Server.HtmlEncode(headerText) %></h1>
  <p id="message"><%= Server.HtmlEncode(bodyText) %></p>
  <p><input type="button" value="OK" onclick="location.href='Login.aspx'" /></p>
</form>
</body>
</html>
