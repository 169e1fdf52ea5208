<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.CostCentres" %>
<!DOCTYPE html>
<html>
<head><title>Cost centres</title><link rel="stylesheet" href="MidPageStyle.css" /></head>
<body>
<form id="CostCentresForm" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
  <input type="hidden" id="action" runat="server" />
  <input type="hidden" id="selectedCCs" name="selectedCCs" />
  <p>Search <input type="text" id="txtSearch" runat="server" /> <input type="button" value="Find" onclick="show('', 0)" /></p>
  <table id="centres"></table>
  <p><input type="button" value="Login" style="height:<%= btnHeight %>;width:<%= btnWidth %>" onclick="send()" /></p>
</form>
<script type="text/javascript">
  var ip = "<%= IPAddress %>", pageSize = <%= pageSize %>;
  var query = "&UserID=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(userId ?? "") %>") + "&DeviceID=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(deviceId ?? "") %>")
    + "&WebService=" + encodeURIComponent("<%= HttpUtility.JavaScriptStringEncode(webService ?? "") %>");
  // one page of the cost centres under parent, from the server through AjaxHandler
  function show(parent, p) {
    var x = new XMLHttpRequest();
    x.open("GET", "AjaxHandler.aspx?Action=CostCentres&BeginPage=" + p + "&MaxElements=" + pageSize + query + "&ParentID=" + encodeURIComponent(parent)
      + "&Search=" + encodeURIComponent(document.getElementById("txtSearch").value) + "&r=" + Math.random(), true);
    x.onload = function () {
      var doc = new DOMParser().parseFromString(x.responseText, "text/xml"), centres = doc.getElementsByTagName("COSTCENTER"), html = "";
      for (var i = 0; i < centres.length; i++) {
        var id = centres[i].getAttribute("id");
        html += "<tr><td><input type='button' value='" + (centres[i].getAttribute("name") || id) + "' onclick=\"choose('" + id + "')\" /></td></tr>";
      }
      document.getElementById("centres").innerHTML = html;
    };
    x.send();
  }
  function choose(id) {
    PageMethods.Authenticate(id, ip, function (result) { location.href = result == "PrintList" ? "PrintReleaseScreen.aspx" : "ErrorScreen.aspx"; });
  }
  function send() {
    document.getElementById("action").value = "Login";
    document.getElementById("CostCentresForm").submit();
  }
  show("", 0);
</script>
</body>
</html>
