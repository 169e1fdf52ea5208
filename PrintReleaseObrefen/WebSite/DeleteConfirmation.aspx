<%@ Page Language="C#" Inherits="ASP.DeleteConfirmation" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Delete</title></head>
<body>
<form id="form1" runat="server">
  <p>Delete these documents?</p>
  <input type="hidden" id="selectedjobs" name="selectedjobs" value="<% foreach (PrintRelease.ApplicationSettings.JOB_INFO job in joblist) { %>*<%= Server.HtmlEncode(job.JobId) %><% } %>" />
  <input type="hidden" id="action" name="action" value="Delete" />
  <input type="hidden" id="selectAll" name="selectAll" value="" />
  <table id="jobs" style="width:<%= width %>">
<% foreach (PrintRelease.ApplicationSettings.JOB_INFO job in joblist) { %>
    <tr><td><%= Server.HtmlEncode(job.pDocument ?? "") %></td><td><%= job.TotalPages %></td><td><%= Server.HtmlEncode(job.Submitted ?? "") %></td></tr>
<% } %>
  </table>
  <input type="button" id="btn_up" runat="server" value="&#9650;" style="display:none" />
  <input type="button" id="btn_down" runat="server" value="&#9660;" style="display:none" />
  <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
  <asp:Button ID="btnUp" runat="server" OnClick="btnUp_Click" style="display:none" />
  <asp:Button ID="btnDown" runat="server" OnClick="btnDown_Click" style="display:none" />
  <asp:Button ID="btnStore" runat="server" OnClick="btnStore_Click" style="display:none" />
</form>
</body>
</html>
