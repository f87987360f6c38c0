// 替代实现：ErrorMsg COM 组件（错误提示与错误页转向）。
using System.Collections;
using System.Web;

namespace ErrorMsg
{
	public class ErrorMsgClass
	{
		private static Hashtable s_Messages = new Hashtable();

		static ErrorMsgClass()
		{
			s_Messages["OverTime"] = "连接已超时，请重新登录！";
			s_Messages["-1204"] = "无法连接全文检索服务器，请稍后再试！";
			s_Messages["4050"] = "您尚未登录或下载信息已失效，请重新登录后下载！";
			s_Messages["4052"] = "没有设置禁止上网文件，无法检查本文能否下载！";
			s_Messages["4049"] = "本文禁止上网下载！";
			s_Messages["4027"] = "用户信息无效，请重新登录！";
			s_Messages["4026"] = "没有找到要下载的文献！";
			s_Messages["-9999"] = "下载组件创建失败！";
			s_Messages["-1100"] = "下载参数不完整！";
			s_Messages["-3001"] = "该产品没有可以检索的数据库！";
			s_Messages["FileNameError"] = "文件信息无效！";
			s_Messages["ProductPriceError"] = "产品价格错误！";
			s_Messages["FileKeepSecret"] = "本文不能下载（保密文献或下载链接已过期）！";
			s_Messages["NoRightDownload"] = "您没有下载本文的权限！";
			s_Messages["-1001"] = "用户名不能为空！";
			s_Messages["-1002"] = "帐户余额不足，不能扣费！";
		}

		public string GetCodeMsg(string strCode)
		{
			string strMsg = (string)s_Messages[strCode == null ? "" : strCode];
			return strMsg == null ? strCode : strMsg;
		}

		public void ShowAlertMsgByCode(string strCode, int iFlag)
		{
			ShowAlertMsg(GetCodeMsg(strCode), iFlag);
		}

		//提示后关闭下载窗口（1）或返回上一页（0），并结束输出
		public void ShowAlertMsg(string strMsg, int iFlag)
		{
			HttpResponse response = HttpContext.Current.Response;
			response.Write("<script language='javascript'>\r\nalert(" + HttpUtility.JavaScriptStringEncode(strMsg, true) + ");\r\n"
				+ (iFlag == 1 ? "window.close();" : "history.back();") + "\r\n</script>\r\n");
			response.End();
		}

		public void TurnPageMsgByCode(string strUrl, string strCode)
		{
			HttpContext.Current.Response.Redirect(strUrl + (strUrl.IndexOf('?') >= 0 ? "&" : "?") + "ErrorString=" + HttpUtility.UrlEncode(strCode));
		}

		public void TurnPageMsgByCode(string strUrl, string strCode, string strCodeUrl)
		{
			TurnPageMsgByCode(strUrl + (strUrl.IndexOf('?') >= 0 ? "&" : "?") + "ErrorStringUrl=" + HttpUtility.UrlEncode(strCodeUrl), strCode);
		}
	}
}
