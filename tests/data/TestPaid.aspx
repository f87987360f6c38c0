<%@ Page Language="C#" %>
<%-- 测试自己的调用：给本会话的用户下载权限与余额（?right=true&balance=10），并写出余额 --%>
<%
	TPIClientWrapper.TPILogin Login = ((TPIManager.CTpiGlobals)Session["TPIGlobals"]).TPILoginObj;
	if(Request["balance"] != null)
		Login.SetPaid(Request["right"] == "true", double.Parse(Request["balance"]));
	double dTicket = 0;
	Response.Clear();
	Response.Write(Login.GetUserBanlance("", ref dTicket));
%>
