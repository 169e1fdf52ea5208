<%@ WebService Language="C#" Class="PrintReleaseWebService.PrintRelease" %>
