<%@ Page Language="C#" Inherits="PrintReleaseScreen" %>
<!DOCTYPE html>
<html>
<head><title>Print Release</title></head>
<body>
<form id="form1" runat="server">
  <p><%= Server.HtmlEncode(name) %></p>
  <input type="hidden" id="selectedjobs" name="selectedjobs" value="" />
  <input type="hidden" id="action" name="action" value="PrintAndDelete" />
  <input type="hidden" id="totalElements" name="totalElements" value="0" />
  <table id="jobs" style="width:<%= width %>"></table>
  <input type="button" id="btn_up" runat="server" value="&#9650;" onclick="page(-1)" />
  <input type="button" id="btn_down" runat="server" value="&#9660;" onclick="page(1)" />
  <asp:Button ID="btnPrint" runat="server" Text="Print" OnClick="btnPrint_Click" OnClientClick="return submitJobs('PrintAndDelete')" />
  <asp:Button ID="btnPrintAndKeep" runat="server" Text="Print and keep" OnClick="btnPrint_Click" OnClientClick="return submitJobs('PrintAndKeep')" />
  <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnPrint_Click" OnClientClick="return submitJobs('DELETE')" />
  <asp:Button ID="btnSelectAll" runat="server" Text="Select all" OnClick="btnSelectAll_Click" OnClientClick="selectAll(true); return false;" />
  <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" OnClientClick="selectAll(false); return false;" />
  <asp:Button ID="btnReload" runat="server" Text="Reload" OnClick="btnReload_Click" />
  <asp:Button ID="btnLogout" runat="server" Text="Logout" OnClick="btnLogout_Click" />
  <asp:Button ID="btnUp" runat="server" OnClick="btnUp_Click" style="display:none" />
  <asp:Button ID="btnDown" runat="server" OnClick="btnDown_Click" style="display:none" />
  <asp:Button ID="btnStore" runat="server" OnClick="btnStore_Click" style="display:none" />
</form>
<script type="text/javascript">
  var pageSize = <%= pagesize > 0 ? pagesize : 7 %>, begin = 0, total = 0;
  function text(e, n) { var c = e.getElementsByTagName(n); if (c.length == 0) c = e.getElementsByTagName(n.toLowerCase()); return c.length ? c[0].textContent : ""; }
  // the held jobs come from the server through AjaxHandler, one page at a time
  function load() {
    var x = new XMLHttpRequest();
    x.open("GET", "AjaxHandler.aspx?Action=PrintJobs&BeginPage=" + begin + "&MaxElements=" + pageSize + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml");
      var list = doc.getElementsByTagName("PRINTJOBS")[0] || doc.getElementsByTagName("PrintJobs")[0];
      total = list ? parseInt(list.getAttribute("totalElements")) : 0;
      document.getElementById("totalElements").value = total;
      var jobs = doc.getElementsByTagName("PRINTJOB"), table = document.getElementById("jobs"), html = "";
      for (var i = 0; i < jobs.length; i++) {
        var id = jobs[i].getAttribute("id");
        html += "<tr><td><input type='checkbox' name='job' value='" + id + "' /></td><td>" + text(jobs[i], "NAME") + "</td><td>" + text(jobs[i], "PAGES") + "</td><td>" + text(jobs[i], "SUBMITTED") + "</td></tr>";
      }
      table.innerHTML = html;
    };
    x.send();
  }
  function page(d) { var b = begin + d; if (b >= 0 && b * pageSize < total) { begin = b; load(); } }
  function selectAll(on) { var c = document.getElementsByName("job"); for (var i = 0; i < c.length; i++) c[i].checked = on; }
  function submitJobs(action) {
    var c = document.getElementsByName("job"), s = "";
    for (var i = 0; i < c.length; i++) if (c[i].checked) s += "*" + c[i].value;
    document.getElementById("selectedjobs").value = s;
    document.getElementById("action").value = action;
    return s != "";
  }
  // the server may log the user out (card taken away, session ended)
  function poll() {
    var x = new XMLHttpRequest();
    x.open("GET", "Listener.aspx?Action=PrintList&r=" + Math.random(), true);
    x.onload = function () { if (x.responseText == "ForceLogout") location.href = "LdapLogin.aspx"; else setTimeout(poll, 3000); };
    x.send();
  }
  load(); setTimeout(poll, 3000);
</script>
</body>
</html>
