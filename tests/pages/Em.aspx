<%@ Page Language="C#" %>
<%@ Register TagPrefix="q" Namespace="qualania" Assembly="AMenu" %>
<html><body><form id="Form" runat="server">
<q:AMenu ID="Menu" runat="server" Width="15em" Border="false" FontSize="12px"
    ForeColor="#336666" BackColor="#f7f7f7" BorderColor="#c6c6cc">
    <q:MenuLink ID="File" runat="server" Text="File">
        <q:AMenuSub runat="server" Width="190px"><q:MenuLink ID="Open" runat="server" Text="Open" /></q:AMenuSub>
    </q:MenuLink>
</q:AMenu>
</form></body></html>
