/*
 * Implements an ASP.NET server control that, when rendered, resolves one full-text download
 * request and sends the browser to a place where the file can be fetched. OnInit builds DownOBJ,
 * the connection item and the server info. Render then takes request parameters either from a
 * cache entry keyed by the dk query value or from query and form fields, and fills m_DownInfo with
 * page count, price, balance and prohibition state. It may write a price confirmation form instead
 * of going on. Otherwise it tries sources in a fixed order for each download flag: a send-style
 * probe, the local download page, a LAN page, the remote forwarding page and, for some flags, a
 * second remote server; a source that passes its check gets a log record and a redirect that ends
 * the response.
 */
using System;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using TPIManager;
using TPI.Web.UI.WebControls.DownLoad;
using TPIClientWrapper;

namespace TPI.Web.UI.WebControls
{
	/// <summary>
	/// The toolbox markup registers the tag prefix form; members used below but not declared here,
	/// such as m_IsIndependentDown, m_AppPath, m_strEncode, WriteHeader and WriteErr, come from the
	/// base class TpiDownOutTable.
	/// </summary>
	[
	ToolboxData("<{0}:TpiDownload runat=server></{0}:TpiDownload>"),
	DefaultProperty("远程下载服务器地址")
	]
	public class TpiDownload : TpiDownOutTable
	{
		#region 公开变量

        /// <summary>
        /// Created in InitDownOBJ during OnInit, so it stays null in design mode; its PARAM member
        /// is the request parameter block that Render fills by reference and passes to every
        /// download attempt.
        /// </summary>
        public DownLoad.DownOBJ DownOBJ;

		#endregion 公开变量

		#region 局域变量
		/// <summary>
		/// Set in InitDownOBJ and rebuilt at the start of Render when the control is not in
		/// independent mode; it supplies TPILoginObj and TPILoginObjEx, which answer billing,
		/// balance and logging calls.
		/// </summary>
		private CTpiGlobals m_ConnItem = null;

		/// <summary>
		/// Holds what is being downloaded and billed for the current request; InitDownInfo fills
		/// it, and DisplsyDownMsg, WriteDownLog, ProcessUrl and the Process*Down methods read it.
		/// </summary>
		private DownLoad.DownInfo m_DownInfo;

		/// <summary>
		/// In non-independent mode this comes from the HttpContext cache in InitRecInfo; when its
		/// s_FileName is set, InitRequestParam copies the parameters from it instead of reading the
		/// request.
		/// </summary>
		private DownLoad.RecFileInfo m_RecInfo;

        /// <summary>
        /// Used only to map the table name from the request to a database code in InitDownInfo.
        /// </summary>
        private Common m_Common = new Common();

        /// <summary>
        /// Filled by DownOBJ.InitServerInfo as the last step of OnInit; Render takes every host
        /// (RemoteIP, LocalIP, DocDownAppIP, RefDownAPPIP) and the NetType value from it when
        /// building URLs.
        /// </summary>
        private ServerInfo m_ServerInfo;

		private string   m_RmCenturyCAJIP = "";		//远程79-93年期刊全文服务器的IP
		private string   m_RmCenturyUrl = "";		//远程79-93年期刊全文服务器对应的下载URL
		private bool     m_RmCenturyIsDown = false;	//远程查找不到全文时，是否找远程79-93年期刊服务器
		private string   m_RmDownServer = "";		//远程全文下载服务器
		private string   m_LANDownDir = "";			//局域网全文下载程序安装目录
		private string   m_DiskPathMdb = "";		//全文下载页面路径信息文件
		/// <summary>
		/// Joined to RemoteIP to form the base remote URL and the remote send-mail URL in Render.
		/// </summary>
		private string   m_DetractRequestUrl = "DetractRequestUrl.aspx";	//转发下载程序的URL
		private string   m_ErrorUrl = "RetError.aspx";	//错误转向页面URL
		private bool	 m_IsCheckProhibit = true;	//是否检查禁止上网文章
		private bool     m_IsCheckSend = true;		//是否尝试使用Send方式查找全文
		private string   m_ErrorCode = "0";			//错误代码，供错误跟踪使用

		//下载页面信息包装类
		private struct LocalDownFile
		{
			/// <summary>
			/// Seven entry pages, one per download kind; InitLocalUrl fills any of them left empty
			/// by the matching public property, and Render joins them to a server host.
			/// </summary>
			public string Local_CAJDownUrl;
			public string Local_PDFDownUrl;
			public string Local_SendMailUrl;
			public string Local_CAADownURL;
			public string Local_NHDownUrl;
			public string Local_CATDownUrl;
			public string Local_CPFDDownUrl;

			/// <summary>
			/// True gives fixed root-relative .asp pages under one directory and is the set
			/// InitLocalUrl uses in independent mode; false leaves every page empty.
			/// </summary>
			public LocalDownFile(bool Isinit)
			{
				if(Isinit)
				{
					Local_CAJDownUrl = "/PribezaFullTextDown/LocalDownload.asp";
					Local_PDFDownUrl = "/PribezaFullTextDown/LocalPDFDownLoad.asp";
					Local_SendMailUrl = "/PribezaFullTextDown/PrepareEmail.asp";
					Local_CAADownURL = "/PribezaFullTextDown/LocalReadOnline.asp";
					Local_NHDownUrl = "/PribezaFullTextDown/LocalCdmdDownload.asp";
					Local_CATDownUrl = "/PribezaFullTextDown/LocalCatalogDFP.asp";
					Local_CPFDDownUrl = "/PribezaFullTextDown/LocalCpfdDownLoad.asp";
				}
				else
				{
					Local_CAJDownUrl = "";
					Local_PDFDownUrl = "";
					Local_SendMailUrl = "";
					Local_CAADownURL = "";
					Local_NHDownUrl = "";
					Local_CATDownUrl = "";
					Local_CPFDDownUrl = "";
				}
			}
			/// <summary>
			/// IsAspx picks .aspx page names under AppPath; otherwise the names match the
			/// one-argument constructor, so AppPath "/app/" gives "/app/download.aspx" or
			/// "/app/LocalDownload.asp".
			/// </summary>
			public LocalDownFile(string AppPath, bool IsAspx)
			{
				if(IsAspx)
				{
					Local_CAJDownUrl = AppPath+"download.aspx";
					Local_PDFDownUrl = AppPath+"pdfdownLoad.aspx";
					Local_SendMailUrl = AppPath+"PrepareEmail.aspx";
					Local_CAADownURL = AppPath+"ReadOnline.aspx";
					Local_NHDownUrl = AppPath+"cdmddownload.aspx";
					Local_CATDownUrl = AppPath+"CatalogDFP.aspx";
					Local_CPFDDownUrl = AppPath+"CpfdDownLoad.aspx";
				}
				else
				{
					Local_CAJDownUrl = AppPath+"LocalDownload.asp";
					Local_PDFDownUrl = AppPath+"LocalPDFDownLoad.asp";
					Local_SendMailUrl = AppPath+"PrepareEmail.asp";
					Local_CAADownURL = AppPath+"LocalReadOnline.asp";
					Local_NHDownUrl = AppPath+"LocalCdmdDownload.asp";
					Local_CATDownUrl = AppPath+"LocalCatalogDFP.asp";
					Local_CPFDDownUrl = AppPath+"LocalCpfdDownLoad.asp";
				}
			}
			/// <summary>
			/// Always builds the .asp page names under AppPath; InitLocalUrl uses this form when
			/// the control is not in independent mode.
			/// </summary>
			public LocalDownFile(string AppPath)
			{
				Local_CAJDownUrl = AppPath+"LocalDownload.asp";
				Local_PDFDownUrl = AppPath+"LocalPDFDownLoad.asp";
				Local_SendMailUrl = AppPath+"PrepareEmail.asp";
				Local_CAADownURL = AppPath+"LocalReadOnline.asp";
				Local_NHDownUrl = AppPath+"LocalCdmdDownload.asp";
				Local_CATDownUrl = AppPath+"LocalCatalogDFP.asp";
				Local_CPFDDownUrl = AppPath+"LocalCpfdDownLoad.asp";
			}
		}

		//下载页面使用的其他参数包装类
		private struct OtherParam
		{
			/// <summary>
			/// Settings for the download flow; the constructor argument picks one of two preset
			/// sets, and several fields are overwritten in OnInit from configuration.
			/// </summary>
			public bool NetSpeed;
			public bool BugV;
			public bool Prompt;
			/// <summary>
			/// Passed as bIsCheck to the remote ProcessDown calls: true probes the URL before
			/// redirecting, false logs and redirects straight away.
			/// </summary>
			public bool IsCehck;
			public bool IsRedirect;
			/// <summary>
			/// Gates each ProcessLocalDown call in Render; InitDownOBJ clears it when the
			/// IsCheckLocal setting is "false".
			/// </summary>
			public bool IsCheckLocal;

			/// <summary>
			/// Milliseconds passed to setTimeout in the confirmation page script before the window
			/// closes.
			/// </summary>
			public long CloseTime;
			public string DownMsgPop;
			public string ErrorUrl;
			public string SectionUrl;
			public string CheckFileUrl;
			public string ProhibitTable;
			public string ExistFileName;
			/// <summary>
			/// ExistFileName and IsExistLocalFile are set by CheckSendDOC when the send-style probe
			/// succeeds; Render sets IsExistLocalFile to true before trying any source.
			/// </summary>
			public bool IsExistLocalFile;
			/// <summary>
			/// Stores the result of CheckSendDOC for the current download flag.
			/// </summary>
			public bool IsSend;

			/// <summary>
			/// The false set flips each boolean of the true set, while the close time and every
			/// string value are the same in both.
			/// </summary>
			public OtherParam(bool Isinit)
			{
				if(Isinit)
				{
					NetSpeed = false;
					BugV = false;
					Prompt = true;
					IsCehck = true;
					IsRedirect = true;
					IsCheckLocal = true;
					CloseTime = 30000;
					DownMsgPop = "";
					ErrorUrl = "RetError.aspx";
					SectionUrl = "slipdown.aspx";
					CheckFileUrl = "checkfile.asp";
					ProhibitTable = "PRIBEZA_PROHIBIT";
					ExistFileName = "";
					IsExistLocalFile = false;
					IsSend = false;
				}
				else
				{
					NetSpeed = true;
					BugV = true;
					Prompt = false;
					IsCehck = false;
					IsRedirect = false;
					IsCheckLocal = false;
					CloseTime = 30000;
					DownMsgPop = "";
					ErrorUrl = "RetError.aspx";
					SectionUrl = "slipdown.aspx";
					CheckFileUrl = "checkfile.asp";
					ProhibitTable = "PRIBEZA_PROHIBIT";
					ExistFileName = "";
					IsExistLocalFile = false;
					IsSend = false;
				}
			}
		}

		//下载Url参数包
		private struct UrlParam
		{
			/// <summary>
			/// The URLs Render builds for the current request; LocalUrl may be rewritten by
			/// CheckSendDOC to its send-style form before the local probe uses it.
			/// </summary>
			public string BaseRemoteUrl;
			public string LanUrl;
			public string LocalUrl;
			public string RefUrl;
			public string SendMailUrl;
		}

		//下载页面信息
		private LocalDownFile m_LocFile;

		//下载页面使用的其他参数
		private OtherParam m_DownParam;

		//下载URL参数
		private UrlParam m_Url;
		//下载方式
		private string[] arr_DownMode = {"server","download","client","xml"};
		/// <summary>
		/// Taken from DownOBJ.GetFileMode; "client" makes GetRemoteFile write a window-opening
		/// script instead of redirecting and, in InitDownOBJ, turns off remote URL checks.
		/// </summary>
		private string m_DownMode;
		#endregion 局域变量

		/// <summary>
		/// Only the flow settings get defaults here; m_LocFile keeps empty page fields, which
		/// InitLocalUrl replaces with defaults unless a property set them.
		/// </summary>
		public TpiDownload()
		{
			m_DownParam = new OtherParam(true);
		}

		#region 公开属性
		[DefaultValue(""), Description("局域网全文下载程序安装目录"), Category("下载属性"), Bindable(true)]
		public string 局域网全文下载程序安装目录
		{
			get { return m_LANDownDir; }
			set { m_LANDownDir = value; }
		}

		/// <summary>
		/// Markup values reach this property before OnInit, and InitDownOBJ then replaces IsCehck
		/// from the file mode or configuration, so the setting here does not survive to Render.
		/// </summary>
		[Category("下载属性"), Bindable(true), Description("是否检测远程全文文件"), DefaultValue("")]
		public bool 是否检测远程全文
		{
			get { return m_DownParam.IsCehck; }
			set { m_DownParam.IsCehck = value; }
		}
		
		/// <summary>
		/// InitResourceVar replaces this text with the DownMsgPop resource string during OnInit; it
		/// is written as HTML below the confirmation buttons.
		/// </summary>
		[Bindable(true), Description("下载窗口小提示"), Category("下载属性"), DefaultValue("")]
		public string 下载提示
		{
			get { return m_DownParam.DownMsgPop; }
			set { m_DownParam.DownMsgPop = value; }
		}
		
		/// <summary>
		/// ProcessUrl joins this page name to the folder of the download URL to build the check
		/// URL.
		/// </summary>
		[DefaultValue(""), Bindable(true), Description("检测文件是否存在的URL"), Category("下载属性")]
		public string 检测接口文件
		{
			get { return m_DownParam.CheckFileUrl; }
			set { m_DownParam.CheckFileUrl = value; }
		}
		/// <summary>
		/// When true and the file size is known, the confirmation page lists estimated download
		/// times for four line speeds.
		/// </summary>
		[Category("下载属性"), DefaultValue(""), Description("是否显示下载速度提示"), Bindable(false)]
		public bool 是否显示速度提示
		{
			get { return m_DownParam.NetSpeed; }
			set { m_DownParam.NetSpeed = value; }
		}
		/// <summary>
		/// Backs the Prompt flag of the flow settings; it is not read elsewhere in this class.
		/// </summary>
		[Category("下载属性"), Bindable(false), DefaultValue(""), Description("本地无全文时，是否正接转向全文服务器")]
		public bool 是否直接从全文服务器下载
		{
			get { return m_DownParam.Prompt; }
			set { m_DownParam.Prompt = value; }
		}
		/// <summary>
		/// InitResourceVar replaces the value with the CloseDownWinTime setting, or 30000 when that
		/// setting is empty.
		/// </summary>
		[Category("下载属性"), Bindable(false), Description("多少豪秒后关闭窗口"), DefaultValue("")]
		public long 关闭窗口时间
		{
			get { return m_DownParam.CloseTime; }
			set { m_DownParam.CloseTime = value; }
		}
		[Category("下载属性"), Bindable(false), Description("是否显示SQL异常"), DefaultValue("")]
		public bool 是否显示SQL异常
		{
			get { return m_DownParam.BugV; }
			set { m_DownParam.BugV = value; }
		}
		[Category("下载属性"), DefaultValue(""), Bindable(false), Description("远程下载服务器地址")]
		public string 远程下载服务器地址
		{
			get { return m_RmDownServer; }
			set { m_RmDownServer = value; }
		}
		/// <summary>
		/// Turns on the last fallback in Render for the pdfdown flag and the default flag, which
		/// tries the 79-93 server after the main remote server fails.
		/// </summary>
		[Description("远程期刊全文79~93下载服务器,在远程模式时起作用"), DefaultValue(""), Bindable(false), Category("下载属性")]
		public bool 远程79_93期刊是否下载
		{
			get { return m_RmCenturyIsDown; }
			set { m_RmCenturyIsDown = value; }
		}
		[Description("远程期刊全文79~93下载服务器,在远程模式时起作用"), Category("下载属性"), DefaultValue(""), Bindable(false)]
		public string 远程79_93期刊全文下载服务器
		{
			get { return m_RmCenturyCAJIP; }
			set { m_RmCenturyCAJIP = value; }
		}
		[Bindable(false), DefaultValue(""), Description("远程期刊全文79~93下载服务接口文件"), Category("下载属性")]
		public string 远程79_93下载接口
		{
			get { return m_RmCenturyUrl; }
			set { m_RmCenturyUrl = value; }
		}
		/// <summary>
		/// When false, CheckSendDOC returns at once and no send-style probe is made.
		/// </summary>
		[DefaultValue(""), Description("是否尝试使用Send方式查找全文"), Bindable(false), Category("下载属性")]
		public bool 是否使用Send方式查找全文
		{
			get { return m_IsCheckSend; }
			set { m_IsCheckSend = value; }
		}
		/// <summary>
		/// When true, Render checks the prohibition state before the LAN, remote and 79-93 attempts
		/// and, for a prohibited item, shows an alert or goes to a send-mail page instead.
		/// </summary>
		[Bindable(false), Description("是否检查禁止上网文章"), DefaultValue(""), Category("下载属性")]
		public bool 是否检查禁止上网
		{
			get { return m_IsCheckProhibit; }
			set { m_IsCheckProhibit = value; }
		}
		[Category("下载属性"), DefaultValue(""), Bindable(false), Description("出错服务器的URL")]
		public string 出错服务器的URL
		{
			get { return m_ErrorUrl; }
			set { m_ErrorUrl = value; }
		}
		[Category("下载属性"), Description("转发远程下载文件请求的接口文件"), DefaultValue(""), Bindable(false)]
		public string 转发下载接口文件
		{
			get { return m_DetractRequestUrl; }
			set { m_DetractRequestUrl = value; }
		}
		/// <summary>
		/// Each of these entry-page properties keeps any value given to it, because InitLocalUrl
		/// only fills pages that are still empty.
		/// </summary>
		[Bindable(false), Category("下载属性"), Description("本地PDF文件下载入口"), DefaultValue("")]
		public string 本地PDF文件下载入口
		{
			get { return m_LocFile.Local_PDFDownUrl; }
			set { m_LocFile.Local_PDFDownUrl = value; }
		}
		[DefaultValue(""), Bindable(false), Category("下载属性"), Description("本地邮件发送下载入口")]
		public string 本地邮件发送下载入口
		{
			get { return m_LocFile.Local_SendMailUrl; }
			set { m_LocFile.Local_SendMailUrl = value; }
		}
		[Category("下载属性"), DefaultValue(""), Bindable(false), Description("本地CAJ文件下载入口")]
		public string 本地CAJ文件下载入口
		{
			get { return m_LocFile.Local_CAJDownUrl; }
			set { m_LocFile.Local_CAJDownUrl = value; }
		}
		[Bindable(false), DefaultValue(""), Description("本地Catalog全文下载入口"), Category("下载属性")]
		public string 本地Catalog全文下载入口
		{
			get { return m_LocFile.Local_CATDownUrl; }
			set { m_LocFile.Local_CATDownUrl = value; }
		}
		[Category("下载属性"), Description("本地CAA全文下载入口"), DefaultValue(""), Bindable(false)]
		public string 本地CAA全文下载入口
		{
			get { return m_LocFile.Local_CAADownURL; }
			set { m_LocFile.Local_CAADownURL = value; }
		}
		[Category("下载属性"), DefaultValue(""), Bindable(false), Description("全文下载页面路径信息文件")]
		public string 下载路径文件
		{
			get { return m_DiskPathMdb; }
			set { m_DiskPathMdb = value; }
		}
		/// <summary>
		/// Passed to DownOBJ.SearchProhibit in InitDownInfo as the name of the table holding
		/// prohibited items.
		/// </summary>
		[DefaultValue(""), Category("下载属性"), Description("禁止上网光盘号数据文件"), Bindable(false)]
		public string 禁止上网文件
		{
			get { return m_DownParam.ProhibitTable; }
			set { m_DownParam.ProhibitTable = value; }
		}
		[Bindable(false), Description("拆分下载页文件URL"), DefaultValue(""), Category("下载属性")]
		public string 拆分下载页文件URL
		{
			get { return m_DownParam.SectionUrl; }
			set { m_DownParam.SectionUrl = value; }
		}
		#endregion 公开属性

		#region 私有方法-下载实体

		//获得本地可用的路径名
		public string GetExistFileName(string in_DiscNumber, string in_FileName, string in_DiscNumMdb, string in_DownFlag)
		{
			// Looks up the folders for the given disc numbers in the CDPATH table of an Access
			// data file and asks DownOBJ, folder by folder, whether the file is there; it returns
			// the path DownOBJ reports, or null when the file name or disc number is empty.
			string sfindfile = null;
			string sPath = null;
			bool   isfind = false;

			// A virtual path is turned into a physical path so that File.Exists and the Jet OLE DB
			// provider can open it.
			if(in_DiscNumMdb != null && in_DiscNumMdb != "")
				in_DiscNumMdb = this.Page.Server.MapPath(in_DiscNumMdb);

			string sConnect = "Provider=Microsoft.Jet.OLEDB.4.0;";
			sConnect += "Data source= ";

			// Only an existing file is appended as the data source; otherwise the connection
			// string ends with an empty data source and any open failure is caught and logged
			// below.
			if(File.Exists(in_DiscNumMdb))
				sConnect +=  in_DiscNumMdb;

			string[] s_DNs = null;
			// Both guards return before any database work, so an empty file name or an empty disc
			// number always yields null.
			if(in_FileName == null || in_FileName == "") return null;

			// Several disc numbers may be given separated by semicolons, for example "A;B", and
			// each becomes one condition of the query.
			if(in_DiscNumber != null && in_DiscNumber != "")		//如果有光盘号信息
				s_DNs = in_DiscNumber.Split(';');
			else
				return null;

			// 生成查询字符串
			int len = s_DNs.Length;
			// OLE DB uses positional ? markers, so "A;B" gives "SELECT * FROM CDPATH WHERE CDROM =
			// ? or CDROM = ?" and the parameters must be added in the same order; their names do
			// not matter.
			string sqlstr = "SELECT * FROM CDPATH WHERE CDROM = ?";
			for(int i = 1; i < len; i++)
				sqlstr += " or CDROM = ?";

			OleDbConnection myconn = null;
			OleDbCommand mycomm = null;
			try
			{
				myconn = new OleDbConnection(sConnect);
				mycomm = new OleDbCommand(sqlstr, myconn);
				for(int i = 0; i < len; i++)
					mycomm.Parameters.AddWithValue("@CDROM" + i.ToString(), s_DNs[i]);
				myconn.Open();
				OleDbDataReader dr = mycomm.ExecuteReader();

				while(dr.Read())
				{
					// The folder is read from column index 1 of SELECT *, so this depends on the
					// column order of the CDPATH table.
					sPath = (dr.GetValue(1)!=null)?dr.GetValue(1).ToString():null;
					if(sPath != null && sPath != "")
					{
						// The flag picks the DownOBJ helper: pdfdown, cpfddown and any unknown
						// flag use FindExitsFilePath(name, path), the others use IsExitFile(path,
						// name), and the two helpers take their arguments in opposite order.
						switch(in_DownFlag)
						{
							case "readonline":
								sfindfile = this.DownOBJ.IsExitFile(sPath, in_FileName, out isfind);
								break;
							case "catalog":
								sfindfile = this.DownOBJ.IsExitFile(sPath, in_FileName, out isfind);
								break;
							case "nhdown":
								sfindfile = this.DownOBJ.IsExitFile(sPath, in_FileName, out isfind);
								break;
							case "downpage":
								sfindfile = this.DownOBJ.IsExitFile(sPath, in_FileName, out isfind);
								break;
							case "pdfdown":
								sfindfile = this.DownOBJ.FindExitsFilePath(in_FileName, sPath, out isfind);
								break;
							case "cpfddown":
								sfindfile = this.DownOBJ.FindExitsFilePath(in_FileName, sPath, out isfind);
								break;
							case "cyfddown":
								sfindfile = this.DownOBJ.IsExitFile(sPath, in_FileName, out isfind);
								break;
							default:
								sfindfile = this.DownOBJ.FindExitsFilePath(in_FileName, sPath, out isfind);
								break;

						}
						// The loop stops at the first folder where the helper reports a hit, so
						// later rows are not checked.
						if(isfind)
						{
							break;//如果找到了，就退出..
						}
					}
				}
				dr.Close();
			}
			catch(Exception ex)
			{
				// Any failure from opening, querying or the helpers is only logged, and the method
				// returns whatever sfindfile held at that point.
				DownOBJ.WriteLog(ex.Message);
			}
			finally
			{
				if(myconn != null)
					myconn.Close();
			}
			// A non-empty result is written to the log before it is returned.
			if(sfindfile != null && sfindfile != "") DownOBJ.WriteLog(sfindfile);
			return sfindfile;
		}

		//取得文件类型
		private string GetDownType(string s_DownLoadFlag)
		{
			// Maps the download flag to the label stored in s_DownType and sent with the download
			// log; null and every unlisted flag, including cyfddown and ccnddown, get the CAJ
			// label.
			string s_DownType = null;
			switch(s_DownLoadFlag)
			{
				case "readonline":
					s_DownType = "在线阅读";
					break;
				case "catalog":
					s_DownType = "章节下载";
					break;
				case "downpage":
					s_DownType = "分页下载";
					break;
				case "pdfdown":
					s_DownType = "PDF下载";
					break;
				case "nhdown":
					s_DownType = "博硕整本下载";
					break;
				case "cpfddown":
					s_DownType = "会议论文下载";
					break;
				default:
					s_DownType = "CAJ下载";
					break;
			}
			return s_DownType;
		}

		//处理光盘文件名
		private string ProcessDiscFileName(string in_DiscFile)
		{
			// Rebuilds a "disc;file" value as "disc.file"; for example "ABC;x.y.caj" becomes
			// "ABC.y.caj" and "ABC;foo.caj" becomes "ABC.foo.caj".
			if(in_DiscFile != null && in_DiscFile != "")
			{
				// IndexOf must be above zero, so a value with no semicolon, or one that starts
				// with a semicolon, is returned unchanged.
				if(in_DiscFile.IndexOf(";") > 0)
				{
					string[] sTemp = in_DiscFile.Split(';');
					string start = sTemp[0];
					int len = sTemp.Length;
					string end = sTemp[len-1];

					if(end != null && end != "")
					{
						string[] es = end.Split('.');
						len = es.Length;
						// With three or more dot-separated parts only the last two are kept, which
						// drops the leading copy in names like "x.y.caj".
						if(len >= 3)					//处理CNKI Filename.Filename.Ext...Caj
							end = es[len-2]+"."+es[len-1];
					}

					if(start != null && end != null)
						in_DiscFile = start+"."+end;
				}
			}
			return in_DiscFile;
		}
		#endregion 私有方法-下载实体
		#region 私有属性
		/// <summary>
		/// True only when the control is sited in a designer; OnInit and Render then skip all
		/// request handling.
		/// </summary>
		protected bool IsDesignMode
		{
			get
			{
				return (this.Site != null)?this.Site.DesignMode:false;
			}
		}
		#endregion 私有属性

		#region 显示下载信息

		//显示折扣情况
		private string GetDiscount(double Discount)
		{
			string sDiscount = null;
			// A discount of 1 shows the no-discount text; any other factor is multiplied by ten,
			// so 0.8 is shown as "8 折".
			if(Discount == 1)
				sDiscount = "无折扣";
			else
				sDiscount = System.Convert.ToString((Discount*10))+" 折";
			return sDiscount;
		}



		//计算下载时间
		private string CalculateDownTime(int iSecs)
		{
			// Splits a second count into days, hours, minutes and seconds, keeping only the
			// largest non-zero units and below; 3725 gives "1小时2分5秒", 90000 gives "1天1小时0分0秒", and
			// zero or a negative count gives "".
			string sTime = "";
			int iday = 0;
			int ihour = 0;
			int imin = 0;

			// Each total is taken from the full second count, so the lower units must be reduced
			// with % in the branch that prints them.
			if(iSecs > 0 )
			{
				iday = (iSecs/60/60)/24;
				ihour = (iSecs/60/60);
				imin = (iSecs/60);
			}

			if(iday > 0)
			{
				ihour = ihour % 24;
				imin = imin % 60;
				iSecs = iSecs % 60;
				sTime =System.Convert.ToString(iday)+"天"+System.Convert.ToString(ihour)+"小时"+ System.Convert.ToString(imin)+ "分"+ System.Convert.ToString(iSecs)+"秒";
			}
			else if(ihour > 0)
			{
				// In the hour branch the minutes are reduced modulo 60, so 3725 seconds turns 62
				// minutes into 2 after 1 hour.
				imin = imin % 60;
				iSecs = iSecs % 60;
				sTime =System.Convert.ToString(ihour)+"小时"+System.Convert.ToString(imin)+"分"+System.Convert.ToString(iSecs)+"秒";
			}
			else if(imin > 0)
			{
				sTime += System.Convert.ToString(imin)+"分";
				iSecs = iSecs % 60;
				sTime = System.Convert.ToString(imin)+"分"+System.Convert.ToString(iSecs)+"秒";
			}
			else if(iSecs > 0)
				sTime += System.Convert.ToString(iSecs)+"秒";

			return sTime;
		}

		//处理范围
		private string ProcessPageRange(string strRange)
		{
			// Turns a "+"-joined range into display text, so "1-3+5" becomes "第1-3页+ 第5页"; an
			// empty or null range gives "".
			if(strRange == null || strRange == "") return "";

			string[] strS = strRange.Split('+');
			string strTemp;
			strTemp = "第"+strS[0]+"页";

			for(int i = 1; i < strS.Length; i++)
			{
			  strTemp += "+ 第"+strS[i]+"页";	
			}
			return strTemp;
		}

		//显示到页面
		protected bool DisplsyDownMsg(HtmlTextWriter output, DownLoad.DownInfo tDownInfo)
		{
			// Returns true when the download may go on without showing anything: either the
			// account says this item was already downloaded, or this request is the post-back from
			// the confirm button; otherwise it writes the confirmation page and returns false, and
			// Render stops.
			StringBuilder sContent = new StringBuilder();

			bool bTurnAway = false;
			bool bDownFlag = false;
			string sPageDown = null;
			string sUID = null;

			double myPrice = 0.0;
			string s_DownSpeed = "";
			int i_DispCase = 0;
			string s_ToDo = "";
 
			// Total charge for the selected pages, used both in the displayed sum and in the
			// balance comparison.
			myPrice = DownOBJ.GetPrice(tDownInfo.i_objCount,tDownInfo.d_Price,tDownInfo.d_Discount);

			// Independent mode asks TPILoginObjEx and the other mode asks TPILoginObj whether the
			// same item and range were downloaded before.
			if(m_IsIndependentDown == false)
			{
				i_DispCase = m_ConnItem.TPILoginObj.IsReDownload(tDownInfo.s_objName,tDownInfo.s_objRange,tDownInfo.s_Product);
				s_ToDo = m_ConnItem.TPILoginObj.GetLastError();
			}
			else
			{
				i_DispCase = m_ConnItem.TPILoginObjEx.IsReDownload(tDownInfo.s_objName,tDownInfo.s_objRange,tDownInfo.s_Product);
				s_ToDo = m_ConnItem.TPILoginObjEx.GetLastError();
			}
			// Results below -1 are logged together with the last error text from the login object.
			if(i_DispCase < -1)
				DownOBJ.WriteLog(s_ToDo);

			// A result of 1 means a repeat download, so the price page is skipped and the method
			// returns true straight away.
			if(i_DispCase == 1)
				bDownFlag = true;

			if(bDownFlag)
				return bDownFlag;


			//计算下载速度
			if(tDownInfo.i_objSize > 0 && m_DownParam.NetSpeed)
			{
				// Seconds are size in K times 8 divided by the line speed in Kbps; for 1024K that
				// is 16 seconds at 512 and 146 seconds, shown as "2分26秒", at 56.
				s_DownSpeed = "文章共 "+tDownInfo.i_objSize +  "K，预计下载时间：<br>&nbsp;&nbsp;";
				if(CalculateDownTime(tDownInfo.i_objSize*8/512)!="")
					s_DownSpeed += "&nbsp;&nbsp;"+CalculateDownTime(tDownInfo.i_objSize*8/512)+" (512Kbps)";
				if(CalculateDownTime(tDownInfo.i_objSize*8/112)!="")
					s_DownSpeed += "&nbsp;&nbsp;"+CalculateDownTime(tDownInfo.i_objSize*8/112)+" (112Kbps)";
				if(CalculateDownTime(tDownInfo.i_objSize*8/56)!="")
					s_DownSpeed += "&nbsp;&nbsp;"+CalculateDownTime(tDownInfo.i_objSize*8/56)+" (56Kbps)";
				if(CalculateDownTime(tDownInfo.i_objSize*8/28)!="")
					s_DownSpeed += "&nbsp;&nbsp;"+CalculateDownTime(tDownInfo.i_objSize*8/28)+" (28Kbps)<br>";
			}

			sContent.Append("<strong><span class='DBlueText'>" + tDownInfo.s_objDescript + "</span></strong><br><br>\r\n");

			// The chosen range is shown only when both the range and the total pages are set and
			// they differ; otherwise the whole article is described.
			if(tDownInfo.s_objSumPage != null && tDownInfo.s_objSumPage != "" && tDownInfo.s_objRange != null && tDownInfo.s_objRange != "" && tDownInfo.s_objSumPage != tDownInfo.s_objRange)
			{
				sContent.Append(" &nbsp;&nbsp;您选择下载 " + ProcessPageRange(tDownInfo.s_objRange)+" <br>\r\n");
				sContent.Append(" &nbsp;&nbsp;有效页数共 " + tDownInfo.i_objCount.ToString() + " 页<br>\r\n");
			}
			else
				sContent.Append(" &nbsp;&nbsp;全文共 " + tDownInfo.i_objCount.ToString() + " 页<br>\r\n");

			sContent.Append(" &nbsp;&nbsp;每页 " + tDownInfo.d_Price.ToString() + " 元(RMB)<br>\r\n");
			sContent.Append(" &nbsp;&nbsp;产品为 " + GetDiscount(tDownInfo.d_Discount) + "<br>\r\n");
			sContent.Append(" &nbsp;&nbsp;共：" + tDownInfo.i_objCount.ToString() + " 页 * "+tDownInfo.d_Price.ToString() + " 元(RMB)  ");

			// The discount factor appears in the formula only when it is not 1.0, matching
			// GetDiscount.
			if(tDownInfo.d_Discount != 1.0)
				sContent.Append(" * "  + tDownInfo.d_Discount.ToString() + " 折扣 ");

			sContent.Append(" = " + myPrice.ToString() + " 元(RMB)<br>\r\n");
			sContent.Append(" &nbsp;&nbsp;您的帐户现余额 " + tDownInfo.d_AccountBalance.ToString() + " 元<br>\r\n");
			sContent.Append(" &nbsp;&nbsp;\u3000\u3000\u3000\u3000券余额 " + tDownInfo.d_UserTicket.ToString() + " 元<br>\r\n");



			// The charge is compared with account balance plus ticket balance; when it is too high
			// no confirm button is written, so the user can only close the window.
			if(myPrice > (tDownInfo.d_AccountBalance + tDownInfo.d_UserTicket) )//余额不足
			{
				//示提示信息,并进入个人查询界面
				sContent.Append("&nbsp;&nbsp;您的帐户余额不足，");
				if(DownOBJ.GetChongZhiURL() != null)
					sContent.Append("<a href='"+DownOBJ.GetChongZhiURL() +"'>请充值</a>！");
				bTurnAway = false;
			}
			else
			{
				//提示信息余额足够,继续此操作
				sContent.Append("<span style='font-size:14px;line-height:150%;font-family:宋体;color:maroon'>");
				sContent.Append("\u3000\u3000点击本页内 <b>[确定]</b> 按钮，系统将从您的帐户余额里扣除 " + myPrice.ToString() + " 元，请确认是否下载？\r\n");
				sContent.Append("</span>\r\n");
				bTurnAway = true;
			}

			// A configured LimitMoneyMsg replaces the built-in note; a null or empty setting keeps
			// the default.
			string sLimitMoneyMsg = DownOBJ.GetConfigValue("LimitMoneyMsg");
			if( sLimitMoneyMsg == null || sLimitMoneyMsg == "")
				sLimitMoneyMsg = "\u3000\u3000如果您不希望每次下载显示此计费信息，请登录用户管理后设定显示计费信息的最低金额限制。";

			sContent.Append("<br>" +sLimitMoneyMsg);

			//只有在集成这个类时，不需要判断
			if(this.Page.Site == null)
			{
				// The confirm button is a submit named pagedown and the form also posts a hidden
				// uid, so the second request, posted back to the same page, finds these fields and
				// goes on to the download.
				sPageDown = this.Page.Request.Form["pagedown"];
				sUID = this.Page.Request.Form["uid"];

				if(sPageDown != null || sUID != null)
					bDownFlag = true;
			}
			else
				bDownFlag = false;

			// Writes a complete page, with header, form, buttons, speed estimate and footer, into
			// the control output.
			if(bDownFlag == false)
			{
				WriteHeader(output, tDownInfo.s_objDescript, CssClass, "0", "0");
                // The form has no action, so it posts back to the current URL, which repeats the
                // whole Render flow with the pagedown field present.
                output.Write(@"<form id='slipdown' method='post' onsubmit='Initsubmit()'>
<table width='100%' height='100%' border='1' cellpadding='1' cellspacing='0' background='images/mi_02.gif'>
  <tr> 
    <td height='30' bordercolor='#FFFFFF' background='images/mi_02.gif' class='DBG'>&nbsp;</td>
  </tr>
  <tr>
    <td valign='middle' bordercolor='#FFFFFF' bgcolor='#FFFFFF'> 
      <table width='96%' border='0' align='center' cellpadding='3' cellspacing='5' bgcolor='#f9f9f9'>
        <tr> 
          <td colspan='2' align='center' class='DBlueText'> </td>
        </tr>
        <tr> 
          <td width='39'>&nbsp;</td>
          <td width='591' align='left' valign='top'>
			  <p class='" + m_HeadCSS + "'>" + sContent.ToString() +
                    @"</p>
        </tr>
        <tr> 
          <td colspan='2' align='center' class='DBlueText'>
");

				// The confirm button and hidden user ID are written only when the balance is
				// enough.
				if(bTurnAway)
				output.Write("\t\t\t<input type='submit' name='pagedown' value='确定'>\r\n\t<input type='hidden' name='uid' value='"+tDownInfo.s_UserID+"'>\r\n");

				output.Write("\u3000\u3000\u3000\u3000<input type='button' name='closewindow' value='放弃' onclick='javascript:window.close();'>\r\n");

                output.Write(@"          </td>
        </tr>
        <tr> 
          <td>&nbsp;</td>
          <td align='left' valign='top'>" + m_DownParam.DownMsgPop + "<br>\u3000\u3000"+s_DownSpeed+@"</td>
        </tr>
      </table></td>
  </tr>
  <tr>
    <td height='41' bordercolor='#FFFFFF' background='images/mi5_02.gif'>&nbsp;</td>
  </tr>
</table>
</TABLE>
</form>
"); 

				// The script resizes and centres the window to 700 by 526 and, on submit,
				// schedules window.close after CloseTime milliseconds.
				output.Write("<script language='javascript'>\r\n window.resizeTo('700','526'); window.moveTo((screen.width/2-700/2),(screen.height/2-526/2)); "+
                "function Initsubmit()\r\n"+
                "{\r\n\t//this.submit();\r\n\tsetTimeout('window.close();',"+Convert.ToString(m_DownParam.CloseTime,10)+");\r\n}\r\n</script>\r\n");

				WriteFooter(output);
			}
			return bDownFlag;
		}
		#endregion 显示下载信息

		#region 下载功能实体

		//在数据库里增加下载记录
        private int WriteDownLog(string MirrorIP, DownLoad.DownInfo DownInfo,out string ErrorCode)
		{
			// Returns 1 without logging for a prohibited item, -2 for a negative total price, -3
			// for an empty object name, and otherwise the result of the login object's log call,
			// where a negative value sets ErrorCode.
			int i_ExecResult = 0;
			double i_TotalPrice = 0;

			ErrorCode = "0";

			//如果这个资源设置了禁止上网
			if(DownInfo.b_IsProhibit == true)
				return 1;

			// The total is price times discount times pages, for example 0.5 * 0.8 * 10 = 4.0.
			i_TotalPrice = DownInfo.d_Price *  DownInfo.d_Discount * DownInfo.i_objCount;

			if(i_TotalPrice < 0)
			{
				ErrorCode = "ProductPriceError";
				return -2;
			}
			if(DownInfo.s_objName == null || DownInfo.s_objName == "")
			{
				ErrorCode = "4047";
				return -3;
			}

			//除去藏书章
			DownInfo.s_objName = DownOBJ.ClearMark(DownInfo.s_objName);
				
			// An empty range is logged as the full span, so 12 pages give "1-12"; with zero pages
			// it stays empty.
			if(DownInfo.s_objRange == null || DownInfo.s_objRange =="" )
			{
				if(DownInfo.i_objCount > 0)
					DownInfo.s_objRange = "1-"+DownInfo.i_objCount.ToString();
			}

			// Independent mode logs through TPILoginObjEx and passes the mirror IP; the other mode
			// uses TPILoginObj and sends the price in a different argument position.
			if(m_IsIndependentDown)
			{
				i_ExecResult = m_ConnItem.TPILoginObjEx.WriteDownloadLog(MirrorIP, DownInfo.s_objName,DownInfo.i_objSize,DownInfo.s_objRange,DownInfo.i_objCount,
					DownInfo.s_objDescript,DownInfo.s_Product,DownInfo.s_DownType, i_TotalPrice);
				if(i_ExecResult < 0)
					ErrorCode = System.Convert.ToString(m_ConnItem.TPILoginObj.GetErrorCode(),10);
			}
			else
			{
				//这是用于看看我的下载,要在TPI.User.asp里增加
				i_ExecResult = m_ConnItem.TPILoginObj.WriteTPIDownloadLog(DownInfo.s_objName,DownInfo.i_objSize,DownInfo.s_objRange,DownInfo.i_objCount,
					i_TotalPrice,DownInfo.s_objDescript,DownInfo.s_Product,DownInfo.s_DownType);
				if(i_ExecResult < 0)
					ErrorCode = System.Convert.ToString(m_ConnItem.TPILoginObjEx.GetErrorCode(),10);
			}

			//如果发生异常,取得错误代码
			if(i_ExecResult < 0)
				ErrorCode = System.Convert.ToString(m_ConnItem.TPILoginObjEx.GetErrorCode(),10);

			// Whichever branch ran, a negative result ends with ErrorCode read from TPILoginObjEx
			// by the check above this return.
			return i_ExecResult;
		}

		//从系统配置页面取得错误信息
		private string GetLogErrMsg(int iErrCode)
		{
			// Looks up a configured message for codes -1, 1 and 2 and falls back to built-in text
			// only when the setting is null, so an empty setting yields an empty message.
			string sErrrMsg = "";
			switch(iErrCode)
			{
				case -1:
					sErrrMsg = DownOBJ.GetConfigValue("Error_Down_01");
					if(sErrrMsg == null) 
						sErrrMsg = "对不起，中心网站未发现全文！";				//全文不存在
					break;
				case 1:
					sErrrMsg = DownOBJ.GetConfigValue("Error_Down_02");
					if(sErrrMsg == null)
						sErrrMsg = "对不起，服务器太忙无法获取全文。 请稍后刷新页面再试一次！";				//和远程服务器断开 
					break;
				case 2:
                    sErrrMsg = DownOBJ.GetConfigValue("Error_Down_03");
					if(sErrrMsg == null) 
						sErrrMsg = "服务器上发现全文，但下载程序出现异常，请您与管理员联系！";	//文件修复定时任务没有开
					break;

				case 3:
					sErrrMsg = "未定义错误，错误号 3。";
					break;

				default:
					sErrrMsg = "未定义错误，错误号为空。";
					break;
			}

			return sErrrMsg;			
		}


		//从系统配置页面取得错误信息
		private string GetErrMsg(string strDescript, int iUserType, int iErrCode)
		{
			// Builds the HTML error text: codes -1 and 1 put the article title before the message,
			// code 2 puts the text straight after the title, and other codes return the
			// description alone.
			string sError = null;
			string sTemp = GetLogErrMsg(iErrCode);

			switch(iErrCode)
			{
				case -1:
					sError = "[篇名]: "+strDescript+"\r\n<br>" + sTemp + "\r\n<br>";				//全文不存在
					break;
				case 1:
					sError = "[篇名]: "+strDescript+"\r\n<br>" + sTemp + "\r\n<br>";				//和远程服务器断开 
					break;
				case 2:
					sError = "错误信息："+ strDescript+sTemp+"\r\n<br>" ;
					break;

				case 3:
					sError = strDescript;
					break;

				default:	//没有定义的错误
					sError = strDescript;
					break;
			}
			// For any non-zero user type the "not charged this time" note is appended, taken from
			// Error_Down_04 or the built-in text.
			if(iUserType != 0)
			{
				sTemp = DownOBJ.GetConfigValue("Error_Down_04");
				if(sTemp == null)
					sTemp = "您本次操作不扣费！";
				sError += sTemp;
			}

			return sError;
		}

		//处理服务器路径
		private string GetUrlPath(string strUrl)
		{
			string strPath = "";

			if(strUrl == null || strUrl == "") return strPath;

			// LastIndexOf scans the whole string, query part included, so a "/" inside the query
			// moves the cut point.
			strPath = strUrl.Substring(0,strUrl.LastIndexOf("/")+1);

			return strPath;
		}

		//当下载章节或攻页时，取得下载的页码
		private int SetObjCountByDT(string sDownType, int iFilePage, out string s_FilePageRange)
		{
			// Starts from the page count passed in and the range stored in DownOBJ.PARAM, then
			// recounts for some flags; the caller stores both the count and the out range into
			// m_DownInfo.
			int iObjCount = iFilePage;
			s_FilePageRange = this.DownOBJ.PARAM.s_FilePageRange;
			switch(sDownType)
			{
				// catalog recounts the range and then subtracts one page when more than one is
				// counted.
				case "catalog":
					iObjCount = this.DownOBJ.CountPageNum(this.DownOBJ.PARAM.s_FilePageRange);
					if(iObjCount > 1) iObjCount--;
					break;
		
				case "downpage":
					iObjCount = this.DownOBJ.CountPageNum(this.DownOBJ.PARAM.s_FilePageRange);
					break;
				case "cyfddown":
					iObjCount = this.DownOBJ.CountPageNum(this.DownOBJ.PARAM.s_FilePageRange);
					break;
				// readonline clears the range; for product IDs starting with "cyfd" the page count
				// comes from s_FilePage, parsed as a number or, failing that, counted as a range.
				case "readonline":
					if(this.DownOBJ.PARAM.s_ProductID.ToLower().StartsWith("cyfd"))
					{
						try{
							// Convert.ToInt16 throws on non-numeric text or values above 32767,
							// which sends the value to CountPageNum instead.
							iObjCount = System.Convert.ToInt16(this.DownOBJ.PARAM.s_FilePage);
						}catch{
							iObjCount = this.DownOBJ.CountPageNum(this.DownOBJ.PARAM.s_FilePage);
						}
					}
					s_FilePageRange = "";
					break;	
			}

			// A negative count is clamped to zero; InitDownInfo then turns zero into 2.
			if(iObjCount < 0)
				iObjCount = 0;

			return iObjCount;
		}

		//从远程取得文件
		public void  GetRemoteFile(DownOBJ DownOBJ,string Url, string DownMode)
		{
			// An empty URL is only logged and the method returns, so the caller goes on to its
			// next statement.
			if(Url == null || Url == "")
				DownOBJ.WriteLog("获取全文URL为空！");
			else
			{
				DownOBJ.WriteLog("GetUrl::"+Url);
				// Client mode writes the script that DownOBJ builds to open the URL and ends the
				// response; Response.End stops the request, so code after this call does not run.
				if(DownMode == "client")
				{
					this.Page.Response.Write(DownOBJ.ClientOpenWindow(Url));
					this.Page.Response.End();
				}
				else
				{
					// Redirect with true also ends the response, so a successful hand-off never
					// returns to the caller.
					this.Page.Response.Clear();
					this.Page.Response.Redirect(Url, true);
				}
			}
		}

		//处理URL- 
		private string ProcessUrl(string strBaseDownUrl, string strEnCodeFileName, string strFileTitle, string strFilePageRange, string strFileCatalog,string strDOI, string strSiteID, out string strCheckUrl)
		{
			// Builds the download URL and, through the out value, a check URL in the same folder;
			// an empty file name or title shows a FileNameError alert and returns null.
			string strDowndUrl = "";
			strCheckUrl = "";
			if(strEnCodeFileName == null || strEnCodeFileName == "" || strFileTitle == null || strFileTitle == "")
			{
				ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
				ep.ShowAlertMsgByCode("FileNameError", 0);
				return null;
			}

			if(strBaseDownUrl != null && strBaseDownUrl != "")
			{
				if(strBaseDownUrl.EndsWith(".aspx") || strBaseDownUrl.EndsWith(".asp"))
					strDowndUrl = strBaseDownUrl + "?display=chinese&encode="+m_strEncode+"&filename="+ strEnCodeFileName + "&filetitle="+ strFileTitle;
				else
					strDowndUrl = strBaseDownUrl + "&display=chinese&encode="+m_strEncode+"&filename="+ strEnCodeFileName + "&filetitle="+ strFileTitle;
				// dbcode comes from m_DownInfo, so InitDownInfo must have run before any URL is
				// built.
				strDowndUrl = DownOBJ.AddParam("dbcode",m_DownInfo.s_DBCode,true,strDowndUrl);
			}

			// The page range is URL-encoded here; the file title and catalog were encoded earlier
			// in InitDownInfo when the GB encoding flag is set.
			if(strFilePageRange != null && strFilePageRange != "")
				strDowndUrl += "&pager="+System.Web.HttpUtility.UrlEncode(strFilePageRange);

			if(strFileCatalog != null && strFileCatalog != "")
				strDowndUrl += "&catalog="+ strFileCatalog;

			if(strDOI != null && strDOI != "")
				strDowndUrl += "&doi="+ strDOI;

			// The site ID is URL-encoded with the system default encoding, unlike the other
			// values.
			if(strSiteID != null && strSiteID != "")
				strDowndUrl += "&sid="+ System.Web.HttpUtility.UrlEncode(strSiteID,Encoding.Default);

			// The check URL reuses the folder of the finished download URL, so with an empty base
			// it has no host.
			strCheckUrl = GetUrlPath(strDowndUrl) +  m_DownParam.CheckFileUrl + "?display=chinese&encode="+m_strEncode+"&filename="+ strEnCodeFileName + "&downtype=" + m_DownInfo.s_DownFlag;
			return strDowndUrl;
		}

		//本地方式查找方式
		private bool ProcessLocalDown(HtmlTextWriter output, string strBaseDownUrl, string strRefBaseDownUrl, DownLoad.DownParam tParam, int iErrorType, bool bIsRedirect, bool bIsStop, bool bIsCheck)
		{
			// Tries the local download page: sUrl is probed on the document host, while sRefUrl,
			// built the same way on the reference host, is where the browser is sent; Render
			// always calls it with bIsCheck true and bIsStop false, so a failed probe returns
			// false and the caller moves on.
			DownLoad.ResponseStatut oConntent = new DownLoad.ResponseStatut();	//已经找到URL
			string sUrl = null;							//尝试的URL
			string sRefUrl = null;						//Url跳转用
			string strCheckUrl = null;					//检测URL
			string strObjName = m_DownInfo.s_objName;
			string strErrCode = "";
			int iLogResult = 0;							//下载记录结果
			int iCheckResult = 0;						//URL测试结果
			bool bLastResult = true;

			// Both URLs carry the same encoded file name, title, range, catalog, DOI and site ID;
			// only the base differs.
			sUrl = ProcessUrl(strBaseDownUrl, tParam.s_DiscFNEncode,tParam.s_FileTitle,tParam.s_FilePageRange,tParam.s_FileCatalog,tParam.s_DOI,tParam.s_SiteID,out strCheckUrl);
			// This second call overwrites strCheckUrl from the first one.
			sRefUrl = ProcessUrl(strRefBaseDownUrl, tParam.s_DiscFNEncode,tParam.s_FileTitle,tParam.s_FilePageRange,tParam.s_FileCatalog,tParam.s_DOI,tParam.s_SiteID, out strCheckUrl);

			//只有在不检查本地文件时,才写
			if(!bIsCheck)
			{
				// Without a check the download is logged first; a log failure shows the price
				// error for -2 or the returned error code otherwise, and returns false with no
				// redirect.
				iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
				if(iLogResult < 0)
				{
					if(iLogResult == -2)
					{
						ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
						ep.ShowAlertMsgByCode("ProductPriceError", 1);
					}
					else
					{
						ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
						ep.ShowAlertMsgByCode(strErrCode, 1);
					}

					bLastResult = false;
					return bLastResult;
				}
				//重定向下载地址
				GetRemoteFile(DownOBJ, sRefUrl, this.m_DownMode);
				// Reached only when GetRemoteFile returned, which happens when the redirect URL
				// was empty, because a real hand-off ends the response.
				return true;
			}
			else
			{
				//如果检测URL通过
				if((iCheckResult = DownOBJ.CheckUrl(sUrl, ref oConntent)) == 1)
				{
					// A probe result of 1 counts as found; the reported file size and final URL
					// are kept before the log record is written.
					tParam.s_FileSize = oConntent.FileSize;
					this.m_RecInfo.s_GetFileUrl = oConntent.AbsoluteUri;
					//是否跳转到远程[目前是对shtml文档强制跳转]
					if(bIsRedirect)
					{
						// Both the redirect and non-redirect branches write the same log record
						// and handle failure the same way before the hand-off.
						iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
						if(iLogResult<0)					//用于识别新下载文件的定价
						{
							if(iLogResult == -2)
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("ProductPriceError", 1);
							}
							else
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode(strErrCode, 1);
							}

							bLastResult = false;
							return bLastResult;
						}
						// This marker goes on the probe URL, while the hand-off below uses
						// sRefUrl.
						sUrl += "&get=yes";
					}
					else				//只有在不跳转时，
					{
						iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
						if(iLogResult<0)					//用于识别新下载文件的定价
						{
							if(iLogResult == -2)
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("ProductPriceError", 1);
							}
							else
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode(strErrCode, 1);
							}

							bLastResult = false;
							return bLastResult;
						}
					}

					//替换下载页面名称
					GetRemoteFile(DownOBJ, RegxFileTitle(sRefUrl,tParam.s_FileTitle), this.m_DownMode);
				}
				else if(bIsStop)
				{
					// Only with bIsStop set does a failed probe end the request here, by writing
					// an error page; without it the method returns false.
					string strErr = "";
					string strTemp = "";
					if(iErrorType == 2)
					{
						strTemp = "<a target='_blank' href='"+sUrl+"'>"+m_DownInfo.s_objDescript+"</a>";
					}
					else									//显示文章名称
						strTemp = m_DownInfo.s_objDescript;

					// The message is built from the article title, user type and the caller's
					// error type; strTemp is not used in it.
					strErr = GetErrMsg(m_DownInfo.s_objDescript, m_DownInfo.i_UserType, iErrorType);
					WriteErr(output, strErr);
					//增加内容
					this.Page.Response.Write("<table style='display:none'><tr><td>");
					// The probe's response body and final URL are written inside a hidden table
					// before the response ends.
					this.Page.Response.Write(oConntent.ConntentBody+"<br>");
					this.Page.Response.Write(oConntent.AbsoluteUri);
					this.Page.Response.Write("</tr></td></table>");
					

					this.Page.Response.End();
				}
				else
					bLastResult = false;

				// True here means the response was already handed off or ended; false tells the
				// caller to try its next source.
				return bLastResult;
			}
		}

		//只查远程文件方式
		private bool ProcessDown(HtmlTextWriter output, string strBaseDownUrl, DownLoad.DownParam tParam, int iErrorType, bool bIsRedirect, bool bIsStop, bool bIsCheck)
		{
			// Same flow as ProcessLocalDown but with one URL for both probe and hand-off; Render
			// passes bIsStop false for intermediate sources and true for the last one, which must
			// either redirect or end with an error page.
			DownLoad.ResponseStatut oConntent = new DownLoad.ResponseStatut();	//已经找到URL
			string sUrl = null;							//尝试的URL
			string strCheckUrl = null;					//检测URL
			string strObjName = m_DownInfo.s_objName;
			string strErrCode = "";
			int iLogResult = 0;							//下载记录结果
			int iCheckResult = 0;						//URL测试结果
			bool bLastResult = true;

			// The out check URL is built but not probed; DownOBJ.CheckUrl is given the download
			// URL itself.
			sUrl = ProcessUrl(strBaseDownUrl, tParam.s_DiscFNEncode,tParam.s_FileTitle,tParam.s_FilePageRange,tParam.s_FileCatalog,tParam.s_DOI,tParam.s_SiteID,out strCheckUrl);

			//只有在不检查本地文件时,才写
			if(!bIsCheck)
			{
				// With bIsCheck false, as for the send-mail pages, the download is logged and
				// handed off without any probe.
				iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
				if(iLogResult < 0)
				{
					if(iLogResult == -2)
					{
						ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
						ep.ShowAlertMsgByCode("ProductPriceError", 1);
					}
					else
					{
						ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
						ep.ShowAlertMsgByCode(strErrCode, 1);
					}
					bLastResult = false;
					return bLastResult;
				}
				//重定向下载地址
				GetRemoteFile(DownOBJ, sUrl, this.m_DownMode);
				// Reached only when GetRemoteFile returned without ending the response, that is,
				// for an empty URL.
				return true;
			}
			else
			{
				//如果检测URL通过
				if((iCheckResult = DownOBJ.CheckUrl(sUrl, ref oConntent)) == 1)
				{
					// A probe result of 1 counts as found; any other code falls to the stop or
					// return-false branches.
					tParam.s_FileSize = oConntent.FileSize;
					this.m_RecInfo.s_GetFileUrl = oConntent.AbsoluteUri;
					//是否跳转到远程[目前是对shtml文档强制跳转]
					if(bIsRedirect)
					{
						iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
						if(iLogResult<0)					//用于识别新下载文件的定价
						{
							if(iLogResult == -2)
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("ProductPriceError", 1);
							}
							else
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode(strErrCode, 1);
							}

							bLastResult = false;
							return bLastResult;
						}
						// get=yes is added only when redirecting, and the hand-off below then uses
						// this probe URL rather than the final address reported by the probe.
						sUrl += "&get=yes";
					}
					else				//只有在不跳转时，
					{
						iLogResult = WriteDownLog("", m_DownInfo,out strErrCode);
						if(iLogResult<0)					//用于识别新下载文件的定价
						{
							if(iLogResult == -2)
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("ProductPriceError", 1);
							}
							else
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode(strErrCode, 1);
							}

							bLastResult = false;
							return bLastResult;
						}
					}

					//替换下载页面名称：跳转时转到带 get=yes 的下载程序地址
					{
						// With redirect the browser goes to the forwarding URL plus get=yes;
						// without it, to the final URL the probe reached; in both cases the
						// filetitle value is replaced with the title from the parameters.
						GetRemoteFile(DownOBJ, RegxFileTitle(bIsRedirect ? sUrl : oConntent.AbsoluteUri,tParam.s_FileTitle), this.m_DownMode);
					}
				}
				else if(bIsStop)
				{
					// A refused download is logged with the reason string only on the stopping
					// path, so intermediate failures leave no record.
					m_ConnItem.TPILoginObj.WriteTurnawayDownloadLog(m_DownInfo.s_objName,m_DownInfo.i_objSize,m_DownInfo.s_objRange,m_DownInfo.i_objCount,
						m_DownInfo.s_objDescript,m_DownInfo.s_Product,m_DownInfo.s_DownType,GetErrReasion(oConntent));

					string strErr = "";
					string strTemp = "";
					if(iErrorType == 2)
					{
						strTemp = "<a target='_blank' href='"+sUrl+"'>"+m_DownInfo.s_objDescript+"</a>";
					}
					else									//显示文章名称
						strTemp = m_DownInfo.s_objDescript;

				    strErr = GetErrMsg(m_DownInfo.s_objDescript, m_DownInfo.i_UserType, iErrorType);

					WriteErr(output, strErr);
					//增加内容
					this.Page.Response.Write("<table style='display:none'><tr><td>");
					// The reason string is written in a hidden table so it is in the page source
					// but not shown.
					this.Page.Response.Write(GetErrReasion(oConntent));

					this.Page.Response.Write("</tr></td></table>");


					// Ending the response here keeps the rest of Render from writing anything
					// after the error page.
					this.Page.Response.End();
				}
				else
					bLastResult = false;

				return bLastResult;
			}
		}

		private string GetErrReasion(DownLoad.ResponseStatut tConntent)
		{
			Uri strRequUrl;
			string strReason = "@{0}|{1}|{2}|{3}|{4}|{5}";
			// When the probe recorded no final URL, the host, port and path are taken from the
			// current request URL instead.
			if(tConntent.AbsoluteUri == string.Empty)
				strRequUrl = this.Page.Request.Url;
			else
				strRequUrl = new Uri(tConntent.AbsoluteUri);
			string content = DownOBJ.RegexDownError(tConntent.ConntentBody);
			strReason= string.Format(strReason,strRequUrl.Host,strRequUrl.Port.ToString(),strRequUrl.AbsolutePath,
				tConntent.StatusCode,content,tConntent.StatusDescription);
			return strReason;
		}

		private string RegxFileTitle(string sUrl, string sFileTitle)
		{
			if(sUrl == null || sUrl == "")
				return "";

			// Replaces each filetitle value up to the next "&", case-insensitively, so
			// "a.asp?filetitle=old&x=1" with title "New" gives "a.asp?filetitle=New&x=1"; an empty
			// URL returns "".
			string pattern = "filetitle=[^&]*";
			sUrl = Regex.Replace(sUrl, pattern, "filetitle="+sFileTitle, RegexOptions.IgnoreCase);

			return sUrl;
		}

	

		//初始化请求参数
		private void InitRequestParam(ref DownLoad.DownParam Param, ref DownLoad.RecFileInfo tRecInfo)
		{
			// The filerange value may be an encoded item; when present its Filerange entry is
			// taken as the page range.
			Param.itemFileRange = this.Page.Request["filerange"];
			if(Param.itemFileRange != null && Param.itemFileRange != "")
				Param.s_FilePageRange = DownOBJ.CodeUtility.urlGetItem(Param.itemFileRange, "Filerange");
			else
				Param.s_FilePageRange = this.Page.Request["filerange"];

			// The query string wins over the form for catalog, as for the other fields read below.
			Param.s_FileCatalog = this.Page.Request.QueryString["catalog"];
			if(Param.s_FileCatalog == null || Param.s_FileCatalog == "")
				Param.s_FileCatalog = this.Page.Request.Form["catalog"];

			// A cached record with a file name replaces request parsing: values come from the
			// cache, except that a range or catalog already given in the request is kept.
			if(tRecInfo.s_FileName != null)
			{
				//这是用于改进后的下载方式
				Param.itemFileName = "";
				Param.itemFileInfo = "";
				Param.itemProduct = "";

				// The raw encoded items are cleared because the cached record already carries
				// decoded values, and InitDownInfo then takes price and user type from the record.
				Param.s_DownLoadFlag = tRecInfo.s_DownFlag;
				Param.s_FileTitle = tRecInfo.s_FileTitle;
				if(Param.s_FileCatalog == null || Param.s_FileCatalog == "")
					Param.s_FileCatalog = tRecInfo.s_Catalog;

				Param.s_TableName = tRecInfo.s_RecTableName;
				Param.s_FilePage = tRecInfo.s_FilePage;

				if(Param.s_FilePageRange == null || Param.s_FilePageRange == "")
					Param.s_FilePageRange = tRecInfo.s_FilePageRange;

				Param.s_FileSize = tRecInfo.s_FileSize;
				Param.s_UserID = tRecInfo.s_UID;
				Param.s_SiteID = tRecInfo.s_SiteID;
				Param.s_Pykm = tRecInfo.s_Pykm;
				Param.s_ProductID = tRecInfo.s_ProductID;
				Param.s_DOI = tRecInfo.s_DOI;
				Param.iTimeStamp = 0;
				Param.s_DiscNum = tRecInfo.s_DiskNumber;
				Param.s_FileName = tRecInfo.s_FileName;
				// The combined "disc.file" value has the same shape as the decoded request value,
				// so later encoding in InitDownInfo works the same way for both sources.
				Param.s_DiscFNDncode = tRecInfo.s_DiskNumber+"."+tRecInfo.s_FileName;
			}
			else if(this.Page.Site == null)//只有在不集成这个类时，用这个解析，否则使用属性就可以了
			{
				// Request parsing is done only when the page is not sited; fileinfo, filepage and
				// pinfo hold encoded items read with urlGetItem.
				Param.itemFileName = this.Page.Request["fileinfo"];
				Param.itemFileInfo = this.Page.Request["filepage"];
				Param.itemProduct = this.Page.Request["pinfo"];

				// Each field below is read from the query string first and from the posted form
				// when the query value is null or empty.
				Param.s_DownLoadFlag = this.Page.Request.QueryString["dflag"];
				if(Param.s_DownLoadFlag == null || Param.s_DownLoadFlag == "")
					Param.s_DownLoadFlag = this.Page.Request.Form["dflag"];

				Param.s_FileTitle = this.Page.Request.QueryString["filetitle"];
				if(Param.s_FileTitle == null || Param.s_FileTitle == "")
					Param.s_FileTitle = this.Page.Request.Form["filetitle"];

				Param.s_SiteID = this.Page.Request.QueryString["sid"];
				if(Param.s_SiteID == null || Param.s_SiteID == "")
					Param.s_SiteID = this.Page.Request.Form["sid"];

				Param.s_TableName = this.Page.Request.QueryString["dbcode"];
				if(Param.s_TableName == null || Param.s_TableName == "")
					Param.s_TableName = this.Page.Request.Form["dbcode"];

				if(Param.itemFileInfo != null && Param.itemFileInfo != "")
					Param.s_FilePage = DownOBJ.CodeUtility.urlGetItem(Param.itemFileInfo, "FilePage");
				else
					Param.s_FilePage = this.Page.Request["filepage"];

				Param.s_FileSize = this.Page.Request.QueryString["filesize"];
				if(Param.s_FileSize == null || Param.s_FileSize == "")
					Param.s_FileSize = this.Page.Request.Form["filesize"];

				Param.s_UserID = this.Page.Request.QueryString["UID"];
				if(Param.s_UserID == null || Param.s_UserID == "")
					Param.s_UserID = this.Page.Request.Form["UID"];

				Param.s_Pykm = this.Page.Request.QueryString["pykm"];
				if(Param.s_Pykm == null || Param.s_Pykm == "")
					Param.s_Pykm = this.Page.Request.Form["pykm"];

				Param.s_ProductID = this.Page.Request.QueryString["pid"];
				if(Param.s_ProductID == null || Param.s_ProductID == "")
					Param.s_ProductID = this.Page.Request.Form["pid"];

				Param.s_DOI = this.Page.Request.QueryString["doi"];
				if(Param.s_DOI == null || Param.s_DOI == "")
					Param.s_DOI = this.Page.Request.Form["doi"];

				//用于做文件是否有效的判断
				//Timestamp    : 时间戳
				Param.iTimeStamp = DownOBJ.CodeUtility.urlTimeOut(Param.itemFileName);
				// A timestamp of 43200 or more shows the FileKeepSecret alert and returns early,
				// so the download type is not set and the title is not cleaned.
				if(Param.iTimeStamp >= 43200)
				{
					//上次下载时间过长
					m_ErrorCode = "FileKeepSecret";

					ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
					ep.ShowAlertMsgByCode(m_ErrorCode, 0);
					return;
				}

				if(Param.itemFileName != null && Param.itemFileName != "")
				{
					int iPos =0;

					// Decoding takes the FileName item from the encoded fileinfo value; an empty
					// result shows the FileNameError alert and returns early.
					Param.s_DiscFNDncode = FileNameDeCode(Param.s_DownLoadFlag,Param.itemFileName, DownOBJ);
					if(Param.s_DiscFNDncode == null || Param.s_DiscFNDncode == "")
					{
						//文件信息无效！
						m_ErrorCode = "FileNameError";

						ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
						ep.ShowAlertMsgByCode(m_ErrorCode, 0);
						return;
					}

					// The value is split at its first dot, so "ABC.file.caj" gives disc "ABC" and
					// file "file.caj".
					iPos = Param.s_DiscFNDncode.IndexOf(".");
					Param.s_DiscNum = Param.s_DiscFNDncode.Substring(0,iPos);
					Param.s_FileName = Param.s_DiscFNDncode.Substring(iPos+1);
				}
			}
			//取得下载类型
			Param.s_DownType = GetDownType(Param.s_DownLoadFlag);

			// The title is cleaned by DownOBJ after the download type is set, whichever source the
			// values came from.
			Param.s_FileTitle = DownOBJ.ClearFileName(Param.s_FileTitle);
		}


		//初始化DownInfo
		private bool InitDownInfo(DownLoad.RecFileInfo tRecInfo, ref DownLoad.DownParam Param)
		{
			bool bResult = true;
			DownOBJ.WriteLog("标题:"+Param.s_FileTitle+" 光盘号:["+Param.s_DiscNum+"] 文件名:["+Param.s_FileName+"]");


			//初始化下载页面相关的参数参数：根据一些属性/下载代码推断
			//判断是否有可能计费信息
			if(Param.s_FilePageRange != null && Param.s_FilePageRange != "")
			{
				// A range sets both the billed range and the total-page text, and its page count.
				m_DownInfo.s_objRange = Param.s_FilePageRange.Trim();
				m_DownInfo.s_objSumPage = m_DownInfo.s_objRange;
				m_DownInfo.i_objCount = DownOBJ.CountPageNum(m_DownInfo.s_objRange);
			}

			if(Param.s_FilePage != null && Param.s_FilePage != "")
			{
				m_DownInfo.s_objSumPage = Param.s_FilePage;
				// Without a range the single page value is used as the range and parsed as the
				// count, which throws on non-numeric text.
				if(m_DownInfo.s_objRange == null || m_DownInfo.s_objRange=="")
				{
					m_DownInfo.s_objRange = Param.s_FilePage.Trim();
					m_DownInfo.i_objCount = System.Convert.ToInt16(Param.s_FilePage, 10);
				}
			}

			//根据下载类型，如果是catalog,则自动页面减１
			m_DownInfo.i_objCount = SetObjCountByDT(tRecInfo.s_DownFlag, m_DownInfo.i_objCount, out m_DownInfo.s_objRange);
			// SetObjCountByDT uses the flag from the cached record, not the request flag, and a
			// resulting count of zero is raised to 2.
			if(m_DownInfo.i_objCount == 0)
				m_DownInfo.i_objCount = 2;

			if(Param.s_FileName != null && Param.s_FileName != "")
				m_DownInfo.s_objName = Param.s_FileName;

			if(Param.s_ProductID != null && Param.s_ProductID != "")
				m_DownInfo.s_Product = Param.s_ProductID;

			// The table name from the request is mapped to a database code, which ProcessUrl later
			// sends as dbcode.
			if(Param.s_TableName != null && Param.s_TableName != "")
				m_DownInfo.s_DBCode = m_Common.FindDbCode(Param.s_TableName);

			if(Param.s_FileTitle != null && Param.s_FileTitle != "")
			{
				// The plain title is kept for display and logging before the parameter copy is
				// URL-encoded for the download URLs.
				m_DownInfo.s_objDescript = Param.s_FileTitle;
				// With the GB encoding flag set the title is encoded with DownOBJ's encoding;
				// otherwise it goes into URLs as it stands.
				if(IsGBEnCode)
					Param.s_FileTitle = System.Web.HttpUtility.UrlEncode(Param.s_FileTitle, this.DownOBJ.EnCodeMode);
			}

			if(Param.s_FileCatalog != null && Param.s_FileCatalog != "")
			{
				// The catalog is cleaned the same way as the title before it is added to the
				// description.
				Param.s_FileCatalog = DownOBJ.ClearFileName(Param.s_FileCatalog);
				//加上标题
				if(Param.s_DownLoadFlag == "catalog" ||Param.s_DownLoadFlag == "downpage" ||Param.s_DownLoadFlag == "cyfddown")
				{
					// For catalog, downpage and cyfddown the description becomes
					// "title_catalog_range", for example "T_C_3-5", which is what the log and the
					// confirmation page show.
					m_DownInfo.s_objDescript = string.Format("{0}_{1}",m_DownInfo.s_objDescript, Param.s_FileCatalog);
					m_DownInfo.s_objDescript = string.Format("{0}_{1}",m_DownInfo.s_objDescript,m_DownInfo.s_objRange);
				}

				// The catalog sent in URLs is encoded only after it was added to the description.
				if(IsGBEnCode)
					Param.s_FileCatalog = System.Web.HttpUtility.UrlEncode(Param.s_FileCatalog, this.DownOBJ.EnCodeMode);
			}


			if(Param.s_FileSize != null && Param.s_FileSize != "")
			{
				// DownOBJ normalises the size text before it is parsed as an Int32 number of K,
				// which throws if the result is not numeric.
				Param.s_FileSize = DownOBJ.ProcessObjectSize(Param.s_FileSize);
				m_DownInfo.i_objSize = System.Convert.ToInt32(Param.s_FileSize, 10);
			}

			//处理产品信息
			if(Param.itemProduct != null && Param.itemProduct != "")
			{
				// An encoded product item supplies price (PC), discount (DC), right (UR) and user
				// type (UT); each Convert call throws on text it cannot parse.
				m_DownInfo.d_Price = System.Convert.ToDouble(DownOBJ.CodeUtility.urlGetItem(Param.itemProduct, "PC"));
				m_DownInfo.d_Discount = System.Convert.ToDouble(DownOBJ.CodeUtility.urlGetItem(Param.itemProduct, "DC"));
				m_DownInfo.b_UserRight = System.Convert.ToBoolean(DownOBJ.CodeUtility.urlGetItem(Param.itemProduct, "UR"));
				m_DownInfo.i_UserType = System.Convert.ToInt16(DownOBJ.CodeUtility.urlGetItem(Param.itemProduct, "UT"));
			}
			else		//如果用户状态是trial，价格折扣，就应该为零
			{
				// Without that item the values come from the cached record, where Render has
				// already stored the price and discount from the login object.
				m_DownInfo.d_Price = tRecInfo.d_Price;
				m_DownInfo.d_Discount = tRecInfo.d_Discount;
				m_DownInfo.b_UserRight = tRecInfo.b_UserRight;
				m_DownInfo.i_UserType = tRecInfo.i_UserType;
			}

			// The same total as on the confirmation page decides whether that page is shown at
			// all.
			double d_TotalPrice = 0.0;
			//判断是否需要显示价格信息
			//取得需要的价钱
			d_TotalPrice = DownOBJ.GetPrice(m_DownInfo.i_objCount,m_DownInfo.d_Price,m_DownInfo.d_Discount);
			int iDispFlag = 0;

			{
				// Both branches ask TPILoginObj, so the display flag comes from the same object in
				// either mode.
				if(m_IsIndependentDown )
					iDispFlag = m_ConnItem.TPILoginObj.IsShowBalanceInfo(m_DownInfo.s_DBCode, d_TotalPrice);
				else
					iDispFlag = m_ConnItem.TPILoginObj.IsShowBalanceInfo(m_DownInfo.s_DBCode, d_TotalPrice);

			}

			// Only a result of exactly 1 turns on the price confirmation page.
			if( iDispFlag == 1)
				m_DownInfo.b_IsDispPrice = true;
			else
				m_DownInfo.b_IsDispPrice = false;

			//余额情况
			if(m_DownInfo.i_UserType != 0)
				if(m_IsIndependentDown )
				    m_DownInfo.d_AccountBalance = m_ConnItem.TPILoginObjEx.GetUserBanlance(m_DownInfo.s_Product, ref m_DownInfo.d_UserTicket);
				else
				    m_DownInfo.d_AccountBalance = m_ConnItem.TPILoginObj.GetUserBanlance(m_DownInfo.s_Product, ref m_DownInfo.d_UserTicket);
			
			// The balance is fetched only for a non-zero user type, and a negative balance is
			// shown as zero.
			if(m_DownInfo.d_AccountBalance < 0)
				m_DownInfo.d_AccountBalance = 0;

			// Type and flag are copied last so that the log and the check URL use the values
			// settled by InitRequestParam.
			m_DownInfo.s_UserID = Param.s_UserID;
			m_DownInfo.s_DownType = Param.s_DownType;
			m_DownInfo.s_DownFlag = Param.s_DownLoadFlag;

			//判断是否是禁止上网
			bool bProstatus = DownOBJ.SearchProhibit(Param.s_Pykm, m_DownParam.ProhibitTable, m_ConnItem, out m_DownInfo.i_ToDo);
			// SearchProhibit returning true means the item is allowed, so b_IsProhibit is its
			// negation; i_ToDo is set by the same call.
			if(bProstatus == true)
				m_DownInfo.b_IsProhibit = false;
			else
				m_DownInfo.b_IsProhibit = true;

			if(m_DownInfo.b_IsProhibit && m_DownInfo.i_ToDo != 3)
			{
				m_ErrorCode = "FileKeepSecret";
				bResult = false;
				return bResult;
			}

			//处理由CDMD和后台调用时的问题
			Param.s_DiscFNEncode = FileNameEnCode(Param.s_DownLoadFlag, Param.s_DiscFNDncode, DownOBJ);
			// s_DiscFNEncode, built just above, is the filename value that every ProcessUrl call
			// sends.
			return bResult;
		}

		//初始化用户信息
		private bool InitCommByUID(string UID)
		{
			// True only when a non-empty user ID is accepted by TPILoginObjEx.Init with a result
			// of 1; an empty ID or any exception gives false.
			bool bResult = true;
			try
			{
				if(UID != null && UID != "")
				{
					if(m_ConnItem.TPILoginObjEx.Init(UID) != 1)
						bResult = false;
				}
				else
					bResult = false;
			}
			catch
			{
				bResult = false;
			}
			return bResult;
		}

		//处理Session中保存的内容：解密
		private string FileNameDeCode(string DownFlag, string ParamItem, DownLoad.DownOBJ DownOBJ)
		{	
			// Returns the FileName item from the encoded parameter; the flag argument does not
			// change the result.
			string strDeCodeFileName = DownOBJ.CodeUtility.urlGetItem(ParamItem, "FileName");
			return strDeCodeFileName;
		}

		//对文件名进行编码
		private string FileNameEnCode(string DownFlag, string DeCodeFileName, DownLoad.DownOBJ DownOBJ)
		{
			// Starts from an empty item string, so the result holds only the FileName entry set to
			// the "disc.file" value.
			string strEnCodeFileName = "";
			strEnCodeFileName = DownOBJ.CodeUtility.urlSetItem(strEnCodeFileName, "FileName", DeCodeFileName);
			return strEnCodeFileName;
		}

		//本地查找文件
		private bool FindLocalFile(string DiskPathMdb,ref DownLoad.DownParam Param, out string ExistFileName)
		{
			// Returns true when GetExistFileName finds a file; it also records the name length and
			// the lowercase last three characters, so "x.PDF" gives "pdf".
			bool bResult = false;
			ExistFileName = GetExistFileName(Param.s_DiscNum, Param.s_FileName, DiskPathMdb, Param.s_DownLoadFlag);

			//如果找到了有效的本地文件
			if(ExistFileName != null)
			{
				bResult = true;
				Param.iFNLen = ExistFileName.Length;
				Param.s_ExistFileExp = ExistFileName.Substring(Param.iFNLen-3).ToLower();

				// When the size is still unknown it is taken from the file in whole K, so 150000
				// bytes give 146.
				if(m_DownInfo.i_objSize == 0)
				{
					FileInfo tFileInfo = new FileInfo(ExistFileName);
					if(tFileInfo != null)
					{
						Param.s_FileDirPath = tFileInfo.DirectoryName;
						m_DownInfo.i_objSize = System.Convert.ToInt32(tFileInfo.Length/1024);
					}
				}
			}
			return bResult;
		}

		//检测DOC是否需要用send方式检查一遍
		private bool CheckSendDOC(DownLoad.DownParam tParam,ref string LocalUrl)
		{
			// Probes a send-style copy of the local page and, when it answers with 1 or 2,
			// rewrites LocalUrl by reference so the local attempt that follows uses the send page.
			if(!m_IsCheckSend)
				return false;
			DownLoad.ResponseStatut objConntent = new DownLoad.ResponseStatut();
			bool Result = false;
			string strCheckUrl = "";
			string sUrl ="";

			int Pos = LocalUrl.LastIndexOf("/");
			sUrl = LocalUrl.Substring(0,Pos+1)+"send"+LocalUrl.Substring(Pos);

			// This probe passes the file name where the other attempts pass the title.
			sUrl = ProcessUrl(sUrl, tParam.s_DiscFNEncode,tParam.s_FileName,tParam.s_FilePageRange,tParam.s_FileCatalog,tParam.s_DOI,tParam.s_SiteID,out strCheckUrl);
			int CheckResult = DownOBJ.CheckUrl(sUrl, ref objConntent);
			// The size is taken from the probe only when the response is not HTML.
			if(objConntent.ConntentType != null && objConntent.ConntentType.ToLower() != "text/html")
				tParam.s_FileSize = objConntent.FileSize;
			// Result codes 1 and 2 both count as found here, unlike ProcessDown and
			// ProcessLocalDown, which accept only 1.
			if(CheckResult == 1 || CheckResult == 2)
			{
				Result = true;
				LocalUrl = LocalUrl.Substring(0,Pos+1)+"send"+LocalUrl.Substring(Pos);
				m_DownParam.ExistFileName = tParam.s_FileName;
				m_DownParam.IsExistLocalFile = true;
			}
			return Result; 
		}

		//初始化DownOBJ
		private void InitDownOBJ()
		{
			// Must run before InitResourceVar and Render, which both call DownOBJ; the log file
			// name and encoding flag come from the base class.
			DownOBJ = new DownLoad.DownOBJ(IsGBEnCode);
			DownOBJ.LogFileName = m_LogFileName;
			m_ConnItem = DownOBJ.BuildConnect(IsDesignMode);
			m_DownMode = DownOBJ.GetFileMode();
			// Client mode always turns off remote probing; other modes take the probe setting from
			// configuration.
			if(m_DownMode == "client")
				m_DownParam.IsCehck = false;
			else
				m_DownParam.IsCehck = DownOBJ.GetIsCheckGetFileUrl();
			m_DownParam.IsRedirect = DownOBJ.GetIsRedirectUrl();
			// Only the exact text "false" turns off the local attempt; any other value leaves it
			// as set.
			string checkconfig = DownOBJ.GetConfigValue("IsCheckLocal");
			if(checkconfig == "false")
				m_DownParam.IsCheckLocal = false;
		}

		//初始化本地下载页面：独立下载程序用 PribezaFullTextDown 的页面，否则用本应用目录下的页面；保留属性设置的页面
		private void InitLocalUrl()
		{
			// The independent set uses fixed root paths, the other set uses m_AppPath, which
			// InitAppPath sets during OnInit.
			LocalDownFile tLocFile = m_IsIndependentDown ? new LocalDownFile(true) : new LocalDownFile(m_AppPath);
			m_LocFile.Local_CAJDownUrl = GetLocalUrl(m_LocFile.Local_CAJDownUrl, tLocFile.Local_CAJDownUrl);
			m_LocFile.Local_PDFDownUrl = GetLocalUrl(m_LocFile.Local_PDFDownUrl, tLocFile.Local_PDFDownUrl);
			m_LocFile.Local_SendMailUrl = GetLocalUrl(m_LocFile.Local_SendMailUrl, tLocFile.Local_SendMailUrl);
			m_LocFile.Local_CAADownURL = GetLocalUrl(m_LocFile.Local_CAADownURL, tLocFile.Local_CAADownURL);
			m_LocFile.Local_NHDownUrl = GetLocalUrl(m_LocFile.Local_NHDownUrl, tLocFile.Local_NHDownUrl);
			m_LocFile.Local_CATDownUrl = GetLocalUrl(m_LocFile.Local_CATDownUrl, tLocFile.Local_CATDownUrl);
			m_LocFile.Local_CPFDDownUrl = GetLocalUrl(m_LocFile.Local_CPFDDownUrl, tLocFile.Local_CPFDDownUrl);
		}

		/// <summary>
		/// Returns the configured page when it is non-empty and the default page otherwise.
		/// </summary>
		private string GetLocalUrl(string strUrl, string strDefaultUrl)
		{
			return (strUrl == null || strUrl == "") ? strDefaultUrl : strUrl;
		}

		//初始化资源变量
		private void InitResourceVar()
		{
			// Resources are read from this assembly under the name supplied by the base class; the
			// prompt text is converted when the language is traditional Chinese.
			m_rm = new ResourceManager(m_strResourceFileName, typeof(TpiDownload).Assembly);
			//初始化下载提示内容
			m_DownParam.DownMsgPop = m_rm.GetString("DownMsgPop");
			//如果是繁体
			if(语言种类 == TpiDownOutTable.LanguageType.繁体)
				m_DownParam.DownMsgPop = TPI.Encode.ConvertGBToBG(m_DownParam.DownMsgPop);
			//初始化下载窗口关闭等待时间
			string CloseTime = DownOBJ.GetConfigValue("CloseDownWinTime");
			// A non-empty CloseDownWinTime setting is parsed as a base-10 Int32, which throws on
			// non-numeric text; empty or missing gives 30000.
			m_DownParam.CloseTime = ((CloseTime!=null)&&(CloseTime!="")) ?Convert.ToInt32(CloseTime,10):30000;
		}

		//初始化Rec信息
		private bool InitRecInfo(ref DownLoad.RecFileInfo tRecInfo)
		{
			// Returns false when the dk query value is empty or has no cache entry; a found entry
			// is copied into the record and is not removed from the cache.
			bool Result = true;
			string strDK = this.Page.Request.QueryString["dk"];
			if(strDK == null || strDK == "")
			{
				Result = false;
				return Result;
			}
			// The cached object is cast to RecFileInfo, so an entry of another type throws here.
			if(HttpContext.Current.Cache[strDK] != null)
				tRecInfo = (DownLoad.RecFileInfo)HttpContext.Current.Cache[strDK];
			else
			{
				Result = false;
				return Result;
			}
			return Result;
		}
		#endregion 下载功能实体
		#region 重载
		//重载OnInit
		protected override void OnInit(EventArgs e)
		{
			// In design mode nothing below runs, which leaves DownOBJ null; Render returns before
			// using it in that case.
			base.OnInit (e);
			//在设计状态下,不初始化这些变量
			if(this.IsDesignMode == true)
				return;

			// The encoding value is set first because the language type and the URLs built later
			// depend on it.
			m_strEncode = this.GetEncode();				//传递到远程服务器的编码信息
			InitLanguageType(m_strEncode);
			InitPicPath();
			InitAppPath();
			// DownOBJ must exist before InitResourceVar reads configuration through it and before
			// the server info is filled.
			InitDownOBJ();
			InitResourceVar();
            // Server info comes last, from the current page, and supplies every host Render joins
            // with page names.
            DownOBJ.InitServerInfo(this.Page, ref m_ServerInfo);
		}

		//重载Render
		protected override void Render(HtmlTextWriter output)
		{
			//在设计状态下,显示控件
			if (IsDesignMode)
			{
				// The designer only sees this placeholder text; no request is processed.
				output.Write("[PRIBEZA 全文下载组件,请右键单击调整属性]");
				return;
			}

			// The non-independent mode takes its user context from the global connection and the
			// cached record; the independent mode reads the request and logs in by user ID.
			if (!m_IsIndependentDown)
			{
				//如果是使用全局变量
				m_ConnItem = DownOBJ.BuildConnect(IsDesignMode);
				// The connection is rebuilt per render, and a failed check ends rendering
				// silently.
				if(!DownOBJ.CheckConnItem(m_ConnItem, true))
					return;

				//解析出全局变量
				if (!m_IsIndependentDown && ( !InitRecInfo(ref m_RecInfo)))
				{
					// A missing or expired dk cache entry shows alert 4050 and stops.
					ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
					ep.ShowAlertMsgByCode("4050", 0);
					return;
				}
				//取得相应参数 - 解析出实体参数
				this.InitRequestParam(ref DownOBJ.PARAM, ref m_RecInfo);
				// The price and discount for the download product are stored into the cached
				// record before InitDownInfo copies them.
				m_RecInfo.d_Price = m_ConnItem.TPILoginObj.GetProductDisCountAndPrice("下载", "", "", m_RecInfo.s_ProductID, ref m_RecInfo.d_Discount);
			}
			else
			{
				//解析出实体参数
				this.InitRequestParam(ref DownOBJ.PARAM, ref m_RecInfo);
				//如果是不依赖与全局变量
				if(!InitCommByUID(DownOBJ.PARAM.s_UserID))
				{
					// A user ID that cannot initialise the independent login shows alert 4027; a
					// user who is not online ends rendering without output.
					ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
					ep.ShowAlertMsgByCode("4027", 0);
					return;
				}
				//如果是正常连接，才返回Yes
				if(!m_ConnItem.TPILoginObjEx.IsUserOnline())
					return;
			}
			//初始化本地访问文件
			this.InitLocalUrl();
			//初始化下载实例
			if(!this.InitDownInfo(m_RecInfo, ref DownOBJ.PARAM))
			{
				// InitDownInfo failing means a prohibited item, and its error code is shown as an
				// alert.
				ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
				ep.ShowAlertMsgByCode(m_ErrorCode, 1);
				return;
			}
			//开始调用下载代码
			m_DownParam.IsExistLocalFile = true;
			//生成全文下载地址URL - 挨个查找URL，不按照DownType优先查找下载文件
			//生成产品下载地址URL - 用户是否购买了/有权限使用

			//生成远程Catalog全文下载地址URL
			m_Url.BaseRemoteUrl = DownOBJ.ProcessHttpUrl(m_ServerInfo.RemoteIP, m_DetractRequestUrl, m_ServerInfo.Authority);
			m_Url.BaseRemoteUrl += "?downtype="+DownOBJ.PARAM.s_DownLoadFlag+"&nettype="+m_ServerInfo.NetType;

			switch(DownOBJ.PARAM.s_DownLoadFlag)
			{
				case "pdfdown":
					//显示下载提示
					if(m_DownInfo.b_IsDispPrice && !m_DownInfo.b_IsProhibit && !DisplsyDownMsg(output, m_DownInfo))
						return;

					// The browser is sent to the reference host while the probe goes to the
					// document host, both with the local PDF page.
					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(m_ServerInfo.RefDownAPPIP, m_LocFile.Local_PDFDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(m_ServerInfo.DocDownAppIP, m_LocFile.Local_PDFDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					// The local attempt probes with error type 2 and without stopping, so a miss
					// falls through to the next source.
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					// A LocalIP of "none" turns off every LAN attempt.
					if(m_ServerInfo.LocalIP != "none")
					{
						if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
						{
							switch(m_DownInfo.i_ToDo)
							{
								case 1:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
									break;
								case 2:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
									break;
								case 3:
									m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP,this.m_LANDownDir + "PrepareEmail.asp",this.m_ServerInfo);
									ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, false, true, false);
									break;
							}
							return;
						}
						// The LAN PDF page is probed without stopping, so a miss moves on to the
						// remote server.
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP, this.m_LANDownDir+"lanpdfdownload.asp", this.m_ServerInfo);
						if(ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
					{
						switch(m_DownInfo.i_ToDo)
						{
							case 1:
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("4049", 1);
							}
								break;
							case 2:
								{
									ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
									ep.ShowAlertMsgByCode("4049", 1);
								}
								break;
							case 3:
								m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RemoteIP,this.m_DetractRequestUrl,this.m_ServerInfo);
								m_Url.SendMailUrl += "?downtype=sendmail&nettype="+this.m_ServerInfo.NetType;
								ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, m_DownParam.IsRedirect,true, m_DownParam.IsCehck);
								break;
						}
						return;
					}
					// Unlike most flags, this remote attempt does not stop on failure, so the
					// 79-93 server can still be tried.
					if(ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, -1, m_DownParam.IsRedirect, false, m_DownParam.IsCehck))
						return;

					//远程查找：先查找75~93年远程
					if(this.m_RmCenturyIsDown == true)
					{
						// Prohibition is checked again before the 79-93 server, but without a
						// return, so the case then ends at its break.
						if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
						{
							switch(m_DownInfo.i_ToDo)
							{
								case 1:
								{
									ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
									ep.ShowAlertMsgByCode("4049", 1);
								}
									break;
								case 2:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
										break;
								case 3:
									m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RemoteIP,this.m_DetractRequestUrl,this.m_ServerInfo);
									m_Url.SendMailUrl += "?downtype=sendmail&nettype="+this.m_ServerInfo.NetType;
									ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, false,true, false);
									break;
							}
						}
						else
						{
							// The 79-93 page is always this fixed path here, replacing any value
							// set through the property.
							m_RmCenturyUrl = "/cjfdsearch/pdfdownloadnew.asp";   //一直选择老路由 防止选择79服务器选择出问题
							m_Url.BaseRemoteUrl = DownOBJ.ProcessHttpUrl(this.m_RmCenturyCAJIP, this.m_RmCenturyUrl, this.m_ServerInfo);
							// The 79-93 server is the last source: error type 1 and bIsStop set,
							// so a miss ends with an error page.
							ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, false, true, m_DownParam.IsCehck);
						}
					}

					break;

				// readonline, nhdown, catalog, downpage, cpfddown, cyfddown and ccnddown share one
				// pattern with no prohibition checks: price page, send probe, local page, LAN
				// page, then a stopping remote attempt.
				case "readonline":

					// The price page is shown even for prohibited items in these cases, unlike
					// pdfdown and the default case.
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CAADownURL, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CAADownURL, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP, this.m_LANDownDir+"lanreadonline.asp", this.m_ServerInfo);
						if(ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					
					// The remote attempt is the last source and stops with error type 1, so a miss
					// ends with an error page.
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;

				case "nhdown":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_NHDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_NHDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP, this.m_LANDownDir+"LANCdmdDownLoad.asp", this.m_ServerInfo);
						if(ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					// nhdown stops on the remote miss with error type -1, which gives the
					// title-and-message form of the error.
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, -1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;

				// catalog uses the catalog page both locally and on the LAN.
				case "catalog":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP,this.m_LANDownDir+"LANCatalogDFP.asp", this.m_ServerInfo);
						if( ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;

				// downpage uses the same local and LAN pages as catalog; the difference lies in
				// how the page count is built.
				case "downpage":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;
					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP,this.m_LANDownDir+"LANCatalogDFP.asp", this.m_ServerInfo);
						if( ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;
				// cpfddown uses its own local page and the cpfd LAN page.
				case "cpfddown":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CPFDDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CPFDDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP, this.m_LANDownDir+"lancpfddownload.asp", this.m_ServerInfo);
						if(ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;
				case "cyfddown":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;
					
					// The object name is copied into the parameters before any URL is built for
					// cyfddown, which then uses the catalog pages.
					DownOBJ.PARAM.s_ObjName = m_DownInfo.s_objName;
					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CATDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;
					if(m_ServerInfo.LocalIP != "none")
					{
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP,this.m_LANDownDir+"LANCatalogDFP.asp", this.m_ServerInfo);
						if( ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;
				case "ccnddown":
					if(m_DownInfo.b_IsDispPrice && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CAJDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CAJDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						// ccnddown uses the CAJ local page with the cpfd LAN page.
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP, this.m_LANDownDir+"lancpfddownload.asp", this.m_ServerInfo);
						if(ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true))
							return;
					}
					ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, m_DownParam.IsRedirect, true, m_DownParam.IsCehck);
					break;

				// The default case covers CAJ downloads and any unknown flag, with the same
				// prohibition checks as pdfdown.
				default:
					if(m_DownInfo.b_IsDispPrice && !m_DownInfo.b_IsProhibit && !DisplsyDownMsg(output, m_DownInfo))
						return;

					m_Url.RefUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RefDownAPPIP, m_LocFile.Local_CAJDownUrl, this.m_ServerInfo);
					m_Url.LocalUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.DocDownAppIP, m_LocFile.Local_CAJDownUrl, this.m_ServerInfo);
					m_DownParam.IsSend = CheckSendDOC(DownOBJ.PARAM,ref m_Url.LocalUrl);
					if(m_DownParam.IsCheckLocal && ProcessLocalDown(output, m_Url.LocalUrl, m_Url.RefUrl, DownOBJ.PARAM, 2, false, false, true))
						return;

					if(m_ServerInfo.LocalIP != "none")
					{
						if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
						{
							switch(m_DownInfo.i_ToDo)
							{
								case 1:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
									break;
								case 2:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
									break;
								case 3:
									m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.LocalIP,this.m_LANDownDir + "PrepareEmail.asp",this.m_ServerInfo);
									ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, false, true, false);
									break;
							}
							return;
						}
						m_Url.LanUrl = DownOBJ.ProcessHttpUrl(m_ServerInfo.LocalIP,m_LANDownDir+"landownload.asp",this.m_ServerInfo);
						// The result is not tested: a hit ends the response inside GetRemoteFile,
						// and a miss goes on to the prohibition check and the remote server.
						ProcessDown(output, m_Url.LanUrl, DownOBJ.PARAM, -1, false, false, true);
					}

					if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
					{
						switch(m_DownInfo.i_ToDo)
						{
							case 1:
							{
								ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
								ep.ShowAlertMsgByCode("4049", 1);
							}
								break;
							case 2:
								{
									ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
									ep.ShowAlertMsgByCode("4049", 1);
								}
								break;
							case 3:
								m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RemoteIP,this.m_DetractRequestUrl,this.m_ServerInfo);
								m_Url.SendMailUrl += "?downtype=sendmail&nettype="+this.m_ServerInfo.NetType;
								ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, m_DownParam.IsRedirect,true, false);
								break;
						}
						return;
					}
					// As in pdfdown, a remote miss does not stop, leaving the 79-93 server as the
					// last source.
					if(ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, -1, m_DownParam.IsRedirect, false, m_DownParam.IsCehck))
						return;
				
				
					//远程查找：先查找75~93年远程
					if(m_RmCenturyIsDown == true)
					{
						if(m_IsCheckProhibit && m_DownInfo.b_IsProhibit)
						{
							switch(m_DownInfo.i_ToDo)
							{
								case 1:
								{
									ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
									ep.ShowAlertMsgByCode("4049", 1);
								}
									break;
								case 2:
									{
										ErrorMsg.ErrorMsgClass ep = new ErrorMsg.ErrorMsgClass();
										ep.ShowAlertMsgByCode("4049", 1);
									}
									break;
								case 3:
									m_Url.SendMailUrl = DownOBJ.ProcessHttpUrl(this.m_ServerInfo.RemoteIP,this.m_DetractRequestUrl,this.m_ServerInfo);
									m_Url.SendMailUrl += "?downtype=sendmail&nettype="+this.m_ServerInfo.NetType;
									ProcessDown(output, m_Url.SendMailUrl, DownOBJ.PARAM, -1, false,true, false);
									break;
							}
						}
						else
						{
							// Here the 79-93 page is taken from the property as set, not from a
							// fixed path.
							m_Url.BaseRemoteUrl = DownOBJ.ProcessHttpUrl(m_RmCenturyCAJIP, m_RmCenturyUrl, m_ServerInfo);
							ProcessDown(output, m_Url.BaseRemoteUrl, DownOBJ.PARAM, 1, false, true, m_DownParam.IsCehck); 
						}
					}
					break;

			}
		}
		#endregion 重载
	}
}
