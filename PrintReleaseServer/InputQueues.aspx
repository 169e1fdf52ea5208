<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.InputQueues" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>Input Queues</h2>
    <ComponentArt:Grid ID="wgInputQueues" runat="server" PageSize="15"
        OnDeleteCommand="wgInputQueues_DeleteCommand" OnNeedRebind="wgInputQueues_NeedRebind"
        OnNeedDataSource="wgInputQueues_NeedDataSource" OnPageIndexChanged="wgInputQueues_PageIndexChanged">
        <ComponentArt:GridLevel runat="server" DataKeyField="InputQueueID">
            <ComponentArt:GridColumn runat="server" DataField="InputQueue" HeadingText="Input Queue" />
            <ComponentArt:GridColumn runat="server" DataField="DeleteAtTime" HeadingText="Delete At Time" />
            <ComponentArt:GridColumn runat="server" DataField="DeleteAtTimeValue" HeadingText="Time" />
            <ComponentArt:GridColumn runat="server" DataField="DeleteAfterPeriod" HeadingText="Delete After Period" />
            <ComponentArt:GridColumn runat="server" DataField="DeleteAfterPeriodValue" HeadingText="Hours" />
            <ComponentArt:GridColumn runat="server" DataField="NextRunAtTime" HeadingText="Next Run" />
            <ComponentArt:GridColumn runat="server" DataField="Comments" HeadingText="Comments" />
            <ComponentArt:GridColumn runat="server" DataField="InputQueueID" HeadingText=" " DataCellClientTemplateId="EditDeleteTemplate" />
        </ComponentArt:GridLevel>
        <ComponentArt:ClientTemplate ID="EditDeleteTemplate" runat="server"><a href="javascript:editInputQueue('## DataItem.GetMember('InputQueueID').Value ##', '## DataItem.GetMember('InputQueue').Value ##', '## DataItem.GetMember('DeleteAtTime').Value ##', '## DataItem.GetMember('DeleteAtTimeValue').Value ##', '## DataItem.GetMember('DeleteAfterPeriod').Value ##', '## DataItem.GetMember('DeleteAfterPeriodValue').Value ##', '## DataItem.GetMember('Comments').Value ##')">Edit</a> | <a href="javascript:deleteInputQueue('## DataItem.ClientId ##')">Delete</a></ComponentArt:ClientTemplate>
    </ComponentArt:Grid>
    <p><input type="button" id="btnParam" runat="server" value="Add Input Queue" onclick="editInputQueue('0', '', 'False', '', 'False', '', '');" /></p>
    <ComponentArt:Dialog ID="dlgInputQueue" runat="server">
        <h3><asp:Label ID="Label1" runat="server" Text="Input Queue" /></h3>
        <p>Queue <asp:DropDownList ID="cmbInputQueue" runat="server" /></p>
        <p><asp:CheckBox ID="cbDeleteAtTime" runat="server" Text="Delete held jobs at (HH:MM)" />
            <asp:TextBox ID="tbDeleteAtTimeValue" runat="server" />
            <ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender1" runat="server" TargetControlID="tbDeleteAtTimeValue" Mask="99:99" MaskType="Time" />
            <ajaxToolkit:MaskedEditValidator ID="MaskedEditValidator1" runat="server" ControlExtender="MaskedEditExtender1" ControlToValidate="tbDeleteAtTimeValue" InvalidValueMessage="Enter a time as HH:MM" /></p>
        <p><asp:CheckBox ID="cbDeleteAfterPeriod" runat="server" Text="Delete held jobs after (hours)" />
            <asp:TextBox ID="tbDeleteAfterPeriodValue" runat="server" />
            <ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender2" runat="server" TargetControlID="tbDeleteAfterPeriodValue" Mask="999" MaskType="Number" />
            <ajaxToolkit:MaskedEditValidator ID="MaskedEditValidator2" runat="server" ControlExtender="MaskedEditExtender2" ControlToValidate="tbDeleteAfterPeriodValue" InvalidValueMessage="Enter a number of hours" /></p>
        <p>Comments <asp:TextBox ID="tbComments" runat="server" /></p>
        <input type="hidden" id="lblInputQueueID" runat="server" />
        <p><input type="button" id="Button1" runat="server" value="Save" onclick="saveInputQueue();" />
            <input type="button" id="Button5" runat="server" value="Cancel" onclick="closeInputQueue();" /></p>
    </ComponentArt:Dialog>
    <script type="text/javascript">
        function field(id) { return document.getElementById(id); }

        // a queue no longer installed is offered while its row is edited, so the edit keeps it;
        // it is taken out again before a postback, which would not validate it
        var addedQueue = null;

        function editInputQueue(id, queue, deleteAtTime, deleteAtTimeValue, deleteAfterPeriod, deleteAfterPeriodValue, comments) {
            var list = field('<%= cmbInputQueue.ClientID %>');
            closeInputQueue();
            if (queue != '' && !Array.prototype.some.call(list.options, function (o) { return o.value == queue; })) {
                addedQueue = new Option(queue, queue);
                list.options.add(addedQueue);
            }
            list.value = queue;
            field('<%= cbDeleteAtTime.ClientID %>').checked = deleteAtTime == 'True';
            field('<%= tbDeleteAtTimeValue.ClientID %>').value = deleteAtTimeValue;
            field('<%= cbDeleteAfterPeriod.ClientID %>').checked = deleteAfterPeriod == 'True';
            field('<%= tbDeleteAfterPeriodValue.ClientID %>').value = deleteAfterPeriodValue;
            field('<%= tbComments.ClientID %>').value = comments;
            field('<%= lblInputQueueID.ClientID %>').value = id;
            dlgInputQueue.Show();
        }

        function saveInputQueue() {
            PageMethods.SaveInputQueue(field('<%= cmbInputQueue.ClientID %>').value,
                field('<%= cbDeleteAtTime.ClientID %>').checked,
                field('<%= cbDeleteAfterPeriod.ClientID %>').checked,
                field('<%= tbDeleteAtTimeValue.ClientID %>').value,
                field('<%= tbDeleteAfterPeriodValue.ClientID %>').value,
                field('<%= tbComments.ClientID %>').value,
                parseInt(field('<%= lblInputQueueID.ClientID %>').value, 10),
                function () { window.location.href = 'InputQueues.aspx'; });
        }

        function closeInputQueue() {
            if (addedQueue != null) {
                field('<%= cmbInputQueue.ClientID %>').removeChild(addedQueue);
                addedQueue = null;
            }
            dlgInputQueue.Close();
        }

        function deleteInputQueue(id) {
            closeInputQueue();
            if (confirm('Delete this input queue?')) {
                wgInputQueues.deleteItem(id);
            }
        }
    </script>
</asp:Content>
