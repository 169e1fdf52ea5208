<%@ Page Language="C#" Inherits="ValdaRex.DeleteConfirmation" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Delete</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="DeleteListForm" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <p>Delete these documents?</p>
  <input type="hidden" id="selectedjobs" name="selectedjobs" value="<% foreach (ValdaRex.ApplicationSettings.JOB_INFO job in jobList ?? new System.Collections.Generic.List<ValdaRex.ApplicationSettings.JOB_INFO>()) { %>*<%= Server.HtmlEncode(job.JobId) %><% } %>" />
  <input type="hidden" id="action" name="action" value="Delete" />
  <table id="jobs">
<% foreach (ValdaRex.ApplicationSettings.JOB_INFO job in jobList ?? new System.Collections.Generic.List<ValdaRex.ApplicationSettings.JOB_INFO>()) { %>
    <tr><td><%= Server.HtmlEncode(job.pDocument ?? "") %></td><td><%= Server.HtmlEncode(job.TotalPages ?? "") %></td><td><%= Server.HtmlEncode(job.Submitted ?? "") %></td></tr>
<% } %>
  </table>
  <input type="submit" value="Delete" />
  <input type="button" value="Cancel" onclick="location.href = 'PrintReleaseScreen.aspx'" />
  <input type="submit" value="Logout" onclick="document.getElementById('action').value = 'Logout'" />
</form>
</body>
</html>
