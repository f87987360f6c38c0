<%@ Page Language="C#" %>
<tpi:TpiLocalRedirect runat="server" />
