<%@ Page Language="C#" Inherits="Client" EnableViewState="false" EnableSessionState="false" %>
