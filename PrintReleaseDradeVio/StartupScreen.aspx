<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.StartupScreen" %>
<!DOCTYPE html>
<html>
<head><title>Print Release</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="form1" runat="server">
<% if (Key == "Error") { %>
  <p id="message"><%= Server.HtmlEncode(Session["Message"].ToString()) %></p>
<% } else { %>
  <p id="message">Please wait...</p>
<% } %>
</form>
<script type="text/javascript">
  // once the device is licensed, start again with License=Ok to go on to login
  function poll() {
    var x = new XMLHttpRequest();
    x.open("GET", "listener.aspx?Source=Startup&r=" + Math.random(), true);
    x.onload = function () {
      if (x.responseText == "Ok") location.href = "StartupScreen.aspx?License=Ok";
      else setTimeout(poll, 2000);
    };
    x.send();
  }
  poll();
</script>
</body>
</html>
