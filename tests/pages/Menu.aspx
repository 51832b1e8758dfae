<%@ Page Language="C#" %>
<%@ Register TagPrefix="q" Namespace="qualania" Assembly="AMenu" %>
<script runat="server">
    void Item_Click(object sender, CommandEventArgs e)
    {
        Clicked.Text = ((Control)sender).ID + ":" + e.CommandName + ":" + e.CommandArgument;
    }
</script>
<html><body><form id="Form" runat="server">
<q:AMenu ID="Menu" runat="server" Width="200px" Margin="3px" Indent="10px" FontSize="13px" ArrowImage="~/arrow.gif"
    ForeColor="#112233" BackColor="#445566" ForeHover="#778890" BackHover="#aabbcc">
    <q:MenuLink ID="File" runat="server" Text="File" ToolTip="File menu" IconImage="~/file.gif">
        <q:AMenuSub runat="server" Width="150px">
            <q:MenuLink ID="Open" runat="server" Text="Open" CommandName="Open" CommandArgument="doc" OnClick="Item_Click" />
            <q:MenuLink ID="Plain" runat="server" Text="Plain" />
        </q:AMenuSub>
    </q:MenuLink>
    <q:MenuLink ID="Off" runat="server" Text="Off" CommandName="Off" Enabled="false">
        <q:AMenuSub runat="server"><q:MenuLink ID="Hidden" runat="server" Text="Hidden" /></q:AMenuSub>
    </q:MenuLink>
    <q:MenuLink ID="Away" runat="server" Text="Away" PostBackUrl="~/Em.aspx" OnClientClick="return confirm('Go?');" />
</q:AMenu>
<asp:Label ID="Clicked" runat="server" />
</form></body></html>
