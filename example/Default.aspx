<%@ Page Language="C#" %>
<%@ Register TagPrefix="q" Namespace="qualania" Assembly="AMenu" %>
<script runat="server">
    void Menu_Click(object sender, CommandEventArgs e)
    {
        Clicked.Text = "Clicked: " + e.CommandName + " " + e.CommandArgument;
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>AMenu example</title>
    <link rel="stylesheet" href="AMenu.css" />
</head>
<body>
<form id="Form" runat="server">
    <q:AMenu ID="Menu" runat="server" Width="200px">
        <q:MenuLink ID="File" runat="server" Text="File">
            <q:AMenuSub runat="server">
                <q:MenuLink ID="Open" runat="server" Text="Open" CommandName="Open" OnClick="Menu_Click" />
                <q:MenuLink ID="Save" runat="server" Text="Save as text" CommandName="Save" CommandArgument="txt" OnClick="Menu_Click" />
            </q:AMenuSub>
        </q:MenuLink>
        <q:MenuLink ID="Help" runat="server" Text="Help" CommandName="Help" OnClick="Menu_Click" />
    </q:AMenu>
    <p><asp:Label ID="Clicked" runat="server" /></p>
</form>
</body>
</html>
