<%@ Application Language="C#" %>
<script runat="server">
	//每个会话一个平台全局对象（DownOBJ.BuildConnect 从 Session["TPIGlobals"] 读取）
	void Session_Start(object sender, EventArgs e)
	{
		TPIManager.CTpiGlobals ConnItem = new TPIManager.CTpiGlobals();
		ConnItem.ConnectFTSServer();
		Session["TPIGlobals"] = ConnItem;
	}
</script>
