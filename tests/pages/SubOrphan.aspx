<%@ Page Language="C#" %>
<%@ Register TagPrefix="q" Namespace="qualania" Assembly="AMenu" %>
<html><body><form id="Form" runat="server">
<q:AMenu ID="Menu" runat="server"><q:AMenuSub runat="server" /></q:AMenu>
</form></body></html>
