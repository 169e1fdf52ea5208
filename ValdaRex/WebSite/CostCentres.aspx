<%@ Page Language="C#" Inherits="ValdaRex.CostCentres" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cost centres</title><link id="stylesheet" runat="server" rel="stylesheet" type="text/css" /></head>
<body>
<form id="CostCentresForm" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
  <input type="hidden" id="action" runat="server" />
  <input type="hidden" id="selectedCCs" name="selectedCCs" value="" />
  <p>Search <input type="text" id="txtSearch" runat="server" /> <input type="button" value="Search" onclick="begin = 0; load()" /></p>
  <table id="costCentres"></table>
  <input type="button" value="&#9650;" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="if (begin > 0) { begin--; load(); }" />
  <input type="button" value="&#9660;" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="begin++; load()" />
  <input type="submit" value="OK" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="return choose()" />
</form>
<script type="text/javascript">
  var pageSize = <%= pageSize %>, begin = 0, parent = "";
  // the cost centres come from the server through AjaxHandler, one page at a time
  function load() {
    var x = new XMLHttpRequest();
    x.open("GET", "AjaxHandler.aspx?Action=CostCentres&BeginPage=" + begin + "&MaxElements=" + pageSize + "&ParentID=" + encodeURIComponent(parent)
      + "&Search=" + encodeURIComponent(document.getElementById("txtSearch").value) + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml"), list = doc.getElementsByTagName("COSTCENTER"), html = "";
      for (var i = 0; i < list.length; i++)
        html += "<tr><td><input type='radio' name='cc' value='" + list[i].getAttribute("id") + "' /></td><td>" + list[i].getAttribute("name") + "</td></tr>";
      document.getElementById("costCentres").innerHTML = html;
    };
    x.send();
  }
  function choose() {
    var c = document.getElementsByName("cc");
    for (var i = 0; i < c.length; i++) if (c[i].checked) {
      PageMethods.Authenticate(c[i].value, "<%= IPAddress %>", function (r) { location.href = r == "PrintList" ? "PrintReleaseScreen.aspx" : "ErrorScreen.aspx"; });
      return false;
    }
    document.getElementById("action").value = "Login";
    return true;
  }
  load();
</script>
</body>
</html>
