<%@ Page Language="C#" Inherits="ValdaRex.AutoLearnCard" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Register card</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="Login_Form" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <p>Your card is not known. Log in once to register it.</p>
  <input type="hidden" id="action" runat="server" />
  <p>User name <input type="text" id="txtUsername" runat="server" /></p>
  <p>Password <input type="password" id="txtPassword" runat="server" /></p>
  <input type="submit" value="Login" onclick="setAction('UserNamePassword')" />
  <p>PIN <input type="password" id="txtPIN" runat="server" /></p>
  <input type="submit" value="Login with PIN" onclick="setAction('PIN')" />
</form>
<script type="text/javascript">
  function setAction(a) { document.getElementById("action").value = a; }
</script>
</body>
</html>
