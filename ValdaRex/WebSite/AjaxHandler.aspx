<%@ Page Language="C#" Inherits="ValdaRex.AjaxHandler" EnableViewState="false" %>
