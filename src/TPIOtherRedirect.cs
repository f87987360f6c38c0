/*
 * Resolves a requested full-text file to its catalogue record and checks login, secrecy level and
 * download rights. It then either redirects the browser to a download page or writes a chapter
 * list or a five-page range list into the page. OnInit builds the DownOBJ helper and connection,
 * loads language texts and server info, and seeds m_Param. Render reads request values through
 * GetParamer, decodes the file name, logs the user in or shows a login frame, and fills
 * m_RecFileInfo through GetFileInfo. Every URL builder reads m_RecFileInfo, so it must be filled
 * first. Outside independent mode, links carry only a dk key, and SetDownCache stores the record
 * in the ASP.NET cache under that same key.
 */
namespace TPI.Web.UI.WebControls
{
	using System;
	using System.IO;
	using System.Text; 
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;	
	using System.Data;
	using STRClass = CjnStrObject.STRClass;	
	using System.Collections;
	using System.Resources; 
	using System.Reflection;
	using TPI.Web.UI.WebControls.DownLoad;
	using TPI;		
	/// <summary>
	///		下载架构控件
	/// </summary>
	[DefaultPropertyAttribute("下载页路径")]
	[ToolboxData("<{0}:TPIOtherRedirect runat=server></{0}:TPIOtherRedirect>")]
	public class TPIOtherRedirect : TpiDownOutTable
	{
		//下载架构控件

		#region		构造函数
		public TPIOtherRedirect(){ }
		#endregion


		#region		属性								
		/// <summary>
		/// 文件头名称，默认为head.htm
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("分章分页列表文件头")]
		public string 文件头
		{
			get{	return m_Head;}
			set{	m_Head = value;}
		}		

		/// <summary>
		/// 文件尾名称，默认为footer.htm
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("分章分页列表文件尾")]
		public string 文件尾
		{
			get{	return m_Footer;}
			set{	m_Footer = value;}
		}		

		/// <summary>
		/// 默认用户名
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("默认用户名")]
		public string 默认帐号{	
			get{	return m_DefaultUser;	}	
			set{	m_DefaultUser = value;	}
		}

		/// <summary>
		/// 默认密码
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("默认用户名")]
		public string 默认密码{
			get{	return m_DefaultPass;}
			set{	m_DefaultPass = value;	}
		}

		/// <summary>
		/// 下载页面的路径信息
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("CNKIFullTextDown/PubDownLoad.aspx")]
		[Bindable(false)]
		[Description("下载页面在服务器上的路径信息")]
		public string 下载页路径{
			get{	return m_DownLoadPagePath;	}
			set{	m_DownLoadPagePath = value;	}
		}
		/// <summary>
		///下载登陆窗口宽度 
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("下载登陆窗口宽度")]
		public string 下载登陆窗口宽度{
			get{	return m_LoginWidth;	}
			set{	m_LoginWidth = value;	}
		}

		/// <summary>
		///下载登陆窗口高度 
		/// </summary>
		[Category("下载属性")] 
		[DefaultValue("")]
		[Bindable(false)]
		[Description("下载登陆窗口高度")]
		public string 下载登陆窗口高度{
			get{	return m_LoginHeight;	}
			set{	m_LoginHeight = value;	}
		}
		[Category("下载属性")] 
		[DefaultValue("")] 
		[Bindable(false)]			
		[Description("本地无全文时，是否按数据库值计费下载 打开不计费下载则此项失效")]	
		public bool 是否打开按数据库值计费下载{
			get{	return m_DBFee;	}
			set{	m_DBFee = value;	}
		}
		[Category("下载属性")] 
		[DefaultValue("")] 
		[Bindable(false)]			
		[Description("本地无全文时，博硕章节下载指向的远程服务器接口文件")]	
		public string 博硕章节下载远程服务器接口文件{
			get{	return m_CdmdUrl;	}
			set{	m_CdmdUrl = value;	}
		}
		[Category("下载属性")] 
		[DefaultValue("")] 
		[Bindable(false)]			
		[Description("博硕数据库时浏览限制")]	
		public string 博硕数据库时浏览限制{
			get{	return m_CdmdSecrecy;	}
			set{	m_CdmdSecrecy = value;	}
		}

		/// <summary>
		/// 是否处于设计模式
		/// </summary>
		protected bool IsDesignMode
		{
			// A control without a Site counts as running live; only a host that supplies a Site
			// with DesignMode set gets the placeholder output in Render.
			get{	return Site != null ? Site.DesignMode : false;	}
		}
		#endregion 
		#region 		变量定义 

		/// <summary>
		/// Filled by DownOBJ.InitServerInfo in OnInit; the two-argument ProcessRedictUrl passes it
		/// to ProcessHttpUrl to form the local download host.
		/// </summary>
		private ServerInfo m_ServerInfo;
		/// <summary>
		/// Created in InitDownOBJ during OnInit; Render and nearly every helper here call through
		/// it, so none of them may run before OnInit.
		/// </summary>
		private DownOBJ DownOBJ = null;
		private Common m_Comm = new Common();
		/// <summary>
		/// Connection and login wrapper returned by DownOBJ.BuildConnect; Render writes nothing
		/// when DownOBJ.CheckConnItem rejects it.
		/// </summary>
		private TPIManager.CTpiGlobals m_ConnItem = null;
		/// <summary>
		/// Shared record of the requested file. Request values, catalogue fields, product ID, price
		/// and rights build up here before any URL or list is written.
		/// </summary>
		private RecFileInfo m_RecFileInfo;
		private Param m_Param; 
		private Message m_Msg; 

		/// <summary>
		/// Result of TPILoginObj.UserLogin. A value of 1 or more means the login in this request
		/// succeeded; below 1 makes the login frame show its input fields.
		/// </summary>
		private int m_LoginFlag = 0;
		private string m_LoginWidth = "500";
		private string m_LoginHeight = "420";
		private string m_RedirectUrl = null;
		private string m_ErrorUrl = "RetError.aspx";
		private string m_CdmdUrl = "catalogDFP.asp";
		/// <summary>
		/// When true, Render picks the URL by download flag (catalog list, page list or direct
		/// link); when false it always builds a direct link.
		/// </summary>
		private bool m_DBFee = true;
		private string m_DownLoadPagePath = "/CNKIFullTextDown/PubDownLoad.aspx";
		/// <summary>
		/// Comma-separated secrecy labels. CheckSecrecyLevel blocks a record whose 密级 value occurs
		/// anywhere in this text, and InitSecrecy restores this list when the property is blank.
		/// </summary>
		private string m_CdmdSecrecy = "一级,内部交流,内部,秘密,绝密,机密,保密,C级,C,C,B,A,02,***";
		private string m_DefaultUser = "";
		private string m_DefaultPass = "";
		/// <summary>
		/// Error code saved when the rights check fails; 0, 5044 and -1 lead to the generic
		/// no-right page, and any other code is shown by its number.
		/// </summary>
		private int m_NotRightErrorCode = 0; 
		private string m_Head = "head.htm";	
		private string m_Footer = "footer.htm";	
		private string m_ProductSign = null;
		/// <summary>
		/// Encoded file reference. It is rebuilt from d and f when both are given, and later
		/// rewritten with the disk number and file name taken from the record.
		/// </summary>
		private string m_DiscFileNameEncode;	//光盘号和文件名称
		/// <summary>
		/// Decoded disk-number.file-name pair, e.g. DISC01.FILE123, that GetFileInfo splits at its
		/// first dot to look up the record.
		/// </summary>
		private string m_DiscFileNameDecode;	//光盘号和文件名称
		private string m_DownLoadFlag;
		private string m_TableName;
		private string m_UserName;		
		private string m_PassWord;
		/// <summary>
		/// Separately encoded disk number (d) and file name (f); when both are present they take
		/// precedence over the filename parameter.
		/// </summary>
		private string m_MarkD;		
		private string m_MarkF;		
		#endregion
		#region   自定义结构定义
		/// <summary>
		/// Per-request page values. InitParam clears them in OnInit, and Render later fills
		/// DBPreFix, DBCode, ViewName and the error text shown in the login frame.
		/// </summary>
		struct Param	//Param 结构用来表示页面属性项
		{
			public string	FileName; 
			public string	FileTitle;
			public	string	DBPreFix;
			public	string	DBCode;
			public	string	ViewName;
			public	string	ProductID;
			public	bool	IsPreFlag;
			public	string	ErrorMsg;	
		}

		/// <summary>
		/// Prompt texts loaded from the resource file by InitResourceVar, converted to traditional
		/// script when that language is chosen.
		/// </summary>
		struct Message
		{
			public	string	DownMsgDefault;
			public string	DownUser;
			public string	DownPass;
			public	string	DownMsg01;
			public	string	DownMsg02;
			public	string	DownMsg03;
			public	string	DownMsg04;
			public	string	DownMsg05;
		}

		#endregion

		#region 根据Request.Params["filename"]获得下载文件
		//获取请求下载的参数,并按照其值进行相应下载业务处理
		private void GetParamer(DownOBJ DownOBJ)
		{
			//如果PAGE的对象空，则使用ASP.NETHTML标记解析
			if(this.Page.Site == null)
			{
				// Request values are read only when the page has no Site. filename, tablename and
				// dflag fall back from the query string to the posted form, while product, d and f
				// come from the query string alone.
				m_DiscFileNameEncode	= this.Page.Request.QueryString["filename"];
				m_ProductSign = this.Page.Request.QueryString["product"];
				m_MarkD	= this.Page.Request.QueryString["d"];
				m_MarkF	= this.Page.Request.QueryString["f"];
				if(m_DiscFileNameEncode == null || m_DiscFileNameEncode == "")
					m_DiscFileNameEncode = this.Page.Request.Form["filename"];
				m_TableName = this.Page.Request.QueryString["tablename"];
				if(m_TableName == null || m_TableName == "")
					m_TableName = this.Page.Request.Form["tablename"];
				m_RecFileInfo.s_RecTableName = m_TableName;
				m_DownLoadFlag = this.Page.Request.QueryString["dflag"];
				// When dflag is in neither place, the type is derived from the table name just
				// below; e.g. a tablename containing cdmd gives readonline.
				if(m_DownLoadFlag == null || m_DownLoadFlag == "")
					m_DownLoadFlag = this.Page.Request.Form["dflag"];
				//如果仍然是空的则根据表名判定下载类型
				if(m_DownLoadFlag == null || m_DownLoadFlag == "")
					if(m_TableName != null) 
						ChangeDownTypeByTName(m_TableName);
				//下载标志
				m_RecFileInfo.s_DownFlag = m_DownLoadFlag;

				//判断是否为登录页面
				if(Page.Request.RequestType.Equals("POST"))
				{
					// Posted credentials reach the record only with a non-empty user name. On a
					// GET both fields stay null, and Render's login condition then skips
					// UserLogin.
					m_UserName = Page.Request.Form["username"];
					m_PassWord = Page.Request.Form["password"];
					if(m_UserName != null && m_UserName != "")
					{
						m_RecFileInfo.s_UserName = m_UserName;
						m_RecFileInfo.s_PassWord = m_PassWord;
					}//信息补充 结束
				}
			}

			//按下载平台要求的文件类型
			m_RecFileInfo.s_DownIP = DownOBJ.GetDocDownAppPath();
			m_RecFileInfo.s_DownPath = m_DownLoadPagePath;
		}
		#endregion

		#region	 处理光盘文件名
		//返回修正后的光盘文件名
		private string ProcessDiscFileName(string in_DiscFile)
		{
			// Only a value with a semicolon after its first character is rewritten. The first part
			// becomes the disk number and the last part the file name, keeping only its final two
			// dot-separated parts. For ABC;x;y.z.caj the result is ABC.z.caj; a value without a
			// semicolon comes back unchanged.
			if(in_DiscFile != null && in_DiscFile != "" && in_DiscFile.IndexOf(";") > 0)
			{
				string[] arrDiscFileName = in_DiscFile.Split(';');
				string s_DiscFileName	= arrDiscFileName[0];
				int i_Length = arrDiscFileName.Length;
				string s_FileName		= arrDiscFileName[i_Length - 1];
				if(s_FileName != null && s_FileName != "")
				{
	
					string[] arrFileName = s_FileName.Split('.');
					i_Length = arrFileName.Length;
					//从合存数据库下载时文件名只取最后两项
					if(i_Length >= 3)
						s_FileName =  arrFileName[i_Length-2] + "." + arrFileName[i_Length-1];
				}
				if(s_DiscFileName != null && s_FileName != null)
					in_DiscFile = s_DiscFileName + "." + s_FileName; 
			}
			return in_DiscFile ;
		}
		#endregion
		
		#region	清空与题录关键字段的函数
		/// <summary>
		/// Marks a record as having no usable product: empty ID, size "0" and classification
		/// "Empty", and a null title becomes "". Render reports an empty title together with size
		/// "0" as record not found.
		/// </summary>
		private void ClearPuIDAndTName(ref RecFileInfo tRecFInfo)
		{
			//产品ID 空。没有权限
			tRecFInfo.s_ProductID = "";
			tRecFInfo.s_FileSize = "0";
			tRecFInfo.s_ClassifyName = "Empty"; //用于远程认证文档权限	
			if(tRecFInfo.s_FileTitle == null || tRecFInfo.s_FileTitle == "")
				tRecFInfo.s_FileTitle = "";			
		}
		#endregion	

		#region 通过题录库 获得相应的题录数据 
		/// <summary>
		/// Connects to the full-text server, finds the record for a disk-number.file-name pair and
		/// copies its fields into m_RecFileInfo, which it also returns. Exits after connecting
		/// close the client and clear the product data. A failed connection returns the record as
		/// it stood.
		/// </summary>
		private RecFileInfo GetFileInfo(string sDiscFN,string sTableName,out string DBPreFix)
		{
			//光盘库服务器
			TPI.Client Client = new TPI.Client();
			TPI.RecordSet RecSet = null;
			DBPreFix = null;
			string sSql = null;
			int position = 0;
			string sDiscNumber = null;
			string sFileName = null;
			string allDb = null;
			//连接全文检索服务器
			if(!Client.Connect(m_ConnItem.GetFtsServerIP(),
				m_ConnItem.GetFtsServerPort(),
				m_ConnItem.GetFtsServerUserName(),
				m_ConnItem.GetFtsServerPsw()))
				return m_RecFileInfo;
			else{
			m_RecFileInfo.s_FilePage = "";

			m_RecFileInfo.s_RecTableName = sTableName;
			if(sDiscFN != null && sDiscFN != "")
			{	
				// The first dot splits the pair, e.g. DISC01.FILE123 gives disk DISC01 and file
				// FILE123. A missing dot, or a dot as the last character, clears the record and
				// returns.
				position = sDiscFN.IndexOf(".");
				
				if(position >= 0 && position + 1 < sDiscFN.Length)
				{
					sDiscNumber = sDiscFN.Substring(0,position);
					sFileName = sDiscFN.Substring(position + 1);
				}
				else
				{
					Client.Close();
					ClearPuIDAndTName(ref m_RecFileInfo);
					return m_RecFileInfo;
				}
			}
			else
			{
				Client.Close();
				ClearPuIDAndTName(ref m_RecFileInfo);
				return m_RecFileInfo;
			}

			allDb = "";
			// The product code selects rows whose 视图 values are joined with commas, e.g. views A
			// and B give A,B. This list is the table set searched when no table name was given.
			if(m_ProductSign == null || m_ProductSign == "")
				new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl,"-1100");
			else{
				string sql = "select * from CNKI_百库源数据 where 代码 ='" + EscapeSqlValue(m_ProductSign) + "'";

					int count = 0;
					TPI.RecordSet rdSet =  m_ConnItem.OpenRecordSet(sql);//设置Client要查询的数据库
					count = rdSet.GetCount();
					if(count >= 1)
					{
						for(int j = 0; j < count ; j++)
						{
							string dbname =rdSet.GetValue("视图");
							if(dbname != null && dbname != "")
							{
								if(allDb == "")
									allDb += dbname;
								else
									allDb = allDb+ ","+dbname;
							}
							rdSet.MoveNext();
						}
					}
			}
			
			// An empty list means no view was found for the product code, or no product code was
			// sent.
			if(allDb == "")
				new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl ,"-3001");

			// The table name is concatenated into the SQL text, so a name with any character other
			// than a letter, digit, underscore or comma clears the record and returns here.
			if(null != sTableName && "" != sTableName && !IsSafeTableName(sTableName))
			{
				Client.Close();
				ClearPuIDAndTName(ref m_RecFileInfo);
				return m_RecFileInfo;
			}

			//有表名时按表名查询,否则在全部视图中查询
			if(null != sTableName && "" != sTableName)
			{
				//参考咨询合存库类名： CJRLDTOTAL,CDRLDTOTAL,CPRLDTOTAL
				//通过判断表名区分正常库与参考咨询类合存库
				if(!IsFromRef() ||
					sTableName.ToUpper().IndexOf("CRLD") == -1 && sTableName.ToUpper().IndexOf("REF") == -1)
				{
					// Since && binds tighter than ||, this branch runs unless the CRLDVersion
					// setting contains REF and the table name contains CRLD or REF. The match also
					// accepts the file name followed by a literal question mark.
					sSql = "SELECT * FROM " + sTableName + " WHERE 文件名='" + EscapeSqlValue(sFileName) +"' or 文件名='" + EscapeSqlValue(sFileName) +"?'";
				}
				else
				{
					// For the reference-consulting tables, a ten-character name with a four-digit
					// prefix gains .nh, and four fixed full-text tables are searched together.
					sFileName = ChangeFileNameNh(sFileName);
					sSql = "SELECT * FROM CJFDTOTAL,CCNDTOTAL,CPFDTOTAL,CDMDTOTAL WHERE 文件名='" + EscapeSqlValue(sFileName) +"' or 文件名='" + EscapeSqlValue(sFileName) +"?'";
				}
			}
			else
			{
				// With no table name, every view found for the product is searched by exact file
				// name.
				sSql = "SELECT * FROM " + allDb + " WHERE 文件名='" + EscapeSqlValue(sFileName) +"'";
			}
			try{
				RecSet = Client.OpenRecordSet(sSql);
				int recnumber = RecSet.GetCount();
				// No hit clears the product data and returns; the finally block still closes the
				// record set and the client.
				if(recnumber <= 0)
				{
					ClearPuIDAndTName(ref m_RecFileInfo);
					return m_RecFileInfo;
				}
				
				// Fields are cached before reading. The title is read from the listed title fields
				// and passed through ClearFileName when non-empty.
				RecSet.SetCacheFields("篇名,显示题名,题名,英文篇名,英文题名,英文论文题名,分类号,密级,拼音刊名,页,页数,目录,文件大小,物理页码,光盘号,文件名");
				RecSet.MoveFirst();
				m_RecFileInfo.s_FileTitle = DownOBJ.GetRsSetValue("篇名,显示题名,题名,英文篇名,英文题名,英文论文题名",RecSet);

				if(m_RecFileInfo.s_FileTitle != null && m_RecFileInfo.s_FileTitle != "")
					m_RecFileInfo.s_FileTitle = DownOBJ.ClearFileName(m_RecFileInfo.s_FileTitle);

				m_RecFileInfo.s_DiskNumber = RecSet.GetValue("光盘号");
				m_RecFileInfo.s_FileName = RecSet.GetValue("文件名");
				m_RecFileInfo.s_ClassifyName = RecSet.GetValue("分类号");
				m_RecFileInfo.s_SecrecyLevel = RecSet.GetValue("密级");
				m_RecFileInfo.s_Pykm = RecSet.GetValue("拼音刊名");
				m_RecFileInfo.s_DOI = RecSet.GetValue("DOI");
				m_RecFileInfo.s_FilePageRange = DownOBJ.GetRsSetValue("页,物理页码",RecSet);
				// A page range such as P12-15 loses its P and becomes 12-15.
				if(m_RecFileInfo.s_FilePageRange != null && m_RecFileInfo.s_FilePageRange.IndexOf("P") >=0)
					m_RecFileInfo.s_FilePageRange = m_RecFileInfo.s_FilePageRange.Replace("P","");
				m_RecFileInfo.s_FilePage = DownOBJ.GetRsSetValue("页数,整刊页数",RecSet);
				m_RecFileInfo.s_Catalog = 
					(RecSet.GetValue("目录") != null)? RecSet.GetValue("目录"):"";
				m_RecFileInfo.s_FileSize = 
					DownOBJ.ProcessObjectSize(RecSet.GetValue("文件大小"));
				
				// The table that actually holds the record, lowercased, replaces the requested
				// name. The cfed, cdmh, cdmd and cyfd tests below and the DB prefix lookup in
				// Render all use it.
				m_RecFileInfo.s_RecTableName = 
					RecSet.GetRecordTableName().ToLower();
				// SetProductID may clear the product or set s_ErrorCode; Render checks s_ErrorCode
				// before anything else.
				SetProductID(RecSet,ref m_RecFileInfo);
				//cfed库文件只有一页
				if(m_RecFileInfo.s_RecTableName.IndexOf("cfed") >= 0)
					m_RecFileInfo.s_FilePage = "1";

				// A missing page count becomes 20 for cdmh or cdmd tables and 1 elsewhere; cfed
				// records were already fixed to one page just above.
				if(m_RecFileInfo.s_FilePage == null || m_RecFileInfo.s_FilePage == "")
				{
					if(m_RecFileInfo.s_RecTableName.IndexOf("cdmh") >= 0 || 
					m_RecFileInfo.s_RecTableName.IndexOf("cdmd") >= 0)
					//题录数据中无总页数时博硕默认为20页
					m_RecFileInfo.s_FilePage = "20";
					else
					//其他情况默认总页数为1
					m_RecFileInfo.s_FilePage = "1";
				}
				//年鉴类文件名重新组合为.nh结尾
				if(m_RecFileInfo.s_RecTableName != null && 
					m_RecFileInfo.s_RecTableName.IndexOf("cyfd") >= 0 &&
					sFileName != null && sFileName.Length > 11)
				{
					// For cyfd records, a file name longer than eleven characters is cut to its
					// first eleven plus .nh, e.g. abcdefghijklm becomes abcdefghijk.nh, and the
					// decoded pair is rebuilt from it.
					sFileName = sFileName.Substring(0,11) + ".nh";
					m_RecFileInfo.s_DiskNumber = sDiscNumber;
					m_RecFileInfo.s_FileName = sFileName;
					m_DiscFileNameDecode = sDiscNumber + "." + sFileName;
				}
			}
			catch
			{
				// Any failure while reading fields leaves an empty title and cleared product data,
				// which Render reports as record not found.
				m_RecFileInfo.s_FileTitle = "";
				ClearPuIDAndTName(ref m_RecFileInfo);
			}
			finally
			{
				if(RecSet!=null)RecSet.Close();
				Client.Close();
			}
			return m_RecFileInfo;
			}
		}
		#endregion

		#region  根据题录的库信息设置权限信息RecordSet = RsSet
		//设置product值
		private bool SetProductID(TPI.RecordSet RsSet, ref RecFileInfo tRecFileInfo)
		{
			// Returns false for a guest login or an exception, and true otherwise, including when
			// no product ID came back. The ID is lowercased, and one containing ref becomes crld,
			// e.g. CJFDREF becomes crld.
			bool bReturn = true;
			if(m_ConnItem.TPILoginObj.IsGusestLogin())
			{
				ClearPuIDAndTName(ref tRecFileInfo);
				DownOBJ.WriteLog("GetRecordProductId 函数返回值：GUEST用户" + tRecFileInfo.s_ProductID);
				return false;
			}
			else
			{
				try
				{
					tRecFileInfo.s_ProductID = m_ConnItem.TPILoginObj.GetRecordProductId(RsSet, 1);
					if(tRecFileInfo.s_ProductID != null)
					{
						tRecFileInfo.s_ProductID = tRecFileInfo.s_ProductID.ToLower();
						if(tRecFileInfo.s_ProductID.IndexOf("ref") != -1)
							tRecFileInfo.s_ProductID = "crld";
						DownOBJ.WriteLog("GetRecordProductId函数返回值：" + tRecFileInfo.s_ProductID);
					}
					else
					{
						//返回空值 不一定报错
						int iErrorCode = m_ConnItem.TPILoginObj.GetErrorCode();
						// A null ID with an error code other than 0 or -1 stores that code, so
						// Render redirects to that error for non-guests; otherwise the product
						// data is cleared.
						if(iErrorCode != 0 && iErrorCode != -1)
							tRecFileInfo.s_ErrorCode = iErrorCode.ToString();
						else
							ClearPuIDAndTName(ref tRecFileInfo);						
						DownOBJ.WriteLog("GetRecordProductId函数返回空值：" + tRecFileInfo.s_ErrorCode);
					}
				}
				catch //产品ID调用异常 
				{
					bReturn = false;
					ClearPuIDAndTName(ref tRecFileInfo);
				}				
				return bReturn;
			}
		}		
		#endregion

		#region		 处理本地服务器下载路径
		/// <summary>
		/// Builds the direct download URL from m_RecFileInfo and m_Param, with the host IP passed
		/// to ProcessHttpUrl. fileinfo, dflag and pinfo are always present. filepage, filerange,
		/// pykm, pid, dbcode, filesize, UID and doi are added only when non-empty.
		/// </summary>
		private string ProcessRedictUrl(DownOBJ DownOBJ, RecFileInfo RecInfo,string strHostServerIP)
		{
			StringBuilder sbResult = new StringBuilder();			
			string sUrlParam = null;			

			sbResult.Append(DownOBJ.ProcessHttpUrl(m_RecFileInfo.s_DownIP,m_RecFileInfo.s_DownPath,strHostServerIP));
			sbResult.Append("?fileinfo=");
			sbResult.Append(m_DiscFileNameEncode);
			sbResult.Append("&dflag=");
			sbResult.Append(m_RecFileInfo.s_DownFlag);
			if(m_RecFileInfo.s_FilePage != null && m_RecFileInfo.s_FilePage != "")
			{
				string sTemp = m_RecFileInfo.s_FilePage;
				// The page count and page range are each run through urlSetItem with themselves as
				// input before being appended.
				sTemp = DownOBJ.CodeUtility.urlSetItem(sTemp,"FilePage",sTemp);
				sbResult.Append("&filepage=" + sTemp);
			}

			if(m_RecFileInfo.s_FilePageRange != null && m_RecFileInfo.s_FilePageRange != "")
			{
				string sTemp = m_RecFileInfo.s_FilePageRange;
				sTemp = DownOBJ.CodeUtility.urlSetItem(sTemp,"Filerange", sTemp);
				sbResult.Append("&filerange=" + sTemp);
			}
			if(m_RecFileInfo.s_Pykm != null && m_RecFileInfo.s_Pykm != "")
			{
				sbResult.Append("&pykm=");
				sbResult.Append(m_RecFileInfo.s_Pykm);
			}
			//产品ID
			if(m_RecFileInfo.s_ProductID != null && m_RecFileInfo.s_ProductID != "")
			{
				sbResult.Append("&pid=");
				sbResult.Append(m_RecFileInfo.s_ProductID);
			}
			if(m_Param.DBCode != null && m_Param.DBCode != "")
			{
				sbResult.Append("&dbcode=");
				sbResult.Append(m_Param.DBCode);
			}
			if(m_RecFileInfo.s_FileSize != null && m_RecFileInfo.s_FileSize != "")
			{
				sbResult.Append("&filesize=");
				sbResult.Append(m_RecFileInfo.s_FileSize);
			}

			if(m_ConnItem.TPILoginObj.UserID != null && m_ConnItem.TPILoginObj.UserID != "") 
				sbResult.Append("&UID=" + m_ConnItem.TPILoginObj.UserID);
			//处理PINFO
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"PC",m_RecFileInfo.d_Price.ToString());
			// pinfo starts from null and collects price (PC), discount (DC), right flag (UR) and
			// user type (UT) in that order. Render sets price and discount only for user type 1.
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"DC",m_RecFileInfo.d_Discount.ToString());
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"UR",m_RecFileInfo.b_UserRight.ToString());
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"UT",m_RecFileInfo.i_UserType.ToString());
			sbResult.Append("&pinfo=");
			sbResult.Append(sUrlParam);
			//文献类型  
			if(m_RecFileInfo.s_DOI != null && m_RecFileInfo.s_DOI != "")
			{
				sbResult.Append("&doi=");
				sbResult.Append(m_RecFileInfo.s_DOI);
			}
			return sbResult.ToString();
		}
		#endregion
		#region		 处理本机服务器下载路径
		/// <summary>
		/// Builds the same URL as the overload above, but takes the host from m_ServerInfo gathered
		/// in OnInit; Render, ProcessCatalog and ProcessSlipPage use this form.
		/// </summary>
		private string ProcessRedictUrl(DownOBJ DownOBJ, RecFileInfo RecInfo)
		{
			StringBuilder sbResult = new StringBuilder();			
			string sUrlParam = null;			

			//本地服务器 文件路径设置  直接取本地服务器参数
			sbResult.Append(DownOBJ.ProcessHttpUrl(m_RecFileInfo.s_DownIP,m_RecFileInfo.s_DownPath,m_ServerInfo));
			sbResult.Append("?fileinfo=");
			sbResult.Append(m_DiscFileNameEncode);
			sbResult.Append("&dflag=");
			sbResult.Append(m_RecFileInfo.s_DownFlag);
			if(m_RecFileInfo.s_FilePage != null && m_RecFileInfo.s_FilePage != "")
			{
				string sTemp = m_RecFileInfo.s_FilePage;
				sTemp = DownOBJ.CodeUtility.urlSetItem(sTemp,"FilePage",sTemp);
				sbResult.Append("&filepage=" + sTemp);
			}

			if(m_RecFileInfo.s_FilePageRange != null && m_RecFileInfo.s_FilePageRange != "")
			{
				string sTemp = m_RecFileInfo.s_FilePageRange;
				sTemp = DownOBJ.CodeUtility.urlSetItem(sTemp,"Filerange", sTemp);
				sbResult.Append("&filerange=" + sTemp);
			}
			if(m_RecFileInfo.s_Pykm != null && m_RecFileInfo.s_Pykm != "")
			{
				sbResult.Append("&pykm=");
				sbResult.Append(m_RecFileInfo.s_Pykm);
			}
			//产品ID
			if(m_RecFileInfo.s_ProductID != null && m_RecFileInfo.s_ProductID != "")
			{
				sbResult.Append("&pid=");
				sbResult.Append(m_RecFileInfo.s_ProductID);
			}
			if(m_Param.DBCode != null && m_Param.DBCode != "")
			{
				sbResult.Append("&dbcode=");
				sbResult.Append(m_Param.DBCode);
			}
			if(m_RecFileInfo.s_FileSize != null && m_RecFileInfo.s_FileSize != "")
			{
				sbResult.Append("&filesize=");
				sbResult.Append(m_RecFileInfo.s_FileSize);
			}

			if(m_ConnItem.TPILoginObj.UserID != null && m_ConnItem.TPILoginObj.UserID != "") 
				sbResult.Append("&UID=" + m_ConnItem.TPILoginObj.UserID);
			//处理PINFO
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"PC",m_RecFileInfo.d_Price.ToString());
			// Same PC, DC, UR, UT order as the other overload, so both produce the same pinfo
			// layout.
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"DC",m_RecFileInfo.d_Discount.ToString());
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"UR",m_RecFileInfo.b_UserRight.ToString());
			sUrlParam = DownOBJ.CodeUtility.urlSetItem(sUrlParam,"UT",m_RecFileInfo.i_UserType.ToString());
			sbResult.Append("&pinfo=");
			sbResult.Append(sUrlParam);
			//文献类型  
			if(m_RecFileInfo.s_DOI != null && m_RecFileInfo.s_DOI != "")
			{
				sbResult.Append("&doi=");
				sbResult.Append(m_RecFileInfo.s_DOI);
			}
			return sbResult.ToString();
		}
		#endregion

		#region		目录下载函数
		/// <summary>
		/// Splits catalogue text into entries, each ending at a #@@# marker plus the text up to the
		/// next CRLF. For Intro#@@#1 CRLF Body#@@#3-9 it yields Intro#@@#1 and then CRLF
		/// Body#@@#3-9, leading line break included. Null or blank input returns null, which
		/// ProcessCatalog treats as no entries.
		/// </summary>
		private ArrayList GetCatalog(string s_Catalog)
		{			
			if(s_Catalog == null || s_Catalog.Trim() == "")
				return null;
			else
			{				
				ArrayList sReturn = new ArrayList();
				//根据#@@#分析字符串
				int ipos = 0;
				int i = 0;
				for(i = 0; i < s_Catalog.Length; i ++)
				{
					string sTemp = null;
					string sNewStr = null;
					string sTemp1 = s_Catalog.Substring(i,1);
					if(sTemp1 == "#" && i < s_Catalog.Length - 4)
					{
						sTemp = s_Catalog.Substring(i,4);
						if(sTemp == "#@@#") //是章节
						{
							//目录里边的#@@#后边可能没有换行符
							int j = s_Catalog.IndexOf("\r\n",i + 4);
							if(j > ipos)
							{
							sTemp = s_Catalog.Substring(ipos,j - ipos);							
							ipos = j;
							// The next entry starts at the CRLF itself, so each entry after the
							// first begins with a line break.
							i = j;
							}
							else
							{
								sTemp = s_Catalog.Substring(ipos);
								i = s_Catalog.Length ;// 强制结束
							}
							sNewStr = sTemp;
							sReturn.Add(sNewStr);
						}
					}
				}
				return sReturn;
			}
		}

		/// <summary>
		/// Maps a virtual path to disk and reads it in the system ANSI code page. A missing file or
		/// empty path gives an empty string, so header and footer files may be absent.
		/// </summary>
		private string ReadFile(string strFileName)
		{

			StreamReader objReader = null;
			string strReturn = "";

			if(strFileName!=null && strFileName!="")
			{
				strFileName = this.Page.Server.MapPath(strFileName);
				if(System.IO.File.Exists(strFileName))
				{
					objReader = new StreamReader(strFileName,Encoding.Default);
					strReturn = objReader.ReadToEnd();
					objReader.Close();
				}
			}
			return strReturn;
		}

		//清除字符串中的回车、换行、制表符和空格
		private string ClearCtrlFlag(string inStr)
		{
			// Null or empty input gives an empty string; e.g. " 12" followed by CR LF becomes
			// "12".
			if(inStr != null && inStr != "")
			{
				inStr = inStr.Replace("\r","");
				inStr = inStr.Replace("\n","");
				inStr = inStr.Replace("\t","");
				inStr = inStr.Replace(" ","");
			}
			else
				inStr = "";
			return inStr;
		}

		//清除目录中的无效回车并附加页码
		private string ClearCatalog(string inCatalog,string inPageNum)
		{	
			// Strips CR, LF, tab and space from the entry and the page text, keeps the part before
			// #@@#, and appends an underscore and the pages. CRLF Body#@@#3-9 with 3-9 becomes
			// Body_3-9; an empty entry or page text gives "".
			int iposition = 0;
			if(inCatalog!=null && inCatalog!="" && inPageNum!=null && inPageNum!="")
			{
				inCatalog = inCatalog.Replace("\r","");
				inCatalog = inCatalog.Replace("\n","");
				inCatalog = inCatalog.Replace("\t","");
				inCatalog = inCatalog.Replace(" ","");
				
				//清除页码中的控制符
				inPageNum = inPageNum.Replace("\r","");
				inPageNum = inPageNum.Replace("\n","");
				inPageNum = inPageNum.Replace("\t","");
				inPageNum = inPageNum.Replace(" ","");

				iposition = inCatalog.IndexOf("#@@#");
				if(iposition>=0)
				{
				inCatalog = inCatalog.Substring(0,iposition);
				}
				if(inPageNum!=null) //页码>=1
					inCatalog = inCatalog + "_" + inPageNum;
			}
			else
				inCatalog = "";
			return inCatalog;
		}
		//以目录页方式显示下载
		private void ProcessCatalog(HtmlTextWriter output,DownOBJ DownOBJ,ArrayList arrCatalog,
			RecFileInfo RecFileInfo,string EnCodeDiscFile)
		{			
			// Writes a table of catalogue entries, each a link to the same document with its own
			// page range and entry name. Outside independent mode the record is cached first, so
			// every dk link in the list can resolve.
			string strCatalog = null;
			string strPage = null;
			string strUrl = null;
			string strTemp = null;
			// Base URL built once; each row copies it and appends its own filerange and catalog
			// values.
			string strContentUrl = ProcessRedictUrl(DownOBJ,RecFileInfo);
			if(RecFileInfo.s_FileTitle != null && RecFileInfo.s_FileTitle != "")
				strContentUrl += "&filetitle=" + HttpUtility.UrlEncode(RecFileInfo.s_FileTitle);
		if(!m_IsIndependentDown)
			SetDownCache(RecFileInfo, HttpContext.Current.Session.Timeout * 60);
			// With no entries nothing is written, although the cache entry above has already been
			// stored.
			if(arrCatalog == null || arrCatalog.Count == 0)
				return;
			string sHeadFile = m_AppPath + m_Head;
			string sFootFile = m_AppPath + m_Footer;
			output.Write(ReadFile(sHeadFile));			//写入文件头
			strTemp = (string)arrCatalog[0];
			output.Write("<p class=" + m_HeadCSS+ ">&nbsp;&nbsp;" + AutoConvertToBG(RecFileInfo.s_FileTitle) + "</p>");
			WriteTableStart(output,"96%",表格cellpadding象素,表格cellspacing象素);	//写入文章表格头
			int iRecNum = arrCatalog.Count;
			
			for(int i=0; i<iRecNum ; i++)
			{
				strUrl = strContentUrl;
				strTemp = arrCatalog[i].ToString();
				// Entry text up to its first # is the visible title; tabs become four non-breaking
				// spaces to keep the indentation.
				strCatalog = strTemp.Substring(0,strTemp.IndexOf("#"));
				strCatalog = strCatalog.Replace("\t","&nbsp;&nbsp;&nbsp;&nbsp;");
				// The last entry keeps its start page and takes the total page count as its end,
				// e.g. 3-9 with 12 pages becomes 3-12. Without a dash, the page count alone is
				// used.
				if(i == iRecNum - 1)
				{
					strPage = strTemp.Substring(strTemp.LastIndexOf("#")+1);
					if(strPage != null && strPage.IndexOf("-") > 0)
					{
						int iposition = strPage.IndexOf("-");
						strPage = strPage.Substring(0,iposition) + "-" + RecFileInfo.s_FilePage;
					}
					else
						strPage = RecFileInfo.s_FilePage;
				}
				else
				{
					strPage = strTemp.Substring(strTemp.LastIndexOf("#")+1);
					strPage = ClearCtrlFlag(strPage);
				}
				if(!m_IsIndependentDown)
				strUrl = SetGetFileUrl(strUrl,RecFileInfo);
				strUrl += "&filerange=" + 
					DownOBJ.CodeUtility.urlSetItem(strPage,"Filerange",strPage);
				strUrl += "&catalog=" + HttpUtility.UrlEncode(ClearCatalog(strTemp,strPage));

				// Rows alternate colours, starting with the even colour for the first entry.
				if(i % 2 == 0)
					WriteTrStart(output,m_evennumbercolor);
				else
					WriteTrStart(output,m_oddnumbercolor);
				WriteTdStart(output);
			// Entries become links only when the user holds the download right; otherwise they are
			// plain text.
			if(RecFileInfo.b_UserRight)
			{
				output.Write("<a class='RollLink' target='_blank' href=\"" + HttpUtility.HtmlEncode(strUrl) + "\">");
				output.Write(AutoConvertToBG(strCatalog));
				output.Write("</a>");
			}
			else
				output.Write(AutoConvertToBG(strCatalog));
			WriteTdEnd(output);
			WriteTdStart(output,字段列表的宽度);
			output.Write(strPage);
			WriteTdEnd(output);
			WriteTrEnd(output);	//写入一行
			}
			WriteTableEnd(output);
			output.Write(ReadFile(sFootFile));			//写入文件尾
		}
		#endregion

		#region 处理转到分页列表
		private void ProcessSlipPage(HtmlTextWriter output, DownOBJ DownOBJ, RecFileInfo RecFileInfo,
			string EnCodeDiscFile)
		{
			// Lists the document as five-page ranges, e.g. 12 pages give 1-5, 6-10 and 11-12, with
			// five links per table row.
			int iFilePage = 0, ik = 0,iSlipPage = 5, j = 0;
			string strHrefUrl = null,strCatalog = null;
			string strUrl = ProcessRedictUrl(DownOBJ,RecFileInfo); 
			if(RecFileInfo.s_FileTitle != null && strUrl.IndexOf("filetitle=")<0)
				strUrl += "&filetitle=" + HttpUtility.UrlEncode(RecFileInfo.s_FileTitle);
		if(!m_IsIndependentDown)
			SetDownCache(RecFileInfo, HttpContext.Current.Session.Timeout * 60);
			
			// A missing page count writes nothing; a non-numeric one makes Convert.ToInt32 throw a
			// FormatException.
			if(RecFileInfo.s_FilePage == null || RecFileInfo.s_FilePage == "")
				return ;
			iFilePage = Convert.ToInt32(RecFileInfo.s_FilePage,10);
			ik = iFilePage / 5;
			if(iFilePage % 5 == 0)
				strCatalog = "";
			else
				if((ik * 5 + 1) == iFilePage)
					strCatalog = iFilePage.ToString();
				else
					strCatalog = Convert.ToString(ik * 5 + 1) + "-" + iFilePage.ToString();
			
			string sHeadFile = m_AppPath + m_Head;
			string sFootFile = m_AppPath + m_Footer;
			output.Write(ReadFile(sHeadFile));			//写入文件头
	output.Write("<p class=" +m_HeadCSS+ ">&nbsp;&nbsp;" + AutoConvertToBG(RecFileInfo.s_FileTitle) + "</p>");
			WriteTableStart(output,"96%",表格cellpadding象素,表格cellspacing象素);

			WriteTrStart(output);
			bool even = false;
			// The bound allows ik+1 ranges. When the page count is a multiple of five, the last
			// one would start past the end, so the i*5 == iFilePage test breaks out; e.g. 10 pages
			// give 1-5 and 6-10.
			for(int i=0;i<=ik;i++)	//每五页为一段
			{
				strHrefUrl = strUrl;
				if(i*5 == iFilePage)
				{
					break;
				}
				int iBeginPage = i * 5 + 1;
				int iEndPage = (i + 1) * 5;
				// The last range is clipped to the page count, and a one-page range shows a single
				// number, e.g. 11 pages end with 11.
				if(iEndPage > iFilePage)
					iEndPage = iFilePage;
				
				if(iBeginPage == iEndPage)
					strCatalog = Convert.ToString(iBeginPage);
				else
					strCatalog = Convert.ToString(iBeginPage) + "-" + Convert.ToString(iEndPage);

				if(!m_IsIndependentDown)
				strHrefUrl = SetGetFileUrl(strHrefUrl, RecFileInfo);
				strHrefUrl += "&filerange=" 
					+ DownOBJ.CodeUtility.urlSetItem(strCatalog,"Filerange",strCatalog)
					+ "&catalog=" + strCatalog;
				// Every fifth link closes the row and opens a new one, alternating colours
				// beginning with the odd colour.
				if(i > 0 && i%iSlipPage == 0)
				{
					WriteTrEnd(output);
					if(even)
					{
						WriteTrStart(output,m_evennumbercolor);
						even = false;
					}
					else
					{
						WriteTrStart(output,m_oddnumbercolor);
						even = true;
					}
				}
				WriteTdStart(output);
				output.Write("<a class='RollLink' target='_blank' href=\"" + HttpUtility.HtmlEncode(strHrefUrl) + "\">");
				output.Write(strCatalog);
				output.Write("</a>");
				WriteTdEnd(output);
				// j counts cells in the current row and wraps at five; the loop after this pads
				// the final row with empty cells up to five.
				j++;
				if(j == iSlipPage) j=0;
			}
			for(;j < iSlipPage;j++)
			{
				WriteTdStart(output);
				WriteTdEnd(output);
			}
			
			WriteTrEnd(output);	//写入一行
			WriteTableEnd(output);
			output.Write(ReadFile(sFootFile));			//写入文件尾
		}
		#endregion

		#region 用户登录界面
		/// <summary>
		/// Writes a login panel as a form that posts back to this page in a new window; its
		/// username and password fields feed GetParamer on the next request. The inputs appear only
		/// while LoginFlag is below 1.
		/// </summary>
		private void DisplayLoginFrame(HtmlTextWriter output, string strErrMsg,int	LoginFlag,string iWidth,string iHeight)
		{
			StringBuilder sbResult = new StringBuilder();
			//首先设置登陆窗口的层叠样式表
			sbResult.Append("<style type='text/css'>\r\n");
			sbResult.Append(".downbg\r\n");
			sbResult.Append("{\r\n");
			sbResult.Append("\tbackground-position: right bottom;\r\n");
			sbResult.Append("\tbackground-attachment: fixed;\r\n");
			sbResult.Append("\tbackground-image: url(images/syledor/jump_03.gif);\r\n");
			sbResult.Append("\tbackground-repeat: no-repeat;\r\n");
			sbResult.Append("}\r\n");
			sbResult.Append("</style>\r\n");
			sbResult.Append("<TABLE width='100%' height='100%' border='0' cellpadding='0' cellspacing='1' bgcolor='#CCCCCC'>\r\n");
			sbResult.Append("  <form id='download' method='post' runat='server' action='' target='_blank' onsubmit='return checkform();'>\r\n");
			sbResult.Append("    <TR> \r\n");
			sbResult.Append("      <TD height='219' valign='top' bgcolor='#FFFFFF'> <TABLE cellSpacing='0' cellPadding='0' width='358' border='0'>\r\n");
			sbResult.Append("          <TBODY>\r\n");
			sbResult.Append("            <TR> \r\n");
			sbResult.Append("              <TD width='96'>");
			sbResult.Append("\t\t\t\t<IMG src='images/syledor/jump_01.gif' width='115' height='33'>");
			sbResult.Append("\t\t\t\t</TD>\r\n");
			sbResult.Append("              <TD background='images/syledor/jump_02.gif'>&nbsp;</TD>\r\n");
			sbResult.Append("            </TR>\r\n");
			sbResult.Append("          </TBODY>\r\n");
			sbResult.Append("        </TABLE>\r\n");
			sbResult.Append("        <TABLE width='100%' height='100%' border='0' cellPadding='0' cellSpacing='0' background='images/syledor/jump_03.gif' class='downbg'>\r\n");
			sbResult.Append("          <TBODY>\r\n");
			sbResult.Append("            <TR> \r\n");
			sbResult.Append("              <TD height='185' vAlign='top'> \r\n");
			sbResult.Append("              <table height='30' cellSpacing='0' cellPadding='0' width='100%' border='0'>\r\n");
			sbResult.Append("                  <tr> \r\n");
			sbResult.Append("                    <td align='center'>\r\n");
			// strErrMsg is m_Param.ErrorMsg: the default text, the login-success text or the
			// message for the login error code.
			sbResult.Append("\t\t\t\t\t\t<font color='#cc3300'>" + strErrMsg + "</font>\r\n");
			sbResult.Append("                   \t</td>\r\n");
			sbResult.Append("                  </tr>\r\n");
			sbResult.Append("                </table>\r\n");
			if(LoginFlag < 1)
			{
				sbResult.Append("                <table cellSpacing='1' cellPadding='4' width='220' align='center' bgColor='#4d91d1' border='0'>\r\n");
				sbResult.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sbResult.Append("                    <td width='31%' align='center'>" + m_Msg.DownUser + "</td>\r\n");
				sbResult.Append("                    <td width='69%'><input name='username' type='text' size='16' maxLength='20' value='" + m_DefaultUser + "'></td>\r\n");
				sbResult.Append("                  </tr>\r\n");
				sbResult.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sbResult.Append("                    <td align='center'>" + m_Msg.DownPass + "</td>\r\n");
				sbResult.Append("                    <td><INPUT type='password' maxLength='20' size='16' name='password' value='" + m_DefaultPass + "'></td>\r\n");
				sbResult.Append("                  </tr>\r\n");
				sbResult.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sbResult.Append("                    <td>&nbsp;</td>\r\n");
				sbResult.Append("                    <td align='center'>\r\n");
				sbResult.Append("<input type='image' name='loginsubmit' id='login_submit' src='images/login" + m_strPicPath + "/login_button.gif' alt='' border='0' /> \r\n");
				sbResult.Append("&nbsp<IMG style='cursor:hand;color:blue;' onclick='javascript:window.close()' src='images/login" + m_strPicPath + "/login_close.gif' border='0'> \r\n");
				sbResult.Append("                    </td>\r\n");
				sbResult.Append("                  </tr>\r\n");
				sbResult.Append("                </table>\r\n");
			}
			sbResult.Append("                <table cellSpacing='0' cellPadding='0' width='90%' align='center' border='0'>\r\n");
			sbResult.Append("                  <tr> \r\n");
			sbResult.Append("                    <td><p><font color='#cc3300'><IMG height='10' src='images/login/whilte_bg.gif' width='10'><br>\r\n");
			sbResult.Append("                        <IMG height='10' src='images/login/whilte_bg.gif' width='10'><img height='10' src='images/login/whilte_bg.gif' width='10' />" + m_Msg.DownMsg01 + "<br>\r\n");
			sbResult.Append("                        <img height='10' src='images/login/whilte_bg.gif' width='10' /><img height='10' src='images/login/whilte_bg.gif' width='10' />" + m_Msg.DownMsg02 + "\r\n</p>");
			sbResult.Append("                        </td>\r\n");
			sbResult.Append("                  </tr>\r\n");
			sbResult.Append("                  <tr> \r\n");
			sbResult.Append("                    <td align='center'><br>");
			
			// Each extra link appears only when DownOBJ returns a non-empty URL, and it opens that
			// URL in a separate browser window.
			string url = DownOBJ.GetRegisterURL();
			if(url != null && url != "")
				sbResult.Append("<a href='#1'><img src='images/down/userreg.gif' width='65' border='0' onclick=\"MM_openBrWindow('" + url + "','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");
			sbResult.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url = DownOBJ.GetChongZhiURL();
			if(url != null && url != "")
				sbResult.Append("<a href='#2'><img src='images/down/userfee.gif' width='65' border='0' onclick=\"MM_openBrWindow('" + url + "','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");
			sbResult.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url = DownOBJ.GetInstitutionRegUrl();
			if(url != null && url != "")
				sbResult.Append("<a href='#3'><img src='images/down/instbuy.gif' width='65' border='0' onclick=\"MM_openBrWindow('" + url + "','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");
			sbResult.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url = DownOBJ.GetBuyCardUrl();
			if(url != null && url != "")
				sbResult.Append("<a href='#4'><img src='images/down/buycard.gif' width='65' border='0' onclick=\"MM_openBrWindow('" + url + "','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");
			sbResult.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url = DownOBJ.GetCardCityUrl();
			if(url != null && url != "")
				sbResult.Append("<a href='#4'><img src='images/down/cardcity.gif' width='65' border='0' onclick=\"MM_openBrWindow('" + url + "','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");

			sbResult.Append("                    </td>\r\n");
			sbResult.Append("                  </tr>\r\n");
			sbResult.Append("                </table></TD>\r\n");
			sbResult.Append("            </TR>\r\n");
			sbResult.Append("          </TBODY>\r\n");
			sbResult.Append("        </TABLE></TD>\r\n");
			sbResult.Append("    </TR>\r\n");
			sbResult.Append("  </form>\r\n");
			sbResult.Append("</TABLE>\r\n");
			sbResult.Append("<script language='javascript'>\r\n");
			// The script resizes the window to the configured size and centres it. checkform
			// blocks submission with DownMsg04 when the user name is empty, otherwise closes the
			// window and lets the form post.
			sbResult.Append("\twindow.resizeTo('" + iWidth + "','" + iHeight + "');\r\n");
			sbResult.Append("\twindow.moveTo((screen.width/2-"+iWidth+"/2),(screen.height/2-"+ iHeight+"/2));\r\n");//居屏幕中心对齐
			sbResult.Append("\tfunction checkform()\r\n");
			sbResult.Append("\t{\r\n");
			sbResult.Append("\t\tvar user\t=\tdocument.all.username.value;\r\n");
			sbResult.Append("\t\t\r\n");
			sbResult.Append("\t\tif ( user=='' )\r\n");
			sbResult.Append("\t\t{\r\n");
			sbResult.Append("\t\t\twindow.alert('" + m_Msg.DownMsg04 + "');\r\n");
			sbResult.Append("\t\t\treturn false;\r\n");
			sbResult.Append("\t\t}\r\n");
			sbResult.Append("\t\twindow.close();\r\n");
			sbResult.Append("\t\treturn true;\r\n");
			sbResult.Append("\t}\r\n");
			sbResult.Append("\tfunction MM_openBrWindow(theURL,winName,features) {\r\n");
			sbResult.Append("\t\tvar openwin\t=\twindow.open(theURL,winName,features);\r\n");
			sbResult.Append("\t\ttry{\r\n");
			sbResult.Append("\t\t\topenwin.focus();\r\n");
			sbResult.Append("\t\t\topenwin.moveTo(10,10);\r\n");
			sbResult.Append("\t\t}\r\n");
			sbResult.Append("\t\tcatch (err){}\r\n");
			sbResult.Append("\t}\r\n");
			sbResult.Append("</script>");
			output.Write(sbResult.ToString());
		}
		#endregion

		private CjnStrObject.STR GetCodeUtility()
		{
			// Keeps one STRClass instance in application state under CODEUTILITY, creating and
			// storing it on first use and reusing it afterwards.
			CjnStrObject.STR objUtility = null;
			if(HttpContext.Current.Application["CODEUTILITY"] != null)
				objUtility = (CjnStrObject.STR)HttpContext.Current.Application["CODEUTILITY"];
			else
			{
				objUtility = new STRClass();
				HttpContext.Current.Application["CODEUTILITY"] = objUtility;
			}
			return objUtility;
		}

		private void ChangeDownTypeByTName(string TableName)
		{		
			// Matches only fully lower or fully upper case codes. The tests run in order and a
			// later match wins, e.g. a name containing both cdmd and ccnd ends as ccnddown. With
			// no match the flag is left as it was and copied into the record.
			if(TableName.IndexOf("cdmd") >= 0 || TableName.IndexOf("CDMD") >= 0 
				|| TableName.IndexOf("cdmh") >= 0 || TableName.IndexOf("CDMH") >= 0
				|| TableName.IndexOf("cdme") >=0 || TableName.IndexOf("CDME") >=0 
				|| TableName.IndexOf("cfmd") >=0 || TableName.IndexOf("CFMD") >=0)
				m_DownLoadFlag = "readonline";
			if(TableName.IndexOf("cpfd") >= 0 || TableName.IndexOf("CPFD") >= 0)
				m_DownLoadFlag = "cpfddown";
			if(TableName.IndexOf("ccnd") >= 0 || TableName.IndexOf("CCND") >= 0)
				m_DownLoadFlag = "ccnddown";
			m_RecFileInfo.s_DownFlag = m_DownLoadFlag;
		}

		private string ChangeDownType(string DeCodeFileName)
		{
			//根据文件名处理余下的下载类型变换
			string sReturn = "";
			// Returns the flag derived from the decoded name, or "" when no rule applies; names
			// shorter than four characters return "" at once.
			if(DeCodeFileName == null || DeCodeFileName.Length < 4)
				return sReturn;
			DeCodeFileName = DeCodeFileName.ToLower();
			// The .nh and cyfd rules apply only while no flag is set; e.g. disc.file.nh gives
			// readonline and returns immediately.
			if(m_DownLoadFlag == null || m_DownLoadFlag == "")
			{
				if(DeCodeFileName.Substring(DeCodeFileName.Length - 3) == ".nh")
				{
					m_DownLoadFlag = "readonline";
					sReturn = m_DownLoadFlag;
					return sReturn;
				}
				if(DeCodeFileName != null && DeCodeFileName.Length > 10 
					&& DeCodeFileName.Substring(0,4).ToLower() == "cyfd")
				{
					m_DownLoadFlag = "cyfddown";
					sReturn = m_DownLoadFlag;
				}
			}
			// A ccbf prefix sets ccnddown even when a flag was already present.
			if(DeCodeFileName.Substring(0,4).ToLower() == "ccbf")
			{
				m_DownLoadFlag = "ccnddown";
				sReturn = m_DownLoadFlag;
			}
			return sReturn;
		}
	
		private void InitParam(ref Param tParam)
		{
			tParam.FileName = "";
			tParam.FileTitle = ""; 
			tParam.ProductID	= "";
			tParam.DBPreFix		= "";
			tParam.DBCode		= "";
			tParam.IsPreFlag	= false;
			// The default error text comes from m_Msg, so InitResourceVar has to run before this,
			// as OnInit orders it.
			tParam.ErrorMsg		= m_Msg.DownMsgDefault;
		}

		private void InitSecrecy()
		{
			// A blank property falls back to the built-in list, so the text CheckSecrecyLevel
			// searches is not left empty by configuration.
			if(m_CdmdSecrecy==null || m_CdmdSecrecy=="")
				m_CdmdSecrecy = "一级,内部交流,内部,秘密,绝密,机密,保密,C级,C,C,B,A,02,***";
		}

		private bool CheckSecrecyLevel(string SysSecrecy, string sSecrecyLevel)
		{
			// Returns false, blocking the download, when the record's level occurs as a substring
			// of the list; e.g. 秘密 is found and blocked, and single letters such as B match too. A
			// null or empty level passes.
			bool bReturn = true;
			if(sSecrecyLevel != null && sSecrecyLevel != "" && 
				SysSecrecy.IndexOf(sSecrecyLevel) >= 0)
				bReturn = false;
			return bReturn;
		}

		/////////////////////////////处理请求生成附带键值的下载地址
		private string SetGetFileUrl(string InUrl, RecFileInfo tRecFInfo)
		{
			if(InUrl == null || InUrl == "")
				return "";
			else
			{
				// Everything from the first ? on is dropped and replaced by ?dk= plus the encoded
				// cache key, e.g. page.aspx?fileinfo=x&dflag=y becomes page.aspx?dk=key. The
				// append happens whether or not a ? was found; empty input returns "".
				int i = InUrl.IndexOf("?");
				if(i > 0)
					InUrl = InUrl.Substring(0, i);
					InUrl = InUrl + "?dk=" + HttpUtility.UrlEncode(DownOBJ.InitDownCacheKey(tRecFInfo));
				return InUrl;
			}
		}

		/////////////////////////////将要下载的附带键值的产品参数信息缓存到系统中
		private void SetDownCache(RecFileInfo tRecFInfo, int iTimeOut)
		{
			// Stores the record under the same key that SetGetFileUrl puts into dk, so it must run
			// before a dk link is followed. The entry expires absolutely after iTimeOut seconds
			// with no sliding renewal; callers pass the session timeout in seconds, e.g. 20
			// minutes gives 1200.
			string sDownCacheKey = DownOBJ.InitDownCacheKey(tRecFInfo);
			tRecFInfo.s_Catalog = "";
			//先清空原来关键字对应的缓存,再增加
			if(HttpContext.Current.Cache[sDownCacheKey] != null)
				HttpContext.Current.Cache.Remove(sDownCacheKey);
			HttpContext.Current.Cache.Insert(sDownCacheKey, tRecFInfo, null, DateTime.Now.AddSeconds(iTimeOut), TimeSpan.Zero);
		}

		private void InitResourceVar()
		{
			// Loads the prompt texts from the resource named by m_strResourceFileName in this
			// assembly; a key absent from the resource yields null from GetString.
			m_rm = new System.Resources.ResourceManager(m_strResourceFileName, Assembly.GetExecutingAssembly());
			m_Msg.DownUser = m_rm.GetString("DownUser");
			m_Msg.DownPass = m_rm.GetString("DownPass");
			m_Msg.DownMsgDefault = m_rm.GetString("DownMsgDefault");
			m_Msg.DownMsg01 = m_rm.GetString("DownMsg01");
			m_Msg.DownMsg02 = m_rm.GetString("DownMsg02");
			m_Msg.DownMsg03 = m_rm.GetString("DownMsg03");
			m_Msg.DownMsg04 = m_rm.GetString("DownMsg04");
			m_Msg.DownMsg05 = m_rm.GetString("DownMsg05");
			if(语言种类 == LanguageType.繁体)
			{
				m_Msg.DownUser = Encode.ConvertGBToBG(m_Msg.DownUser);
				m_Msg.DownPass = Encode.ConvertGBToBG(m_Msg.DownPass);
				m_Msg.DownMsgDefault = Encode.ConvertGBToBG(m_Msg.DownMsgDefault);
				m_Msg.DownMsg01 = Encode.ConvertGBToBG(m_Msg.DownMsg01);
				m_Msg.DownMsg02 = Encode.ConvertGBToBG(m_Msg.DownMsg02);
				m_Msg.DownMsg03 = Encode.ConvertGBToBG(m_Msg.DownMsg03);
				m_Msg.DownMsg04 = Encode.ConvertGBToBG(m_Msg.DownMsg04);
				m_Msg.DownMsg05 = Encode.ConvertGBToBG(m_Msg.DownMsg05);
			}

			// These assignments replace header and footer names set in markup, since declarative
			// properties are applied before OnInit; a language other than these three keeps them.
			switch(语言种类)
			{
				case LanguageType.中文:
					文件头 = "head.htm";
					文件尾 = "footer.htm";
					break;
				case LanguageType.繁体:
					文件头 = "head_bg.htm";
					文件尾 = "footer_bg.htm";
					break;
				case LanguageType.英文:
					文件头 = "head_en.htm";
					文件尾 = "footer_en.htm";
					break;
			}
		}
		
		private void InitDownOBJ()
		{
			// The helper and connection are built first in OnInit, because the later initialisers
			// and Render all use them.
			DownOBJ = new DownOBJ(IsGBEnCode);
			DownOBJ.LogFileName = m_LogFileName;
			m_ConnItem = DownOBJ.BuildConnect(IsDesignMode);
		}
		private void InitGetFileUrl()
		{
			// Outside independent mode, the default download path, compared case-insensitively,
			// becomes the relative docdown/pubdownload.aspx; a custom path is kept.
			if(!m_IsIndependentDown && 
				m_DownLoadPagePath.ToLower() == "/cnkifulltextdown/pubdownload.aspx")
					m_DownLoadPagePath = "docdown/pubdownload.aspx";
		}
		private string AutoConvertToBG(string strval)
		{						
			// Null becomes a single space so titles always write some text; for traditional script
			// the text is converted from simplified.
			if(strval == null)
				strval = " ";
			if(语言种类==LanguageType.繁体)
				strval = Encode.ConvertGBToBG(strval); 
			return strval;
		}
		#region 页面生命周期方法
		protected override void Render(
			System.Web.UI.HtmlTextWriter output)
		{
			// In a designer only a fixed description is written, and no request or connection is
			// touched.
			if(IsDesignMode)
				output.Write("全文下载,CAJ,PDF,CAA 取出记录基本信息 CATALOG,SLIPDOWN显示目录或分页信列表<br>当用户没有登录,则显示用户登录入口!");
			else
			{
				// Nothing is rendered when the connection check fails.
				if(!DownOBJ.CheckConnItem(m_ConnItem, true, false))
					return ;

				// User name and ID come from the current login; GetParamer may then overwrite the
				// name with posted credentials.
				m_RecFileInfo.s_UserName = m_ConnItem.TPILoginObj.UserName;
				m_RecFileInfo.s_UID = m_ConnItem.TPILoginObj.UserID;
				InitGetFileUrl();
				GetParamer(DownOBJ);

				//参数完备性判断
				if(m_DiscFileNameEncode == null || m_DiscFileNameEncode == "")
					if(m_MarkD == null || m_MarkD == "")
						if(m_MarkF == null || m_MarkF == "")
						{
							// Error -1100 is raised only when filename, d and f are all empty.
							new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl,"-1100");
							return ;
						}
				// When both d and f are given they override filename: each is decoded, stripped of
				// leading and trailing dots and joined with one dot, and filename is re-encoded
				// from the result.
				if(m_MarkD != null && m_MarkD != "" && m_MarkF != null && m_MarkF != "")
				{
					m_MarkD = DownOBJ.OtherEncry.Decode(m_MarkD).Trim('.');
					m_MarkF = DownOBJ.OtherEncry.Decode(m_MarkF).Trim('.');
					m_DiscFileNameDecode = m_MarkD + "." + m_MarkF;
					m_DiscFileNameEncode= DownOBJ.OtherEncry.Encode(m_DiscFileNameDecode);
				}
				else
				{
					// A doubled separator from decoding is collapsed, so DISC01..FILE becomes
					// DISC01.FILE.
					m_DiscFileNameDecode = DownOBJ.OtherEncry.Decode(m_DiscFileNameEncode);
					//存在多次解密提供相同Filname的情况，替换
					m_DiscFileNameDecode = m_DiscFileNameDecode.Replace("..",".");
				}
				//解密文件名不为空时清除标记
				if(m_DiscFileNameDecode != null && m_DiscFileNameDecode != "")
					m_DiscFileNameDecode = DownOBJ.ClearMark(m_DiscFileNameDecode);
				
				//文件类型处理
				if(m_RecFileInfo.s_DownFlag == null || m_RecFileInfo.s_DownFlag == "")
					m_RecFileInfo.s_DownFlag = ChangeDownType(m_DiscFileNameDecode);
				
				bool bUserOnLine;
				
				// Starting online state; a login attempt below may change it.
				bUserOnLine = m_ConnItem.TPILoginObj.IsUserOnLine(true);	//判断是否已经登录
				// UserLogin runs when both credentials were posted or the user name is empty; a
				// GET leaves both null and skips it. A result of 1 or more stores the password in
				// session and rechecks the online state. Otherwise the message comes from the
				// login object's error code.
				if(m_UserName != null && m_PassWord != null || m_UserName == "")
				{
					m_LoginFlag = m_ConnItem.TPILoginObj.UserLogin(m_UserName,
						m_PassWord,ref m_Param.IsPreFlag);
					if(m_LoginFlag >= 1 )
					{
						HttpContext.Current.Session["Password"] = m_PassWord;
						m_Param.ErrorMsg = m_Msg.DownMsg03;
						bUserOnLine = m_ConnItem.TPILoginObj.IsUserOnLine(true); //判断是否已经登录
					}
					else if(m_LoginFlag != 1) //登录验证不成功
					{
						m_Param.ErrorMsg = new ErrorMsg.ErrorMsgClass().GetCodeMsg(
							m_ConnItem.TPILoginObj.GetErrorCode().ToString());
						bUserOnLine = false;
					}
				}
				else
					if(Page.Request.RequestType.Equals("POST"))
				{
					// A POST without a user name shows DownMsg04 and treats the user as offline.
					m_Param.ErrorMsg = m_Msg.DownMsg04;
					bUserOnLine = false;
				}
				// Catalog requests skip this gate; for other flags, an offline or guest user gets
				// the login frame.
				if(m_RecFileInfo.s_DownFlag != "catalog")
				if(!bUserOnLine || m_ConnItem.TPILoginObj.IsGusestLogin())
				{
					bool bFrameHasLoad;
					//是否已经登陆
					if(m_LoginFlag < 1)
						bFrameHasLoad = false;
					else
						bFrameHasLoad = true;

					// After a successful login in this request, the frame is written and
					// processing continues to the download; otherwise rendering stops after the
					// frame.
					WriteHeader(output, m_Msg.DownMsg05, CssClass, "1","1",
						bFrameHasLoad);

					//写入登录窗口
					DisplayLoginFrame(output,m_Param.ErrorMsg,m_LoginFlag,m_LoginWidth,m_LoginHeight);
					if(!bFrameHasLoad)
						return ;
				}
				
				// The lookup result is checked in this order: a product error code for non-guests,
				// then an empty title with size "0" as not found, then a missing file name, then
				// the download path.
				m_RecFileInfo = GetFileInfo(m_DiscFileNameDecode,m_TableName,out m_Param.DBPreFix);

				if(m_RecFileInfo.s_ErrorCode != null && m_RecFileInfo.s_ErrorCode != ""
					&& !m_ConnItem.TPILoginObj.IsGusestLogin())
						new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl,m_RecFileInfo.s_ErrorCode);
				else if(m_RecFileInfo.s_FileTitle == ""	&& m_RecFileInfo.s_FileSize == "0")
					new ErrorMsg.ErrorMsgClass().ShowAlertMsgByCode("4026",1);
				else if(m_RecFileInfo.s_FileName == "" || m_RecFileInfo.s_FileName == null)
				{
					m_RedirectUrl = m_ErrorUrl 
						+ "?ErrorString=FileNameError" 
						+ "&ErrorStringUrl=FileNameErrorUrl";
					Page.Response.Redirect(m_RedirectUrl);
				}
				else//转入下载页面
				{
					if(m_RecFileInfo.s_RecTableName != "" && 
						m_RecFileInfo.s_RecTableName != null)
					{
						// DB prefix, view name and DB code come from the table that actually holds
						// the record.
						m_Param.DBPreFix = m_Comm.FindDbPreFix(m_RecFileInfo.s_RecTableName, 
							ref m_Param.ViewName);
						m_Param.DBCode = m_Comm.FindDbCode(m_RecFileInfo.s_RecTableName);
					}
					// A record whose level is in the secrecy list redirects to the FileKeepSecret
					// error instead of downloading.
					if(!CheckSecrecyLevel(m_CdmdSecrecy,m_RecFileInfo.s_SecrecyLevel))
						Page.Response.Redirect(m_ErrorUrl
							+ "?ErrorString=FileKeepSecret" 
							+ "&ErrorStringUrl=FileKeepSecretUrl");
					else
					{						
						//初始化站点Guid
						m_RecFileInfo.s_SiteID = m_ConnItem.TPILoginObj.GetStationGUID();
						try 
						{
							//获取用户类型
							m_RecFileInfo.i_UserType = m_ConnItem.TPILoginObj.IsChargeUser();
							// Only user type 1 gets a price, discount and balance; a negative
							// price or balance is raised to 0, e.g. a price of -1 becomes 0.
							if(m_RecFileInfo.i_UserType == 1)
							{
								m_RecFileInfo.d_Price = m_ConnItem.TPILoginObj.GetProductDisCountAndPrice("下载", "", "", m_RecFileInfo.s_ProductID,
									ref m_RecFileInfo.d_Discount);
								DownOBJ.WriteLog("GetProductDisCountAndPrice函数返回:" + m_RecFileInfo.d_Price);
								if(m_RecFileInfo.d_Price < 0)
									m_RecFileInfo.d_Price = 0;
								m_RecFileInfo.d_AccountBalance = 
									m_ConnItem.TPILoginObj.GetUserBanlance(m_RecFileInfo.s_ProductID,ref m_RecFileInfo.d_UserTicket);
								if(m_RecFileInfo.d_AccountBalance < 0)
									m_RecFileInfo.d_AccountBalance = 0;
							}
						}
						catch
						{
							// A failure in any of these login-object calls redirects with
							// ErrorUserObject and ends the response.
							m_RedirectUrl = m_ErrorUrl + "?ErrorString=ErrorUserObject"
								+ "&ErrorStringUrl=ErrorUserObjectUrl";
							Page.Response.Redirect(m_RedirectUrl, true);
						}
						//验证权限
						m_RecFileInfo.b_UserRight = m_ConnItem.TPILoginObj.IsOperateTypeValid("", "", m_RecFileInfo.s_ProductID,"下载");
						if(!m_RecFileInfo.b_UserRight)
							m_NotRightErrorCode = m_ConnItem.TPILoginObj.GetErrorCode();
						
						m_Param.FileName = m_RecFileInfo.s_FileName;
						m_Param.FileTitle = m_RecFileInfo.s_FileTitle;
						m_Param.ProductID = m_RecFileInfo.s_ProductID;

						//将文件名统一替换为题录库中的文件名
						m_DiscFileNameDecode = m_RecFileInfo.s_DiskNumber 
							+ "." + m_RecFileInfo.s_FileName;
						// The name taken from the record, not from the request, is written into
						// the encoded fileinfo value.
						m_DiscFileNameEncode = DownOBJ.CodeUtility.urlSetItem(m_DiscFileNameEncode,"FileName",m_DiscFileNameDecode);
						// readonline, nhdown, pdfdown, cpfddown and any other flag get a direct
						// URL. catalog and downpage write their lists into the output and clear
						// the redirect URL. An empty catalogue, or for downpage an empty page
						// count or catalogue, writes a message and stops.
						if(m_DBFee == true)
						{
							m_DiscFileNameEncode = DownOBJ.CodeUtility.urlSetItem(m_DiscFileNameEncode,"FileName",m_DiscFileNameDecode);
	
							//如果要做分章、分页、目录列表,采用不同的链接URL
							switch(m_RecFileInfo.s_DownFlag)
							{
								case "readonline":
								case "nhdown":
								case "pdfdown":
								case "cpfddown":
									m_RedirectUrl = ProcessRedictUrl(DownOBJ,m_RecFileInfo);
									break;
								case "catalog":
									if(m_RecFileInfo.s_Catalog == "")
									{
										Page.Response.Write("对不起,本篇文章无法抽取目录.请您使用在线阅读!");
										return;
									}		
									ProcessCatalog(output,DownOBJ,GetCatalog(
										m_RecFileInfo.s_Catalog),m_RecFileInfo,m_DiscFileNameEncode);
									m_RedirectUrl = "";
									break;
								case "downpage":
									if(m_RecFileInfo.s_FilePage == "" || m_RecFileInfo.s_Catalog == "")
									{
										Page.Response.Write("对不起,本篇文章格式特殊无法分页浏览.请您使用在线阅读!");
										return;
									}
									ProcessSlipPage(output,DownOBJ,m_RecFileInfo,m_DiscFileNameEncode);
									m_RedirectUrl = "";
									break;
								default:
									m_RedirectUrl = ProcessRedictUrl(DownOBJ,m_RecFileInfo);
									break;
							}
						}
						else
							m_RedirectUrl = ProcessRedictUrl(DownOBJ,m_RecFileInfo);

						//释放DownOBJ对象
						DownOBJ.ClearOLEObj(DownOBJ.OLEObj);
						// Catalog mode ends here because its list is already written; downpage
						// goes on to the rights check with an empty redirect URL.
						if(m_RecFileInfo.s_DownFlag == "catalog")
							return ;

						if(!m_RecFileInfo.b_UserRight)
						{
							// 0, 5044 and -1 give the generic no-right page; any other code goes
							// to the error page with the record's table name passed as PID.
							if(m_NotRightErrorCode == 0 || m_NotRightErrorCode == 5044 || m_NotRightErrorCode == -1)
							//未登录或者是登录已经失效
								new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl, "NoRightDownload", "NoRightDownloadUrl");
							else
							{
								m_ErrorUrl +=  "?PID=" + m_RecFileInfo.s_RecTableName;
								new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl, Convert.ToString( m_NotRightErrorCode));
							}
						}
						else
						{
							// Independent mode adds title, DB code, doi and site ID to the URL
							// itself. Otherwise the record is cached and the URL is reduced to a
							// dk key.
							if(m_IsIndependentDown)
							{//无第二段控件指向下载页面
								m_RedirectUrl = DownOBJ.AddParam("filetitle",m_RecFileInfo.s_FileTitle,true,m_RedirectUrl);
								m_RedirectUrl = DownOBJ.AddParam("dbcode",m_Param.DBCode,true,m_RedirectUrl);
								m_RedirectUrl = DownOBJ.AddParam("doi",m_RecFileInfo.s_DOI,true,m_RedirectUrl);
								m_RedirectUrl = DownOBJ.AddParam("sid",m_RecFileInfo.s_SiteID,true,m_RedirectUrl);
							}
							else
							{//有第二段控件指向下载页面
								SetDownCache(m_RecFileInfo, HttpContext.Current.Session.Timeout * 60);
								m_RedirectUrl = SetGetFileUrl(m_RedirectUrl, m_RecFileInfo);								
							}
							// An empty URL, as after downpage, means no redirect; Redirect with
							// false lets the response run to its end.
							if(m_RedirectUrl != null && m_RedirectUrl != "")
								Page.Response.Redirect(m_RedirectUrl, false);
						}
					}
				}
			}
		}
	
		protected override void OnInit(System.EventArgs e)
		{ 
			//新建COM控件
			InitDownOBJ();
			// The encoding is read before InitLanguageType, which InitResourceVar needs to pick
			// texts and header files. InitParam runs after InitResourceVar so its default message
			// is already loaded.
			m_strEncode = GetEncode();
			//语言种类初始化
			InitLanguageType(m_strEncode);
			//资源文件初始化 解决多语言版本的提示信息,服务器名称,文件扩展名
			InitResourceVar();
			//初始化服务器信息
			DownOBJ.InitServerInfo(this.Page, ref m_ServerInfo);
			//初始化参数
			InitParam(ref m_Param);
			//初始化自定义控件属性
			InitPicPath();
			//保密设置
			InitSecrecy();
		}
		#endregion
		//十位且前四位均为数字的文件名补上.nh
		private string ChangeFileNameNh(string strFileName)
		{
			// Only ten-character names change: they are lowercased and, when the first four
			// characters are digits, gain .nh, e.g. 2005ABC123 becomes 2005abc123.nh. Names of
			// other lengths return unchanged and keep their case.
			if(strFileName == null || strFileName == "" || strFileName.Length != 10)
				return strFileName;
			else
			{
				strFileName = strFileName.ToLower();
				char[] arrPrefix = strFileName.ToCharArray(0,4);
				bool bNotNumber = false;
				foreach(char ch in arrPrefix)
				{
					if(!char.IsNumber(ch))
					{
						bNotNumber = true;
						break;
					}
				}
				if(!bNotNumber)
					strFileName += ".nh";
				return strFileName;
			}
		}

		//参考咨询类判定
		private bool IsFromRef()
		{
			string sResult = null; 

			// True only when the CRLDVersion app setting contains REF in upper case; a missing or
			// empty setting gives false.
			sResult = System.Configuration.ConfigurationSettings.AppSettings["CRLDVersion"];
			if(sResult == "" || sResult == null)
				return false;
			else if(sResult.IndexOf("REF") != -1)
				return true;
			else
				return false;
		}

		//查询语句中的字符串值转义
		private string EscapeSqlValue(string sValue)
		{
			// Doubles each single quote so the value stays within its quoted literal, e.g. it's
			// becomes it''s; null is returned as it is.
			if(sValue == null)
				return sValue;
			return sValue.Replace("'", "''");
		}

		//表名只允许字母、数字、下划线和逗号
		private bool IsSafeTableName(string sTableName)
		{
			// Accepts only letters, digits, underscores and commas, e.g. CJFD2005,CDMD passes and
			// a name with a space or quote fails. char.IsLetterOrDigit accepts any Unicode letter,
			// and an empty string passes, so callers check for empty first.
			foreach(char ch in sTableName)
			{
				if(!char.IsLetterOrDigit(ch) && ch != '_' && ch != ',')
					return false;
			}
			return true;
		}
	}
}
