<%@ Page Language="C#" Inherits="ASP.AjaxHandler" EnableViewState="false" %>
