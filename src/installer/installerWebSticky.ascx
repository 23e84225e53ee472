<%@ Control Language="C#" Inherits="installer.installerWebSticky" %>
<p><asp:Literal ID="literalRestExtension" runat="server" /></p>
<p><asp:Literal ID="literalDatabaseTable" runat="server" /></p>
<p><asp:Literal ID="literalSuccess" runat="server" /></p>
