<%@ Page Language="C#" %>
<tpi:TPIOtherRedirect runat="server" 是否独立下载程序="false" />
