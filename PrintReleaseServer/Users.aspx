<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.Users" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Users</h2>
    <p><asp:CheckBox ID="cbShowHidden" runat="server" Text="Show hidden users" onclick="showHidden();" /></p>
    <ComponentArt:Grid ID="wgUsers" runat="server" PageSize="15" WebService="SupplyGridData.asmx" WebServiceSelectMethod="GetUsers"
        WebServiceCustomParameter="false" OnDeleteCommand="wgUsers_DeleteCommand" OnNeedRebind="wgUsers_NeedRebind"
        OnNeedDataSource="wgUsers_NeedDataSource" OnPageIndexChanged="wgUsers_PageIndexChanged" OnSortCommand="wgUsers_SortCommand">
        <ComponentArt:GridLevel runat="server" DataKeyField="UserID">
            <ComponentArt:GridColumn runat="server" DataField="UserName" HeadingText="User Name" />
            <ComponentArt:GridColumn runat="server" DataField="FullName" HeadingText="Full Name" />
            <ComponentArt:GridColumn runat="server" DataField="PIN" HeadingText="PIN" />
            <ComponentArt:GridColumn runat="server" DataField="CardSerialNumber" HeadingText="Card" />
            <ComponentArt:GridColumn runat="server" DataField="IsGroup" HeadingText="Group" />
            <ComponentArt:GridColumn runat="server" DataField="JobsPrinted" HeadingText="Jobs" />
            <ComponentArt:GridColumn runat="server" DataField="PagesPrinted" HeadingText="Pages" />
            <ComponentArt:GridColumn runat="server" DataField="CopyCount" HeadingText="Copies" />
            <ComponentArt:GridColumn runat="server" DataField="LastPrintDate" HeadingText="Last Print" />
            <ComponentArt:GridColumn runat="server" DataField="Hidden" HeadingText="Hidden" />
            <ComponentArt:GridColumn runat="server" DataField="UserID" HeadingText=" " DataCellClientTemplateId="EditDeleteTemplate" />
        </ComponentArt:GridLevel>
        <ComponentArt:GridLevel runat="server" DataKeyField="JobID">
            <ComponentArt:GridColumn runat="server" DataField="JobName" HeadingText="Job" DataCellClientTemplateId="JobHintTemplate" />
            <ComponentArt:GridColumn runat="server" DataField="Printer" HeadingText="Input Queue" DataCellClientTemplateId="PrinterHintTemplate" />
            <ComponentArt:GridColumn runat="server" DataField="DeviceName" HeadingText="Device" DataCellClientTemplateId="DeviceHintTemplate" />
            <ComponentArt:GridColumn runat="server" DataField="Pages" HeadingText="Pages" />
            <ComponentArt:GridColumn runat="server" DataField="ActionName" HeadingText="Action" />
            <ComponentArt:GridColumn runat="server" DataField="ActionDate" HeadingText="Date" />
        </ComponentArt:GridLevel>
        <ComponentArt:ClientTemplate ID="JobHintTemplate" runat="server"><span title="## DataItem.GetMember('Size').Value ## bytes from ## DataItem.GetMember('Machine').Value ##">## DataItem.GetMember('JobName').Value ##</span></ComponentArt:ClientTemplate>
        <ComponentArt:ClientTemplate ID="PrinterHintTemplate" runat="server"><span title="## DataItem.GetMember('Port').Value ##">## DataItem.GetMember('Printer').Value ##</span></ComponentArt:ClientTemplate>
        <ComponentArt:ClientTemplate ID="DeviceHintTemplate" runat="server"><span title="## DataItem.GetMember('DeviceMACAddress').Value ##">## DataItem.GetMember('DeviceName').Value ##</span></ComponentArt:ClientTemplate>
        <ComponentArt:ClientTemplate ID="EditDeleteTemplate" runat="server"><a href="javascript:editUser('## DataItem.GetMember('UserID').Value ##', '## DataItem.GetMember('UserName').Value ##', '## DataItem.GetMember('FullName').Value ##', '## DataItem.GetMember('PIN').Value ##', '## DataItem.GetMember('CardSerialNumber').Value ##', '## DataItem.GetMember('IsGroup').Value ##')">Edit</a> | <a href="javascript:hideUser('## DataItem.GetMember('UserID').Value ##', '## DataItem.GetMember('Hidden').Value ##')">Hide/Show</a> | <a href="javascript:deleteUser('## DataItem.GetMember('UserID').Value ##')">Delete</a></ComponentArt:ClientTemplate>
        <ComponentArt:ClientTemplate ID="PostFooterTemplate" runat="server" />
        <ComponentArt:ClientTemplate ID="UserWrappingHeader" runat="server">User</ComponentArt:ClientTemplate>
    </ComponentArt:Grid>
    <p><input type="button" id="Button2" runat="server" value="Add User" onclick="editUser('0', '', '', '', '', 'False');" />
        <input type="button" id="Button6" runat="server" value="Synchronise Domain" onclick="dlgUser.Close(); dlgOUs.Show();" /></p>
    <p>Import users (CSV with the headers UserName, FullName, PIN, SerialNumber)
        <asp:FileUpload ID="fiImport" runat="server" />
        <asp:CheckBox ID="cbAddNonExistantUsers" runat="server" Text="Add users that do not exist" />
        <asp:Button ID="btnImportUsers" runat="server" Text="Import" OnClick="btnImportUsers_Click" />
        <asp:Label ID="lblResults" runat="server" /></p>
    <ComponentArt:Dialog ID="dlgUser" runat="server">
        <h3><asp:Label ID="Label1" runat="server" Text="User" /></h3>
        <p>User name <asp:TextBox ID="tbUserName" runat="server" /></p>
        <p>Full name <asp:TextBox ID="tbFullName" runat="server" /></p>
        <p>PIN <asp:TextBox ID="tbPIN" runat="server" /></p>
        <p>Card serial number <asp:TextBox ID="tbCardSerialNumber" runat="server" /></p>
        <p><asp:CheckBox ID="cbIsGroup" runat="server" Text="Group" /></p>
        <input type="hidden" id="lblUserID" runat="server" />
        <p><input type="button" id="Button1" runat="server" value="Save" onclick="saveUser();" />
            <input type="button" id="Button5" runat="server" value="Cancel" onclick="dlgUser.Close();" /></p>
    </ComponentArt:Dialog>
    <ComponentArt:Dialog ID="dlgOUs" runat="server">
        <h3><asp:Label ID="Label2" runat="server" Text="Synchronise Domain" /></h3>
        <p><asp:RadioButton ID="rbDefaultUsersContainer" runat="server" GroupName="Container" Checked="true" Text="The whole domain" /></p>
        <p><asp:RadioButton ID="rbSpecificOU" runat="server" GroupName="Container" Text="This OU" /> <ComponentArt:ComboBox ID="cmbOUs" runat="server" /></p>
        <p><asp:Button ID="btnSyncDomain" runat="server" Text="Synchronise" OnClick="btnSyncDomain_Click" />
            <input type="button" id="Button4" runat="server" value="Cancel" onclick="dlgOUs.Close();" /></p>
    </ComponentArt:Dialog>
    <script type="text/javascript">
        function field(id) { return document.getElementById(id); }

        function showHidden() {
            wgUsers.set_webServiceCustomParameter(field('<%= cbShowHidden.ClientID %>').checked ? 'true' : 'false');
            wgUsers.webServiceSelect();
        }

        function editUser(id, userName, fullName, pin, card, isGroup) {
            dlgOUs.Close();
            field('<%= tbUserName.ClientID %>').value = userName;
            field('<%= tbFullName.ClientID %>').value = fullName;
            field('<%= tbPIN.ClientID %>').value = pin;
            field('<%= tbCardSerialNumber.ClientID %>').value = card;
            field('<%= cbIsGroup.ClientID %>').checked = /^true$/i.test(isGroup);
            field('<%= lblUserID.ClientID %>').value = id;
            dlgUser.Show();
        }

        function saveUser() {
            PageMethods.SaveUser(field('<%= tbUserName.ClientID %>').value,
                field('<%= tbFullName.ClientID %>').value,
                field('<%= tbPIN.ClientID %>').value,
                field('<%= tbCardSerialNumber.ClientID %>').value,
                field('<%= cbIsGroup.ClientID %>').checked,
                parseInt(field('<%= lblUserID.ClientID %>').value, 10),
                function () { dlgUser.Close(); wgUsers.webServiceSelect(); });
        }

        // HideUser is given the user's present state and stores the other one
        function hideUser(id, hidden) {
            PageMethods.HideUser(parseInt(id, 10), /^true$/i.test(hidden), function () { wgUsers.webServiceSelect(); });
        }

        function deleteUser(id) {
            if (confirm('Delete this user and their jobs?')) {
                PageMethods.DeleteUser(parseInt(id, 10), function () { wgUsers.webServiceSelect(); });
            }
        }

        // after a postback the rows shown follow the posted check box, and so do the service's
        wgUsers.set_webServiceCustomParameter(field('<%= cbShowHidden.ClientID %>').checked ? 'true' : 'false');
    </script>
</asp:Content>
