<%@ Application Language="C#" Inherits="ValdaRex.Global" %>
