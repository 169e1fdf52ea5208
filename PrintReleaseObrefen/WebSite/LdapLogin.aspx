<%@ Page Language="C#" Inherits="LdapLogin" %>
<!DOCTYPE html>
<html>
<head><title>Login</title></head>
<body>
<form id="form1" runat="server">
<% bool pin = capabilities != null && capabilities.Contains("PIN"), password = capabilities != null && capabilities.Contains("UserNamePassword"); %>
  <input type="hidden" id="loginType" name="loginType" value="<%= pin ? "PIN" : "UserNamePassword" %>" />
<% if (pin) { %>
  <p>PIN <input type="password" id="txtPIN" name="txtPIN" /></p>
<% } %>
<% if (password) { %>
  <p>User name <input type="text" id="txtUsername" name="txtUsername" onfocus="setType('UserNamePassword')" /></p>
  <p>Password <input type="password" id="txtPassword" name="txtPassword" onfocus="setType('UserNamePassword')" /></p>
<% } %>
  <asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" />
  <asp:Button ID="btnCard" runat="server" Text="Card" OnClick="btnCard_Click" style="display:none" />
  <asp:Button ID="btnNetwork" runat="server" Text="Network" OnClick="btnNetwork_Click" style="display:none" />
  <p id="status"></p>
</form>
<script type="text/javascript">
  function setType(t) { document.getElementById("loginType").value = t; }
  // the panel asks who the server identified at the card reader
  function poll() {
    var x = new XMLHttpRequest();
    x.open("GET", "Listener.aspx?Action=Login&r=" + Math.random(), true);
    x.onload = function () {
      var r = x.responseText;
      if (r == "Revoked") location.href = "Default.aspx";
      else if (r == "Card Unknown") location.href = "AutoLearnCard.aspx";
      else if (r == "User Unknown") document.getElementById("status").innerHTML = r;
      else if (r != "") { document.getElementById("btnCard").click(); return; }
      setTimeout(poll, 2000);
    };
    x.send();
  }
  setTimeout(poll, 2000);
</script>
</body>
</html>
