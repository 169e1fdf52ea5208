<%@ Page Language="C#" Inherits="AutoLearnCard" %>
<!DOCTYPE html>
<html>
<head><title>Register card</title></head>
<body>
<form id="form1" runat="server">
<% bool pin = capabilities != null && capabilities.Contains("PIN"), password = capabilities != null && capabilities.Contains("UserNamePassword"); %>
  <p>Your card is not known. Log in once to register it.</p>
  <input type="hidden" id="loginType" name="loginType" value="<%= pin ? "PIN" : "UserNamePassword" %>" />
<% if (pin) { %>
  <p>PIN <input type="password" id="txtPIN" name="txtPIN" /></p>
<% } %>
  <p>User name <input type="text" id="txtUsername" name="txtUsername" onfocus="document.getElementById('loginType').value='UserNamePassword'" /></p>
  <p>Password <input type="password" id="txtPassword" name="txtPassword" /></p>
  <asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
