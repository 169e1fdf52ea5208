<%@ WebService Language="C#" Class="PrintReleaseServer.SupplyGridData" %>
