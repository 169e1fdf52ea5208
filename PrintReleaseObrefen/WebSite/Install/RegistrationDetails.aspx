<%@ Page Language="C#" Inherits="Install_RegistrationDetails" %>
<!DOCTYPE html>
<html>
<head><title>Obrefen registration</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<table>
  <tr><td>Registration</td><td><asp:TextBox ID="RegNameBox" runat="server" /></td></tr>
  <tr><td></td><td><asp:CheckBox ID="IsNativeCheckBox" runat="server" Text="Native" />
    <asp:CheckBox ID="RegEnabledBox" runat="server" Text="Enabled" Checked="true" /></td></tr>
  <tr><td>Service Url</td><td><asp:TextBox ID="RegUrlBox" runat="server" /></td></tr>
  <tr><td>Description Url</td><td><asp:TextBox ID="DescUrlBox" runat="server" /></td></tr>
  <tr><td>Description</td><td><asp:TextBox ID="AdminDescBox" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Vendor</td><td><asp:TextBox ID="VendorBox" runat="server" /></td></tr>
  <tr><td>Small icon Url</td><td><asp:TextBox ID="SmIconUrlBox" runat="server" /></td></tr>
  <tr><td>Large icon Url</td><td><asp:TextBox ID="LgIconUrlBox" runat="server" /></td></tr>
  <tr><td>Tools icon Url</td><td><asp:TextBox ID="ToolsIconUrlBox" runat="server" /></td></tr>
</table>
<fieldset id="SvcProvidesGrp" runat="server"><legend>Provides</legend>
  <asp:Panel ID="checkboxPanel" runat="server">
    <asp:CheckBox ID="ProvidesSvcBox" runat="server" Text="Service" /> <asp:CheckBox ID="ProvideSvcOptionalBox" runat="server" Text="optional" /><br />
    <asp:CheckBox ID="ProvidesAcctBox" runat="server" Text="Accounting" /> <asp:CheckBox ID="ProvidesAcctOptionalBox" runat="server" Text="optional" /><br />
    <asp:CheckBox ID="ProvidesAuthentBox" runat="server" Text="Authentication" /> <asp:CheckBox ID="ProvidesAuthentOptionalBox" runat="server" Text="optional" /><br />
    <asp:CheckBox ID="ProvidesAuthizBox" runat="server" Text="Authorization" /> <asp:CheckBox ID="ProvidesAuthizOptionalBox" runat="server" Text="optional" />
  </asp:Panel>
</fieldset>
<div id="fileLoadDIV" runat="server">
  <asp:FileUpload ID="fileUpload" runat="server" />
  <asp:Button ID="btnLoadXML" runat="server" Text="Load from XML" OnClick="btnLoadXML_Click" />
</div>
<asp:Button ID="ActionButton" runat="server" Text="OK" OnClick="ActionButton_Click" />
<asp:Button ID="btnLoadSave" runat="server" Text="Save as XML" OnClick="btnLoadSave_Click" />
<asp:Button ID="CancelBtn" runat="server" Text="Cancel" OnClick="CancelBtn_Click" />
</form>
</body>
</html>
