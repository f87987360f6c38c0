// 替代实现：TpiDownload 探测并转向的全文下载程序（本地下载程序的 *.asp 页面、局域网下载程序、
// 远程转发 DetractRequestUrl.aspx、79~93 年服务器）。示例站点的 web.config 把这些路径映射到
// 本处理程序：按 filename= 参数（CjnStrObject 编码，FileName 项为“光盘号.文件名”）在
// App_Data/fulltext 中找全文文件，回答文件内容；找不到时回答一个简短的 HTML 页，原因写在 <b> 中。
using System.IO;
using System.Web;
using CjnStrObject;

namespace FullTextDown
{
	public class FullTextHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string strDiscFile = new STRClass().urlGetItem(context.Request["filename"], "FileName");
			string strFile = null;
			string strName = (strDiscFile != null && strDiscFile.IndexOf('.') > 0) ? strDiscFile.Substring(strDiscFile.IndexOf('.') + 1) : "";
			//文件名本身，或者加上任一扩展名
			foreach(string strPath in Directory.GetFiles(context.Server.MapPath("~/App_Data/fulltext")))
			{
				if(Path.GetFileName(strPath) == strName || Path.GetFileNameWithoutExtension(strPath) == strName)
					strFile = strPath;
			}
			if(strFile == null)
			{
				context.Response.ContentType = "text/html";
				context.Response.Write("<html><body><b>没有找到全文文件 " + HttpUtility.HtmlEncode(strDiscFile) + "</b></body></html>");
				return;
			}
			context.Response.ContentType = "application/" + Path.GetExtension(strFile).TrimStart('.').ToLower();
			context.Response.WriteFile(strFile);
		}
	}
}
