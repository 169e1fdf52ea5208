<%@ Application Language="C#" Inherits="PrintRelease.Global" %>
