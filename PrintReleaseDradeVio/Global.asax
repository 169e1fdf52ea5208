<%@ Application Language="C#" Inherits="PrintRelease_DradeVio.Global" %>
