<%@ Page Language="C#" Inherits="ValdaRex.PrintReleaseScreen" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Print Release</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="PrintListForm" runat="server">
  <p id="fullName"><%= Server.HtmlEncode(fullName ?? "") %></p>
  <input type="hidden" id="selectedjobs" name="selectedjobs" value="" />
  <input type="hidden" id="action" name="action" value="" />
  <input type="hidden" id="totalElements" name="totalElements" value="0" />
  <table id="jobs"></table>
  <input type="button" value="&#9650;" onclick="page(-1)" />
  <input type="button" value="&#9660;" onclick="page(1)" />
  <input type="submit" value="Print" onclick="return submitJobs('PrintAndDelete')" />
  <input type="submit" value="Print and keep" onclick="return submitJobs('PrintAndKeep')" />
  <input type="submit" value="Delete" onclick="return submitJobs('Delete')" />
  <input type="submit" value="Logout" onclick="document.getElementById('action').value = 'Logout'" />
</form>
<script type="text/javascript">
  var pageSize = <%= pageSize %>, begin = 0, total = 0;
  function text(e, n) { var c = e.getElementsByTagName(n); return c.length ? c[0].textContent : ""; }
  // the held jobs come from the server through AjaxHandler, one page at a time
  function load() {
    var x = new XMLHttpRequest();
    x.open("GET", "AjaxHandler.aspx?Action=PrintJobs&BeginPage=" + begin + "&MaxElements=" + pageSize + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml"), list = doc.getElementsByTagName("PRINTJOBS")[0];
      total = list ? parseInt(list.getAttribute("totalElements")) : 0;
      document.getElementById("totalElements").value = total;
      var jobs = doc.getElementsByTagName("PRINTJOB"), html = "";
      for (var i = 0; i < jobs.length; i++)
        html += "<tr><td><input type='checkbox' name='job' value='" + jobs[i].getAttribute("id") + "' /></td><td>" + text(jobs[i], "NAME") + "</td><td>"
          + text(jobs[i], "PAGES") + "</td><td>" + text(jobs[i], "SUBMITTED") + "</td></tr>";
      document.getElementById("jobs").innerHTML = html;
    };
    x.send();
  }
  function page(d) { var b = begin + d; if (b >= 0 && b * pageSize < total) { begin = b; load(); } }
  function submitJobs(action) {
    var c = document.getElementsByName("job"), s = "";
    for (var i = 0; i < c.length; i++) if (c[i].checked) s += "*" + c[i].value;
    document.getElementById("selectedjobs").value = s;
    document.getElementById("action").value = action;
    return s != "";
  }
  load();
</script>
</body>
</html>
