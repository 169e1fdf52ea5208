<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.Listener" %>
