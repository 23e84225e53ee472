<%-- Stand-in for Umbraco 4's package installer: shows the package's installer control. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="package" TagName="installer" Src="~/usercontrols/installerWebSticky.ascx" %>
<html><body><form runat="server"><package:installer runat="server" /></form></body></html>
