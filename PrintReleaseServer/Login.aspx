<%@ Page Language="C#" MasterPageFile="~/Main.Master" Inherits="PrintReleaseServer.Login" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="Login">
        <asp:Label ID="lblError" runat="server" CssClass="Error" />
        <p><label for="<%= tb7676.ClientID %>">User name</label> <asp:TextBox ID="tb7676" runat="server" /></p>
        <p><label for="<%= tb8877.ClientID %>">Password</label> <asp:TextBox ID="tb8877" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="Button1" runat="server" Text="Login" OnClick="Button1_Click" /></p>
    </div>
</asp:Content>
