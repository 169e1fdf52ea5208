<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.CardReaders" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Card Readers</h2>
    <ComponentArt:Grid ID="wgCardReaders" runat="server" PageSize="15"
        OnDeleteCommand="wgCardReaders_DeleteCommand" OnNeedRebind="wgCardReaders_NeedRebind"
        OnNeedDataSource="wgCardReaders_NeedDataSource" OnPageIndexChanged="wgCardReaders_PageIndexChanged">
        <ComponentArt:GridLevel runat="server" DataKeyField="CardReaderID">
            <ComponentArt:GridColumn runat="server" DataField="Description" HeadingText="Description" />
            <ComponentArt:GridColumn runat="server" DataField="IPAddress" HeadingText="IP Address" />
            <ComponentArt:GridColumn runat="server" DataField="MACAddress" HeadingText="MAC Address" />
            <ComponentArt:GridColumn runat="server" DataField="Name" HeadingText="Device" />
            <ComponentArt:GridColumn runat="server" DataField="CardReaderID" HeadingText=" " DataCellClientTemplateId="EditDeleteTemplate" />
        </ComponentArt:GridLevel>
        <ComponentArt:ClientTemplate ID="EditDeleteTemplate" runat="server"><a href="javascript:editCardReader('## DataItem.GetMember('CardReaderID').Value ##', '## DataItem.GetMember('Description').Value ##', '## DataItem.GetMember('IPAddress').Value ##', '## DataItem.GetMember('MACAddress').Value ##', '## DataItem.GetMember('DeviceID').Value ##')">Edit</a> | <a href="javascript:deleteCardReader('## DataItem.ClientId ##')">Delete</a></ComponentArt:ClientTemplate>
    </ComponentArt:Grid>
    <p><input type="button" id="btnParam" runat="server" value="Add Card Reader" onclick="editCardReader('0', '', '', '', '0');" /></p>
    <ComponentArt:Dialog ID="dlgCardReader" runat="server">
        <h3><asp:Label ID="Label1" runat="server" Text="Card Reader" /></h3>
        <p>Description <asp:TextBox ID="tbDescription" runat="server" /></p>
        <p>IP address <asp:TextBox ID="tbIPAddress" runat="server" />
            <input type="button" id="Button2" runat="server" value="Check Card Reader" onclick="checkCardReader();" /></p>
        <p>MAC address <asp:TextBox ID="tbMACAddress" runat="server" /> <span id="firmware"></span></p>
        <p>Device <asp:DropDownList ID="cmbDevices" runat="server" /></p>
        <input type="hidden" id="lblCardReaderID" runat="server" />
        <input type="hidden" id="lblDeviceID" runat="server" />
        <p><input type="button" id="Button1" runat="server" value="Save" onclick="saveCardReader();" />
            <input type="button" id="Button5" runat="server" value="Cancel" onclick="dlgCardReader.Close();" /></p>
    </ComponentArt:Dialog>
    <script type="text/javascript">
        function field(id) { return document.getElementById(id); }

        function editCardReader(id, description, ip, mac, deviceID) {
            field('<%= tbDescription.ClientID %>').value = description;
            field('<%= tbIPAddress.ClientID %>').value = ip;
            field('<%= tbMACAddress.ClientID %>').value = mac;
            field('<%= cmbDevices.ClientID %>').value = deviceID || '0';
            field('<%= lblCardReaderID.ClientID %>').value = id;
            field('<%= lblDeviceID.ClientID %>').value = deviceID || '0';
            field('firmware').textContent = '';
            dlgCardReader.Show();
        }

        // the reply is "MAC@@firmware"; the firmware text comes padded with NULs
        function checkCardReader() {
            PageMethods.CheckCardReaderOK(field('<%= tbIPAddress.ClientID %>').value, function (reply) {
                if (reply == '') {
                    alert('The card reader does not answer');
                    return;
                }
                var parts = reply.split('@@');
                field('<%= tbMACAddress.ClientID %>').value = parts[0];
                field('firmware').textContent = 'Firmware ' + parts[1].replace(/\0+$/, '');
            });
        }

        function saveCardReader() {
            PageMethods.SaveCardReader(field('<%= tbDescription.ClientID %>').value,
                field('<%= tbIPAddress.ClientID %>').value,
                field('<%= tbMACAddress.ClientID %>').value,
                parseInt(field('<%= lblDeviceID.ClientID %>').value, 10),
                parseInt(field('<%= cmbDevices.ClientID %>').value, 10),
                parseInt(field('<%= lblCardReaderID.ClientID %>').value, 10),
                function () { window.location.href = 'CardReaders.aspx'; });
        }

        function deleteCardReader(id) {
            dlgCardReader.Close();
            if (confirm('Delete this card reader?')) {
                wgCardReaders.deleteItem(id);
            }
        }
    </script>
</asp:Content>
