<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.General" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2><asp:Label ID="lblGeneralGroupName" runat="server" Text="General Settings" /></h2>
    <table class="Settings">
        <tr><td>Domain</td><td><asp:Label ID="lblDomainName" runat="server" /></td></tr>
        <tr><td>Computer</td><td><asp:Label ID="lblComputerName" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="cbDeleteAtTime" runat="server" Text="Delete held jobs at (HH:MM)" /></td>
            <td><asp:TextBox ID="tbDeleteTime" runat="server" />
                <ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender1" runat="server" TargetControlID="tbDeleteTime" Mask="99:99" MaskType="Time" />
                <ajaxToolkit:MaskedEditValidator ID="MaskedEditValidator1" runat="server" ControlExtender="MaskedEditExtender1" ControlToValidate="tbDeleteTime" InvalidValueMessage="Enter a time as HH:MM" /></td></tr>
        <tr><td><asp:CheckBox ID="cbDeleteAfterPeriod" runat="server" Text="Delete held jobs after (hours)" /></td>
            <td><asp:TextBox ID="tbHours" runat="server" />
                <ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender2" runat="server" TargetControlID="tbHours" Mask="999" MaskType="Number" />
                <ajaxToolkit:MaskedEditValidator ID="MaskedEditValidator2" runat="server" ControlExtender="MaskedEditExtender2" ControlToValidate="tbHours" InvalidValueMessage="Enter a number of hours" /></td></tr>
        <tr><td colspan="2"><asp:CheckBox ID="cbAllowPINEntry" runat="server" Text="Allow PIN entry" /></td></tr>
        <tr><td colspan="2"><asp:CheckBox ID="cbReleaseAllJobs" runat="server" Text="Release all jobs on card swipe" /></td></tr>
        <tr><td colspan="2"><asp:CheckBox ID="cbLogAllPrinting" runat="server" Text="Log all printing" /></td></tr>
        <tr><td>Licensed devices</td><td><asp:Label ID="lblNumberofLicenses" runat="server" /></td></tr>
        <tr><td>Devices in use</td><td><asp:Label ID="lblNumberofUsedLicenses" runat="server" /></td></tr>
        <tr><td>Authorisation codes</td><td><asp:TextBox ID="tbAuthCodes" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /></td></tr>
    </table>
    <p><asp:Button ID="btnSaveGeneral" runat="server" Text="Save" OnClick="btnSaveGeneral_Click" />
        <input type="button" value="Activate a serial number" onclick="dlgActivateSerial.Show();" /></p>
    <ComponentArt:Dialog ID="dlgActivateSerial" runat="server" Title="Activate a serial number">
        <p>Serial number <asp:TextBox ID="tbSerialNumber" runat="server" /></p>
        <p><asp:Label ID="lblResult" runat="server" CssClass="Error" /></p>
        <p><asp:Button ID="btnValidate" runat="server" Text="Activate" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" /></p>
    </ComponentArt:Dialog>
    <script type="text/javascript">
        // S: send the serial number to ActivateSerialNumber; C: close the dialog.
        // A reply "@code" is the new AuthCode, any other the reason it was refused.
        function toggleSerialNumber(action) {
            var result = document.getElementById('<%= lblResult.ClientID %>');
            if (action == 'C') {
                result.textContent = '';
                dlgActivateSerial.Close();
                return;
            }
            PageMethods.ActivateSerialNumber(document.getElementById('<%= tbSerialNumber.ClientID %>').value, function (reply) {
                if (reply.charAt(0) == '@') {
                    document.getElementById('<%= tbAuthCodes.ClientID %>').value += reply.substring(1) + '\r\n';
                    result.textContent = 'Activated';
                } else {
                    result.textContent = reply;
                }
            });
        }
    </script>
</asp:Content>
