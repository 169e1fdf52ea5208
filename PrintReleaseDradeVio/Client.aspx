<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrintRelease_DradeVio.Client" %>
<form id="form1" runat="server"></form>
