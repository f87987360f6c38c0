<%@ Page Language="C#" ContentType="text/html; charset=utf-8" %>
<tpi:TpiDownload runat="server" 远程79_93期刊是否下载="true" 远程79_93期刊全文下载服务器="127.0.0.1:8088" 远程79_93下载接口="/cjfdsearch/downloadnew.asp" />
