<%@ Page Language="C#" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head><title>Print Release</title></head>
<body>
<form id="form1" runat="server">
<% if (Key == "Error") { %>
  <p id="message"><%= Server.HtmlEncode(Session["Message"].ToString()) %></p>
  <asp:Button ID="btnLicense" runat="server" Text="Retry" OnClick="btnLicense_Click" />
  <asp:Button ID="btnExit" runat="server" Text="Exit" OnClick="btnExit_Click" />
<% } else { %>
  <script type="text/javascript">
    // the panel starts the login page once the server has licensed the device
    var x = new XMLHttpRequest();
    x.open("GET", "Listener.aspx?Action=Startup&r=" + Math.random(), true);
    x.onload = function () { if (x.responseText == "Ok") location.href = "Default.aspx?License=Ok"; };
    x.send();
  </script>
<% } %>
</form>
</body>
</html>
