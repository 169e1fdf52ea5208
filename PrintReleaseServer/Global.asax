<%@ Application Language="C#" Inherits="PrintReleaseServer.Global" %>
