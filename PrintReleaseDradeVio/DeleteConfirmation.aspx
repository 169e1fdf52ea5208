<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.DeleteConfirmation" %>
<!DOCTYPE html>
<html>
<head><title>Delete</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="DeleteListForm" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <p>Delete these jobs?</p>
  <input type="hidden" id="action" name="action" />
  <input type="hidden" id="selectedjobs" name="selectedjobs" value="*<% foreach (var job in jobList) { %><%= Server.HtmlEncode(job.JobId) %>*<% } %>" />
  <table id="jobs">
<% foreach (var job in jobList) { %>
    <tr><td><%= Server.HtmlEncode(job.pDocument ?? "") %></td><td><%= job.TotalPages %></td><td><%= Server.HtmlEncode(job.Submitted ?? "") %></td></tr>
<% } %>
  </table>
  <input type="button" id="btn_up" runat="server" value="Up" />
  <input type="button" id="btn_down" runat="server" value="Down" />
  <p>
    <input type="button" value="Delete" onclick="send('Delete')" />
    <input type="button" value="Cancel" onclick="location.href='PrintReleaseScreen.aspx'" />
    <input type="button" value="Logout" onclick="send('Logout')" />
  </p>
</form>
<script type="text/javascript">
  function send(action) {
    document.getElementById("action").value = action;
    document.getElementById("DeleteListForm").submit();
  }
</script>
</body>
</html>
