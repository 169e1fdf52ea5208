<%@ Application Language="C#" Inherits="RenreRia.Global" %>
