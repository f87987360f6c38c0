<%@ Page Language="C#" ContentType="text/html; charset=utf-8" %>
<tpi:TPIOtherRedirect runat="server" 是否独立下载程序="false" />
