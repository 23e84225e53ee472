<%-- Stand-in for Umbraco 4's back-office sign-in: login.aspx?user=N signs in as user N. --%>
<%@ Page Language="C#" %>
<% Response.Cookies.Add(new HttpCookie("UserContext", int.Parse(Request["user"]).ToString())); %>
Signed in as user <%= Request["user"] %>.
