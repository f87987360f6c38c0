<%@ Page Language="C#" ContentType="text/html; charset=utf-8" %>
<tpi:TpiLocalRedirect runat="server" />
