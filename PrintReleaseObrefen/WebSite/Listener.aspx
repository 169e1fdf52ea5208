<%@ Page Language="C#" Inherits="ASP.Listener" EnableViewState="false" %>
