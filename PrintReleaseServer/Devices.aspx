<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.Devices" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Devices</h2>
    <ComponentArt:Grid ID="wgDevices" runat="server" PageSize="15"
        OnDeleteCommand="wgDevices_DeleteCommand" OnNeedRebind="wgDevices_NeedRebind"
        OnNeedDataSource="wgDevices_NeedDataSource" OnPageIndexChanged="wgDevices_PageIndexChanged">
        <ComponentArt:GridLevel runat="server" DataKeyField="DeviceID">
            <ComponentArt:GridColumn runat="server" DataField="Name" HeadingText="Name" />
            <ComponentArt:GridColumn runat="server" DataField="IPAddress" HeadingText="IP Address" />
            <ComponentArt:GridColumn runat="server" DataField="MACAddress" HeadingText="MAC Address" />
            <ComponentArt:GridColumn runat="server" DataField="InputQueue" HeadingText="Input Queue" />
            <ComponentArt:GridColumn runat="server" DataField="Description" HeadingText="Card Reader" />
            <ComponentArt:GridColumn runat="server" DataField="Licensed" HeadingText="Licensed" />
            <ComponentArt:GridColumn runat="server" DataField="AllowPinEntry" HeadingText="PIN Entry" />
            <ComponentArt:GridColumn runat="server" DataField="ReleaseALL" HeadingText="Release All" />
            <ComponentArt:GridColumn runat="server" DataField="DeviceLock" HeadingText="Device Lock" />
            <ComponentArt:GridColumn runat="server" DataField="Comments" HeadingText="Comments" />
            <ComponentArt:GridColumn runat="server" DataField="DeviceID" HeadingText=" " DataCellClientTemplateId="EditDeleteTemplate" />
        </ComponentArt:GridLevel>
        <ComponentArt:ClientTemplate ID="EditDeleteTemplate" runat="server"><a href="javascript:editDevice('## DataItem.GetMember('DeviceID').Value ##', '## DataItem.GetMember('Name').Value ##', '## DataItem.GetMember('InputQueueID').Value ##', '## DataItem.GetMember('IPAddress').Value ##', '## DataItem.GetMember('MACAddress').Value ##', '## DataItem.GetMember('EmbeddedPlatform').Value ##', '## DataItem.GetMember('ServerIPAddress').Value ##', '## DataItem.GetMember('CardReaderID').Value ##', '## DataItem.GetMember('AllowPinEntry').Value ##', '## DataItem.GetMember('ReleaseALL').Value ##', '## DataItem.GetMember('DeviceLock').Value ##', '## DataItem.GetMember('Licensed').Value ##', '## DataItem.GetMember('Comments').Value ##')">Edit</a> | <a href="javascript:deleteDevice('## DataItem.ClientId ##')">Delete</a></ComponentArt:ClientTemplate>
    </ComponentArt:Grid>
    <p><input type="button" id="btnParam" runat="server" value="Add Device" onclick="editDevice('0', '', '0', '', '', '0', '', '0', 'False', 'False', 'False', 'False', '');" /></p>
    <ComponentArt:Dialog ID="dlgDevice" runat="server">
        <h3><asp:Label ID="Label1" runat="server" Text="Device" /></h3>
        <p>Name <asp:TextBox ID="tbName" runat="server" /></p>
        <p>Input queue <asp:DropDownList ID="cmbInputQueue" runat="server" /></p>
        <p>IP address <asp:TextBox ID="tbIPAddress" runat="server" />
            <input type="button" id="Button2" runat="server" value="Check Device" onclick="checkDevice();" /></p>
        <p>Platform <asp:DropDownList ID="cmbEmbeddedPlatform" runat="server" />
            <input type="button" id="btnDiscover" runat="server" value="Discover" onclick="discoverDevice();" /></p>
        <p id="serverRow">Server IP address <asp:TextBox ID="tbServerIPAddress" runat="server" /></p>
        <p>MAC address <asp:TextBox ID="tbMACAddress" runat="server" /> <span id="deviceDescription"></span></p>
        <p>Card reader <asp:DropDownList ID="cmbCardReader" runat="server" /></p>
        <p><asp:CheckBox ID="cbAllowPINEntry" runat="server" Text="Allow PIN entry" />
            <asp:CheckBox ID="cbReleaseAll" runat="server" Text="Release all jobs" />
            <asp:CheckBox ID="cbDeviceLock" runat="server" Text="Device lock" />
            <input type="checkbox" id="cbLicensed" runat="server" /> Licensed</p>
        <p>Comments <asp:TextBox ID="tbComments" runat="server" /></p>
        <input type="hidden" id="lblDeviceID" runat="server" />
        <p><input type="button" id="Button1" runat="server" value="Save" onclick="saveDevice();" />
            <input type="button" id="Button5" runat="server" value="Cancel" onclick="dlgDevice.Close();" /></p>
    </ComponentArt:Dialog>
    <script type="text/javascript">
        function field(id) { return document.getElementById(id); }

        // a device licensed when its edit began keeps its licence; licensing another needs a free one
        var wasLicensed = false;

        function editDevice(id, name, queueID, ip, mac, platform, serverIp, readerID, pin, releaseAll, deviceLock, licensed, comments) {
            field('<%= tbName.ClientID %>').value = name;
            field('<%= cmbInputQueue.ClientID %>').value = queueID || '0';
            field('<%= tbIPAddress.ClientID %>').value = ip;
            field('<%= tbMACAddress.ClientID %>').value = mac;
            field('<%= cmbEmbeddedPlatform.ClientID %>').value = platform;
            field('<%= tbServerIPAddress.ClientID %>').value = serverIp;
            field('<%= cmbCardReader.ClientID %>').value = readerID || '0';
            field('<%= cbAllowPINEntry.ClientID %>').checked = pin == 'True';
            field('<%= cbReleaseAll.ClientID %>').checked = releaseAll == 'True';
            field('<%= cbDeviceLock.ClientID %>').checked = deviceLock == 'True';
            field('<%= cbLicensed.ClientID %>').checked = wasLicensed = licensed == 'True';
            field('<%= tbComments.ClientID %>').value = comments;
            field('<%= lblDeviceID.ClientID %>').value = id;
            field('deviceDescription').textContent = '';
            OnSelectedIndexChange();
            dlgDevice.Show();
        }

        // the server address is asked for the platforms whose device app runs on the server
        function OnSelectedIndexChange() {
            var platform = field('<%= cmbEmbeddedPlatform.ClientID %>').value;
            field('serverRow').style.display = platform == '0' || platform == '1' || platform == '3' ? 'none' : '';
            field('<%= btnDiscover.ClientID %>').style.display = platform == '0' ? 'none' : '';
            return true;
        }

        function checkDevice() {
            PageMethods.CheckDeviceOK(field('<%= tbIPAddress.ClientID %>').value, function (reply) {
                if (reply == '') {
                    alert('The device does not answer');
                    return;
                }
                var parts = reply.split('@@');
                field('<%= tbMACAddress.ClientID %>').value = parts[0];
                field('deviceDescription').textContent = parts[1];
            });
        }

        function discoverDevice() {
            PageMethods.DiscoverDevice(field('<%= tbIPAddress.ClientID %>').value, field('<%= tbServerIPAddress.ClientID %>').value,
                parseInt(field('<%= cmbEmbeddedPlatform.ClientID %>').value, 10), function () { alert('Discover sent'); });
        }

        function saveDevice() {
            if (!field('<%= cbLicensed.ClientID %>').checked || wasLicensed) {
                sendDevice();
                return;
            }
            PageMethods.CheckLicenseCount(function (room) {
                if (room) {
                    sendDevice();
                } else {
                    alert('All licences are in use: the device cannot be licensed');
                }
            });
        }

        function sendDevice() {
            PageMethods.SaveDevice(field('<%= tbName.ClientID %>').value,
                parseInt(field('<%= cmbInputQueue.ClientID %>').value || '0', 10),
                field('<%= tbIPAddress.ClientID %>').value,
                field('<%= tbMACAddress.ClientID %>').value,
                field('<%= cbAllowPINEntry.ClientID %>').checked,
                field('<%= cbReleaseAll.ClientID %>').checked,
                field('<%= cbDeviceLock.ClientID %>').checked,
                field('<%= cbLicensed.ClientID %>').checked,
                parseInt(field('<%= cmbCardReader.ClientID %>').value, 10),
                field('<%= tbComments.ClientID %>').value,
                parseInt(field('<%= cmbEmbeddedPlatform.ClientID %>').value, 10),
                field('<%= tbServerIPAddress.ClientID %>').value,
                parseInt(field('<%= lblDeviceID.ClientID %>').value, 10),
                function () { window.location.href = 'Devices.aspx'; });
        }

        function deleteDevice(id) {
            dlgDevice.Close();
            if (confirm('Delete this device?')) {
                wgDevices.deleteItem(id);
            }
        }
    </script>
</asp:Content>
