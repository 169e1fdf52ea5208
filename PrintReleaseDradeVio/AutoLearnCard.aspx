<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.AutoLearnCard" %>
<!DOCTYPE html>
<html>
<head><title>Learn card</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
  <p>The card is not known. Log in once to keep it.</p>
  <p>User name <input type="text" id="txtUsername" runat="server" /></p>
  <p>Password <input type="password" id="txtPassword" runat="server" /></p>
  <p><input type="button" value="Login" onclick="login('UserNamePassword')" /></p>
  <p>PIN <input type="password" id="txtPIN" runat="server" /></p>
  <p><input type="button" value="Login" onclick="login('PIN')" /></p>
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
    else location.href = "ErrorScreen.aspx";
  }
</script>
</body>
</html>
