<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.PrintReleaseScreen" %>
<!DOCTYPE html>
<html>
<head><title>Print Release</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="PrintListForm" runat="server">
  <p id="user"><%= Server.HtmlEncode(fullName ?? "") %></p>
  <input type="hidden" id="action" name="action" />
  <input type="hidden" id="selectedJobs" name="selectedJobs" value="<%= selectAll ? "" : "*" + string.Join("*", selectedJobs.ToArray()) + "*" %>" />
  <input type="hidden" id="totalElements" name="totalElements" value="0" />
  <table id="jobs"></table>
  <input type="button" id="btn_up" runat="server" value="Up" onclick="show(page - 1)" />
  <input type="button" id="btn_down" runat="server" value="Down" onclick="show(page + 1)" />
  <p>
    <input type="button" value="Print and keep" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="send('PrintAndKeep')" />
    <input type="button" value="Print" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="send('PrintAndDelete')" />
    <input type="button" value="Delete" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="send('Delete')" />
    <input type="button" value="Logout" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="send('Logout')" />
  </p>
</form>
<script type="text/javascript">
  var page = 0, pageSize = <%= pageSize %>;
  var query = "&UserID=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(userId ?? "") %>") + "&DeviceID=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(deviceId ?? "") %>")
    + "&WebService=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(webService ?? "") %>");
  function text(node, name) { var n = node.getElementsByTagName(name)[0]; return n ? n.textContent : ""; }
  // one page of the user's held jobs, from the server through AjaxHandler
  function show(p) {
    if (p < 0) return;
    var x = new XMLHttpRequest();
    x.open("GET", "AjaxHandler.aspx?Action=PrintJobs&BeginPage=" + p + "&MaxElements=" + pageSize + query + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml");
      var list = doc.getElementsByTagName("PRINTJOBS")[0], jobs = doc.getElementsByTagName("PRINTJOB"), selected = document.getElementById("selectedJobs").value;
      if (!list || (p > 0 && jobs.length == 0)) return;
      page = p;
      document.getElementById("totalElements").value = list.getAttribute("totalElements");
      var html = "";
      for (var i = 0; i < jobs.length; i++) {
        var id = jobs[i].getAttribute("id");
        html += "<tr><td><input type='checkbox' value='" + id + "' onclick='pick(this)'" + (selected.indexOf("*" + id + "*") >= 0 ? " checked" : "") + " /></td><td>"
          + text(jobs[i], "NAME") + "</td><td>" + text(jobs[i], "PAGES") + "</td><td>" + text(jobs[i], "SUBMITTED") + "</td></tr>";
      }
      document.getElementById("jobs").innerHTML = html;
    };
    x.send();
  }
  function pick(box) {
    var s = document.getElementById("selectedJobs");
    s.value = box.checked ? s.value + box.value + "*" : s.value.replace("*" + box.value + "*", "*");
  }
  function send(action) {
    document.getElementById("action").value = action;
    document.getElementById("PrintListForm").submit();
  }
  // the server may end the session (card taken away, licence revoked)
  function poll() {
    var x = new XMLHttpRequest();
    x.open("GET", "listener.aspx?Source=PrintList&r=" + Math.random(), true);
    x.onload = function () {
      if (x.responseText == "Revoked") location.href = "StartupScreen.aspx";
      else if (x.responseText == "ForceLogout") location.href = "Login.aspx";
      else setTimeout(poll, 2000);
    };
    x.send();
  }
  show(0);
  setTimeout(poll, 2000);
</script>
</body>
</html>
