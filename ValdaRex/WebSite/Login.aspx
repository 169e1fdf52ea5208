<%@ Page Language="C#" Inherits="ValdaRex.LdapLogin" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Login</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="Login_Form" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <input type="hidden" id="action" runat="server" />
  <p>User name <input type="text" id="txtUsername" runat="server" /></p>
  <p>Password <input type="password" id="txtPassword" runat="server" /></p>
  <asp:Button ID="btnASPLogin" runat="server" Text="Login" OnClick="btnASPLogin_Click" OnClientClick="setAction('UserNamePassword')" />
  <p>PIN <input type="password" id="txtPIN" runat="server" /></p>
  <input type="submit" value="Login with PIN" onclick="setAction('PIN')" />
  <!-- the card reader types the card number here and ends it with Enter -->
  <p>Card <input type="password" id="card_number" runat="server" onkeydown="if (event.keyCode == 13) setAction('CARD')" /></p>
  <!-- after a swipe at the network card reader -->
  <input type="submit" value="Login with network card" onclick="setAction('NetworkCardReader')" />
</form>
<script type="text/javascript">
  function setAction(a) { document.getElementById("action").value = a; }
</script>
</body>
</html>
