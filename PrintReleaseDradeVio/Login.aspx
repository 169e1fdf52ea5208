<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.LdapLogin" %>
<!DOCTYPE html>
<html>
<head><title>Login</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
  <p>User name <input type="text" id="txtUsername" runat="server" /></p>
  <p>Password <input type="password" id="txtPassword" runat="server" /></p>
  <p><input type="button" value="Login" onclick="login('UserNamePassword')" /></p>
  <p>PIN <input type="password" id="txtPIN" runat="server" /></p>
  <p><input type="button" value="Login" onclick="login('PIN')" /></p>
  <asp:Button ID="btnASPLogin" runat="server" Text="?" OnClick="btnASPLogin_Click" style="display:none" />
  <p id="status"></p>
</form>
<script type="text/javascript">
  var ip = "<%= IPAddress %>";
  function login(type) {
    if (type == "PIN")
      PageMethods.Authenticate("", document.getElementById("txtPIN").value, ip, type, next);
    else
      PageMethods.Authenticate(document.getElementById("txtUsername").value, document.getElementById("txtPassword").value, ip, type, next);
  }
  function next(result) {
    if (result == "PrintList") location.href = "PrintReleaseScreen.aspx";
    else if (result == "CostCentres") location.href = "CostCentres.aspx";
    else if (result == "adminLoginConflict") location.href = "ErrorScreen.aspx?adminLoginConflict=true";
    else location.href = "ErrorScreen.aspx";
  }
  // the server tells who was identified at the card reader
  function poll() {
    var x = new XMLHttpRequest();
    x.open("GET", "listener.aspx?Source=Login&r=" + Math.random(), true);
    x.onload = function () {
      var r = x.responseText;
      if (r == "Revoked") location.href = "StartupScreen.aspx";
      else if (r == "Card Unknown") location.href = "AutoLearnCard.aspx";
      else if (r == "User Unknown") document.getElementById("status").innerHTML = r;
      else if (r != "") { PageMethods.NetworkCardLogin(ip, next); return; }
      setTimeout(poll, 2000);
    };
    x.send();
  }
  setTimeout(poll, 2000);
</script>
</body>
</html>
