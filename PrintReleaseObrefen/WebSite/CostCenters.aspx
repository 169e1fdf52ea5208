<%@ Page Language="C#" Inherits="ASP.CostCenters" %>
<!DOCTYPE html>
<html>
<head><title>Cost Centres</title></head>
<body>
<form id="form1" runat="server">
  <input type="hidden" id="selectedCCs" name="selectedCCs" value="" />
  <input type="text" id="search" />
  <table id="ccs" style="width:<%= width %>"></table>
  <input type="button" id="btn_up" runat="server" value="&#9650;" onclick="page(-1)" />
  <input type="button" id="btn_down" runat="server" value="&#9660;" onclick="page(1)" />
  <asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" OnClientClick="return choose()" />
  <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" OnClientClick="begin = 0; load(); return false;" />
  <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" OnClientClick="document.getElementById('search').value = ''; begin = 0; load(); return false;" />
  <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" OnClientClick="back(); return false;" />
  <asp:Button ID="btnLogout" runat="server" Text="Logout" OnClick="btnLogout_Click" />
  <asp:Button ID="btnCheckChildren" runat="server" OnClick="btnCheckChildren_Click" style="display:none" />
  <asp:Button ID="btnUp" runat="server" OnClick="btnUp_Click" style="display:none" />
  <asp:Button ID="btnDown" runat="server" OnClick="btnDown_Click" style="display:none" />
  <asp:Button ID="btnStore" runat="server" OnClick="btnStore_Click" style="display:none" />
  <asp:Button ID="btnChangeCC" runat="server" OnClick="btnChangeCC_Click" style="display:none" />
</form>
<script type="text/javascript">
  var pageSize = <%= pagesize > 0 ? pagesize : 5 %>, begin = 0, total = 0, path = [];
  // the cost centres come from the server through AjaxHandler; a parent opens its children
  function load() {
    var x = new XMLHttpRequest(), parent = path.length ? path[path.length - 1] : "";
    x.open("GET", "AjaxHandler.aspx?Action=CostCentres&BeginPage=" + begin + "&MaxElements=" + pageSize + "&ParentID=" + encodeURIComponent(parent) + "&Search=" + encodeURIComponent(document.getElementById("search").value) + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml"), html = "";
      var list = doc.getElementsByTagName("COSTCENTERS")[0];
      total = list ? parseInt(list.getAttribute("totalElements")) || 0 : 0;
      var ccs = doc.getElementsByTagName("COSTCENTER");
      for (var i = 0; i < ccs.length; i++) {
        var id = ccs[i].getAttribute("id"), n = ccs[i].getElementsByTagName("NAME")[0];
        html += "<tr><td><input type='radio' name='cc' value='" + id + "' /></td><td>" + (n ? n.textContent : id) + "</td>"
          + (ccs[i].getAttribute("hasChildren") == "yes" ? "<td><input type='button' value='&gt;' onclick='open_(\"" + id + "\")' /></td>" : "<td></td>") + "</tr>";
      }
      document.getElementById("ccs").innerHTML = html;
    };
    x.send();
  }
  function open_(id) { path.push(id); begin = 0; load(); }
  function back() { path.pop(); begin = 0; load(); }
  function page(d) { var b = begin + d; if (b >= 0 && b * pageSize < total) { begin = b; load(); } }
  function choose() {
    var c = document.getElementsByName("cc"), s = "";
    for (var i = 0; i < path.length; i++) s += "*" + path[i];
    for (var i = 0; i < c.length; i++) if (c[i].checked) s += "*" + c[i].value;
    document.getElementById("selectedCCs").value = s;
    return s != "";
  }
  load();
</script>
</body>
</html>
