<%@ Page Language="C#" %>
<%@ Register TagPrefix="q" Namespace="qualania" Assembly="AMenu" %>
<html><body><form id="Form" runat="server">
<q:MenuLink ID="Lost" runat="server" Text="Lost" />
</form></body></html>
