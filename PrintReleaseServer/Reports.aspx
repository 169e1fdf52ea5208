<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.Reports" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Reports</h2>
    <p>Report <ComponentArt:ComboBox ID="cmbReports" runat="server" />
        <ComponentArt:ClientTemplate ID="smsTemplate" runat="server" /></p>
    <p>From <asp:TextBox ID="tbStartDate" runat="server" />
        <asp:ImageButton ID="ImageButton1" runat="server" ImageUrl="Branding/Default/images/calendar.gif" OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender2" runat="server" TargetControlID="tbStartDate" PopupButtonID="ImageButton1" Format="yyyy-MM-dd" />
        to <asp:TextBox ID="tbEndDate" runat="server" />
        <asp:ImageButton ID="ImageButton2" runat="server" ImageUrl="Branding/Default/images/calendar.gif" OnClientClick="return false;" />
        <ajaxToolkit:CalendarExtender ID="CalendarExtender1" runat="server" TargetControlID="tbEndDate" PopupButtonID="ImageButton2" Format="yyyy-MM-dd" /></p>
    <p>User <ComponentArt:ComboBox ID="cmbUserName" runat="server" DropDownPageSize="10" OnDataRequested="cmbUserName_DataRequested" /></p>
    <p>Input queue <ComponentArt:ComboBox ID="cmbInputQueue" runat="server" /></p>
    <p>Device <ComponentArt:ComboBox ID="cmbDevice" runat="server" /></p>
    <p><asp:Button ID="btnPreviewReport" runat="server" Text="Preview" OnClick="btnPreviewReport_OnClick" />
        <asp:Button ID="btnClearFilters" runat="server" Text="Clear Filters" OnClick="btnClearFilters_Click" /></p>
    <FastReport:WebReport ID="WebReport1" runat="server" OnStartReport="WebReport1_StartReport" />
</asp:Content>
