<%@ Page Language="C#" Inherits="Install_SaveFile" %>
