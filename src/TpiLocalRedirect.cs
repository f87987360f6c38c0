/*
 * Renders a server control that resolves a requested full-text file to its database record and
 * then either redirects the browser to a download page or writes a chapter or page-range link
 * list. OnInit builds the DownOBJ helper, the connection item, server info and localized messages;
 * Render then reads the request, decodes the file name, handles login, queries the record, checks
 * secrecy level, price and rights, and picks an output by the download flag. Per-request state
 * lives in m_RecFileInfo, m_Param and the m_DiscFileName fields, which later steps read after
 * earlier steps fill them. Unless m_IsIndependentDown is set, the record is cached and links carry
 * only its cache key.
 */
using System;
using System.Web.UI;

namespace TPI.Web.UI.WebControls
{
/// <summary>
/// Web control that turns a file request into a redirect, a login form, or a generated table of
/// chapter or page-range links; it inherits the table helpers, colors, language type and
/// application path from TpiDownOutTable.
/// </summary>
[System.Web.UI.ToolboxDataAttribute("<{0}:TpiLocalRedirect runat=server></{0}:TpiLocalRedirect>")]
[System.ComponentModel.DefaultPropertyAttribute("下载页路径")]
public class TpiLocalRedirect: TpiDownOutTable
	  {
		/// <summary>
		/// Comma-separated four-letter table prefixes; ChangeDownTypeByTName compares each entry
		/// case-insensitively with the first four letters of the table name to choose "readonline"
		/// when no dflag is given.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute("")]
        [System.ComponentModel.BindableAttribute(false)]
         [System.ComponentModel.DescriptionAttribute("需要在线浏览的数据库")]
		[System.ComponentModel.CategoryAttribute("下载属性")]
        public string 在线浏览数据库
		{
			get
			{
				return m_ReadOnlineDB;
			}
			set
			{
                m_ReadOnlineDB = value;
			}
		}
		/// <summary>
		/// Virtual file name, relative to m_AppPath, written before the catalog or page-range
		/// table; InitResourceVar overwrites it for the Chinese, traditional and English language
		/// types, so a value set here only survives for other language types.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("分章分页列表文件头")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		public string 文件头
		{
			get
			{
				return m_Head;
			}
			set
			{
				m_Head = value;
			}
		}
		/// <summary>
		/// Virtual file name written after the catalog or page-range table; InitResourceVar
		/// replaces it per language in the same way as the header file.
		/// </summary>
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.DescriptionAttribute("分章分页列表文件尾")]
		public string 文件尾
		{
			get
			{
				return m_Footer;
			}
			set
			{
				m_Footer = value;
			}
		}
		/// <summary>
		/// Pre-filled into the username field of the built-in login form only; the template login
		/// page from login/login.htm does not use it.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.DescriptionAttribute("默认用户名")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		public string 默认帐号
		{
			get
			{
				return m_DefaultUser;
			}
			set
			{
				m_DefaultUser = value;
			}
		}
		/// <summary>
		/// Pre-filled into the password field of the built-in login form; like the default account
		/// it has no effect when the template login page exists.
		/// </summary>
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.DescriptionAttribute("默认用户名")]
		[System.ComponentModel.DefaultValueAttribute("")]
		public string 默认密码
		{
			get
			{
				return m_DefaultPass;
			}
			set
			{
				m_DefaultPass = value;
			}
		}
		/// <summary>
		/// Path of the page the browser is redirected to, appended after the download application
		/// host by ProcessHttpUrl; InitGetFileUrl swaps the stock value for a relative one when
		/// independent download is off.
		/// </summary>
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.DescriptionAttribute("下载页面在服务器上的路径信息")]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.DefaultValueAttribute("CNKIFullTextDown/PubDownLoad.aspx")]
		public string 下载页路径
		{
			get
			{
				return m_DownLoadPagePath;
			}
			set
			{
				m_DownLoadPagePath = value;
			}
		}
		/// <summary>
		/// Passed as text into the built-in login form's script, which resizes the popup window and
		/// centres it using half of this value.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("下载登陆窗口高度")]
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		public string 下载登陆窗口高度
		{
			get
			{
				return m_LoginHeight;
			}
			set
			{
				m_LoginHeight = value;
			}
		}
		/// <summary>
		/// Window width used the same way as the height by the login form's resize and centring
		/// script.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("下载登陆窗口宽度")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.DefaultValueAttribute("")]
		public string 下载登陆窗口宽度
		{
			get
			{
				return m_LoginWidth;
			}
			set
			{
				m_LoginWidth = value;
			}
		}
		/// <summary>
		/// When true, Render dispatches on the download flag so catalog and page-range requests
		/// render lists; when false every flag goes straight to a redirect URL.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("本地无全文时，是否按数据库值计费下载 打开不计费下载则此项失效")]
		[System.ComponentModel.BindableAttribute(false)]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.DefaultValueAttribute("")]
		public bool 是否打开按数据库值计费下载
		{
			get
			{
				return m_DBFee;
			}
			set
			{
				m_DBFee = value;
			}
		}
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.DescriptionAttribute("本地无全文时，博硕章节下载指向的远程服务器接口文件")]
		[System.ComponentModel.BindableAttribute(false)]
		public string 博硕章节下载远程服务器接口文件
		{
			get
			{
				return m_CdmdUrl;
			}
			set
			{
				m_CdmdUrl = value;
			}
		}
		/// <summary>
		/// Comma-separated list of secrecy levels; a record whose level string occurs anywhere in
		/// it is refused by CheckSecrecyLevel, and InitSecrecy restores the built-in list if this
		/// is set empty.
		/// </summary>
		[System.ComponentModel.CategoryAttribute("下载属性")]
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.DescriptionAttribute("博硕数据库时浏览限制")]
		[System.ComponentModel.BindableAttribute(false)]
		public string 博硕数据库时浏览限制
		{
			get
			{
				return m_CdmdSecrecy;
			}
			set
			{
				m_CdmdSecrecy = value;
			}
		}
		/// <summary>
		/// True only while hosted in a designer; with no Site it is false, so runtime requests
		/// always take the full rendering path.
		/// </summary>
		protected bool IsDesignMode
		{
			get
			{
				return Site!=null ? Site.DesignMode : false;
			}
		}
        /// <summary>
        /// Raw fileinfo value from the request; Render re-encodes it with the decoded file name
        /// before it becomes the fileinfo query parameter.
        /// </summary>
        private string m_DiscFileNameEncode;
        /// <summary>
        /// File name decoded from the FileName item of the encoded value, in the form disk-number
        /// dot file-name, later split by GetFileInfo.
        /// </summary>
        private string m_DiscFileNameDecode;
        private string m_DownLoadFlag;
        private string m_TableName;
        private string m_UserName;
        private string m_PassWord;
		/// <summary>
		/// Filled by DownOBJ.InitServerInfo in OnInit and used to build the absolute redirect host
		/// in ProcessRedictUrl.
		/// </summary>
		private DownLoad.ServerInfo m_ServerInfo = new DownLoad.ServerInfo ();
		private DownLoad.DownOBJ DownOBJ=null;
		
		private Common m_Comm=new Common();
		private TPIManager.CTpiGlobals m_ConnItem=null;
      
        /// <summary>
        /// The record being built for this request; GetFileInfo fills and returns this same
        /// instance, and it is what gets cached and turned into URLs.
        /// </summary>
        private DownLoad.RecFileInfo m_RecFileInfo=new DownLoad.RecFileInfo ();
        /// <summary>
        /// Request-derived values reset by InitParam; ErrorMsg carries the message shown in the
        /// login frame.
        /// </summary>
        private struct Param 
        {
            public string FileName;
            public string FileTitle;
            public string DBPreFix;
            public string DBCode;
            public string ViewName;
            public string ProductID;
            public bool IsPreFlag;
            public string ErrorMsg;
        }
		private Param m_Param = new Param ();
		/// <summary>
		/// Localized texts loaded by InitResourceVar and converted to traditional characters when
		/// that language is selected.
		/// </summary>
		private struct Message 
		{
			public string DownMsgDefault;
			public string DownUser;
			public string DownPass;
			public string DownMsg01;
			public string DownMsg02;
			public string DownMsg03;
			public string DownMsg04;
			public string DownMsg05;
		}
		private Message m_Msg = new Message ();
        /// <summary>
        /// Result of UserLogin for this request; values of 1 or more count as a successful login, 0
        /// means no login was attempted.
        /// </summary>
        private int m_LoginFlag=0;
		private string m_LoginWidth="500";
		private string m_LoginHeight="420";
        private string m_RedirectUrl=null;
        private string m_ErrorUrl ="RetError.aspx";

        private string m_CdmdUrl="catalogDFP.asp";
        private bool m_DBFee=true;
        private string m_DownLoadPagePath="/CNKIFullTextDown/PubDownLoad.aspx";
        private string m_CdmdSecrecy="一级,内部交流,内部,秘密,绝密,机密,保密,C级,C,C,B,A,02,***";
        private string m_DefaultUser="";
        private string m_DefaultPass="";
        /// <summary>
        /// Error code from the rights check; Render maps 0, 5044 and -1 to one generic no-right
        /// page and any other value to a code-specific page.
        /// </summary>
        private int m_NotRightErrorCode = 0;

        private string m_Head="head.htm";
        private string m_Footer="footer.htm";

        private string m_ReadOnlineDB = "cdmd,cdmh,cdme,cfmd,cdfd,cmfd";
		/// <summary>
		/// Reads filename, tablename and dflag from the query string, falling back to the posted
		/// form when the query value is null or empty, and only at runtime when the page has no
		/// Site. Credentials are read only on POST and copied into the record only if a username
		/// was given; on GET m_UserName stays null, which keeps Render from attempting a login. The
		/// download host and path are set in every case, so DownOBJ must already exist.
		/// </summary>
		private void GetParamer()
		{
			if (Page.Site==null)
			{
                    m_DiscFileNameEncode=Page.Request.QueryString["filename"];
                    if(m_DiscFileNameEncode==null || m_DiscFileNameEncode=="")
                        m_DiscFileNameEncode=Page.Request.Form["filename"];

				    m_TableName=Page.Request.QueryString["tablename"];
				    if(m_TableName==null || m_TableName=="")
					    m_TableName=Page.Request.Form["tablename"];
                    m_RecFileInfo.s_RecTableName=m_TableName;

			            		
				    m_DownLoadFlag=Page.Request.QueryString["dflag"];
				    if(m_DownLoadFlag==null || m_DownLoadFlag=="")
					    m_DownLoadFlag=Page.Request.Form["dflag"];
            
           		
				    // Runs even when dflag was supplied, because the English-encoding rule inside
				    // can still rewrite an explicit flag to pdfdown.
				    m_DownLoadFlag=ChangeDownTypeByTName(m_TableName,m_DownLoadFlag);
                    this.m_RecFileInfo.s_DownFlag=m_DownLoadFlag;
                if(Page.Request.RequestType=="POST")
                {
                    m_UserName=Page.Request.Form["username"];
                    m_PassWord=Page.Request.Form["password"];
                    if(m_UserName!=null && m_UserName!="")
                    {
                        m_RecFileInfo.s_UserName=m_UserName;m_RecFileInfo.s_PassWord=m_PassWord;
                    }

                }

            }
            m_RecFileInfo.s_DownIP=DownOBJ.GetDocDownAppPath();
            m_RecFileInfo.s_DownPath=m_DownLoadPagePath;
		}
        /// <summary>
        /// Marks a record as not found: product ID cleared, size set to "0" and a null title turned
        /// into "". Render treats an empty title with size "0" as the lookup failure and shows
        /// alert 4026, so both values must be set together.
        /// </summary>
        private void ClearPuIDAndTName(ref DownLoad.RecFileInfo tRecFInfo)
        {
            tRecFInfo.s_ProductID="";tRecFInfo.s_FileSize="0";tRecFInfo.s_ClassifyName="Empty";
            if(tRecFInfo.s_FileTitle==null || tRecFInfo.s_FileTitle=="") tRecFInfo.s_FileTitle="";

        }
        /// <summary>
        /// Accepts only letters, digits, underscore and comma, so a list like "CJFDTOTAL,CDMDTOTAL"
        /// passes while any space or quote fails; a null name passes because GetFileInfo then
        /// queries the fixed table list.
        /// </summary>
        private bool IsSafeTableName(string sTableName)
        {
            if(sTableName==null) return true;
            foreach(char t in sTableName)
            {
                if(!Char.IsLetterOrDigit(t) && t!='_' && t!=',')
                    return false;
            }
            return true;
        }
		/// <summary>
		/// Looks up the record for a disk-number dot file-name value and fills m_RecFileInfo,
		/// returning that same object. Rejected names, a bad split, no match or an exception all
		/// end in ClearPuIDAndTName, but a failed connect returns the record untouched with
		/// DBPreFix left null. DBPreFix is the database code found from the requested table name.
		/// The client and recordset are closed in the finally block for every path after the split.
		/// </summary>
		private DownLoad.RecFileInfo GetFileInfo(string sDiscFN,string sTableName,out string DBPreFix)
		{
            TPI.Client Client=new TPI.Client();
			
			TPI.RecordSet RsSet=null;
            DBPreFix=null;
            int iCount=0;
            string strSql=null;
            string FName=null;
            string DiskNum=null;
            int Index=0;

            // A file name containing a single quote or a table name with other characters is
            // refused before any connection is made.
            if((sDiscFN!=null && sDiscFN.IndexOf("'")>=0) || !IsSafeTableName(sTableName))
            {
               ClearPuIDAndTName(ref m_RecFileInfo);
               return m_RecFileInfo;
            }

            if(Client.Connect(m_ConnItem.GetFtsServerIP(),m_ConnItem.GetFtsServerPort(),m_ConnItem.GetFtsServerUserName(),m_ConnItem.GetFtsServerPsw())==false)
             return m_RecFileInfo;

            m_RecFileInfo.s_FilePage="";
            m_RecFileInfo.s_RecTableName=sTableName;
            // Taken from the requested table name, before the query runs; Render later recomputes
            // the prefix from the table name the record actually came from.
            DBPreFix=m_Comm.FindDbCode(sTableName);
            
            if(sDiscFN!=null && sDiscFN!="")
            {
                    // Splits at the first dot: "ABC.XYZ2005" gives disk "ABC" and file "XYZ2005";
                    // a name with no dot or a trailing dot is treated as not found.
                    Index=sDiscFN.IndexOf(".");
                    if(Index>=0 && Index+1< sDiscFN.Length)
                    {
                       DiskNum=sDiscFN.Substring(0,Index);
                       FName=sDiscFN.Substring(Index+1);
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
            // Column list used both for the multi-table query and for SetCacheFields after any
            // query.
            String selectSql="篇名,显示题名,题名,英文篇名,英文题名,英文论文题名,年鉴中文名,分类号,密级,拼音刊名,页,页数,目录,文件大小,物理页码,专辑代码,专题代码";
            if(sTableName!=null && sTableName!="")
            {
                // Only when the CRLDVersion setting contains "REF" and the table name mentions
                // CRLD or REF does the file name get the ".nh" treatment and the fixed multi-table
                // query; otherwise the requested table is queried with all columns.
                if (IsFromRef() && (sTableName.ToUpper().IndexOf("CRLD") != -1 ||sTableName.ToUpper().IndexOf("REF") != -1))
               {
                   FName = ChangeFileNameNh(FName);
                   // Matches the name either exactly or with a trailing question mark, the same
                   // pair used by the other two query forms.
                   strSql = "SELECT " + selectSql + " FROM CJFDTOTAL,CCNDTOTAL,CPFDTOTAL,CDMDTOTAL WHERE 文件名='" + FName + "' or 文件名='" + FName + "?'";
               }
                else
                   strSql="SELECT * FROM "+sTableName+" WHERE 文件名='"+FName+"' or 文件名='"+FName +"?'";
            }
            else
               strSql = "SELECT " + selectSql + " FROM CJFDTOTAL,CCNDTOTAL,CPFDTOTAL,CDMDTOTAL WHERE 文件名='" + FName + "' or 文件名='" + FName + "?'";



            try
            {   RsSet=Client.OpenRecordSet(strSql);
                // No matching row clears the record and returns; the finally block still closes
                // the client and recordset.
                iCount=RsSet.GetCount();
                if(iCount<=0)
                {
                    ClearPuIDAndTName(ref m_RecFileInfo);
                    return m_RecFileInfo;
                }


                RsSet.SetCacheFields(selectSql);

                RsSet.MoveFirst();
                // Overwrites the requested table name with the table that actually held the row,
                // which matters when several tables were queried.
                m_RecFileInfo.s_RecTableName=RsSet.GetRecordTableName();

                // For yearbook records the title comes from the yearbook name column and the
                // catalog text from the article title columns; other records take the first
                // available title column and the catalog column, with a null catalog turned into
                // "".
                if (string.Compare(DBPreFix, "CYFD", true) == 0)
                {
                    m_RecFileInfo.s_FileTitle = RsSet.GetValue("年鉴中文名");
                    m_RecFileInfo.s_Catalog = DownOBJ.GetRsSetValue("篇名,显示题名,题名", RsSet);
                }
                else
                {
                    m_RecFileInfo.s_FileTitle = DownOBJ.GetRsSetValue("篇名,显示题名,题名,英文篇名,英文题名,英文论文题名", RsSet);
                    m_RecFileInfo.s_Catalog = (RsSet.GetValue("目录") != null) ? RsSet.GetValue("目录") : "";
                }

                if (m_RecFileInfo.s_FileTitle != null && m_RecFileInfo.s_FileTitle != "") m_RecFileInfo.s_FileTitle = DownOBJ.ClearFileName(m_RecFileInfo.s_FileTitle);

                m_RecFileInfo.s_ClassifyName=RsSet.GetValue("分类号");
                m_RecFileInfo.s_SecrecyLevel=RsSet.GetValue("密级");
                m_RecFileInfo.s_Pykm=RsSet.GetValue("拼音刊名");
                m_RecFileInfo.s_DOI=RsSet.GetValue("DOI");

                // Page range from the first non-empty of the two columns; "P12--P15" becomes
                // "12-15" after the P is removed and the double dash collapsed.
                m_RecFileInfo.s_FilePageRange=DownOBJ.GetRsSetValue("页,物理页码",RsSet);

                if(m_RecFileInfo.s_FilePageRange!=null && m_RecFileInfo.s_FilePageRange.IndexOf("P")>=0)
                {
                       m_RecFileInfo.s_FilePageRange=m_RecFileInfo.s_FilePageRange.Replace("P","");
                       m_RecFileInfo.s_FilePageRange=m_RecFileInfo.s_FilePageRange.Replace("--","-");
                }
                   
                // Yearbook tables prefer the whole-volume page count, all others the article page
                // count, each falling back to the other column.
                if (m_RecFileInfo.s_RecTableName.ToLower().StartsWith("cyfd"))
                    m_RecFileInfo.s_FilePage = DownOBJ.GetRsSetValue("整刊页数,页数", RsSet);
                else
                    m_RecFileInfo.s_FilePage=DownOBJ.GetRsSetValue("页数,整刊页数",RsSet);//实际计算下载的页数
                m_RecFileInfo.s_FileSize=DownOBJ.ProcessObjectSize(RsSet.GetValue("文件大小"));
               // May clear the record or set s_ErrorCode; Render checks the error code right after
               // this method returns.
               SetProductID(RsSet,ref m_RecFileInfo);

                if(m_RecFileInfo.s_RecTableName.IndexOf("cfed")>=0)//基金类型在NH库中为0 必须处理
                    m_RecFileInfo.s_FilePage="1";

                // A missing page count defaults to 20 for cdmh and cdmd tables and to 1 otherwise,
                // so ProcessSlipPage and the filepage parameter always get a number.
                if (m_RecFileInfo.s_FilePage == null || m_RecFileInfo.s_FilePage == "")
                {
                    if (m_RecFileInfo.s_RecTableName.IndexOf("cdmh") >= 0 || m_RecFileInfo.s_RecTableName.IndexOf("cdmd") >= 0)
                        m_RecFileInfo.s_FilePage = "20";
                    else m_RecFileInfo.s_FilePage = "1";
                }

                //年鉴的nh图书+章节的判断 必须去掉2位后面的章节号 否则不能正确下载要下全本

                if (m_RecFileInfo.s_RecTableName != null && m_RecFileInfo.s_RecTableName.IndexOf("cyfd")>=0 && m_RecFileInfo.s_DownFlag != null && m_RecFileInfo.s_DownFlag.ToLower() == "readonline" && FName != null && FName.Length > 11)
                {
                    // Keeps only the first 11 characters plus ".nh"; updating m_DiscFileNameDecode
                    // matters because Render writes it back into the encoded fileinfo parameter.
                    FName = FName.Substring(0, 11) + ".nh";
                    m_DiscFileNameDecode = DiskNum + "." + FName;
                }

                // Disk number and file name are stored only on the success path, so after any
                // failure s_FileName may still be empty and Render redirects to the file-name
                // error page.
                m_RecFileInfo.s_DiskNumber=DiskNum;
	            m_RecFileInfo.s_FileName=FName;

            }
            catch
            {
                // Any exception from the query or field reads leaves an empty title and size "0",
                // which Render reports as alert 4026.
                m_RecFileInfo.s_FileTitle="";
                ClearPuIDAndTName(ref m_RecFileInfo);
            }
            finally 
            {
                if(RsSet!=null) RsSet.Close();
                Client.Close();
            }
			return m_RecFileInfo;
		}

		/// <summary>
		/// 处理返回的产品ID指并处理
		/// </summary>
		private bool SetProductID(TPI.RecordSet RsSet,ref DownLoad.RecFileInfo tRecFileInfo)
		{
			// Guests get a cleared product ID and a false result without asking for a product. A
			// returned ID is lowercased, and any ID containing "ref" is replaced by "crld". A null
			// ID with an error code other than 0 or -1 stores that code in s_ErrorCode, which
			// makes Render redirect to an error page; otherwise the record is cleared.
			bool bRetVal=true;
            if(m_ConnItem.TPILoginObj.IsGusestLogin())
            {
                 ClearPuIDAndTName(ref tRecFileInfo);
                DownOBJ.WriteLog("GetRecordProductId 函数返回值：GUEST用户"+tRecFileInfo.s_ProductID);
                return false;
            }
			try 
			{
				tRecFileInfo.s_ProductID=m_ConnItem.TPILoginObj.GetRecordProductId(RsSet,1);
				if(tRecFileInfo.s_ProductID!=null)
				{
					tRecFileInfo.s_ProductID=tRecFileInfo.s_ProductID.ToLower();
					if(tRecFileInfo.s_ProductID.IndexOf("ref")!=-1)
						tRecFileInfo.s_ProductID="crld";
                    DownOBJ.WriteLog( "GetRecordProductId函数返回值："+tRecFileInfo.s_ProductID);
				}
				else
				{
					int iRet=m_ConnItem.TPILoginObj.GetErrorCode();
					if(iRet!=0 && iRet!= -1)
						tRecFileInfo.s_ErrorCode=iRet.ToString();
					else
                        ClearPuIDAndTName(ref tRecFileInfo);
                    DownOBJ.WriteLog("GetRecordProductId函数返回空值："+tRecFileInfo.s_ErrorCode);
				}
			}
			catch 
			{
				bRetVal=false;
                ClearPuIDAndTName(ref tRecFileInfo);
			}
				
			return bRetVal;
		}

        /// <summary>
        /// Builds the absolute download URL: host and path from ProcessHttpUrl, then fileinfo and
        /// dflag, then each optional value only when non-empty. fileinfo and doi come from the
        /// fields m_DiscFileNameEncode and m_RecFileInfo rather than the parameters, so the encoded
        /// name must be set before calling. Price, discount, right flag and user type are always
        /// packed into one pinfo value through urlSetItem, starting from null.
        /// </summary>
        private string ProcessRedictUrl(DownLoad.DownOBJ tDownOBJ, DownLoad.RecFileInfo RecInfo)
		{
            System.Text.StringBuilder sbURL=new System.Text.StringBuilder();

            string sUrlParam=null;
            
            sbURL.Append(tDownOBJ.ProcessHttpUrl(RecInfo.s_DownIP,RecInfo.s_DownPath,m_ServerInfo));
            sbURL.Append("?fileinfo=");
            sbURL.Append(m_DiscFileNameEncode);
            sbURL.Append("&dflag=");
            sbURL.Append(RecInfo.s_DownFlag);

            // filepage and filerange are packed through urlSetItem under their own item names
            // instead of being appended raw.
            if(RecInfo.s_FilePage!=null && RecInfo.s_FilePage!="")
            {
                String tItem=RecInfo.s_FilePage;
                tItem=tDownOBJ.CodeUtility.urlSetItem(tItem,"FilePage",tItem);

                sbURL.Append("&filepage="+tItem);
            }
            if(RecInfo.s_FilePageRange!=null && RecInfo.s_FilePageRange!="" )
            {
                string tItem=RecInfo.s_FilePageRange;
                tItem=tDownOBJ.CodeUtility.urlSetItem(tItem,"Filerange",tItem);

                sbURL.Append("&filerange="+tItem);
            }

			if(RecInfo.s_Pykm!=null && RecInfo.s_Pykm!="")
			{
				sbURL.Append("&pykm=");
				sbURL.Append(RecInfo.s_Pykm);
			}

            if(RecInfo.s_ProductID!=null && RecInfo.s_ProductID!="")
            {
                sbURL.Append("&pid=");
                sbURL.Append(RecInfo.s_ProductID);
            }

            if(m_Param.DBCode!=null && m_Param.DBCode!="")
            {
                sbURL.Append("&dbcode=");
                sbURL.Append(m_Param.DBCode);
            }

			if(RecInfo.s_FileSize!=null && RecInfo.s_FileSize!="")
			{
				sbURL.Append("&filesize=");
				sbURL.Append(RecInfo.s_FileSize);
			}

            if (m_ConnItem.TPILoginObj.UserID!=null && m_ConnItem.TPILoginObj.UserID !="")
                sbURL.Append("&UID="+m_ConnItem.TPILoginObj.UserID);

            sUrlParam=tDownOBJ.CodeUtility.urlSetItem(sUrlParam,"PC",RecInfo.d_Price.ToString());
            sUrlParam=tDownOBJ.CodeUtility.urlSetItem(sUrlParam,"DC",RecInfo.d_Discount.ToString());
            sUrlParam=tDownOBJ.CodeUtility.urlSetItem(sUrlParam,"UR",RecInfo.b_UserRight.ToString());
            sUrlParam=tDownOBJ.CodeUtility.urlSetItem(sUrlParam,"UT",RecInfo.i_UserType.ToString());

            sbURL.Append("&pinfo="+sUrlParam);

                        
            if(m_RecFileInfo.s_DOI!=null && m_RecFileInfo.s_DOI!="")
            {
                sbURL.Append("&doi=");
                sbURL.Append(m_RecFileInfo.s_DOI);
            }

			return sbURL.ToString();            
		}

        /// <summary>
        /// Splits catalog text into entries, one per "#@@#" marker. After turning "\r\r" into
        /// "\r\n", each entry runs from the end of the previous entry to the next line break after
        /// a marker. Example: "A#@@#x#2\r\nB#@@#y#5" gives "A#@@#x#2" and "\r\nB#@@#y#5"; later
        /// entries keep the leading line break. Null or blank input returns null; text with no
        /// markers returns an empty list.
        /// </summary>
        private System.Collections.ArrayList  GetCatalog(string s_Catalog)
        {
            if(s_Catalog==null || s_Catalog.Trim()=="" )
                return null;

            s_Catalog=s_Catalog.Replace("\r\r","\r\n");
            System.Collections.ArrayList lstCatalog=new System.Collections.ArrayList();

            int Index1=0,Index2=0;           
            
             for(int i=0;i<s_Catalog.Length;i++)
            {
                string Substr1=null,Substr2=null;                
                string tmp=s_Catalog.Substring(i,1);

                // A marker is checked only when at least four more characters remain; the comment
                // shows the title, marker, keywords and trailing page number of an entry.
                if(tmp=="#" && i<s_Catalog.Length-4)  //#@@#独石结构起始作者#@@#|产业化|集团#2 #@@#钪铼胺化合物#@@#|合成技术|性能#5
                {
                    Substr1=s_Catalog.Substring(i,4);
                    if(Substr1=="#@@#")
                    {
                        Index2=s_Catalog.IndexOf("\r\n",i+4);
                        if(Index2>Index1)
                        {
                            Substr2=s_Catalog.Substring(Index1,Index2-Index1);
                            Index1=Index2;
                            // Moves the scan to the line break; the loop increment then steps past
                            // it, so the next marker is searched from there.
                            i=Index2;
                        }
                        else
                        {
                            Substr2=s_Catalog.Substring(Index1);
                            i=s_Catalog.Length;
                        }

                        lstCatalog.Add(Substr2);
                    }
                }
            }
            return lstCatalog;
        }
        
        /// <summary>
        /// Removes carriage returns, line feeds, tabs and spaces; null or empty input gives "".
        /// </summary>
        private string ClearCtrlFlag(string inStr)
        {
            if (inStr != null && inStr != "")
            {
                inStr = inStr.Replace("\r", "");
                inStr = inStr.Replace("\n", "");
                inStr = inStr.Replace("\t", "");
                inStr = inStr.Replace(" ", "");
            }
            else inStr = "";

            return inStr;
        }

        /// <summary>
        /// Builds the catalog parameter for one entry: whitespace is stripped, text from the first
        /// "#@@#" on is dropped, and "_" plus the page is appended, so "B#@@#y#5" with page "5"
        /// gives "B_5". If either input is null or empty the result is "".
        /// </summary>
        private string ClearCatalog(string inCatalog,string inPageNum)
        {
            int Index=0;
            if (inCatalog != null && inCatalog != "" && inPageNum != null && inPageNum != "")
            {
                inCatalog = inCatalog.Replace("\r", "");
                inCatalog = inCatalog.Replace("\n", "");
                inCatalog = inCatalog.Replace("\t", "");
                inCatalog = inCatalog.Replace(" ", "");

                inPageNum = inPageNum.Replace("\r", "");
                inPageNum = inPageNum.Replace("\n", "");
                inPageNum = inPageNum.Replace("\t", "");
                inPageNum = inPageNum.Replace(" ", "");

                if ((Index = inCatalog.IndexOf("#@@#")) >= 0)
                    inCatalog = inCatalog.Substring(0, Index);
                if (inPageNum != null)
                    inCatalog = inCatalog + "_" + inPageNum;
            }
            else inCatalog = "";
            return inCatalog;
        }

        /// <summary>
        /// Writes the chapter list for the catalog flag. The record is cached before the empty-list
        /// check, so the cache is refreshed even when nothing is written. Each entry's title is the
        /// text before its first "#", with tabs turned into four non-breaking spaces, and its page
        /// is the text after its last "#". Every link starts from the same content URL, which is
        /// cut down to the dk key when independent download is off, then gets filerange and
        /// catalog. Rows alternate the even and odd colors, and titles are links only when the user
        /// has download rights.
        /// </summary>
        private void ProcessCatalog(System.Web.UI.HtmlTextWriter output,DownLoad.DownOBJ tDownOBJ,System.Collections.ArrayList arrCatalog,DownLoad.RecFileInfo RecFileInfo,string EnCodeDiscFile)
        {
            string tTitle=null;
            string tPageNum=null;

            string sHrefUrl=null;

            string strTmp=null;

            // The content URL is built once, so every link shares the same fileinfo, pid and pinfo
            // and differs only in filerange and catalog.
            string s_ContentUrl=ProcessRedictUrl(tDownOBJ,RecFileInfo);
             if(RecFileInfo.s_FileTitle!=null && RecFileInfo.s_FileTitle!="")
                s_ContentUrl=s_ContentUrl + "&filetitle=" + System.Web.HttpUtility.UrlEncode(RecFileInfo.s_FileTitle) ;
 
            if(m_IsIndependentDown==false) SetDownCache(RecFileInfo,Context.Session.Timeout*60);
            
            if(arrCatalog==null || arrCatalog.Count==0) return;

            string ContUrlHead=m_AppPath+m_Head;
            string ContUrlFoot=m_AppPath+m_Footer;

            output.Write( ReadFile(ContUrlHead));

            strTmp=(string) arrCatalog[0];
            output.Write("<p class=" + m_HeadCSS+">&nbsp;&nbsp;"+AutoConvertToBG(RecFileInfo.s_FileTitle)+"</p>");

            WriteTableStart(output,"96%",表格cellpadding象素,表格cellspacing象素);

            int count = arrCatalog.Count;

             for(var i=0;i<count;i++)
             {
                sHrefUrl=s_ContentUrl;
                 
                strTmp=(string) arrCatalog[i];
                tTitle=strTmp.Substring(0,strTmp.IndexOf("#"));
                tTitle=tTitle.Replace("\t","&nbsp;&nbsp;&nbsp;&nbsp;");

                if(i==count-1)
                {
                    // The last entry runs to the end of the document: "5-7" with 20 pages becomes
                    // "5-20", and a page without a dash after its first character becomes the
                    // total page count.
                    tPageNum=strTmp.Substring(strTmp.LastIndexOf("#")+1);
                    if(tPageNum!=null && tPageNum.IndexOf("-")>0)
                    {
                        int j=tPageNum.IndexOf("-");
                        tPageNum=tPageNum.Substring(0,j)+"-"+RecFileInfo.s_FilePage;
                    }
                    else
                      tPageNum=RecFileInfo.s_FilePage;
                }
                else
                {
                     tPageNum=strTmp.Substring(strTmp.LastIndexOf("#")+1);
	                tPageNum=ClearCtrlFlag(tPageNum);
                }
                if(m_IsIndependentDown==false) sHrefUrl=SetGetFileUrl(sHrefUrl,RecFileInfo);
                sHrefUrl=sHrefUrl + "&filerange=" + tDownOBJ.CodeUtility.urlSetItem(tPageNum,"Filerange",tPageNum);
		
		
		
                
                sHrefUrl=sHrefUrl + "&catalog="+System.Web.HttpUtility.UrlEncode(ClearCatalog(strTmp,tPageNum));
                
                if( i%2==0)
                    WriteTrStart(output,m_evennumbercolor);
                else
                    WriteTrStart(output,m_oddnumbercolor);
                
                WriteTdStart(output);
                if(RecFileInfo.b_UserRight)
                {
                    output.Write("<a class='RollLink' target='_blank' href='" + sHrefUrl+"'>");
                    output.Write(AutoConvertToBG(tTitle));
                    output.Write("</a>");
                }
                else
                    output.Write(AutoConvertToBG(tTitle));
                WriteTdEnd(output);

                WriteTdStart(output, 字段列表的宽度);
                output.Write(tPageNum);
                WriteTdEnd(output);
                WriteTrEnd(output);
            }

            WriteTableEnd(output);

            output.Write(ReadFile(ContUrlFoot));
        }

        /// <summary>
        /// Maps a virtual path to disk and returns its whole text in the system default encoding; a
        /// null, empty or missing file gives "", so the head and footer can be absent without
        /// error.
        /// </summary>
        private string ReadFile(string strFileName)
        {
            System.IO.StreamReader sr=null;

            string strRet="";
            if(strFileName!=null && strFileName!="")
            {
                strFileName=this.Page.Server.MapPath(strFileName);

                if(System.IO.File.Exists(strFileName)==true)
                {

                    sr=new System.IO.StreamReader(strFileName,System.Text.Encoding.Default);

                    strRet=sr.ReadToEnd();

                    sr.Close();

                }
            }

            return strRet;
        }

        /// <summary>
        /// Writes page-range links in groups of five for the downpage flag. With 12 pages the
        /// ranges are "1-5", "6-10" and "11-12"; with 10 pages the third pass stops because 2*5
        /// equals the page count. Links are laid out five per row, new rows alternate the odd and
        /// even colors starting with odd, and the last row is padded with empty cells. The page
        /// count must parse as a base-10 integer, or Convert.ToInt32 throws.
        /// </summary>
        private void ProcessSlipPage(System.Web.UI.HtmlTextWriter output,DownLoad.DownOBJ DownOBJ,DownLoad.RecFileInfo RecFileInfo, string EnCodeDiscFile)
        {
            int iPageNum=0;
            int iLoopNum=0;
            string sTpage=null;
            string sHrefUrl=null;
            string sRegPage=null;

            string sContentUrl=ProcessRedictUrl(DownOBJ,RecFileInfo);
             // The title is added only if the URL does not already carry one, and only when the
             // title is non-null.
             if(RecFileInfo.s_FileTitle!=null && sContentUrl.IndexOf("filetitle=")<0)
                sContentUrl=sContentUrl + "&filetitle=" + System.Web.HttpUtility.UrlEncode(RecFileInfo.s_FileTitle) ;
  
            // Session.Timeout is in minutes, so a 20-minute session keeps the cache entry for 1200
            // seconds.
            if(m_IsIndependentDown==false) SetDownCache(RecFileInfo,Context.Session.Timeout*60);

            if (RecFileInfo.s_FilePage == null || RecFileInfo.s_FilePage == "") return;

            iPageNum=System.Convert.ToInt32(RecFileInfo.s_FilePage,10);
            iLoopNum=iPageNum/5;
            if(iPageNum%5==0)
                sRegPage="";
            else
                if((iLoopNum)*5+1==iPageNum)
                    sRegPage=iPageNum.ToString();
                else
                    sRegPage=System.Convert.ToString(iLoopNum*5+1)+"-"+iPageNum.ToString();

            string ContUrlHead=m_AppPath+m_Head;
            string ContUrlFoot=m_AppPath+m_Footer;

            output.Write( ReadFile(ContUrlHead));

            output.Write("<p class=" + m_HeadCSS+">&nbsp;&nbsp;"+AutoConvertToBG(RecFileInfo.s_FileTitle)+"</p>");

            WriteTableStart(output,"96%",表格cellpadding象素,表格cellspacing象素);

            WriteTrStart(output);

            bool DispColor=false;
            int loop=0,columns=5,len=0;
            int width=(100/columns);

            for(loop=0;loop<=iLoopNum;loop++)
            {
                sHrefUrl=sContentUrl;
                if(loop*5==iPageNum)
                   {
                      break;
                   }
                int nPageNumS=loop*5+1;
                int nPageNumE=(loop+1)*5;

                if(nPageNumE>iPageNum) nPageNumE=iPageNum;

                if(nPageNumS==nPageNumE)
                    sTpage=System.Convert.ToString(nPageNumS);
                else
                    sTpage=System.Convert.ToString(nPageNumS)+"-"+System.Convert.ToString(nPageNumE);

                if(m_IsIndependentDown==false) sHrefUrl=SetGetFileUrl(sHrefUrl,RecFileInfo);
                sHrefUrl=sHrefUrl + "&filerange=" + DownOBJ.CodeUtility.urlSetItem(sTpage,"Filerange",sTpage);
                sHrefUrl=sHrefUrl + "&catalog=" + sTpage;

                // Every fifth link after the first closes the current row and opens a new one; the
                // first row is opened without a color.
                if(loop>0 && loop%columns==0 )
                {
                    WriteTrEnd(output);
                    if(DispColor)
                    {
                        WriteTrStart(output,m_evennumbercolor);
                        DispColor=false;
                    }
                    else
                    {
                        WriteTrStart(output,m_oddnumbercolor);
                        DispColor=true;
                    }
                 }

                WriteTdStart(output);
                output.Write("<a class='RollLink' target='_blank' href='" + sHrefUrl+"'>");
                output.Write(sTpage);
                output.Write("</a>");
                WriteTdEnd(output);
                len++;
                if(len==columns) len=0;
             }
            
        
               // Fills the last row up to five cells; len resets to 0 after each full row.
               while(len<columns)
               {
                    WriteTdStart(output);
                    WriteTdEnd(output);
                    len++;
               }
       
            WriteTrEnd(output);
            WriteTableEnd(output);

            output.Write(ReadFile(ContUrlFoot));
        }

        /// <summary>
        /// Renders the template login page at the given disk path. ReadLine drops line breaks, so
        /// the lines are joined without them. The error message and the empty-username alert text
        /// are put in place of their placeholder markers.
        /// </summary>
        private void DisplayLoginFrameNew(System.Web.UI.HtmlTextWriter output,string strErrMsg,int LoginFlag,string iWidth, string iHeight, string path)
		{
            System.Text.StringBuilder sb=new System.Text.StringBuilder(); 
            using(System.IO.StreamReader sr=new System.IO.StreamReader(path,System.Text.Encoding.Default))
                while(sr.Peek() >= 0)
                     sb.Append(sr.ReadLine());
            sb.Replace("<%=errmsg%>",strErrMsg);
            sb.Replace("<%=alertmsg%>",m_Msg.DownMsg04);

            output.Write( sb.ToString());
        }

		/// <summary>
		/// Builds the built-in login popup as one HTML string. The form posts back to the same
		/// page, in a new window, with username and password fields that GetParamer reads on POST.
		/// The fields appear only when LoginFlag is below 1. Each registration or purchase button
		/// appears only when DownOBJ returns a non-empty URL for it. The script sizes and centres
		/// the window, blocks an empty username with the alert message, and closes the window two
		/// seconds after submitting.
		/// </summary>
		private void DisplayLoginFrame(System.Web.UI.HtmlTextWriter output,string strErrMsg,int LoginFlag,string iWidth, string iHeight)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(); 
      
			sb.Append("<style type='text/css'>\r\n"+
				".downbg\r\n"+
				"{\r\n"+
				"\tbackground-position: right bottom;\r\n"+
				"\tbackground-attachment: fixed;\r\n"+
				"\tbackground-image: url(images/syledor/jump_03.gif);\r\n"+
				"\tbackground-repeat: no-repeat;\r\n"+
				"}\r\n"+
				"</style>\r\n");
  
			sb.Append("<TABLE width='100%' height='100%' border='0' cellpadding='0' cellspacing='1' bgcolor='#CCCCCC'>\r\n");
			sb.Append("  <form id='download' method='post' runat='server' action='' target='_blank' onsubmit='return checkform();'>\r\n");
			sb.Append("    <TR> \r\n");
			sb.Append("      <TD height='219' valign='top' bgcolor='#FFFFFF'> <TABLE cellSpacing='0' cellPadding='0' width='358' border='0'>\r\n");
			sb.Append("          <TBODY>\r\n");
			sb.Append("            <TR> \r\n");
			sb.Append("              <TD width='96'>"+
				"\t\t\t\t<IMG src='images/syledor/jump_01.gif' width='115' height='33'>"+
				"\t\t\t\t</TD>\r\n");
			sb.Append("              <TD background='images/syledor/jump_02.gif'>&nbsp;</TD>\r\n");
			sb.Append("            </TR>\r\n");
			sb.Append("          </TBODY>\r\n");
			sb.Append("        </TABLE>\r\n");
			sb.Append("        <TABLE width='100%' height='100%' border='0' cellPadding='0' cellSpacing='0' background='images/syledor/jump_03.gif' class='downbg'>\r\n");
			sb.Append("          <TBODY>\r\n");
			sb.Append("            <TR> \r\n");
			sb.Append("              <TD height='185' vAlign='top'> \r\n");

			sb.Append("              <table height='30' cellSpacing='0' cellPadding='0' width='100%' border='0'>\r\n");
			sb.Append("                  <tr> \r\n");
			sb.Append("                    <td align='center'>\r\n");
			sb.Append("\t\t\t\t\t\t<font color='#cc3300'>"+strErrMsg+"</font>\r\n");
			sb.Append("                   \t</td>\r\n");
			sb.Append("                  </tr>\r\n");
			sb.Append("                </table>\r\n");

			if(LoginFlag<1)
			{
				sb.Append("                <table cellSpacing='1' cellPadding='4' width='220' align='center' bgColor='#4d91d1' border='0'>\r\n");
				sb.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sb.Append("                    <td width='31%' align='center'>"+m_Msg.DownUser+"</td>\r\n");
				sb.Append("                    <td width='69%'><input name='username' type='text' size='16' maxLength='20' value='"+m_DefaultUser+"'></td>\r\n");
				sb.Append("                  </tr>\r\n");
				sb.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sb.Append("                    <td align='center'>"+m_Msg.DownPass+"</td>\r\n");
				sb.Append("                    <td><INPUT type='password' maxLength='20' size='16' name='password' value='"+m_DefaultPass+"'></td>\r\n");
				sb.Append("                  </tr>\r\n");
				sb.Append("                  <tr bgColor='#d8f0fd'> \r\n");
				sb.Append("                    <td>&nbsp;</td>\r\n");
				sb.Append("                    <td align='center'>\r\n");
				sb.Append("<input type='image' name='loginsubmit' id='login_submit' src='images/login" + m_strPicPath + "/login_button.gif' alt='' border='0' /> \r\n");
				sb.Append("&nbsp<IMG style='cursor:hand;color:blue;' onclick='javascript:window.close()' src='images/login" + m_strPicPath + "/login_close.gif' border='0'> \r\n");
				sb.Append("                    </td>\r\n");
				sb.Append("                  </tr>\r\n");
				sb.Append("                </table>\r\n");
			}

			sb.Append("                <table cellSpacing='0' cellPadding='0' width='90%' align='center' border='0'>\r\n");
			sb.Append("                  <tr> \r\n");
			sb.Append("                    <td><p><font color='#cc3300'><IMG height='10' src='images/login/whilte_bg.gif' width='10'><br>\r\n");
			sb.Append("                        <IMG height='10' src='images/login/whilte_bg.gif' width='10'><img height='10' src='images/login/whilte_bg.gif' width='10' />"+m_Msg.DownMsg01+"<br>\r\n");
			sb.Append("                        <img height='10' src='images/login/whilte_bg.gif' width='10' /><img height='10' src='images/login/whilte_bg.gif' width='10' />"+m_Msg.DownMsg02+"\r\n</p>");
			sb.Append("                        </td>\r\n");
			sb.Append("                  </tr>\r\n");
			sb.Append("                  <tr> \r\n");
			sb.Append("                    <td align='center'><br>");
			string url=DownOBJ.GetRegisterURL();
			if(url!=null && url!="")
				sb.Append("<a href='#1'><img src='images/down/userreg.gif' width='65' border='0' onclick=\"MM_openBrWindow('"+url+"','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");

			sb.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url=DownOBJ.GetChongZhiURL();
			if(url!=null && url!="")
				sb.Append("<a href='#2'><img src='images/down/userfee.gif' width='65' border='0' onclick=\"MM_openBrWindow('"+url+"','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");

			sb.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url=DownOBJ.GetInstitutionRegUrl();
			if(url!=null && url!="")
				sb.Append("<a href='#3'><img src='images/down/instbuy.gif' width='65' border='0' onclick=\"MM_openBrWindow('"+url+"','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");

			sb.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url=DownOBJ.GetBuyCardUrl();
			if(url!=null && url!="")
				sb.Append("<a href='#4'><img src='images/down/buycard.gif' width='65' border='0' onclick=\"MM_openBrWindow('"+url+"','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");

			sb.Append("<img height='10' src='images/login/whilte_bg.gif' width='10' />");
			url=DownOBJ.GetCardCityUrl();
			if(url!=null && url!="")
				sb.Append("<a href='#4'><img src='images/down/cardcity.gif' width='65' border='0' onclick=\"MM_openBrWindow('"+url+"','newwin','width=790,height=590,resizable=1,scrollbars=1,status=yes,toolbar=yes,location=yes,menu=yes');\"></a>");
			sb.Append("                    </td>\r\n");
			sb.Append("                  </tr>\r\n");
			sb.Append("                </table></TD>\r\n");
			sb.Append("            </TR>\r\n");
			sb.Append("          </TBODY>\r\n");
			sb.Append("        </TABLE></TD>\r\n");
			sb.Append("    </TR>\r\n");
			sb.Append("  </form>\r\n");
			sb.Append("</TABLE>\r\n");
			sb.Append("<script language='javascript'>\r\n");
			sb.Append("\twindow.resizeTo('"+iWidth+"','"+iHeight+"');\r\n");
			sb.Append("\twindow.moveTo((screen.width/2-"+iWidth+"/2),(screen.height/2-"+iHeight+"/2));\r\n");
			sb.Append("\tfunction checkform()\r\n");
			sb.Append("\t{\r\n");
			sb.Append("\ttry{\r\n");
			sb.Append("\t\tvar user\t=\tdocument.all.username.value;\r\n");
			sb.Append("\t\t\r\n");
			sb.Append("\t\tif ( user=='' )\r\n");
			sb.Append("\t\t{\r\n");
			sb.Append("\t\t\twindow.alert('"+m_Msg.DownMsg04+"');\r\n");
			sb.Append("\t\t\treturn false;\r\n");
			sb.Append("\t\t}\r\n");
			sb.Append("\t\twindow.setTimeout(\"window.close()\",2000);\r\n");
			sb.Append("\t}\r\n");
			sb.Append("\tcatch (err){}\r\n");
			sb.Append("\treturn true;\r\n");
			sb.Append("\t}\r\n");
			sb.Append("\tfunction MM_openBrWindow(theURL,winName,features) {\r\n");
			sb.Append("\t\tvar openwin\t=\twindow.open(theURL,winName,features);\r\n");
			sb.Append("\t\ttry{\r\n");
			sb.Append("\t\t\topenwin.focus();\r\n");
			sb.Append("\t\t\topenwin.moveTo(10,10);\r\n");
			sb.Append("\t\t}\r\n");
			sb.Append("\t\tcatch (err){}\r\n");
			sb.Append("\t}\r\n");
			sb.Append("</script>");

			output.Write( sb.ToString());
		}

        /// <summary>
        /// Chooses a download flag from the table prefix when none was given. Example: table
        /// "CDMDTOTAL" gives "cdmd", which matches the online-reading list, so the flag becomes
        /// "readonline". cpfd and ccnd get their own flags, cjfd stays empty, and a table name
        /// shorter than four characters returns the flag unchanged before the encoding rule is
        /// applied. When the configured encoding is "en", an empty, cpfddown or ccnddown flag
        /// becomes pdfdown.
        /// </summary>
        private string ChangeDownTypeByTName(string TableName,string sDownFalg)
        {
            string sRet=sDownFalg;
            if(sRet==null || sRet=="")
            {
                string[] arrDB = m_ReadOnlineDB.Split(',');
                string DAbbr = null;
                if (TableName == null || TableName.Length < 4)
                    return sRet;
                
                DAbbr = TableName.ToLower().Substring(0, 4);
                switch (DAbbr)
                {
                    case "cpfd": sRet = "cpfddown"; break;
                    case "ccnd": sRet = "ccnddown"; break;
                    case "cjfd": sRet = ""; break;
                    default:
                        foreach (string v in arrDB)
                        {
                            if (v == null || v == "")
                                continue;
                            if (v.ToLower() == DAbbr)
                            {
                                sRet = "readonline";
                                break;
                            }
                        }
                        break;
                }

            }
            if (DownOBJ.GetConfigValue("encoding") == "en")
                if (sRet == null || sRet == string.Empty || sRet == "cpfddown" || sRet == "ccnddown")
                    sRet = "pdfdown";
            return sRet;
        }

        /// <summary>
        /// 继续支持用户直接使用夹带教本号的下载链接 后台处理.nh的方式来判断为readonline
        /// </summary>
        private string ChangeDownType(DownLoad.RecFileInfo tRecInfo,string DeCodeFileName)
        {
            // An explicit flag wins. Otherwise the lowercased decoded name decides, and the first
            // matching rule also writes the flag into the record: a ".nh" ending gives readonline,
            // a name over 10 characters starting with "cyfd" gives cyfddown, and a "ccbf" start
            // gives ccnddown.
            string sRet=tRecInfo.s_DownFlag;
            DeCodeFileName=(DeCodeFileName==null)?"":DeCodeFileName.ToLower();
            if(tRecInfo.s_DownFlag!=null && tRecInfo.s_DownFlag!="")
                return sRet;
            else if(DeCodeFileName.EndsWith(".nh",StringComparison.Ordinal))
            {
                sRet="readonline";
                tRecInfo.s_DownFlag=sRet;
                return sRet;
            }
            else if(DeCodeFileName.Length>10 && DeCodeFileName.StartsWith("cyfd"))
            {
                sRet="cyfddown";
                tRecInfo.s_DownFlag=sRet;
                return sRet;
            }
            else if(DeCodeFileName.StartsWith("ccbf",StringComparison.Ordinal))
            {
                sRet="ccnddown";
                tRecInfo.s_DownFlag=sRet;
                return sRet;
            }
            else
              return sRet;
        }

		private void InitParam( ref Param tParam)
		{
            tParam.FileName="";
            tParam.FileTitle="";
            tParam.ProductID="";
            tParam.DBPreFix="";
            tParam.DBCode="";
            tParam.IsPreFlag=false;
            tParam.ErrorMsg=m_Msg.DownMsgDefault;        
		
		}

        private void InitSecrecy()
        {
            if(m_CdmdSecrecy==null || m_CdmdSecrecy=="")
                m_CdmdSecrecy="一级,内部交流,内部,秘密,绝密,机密,保密,C级,C,C,B,A,02,***";
        }

        /// <summary>
        /// Returns false when the record's level string occurs anywhere in the comma-separated list
        /// by plain substring match, so level "B" is refused; a null or empty level is always
        /// allowed.
        /// </summary>
        private bool CheckSecrecyLevel(string SysSecrecy,string sSecrecyLevel)
        {
            bool bRetVal=true;
            if(sSecrecyLevel!=null && sSecrecyLevel!="")
            {
                if(SysSecrecy.IndexOf(sSecrecyLevel)>=0)
                    bRetVal=false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Replaces the whole query string with a single dk parameter holding the URL-encoded cache
        /// key, so "page.aspx?fileinfo=x&amp;dflag=y" becomes "page.aspx?dk=key" and the receiver
        /// must read everything else from the cache. Null or empty input returns "", which keeps
        /// the catalog and page-range cases from redirecting.
        /// </summary>
        private string SetGetFileUrl(string InUrl,DownLoad.RecFileInfo tRecFInfo)
        {
            if(InUrl==null || InUrl=="") return "";

            int i=InUrl.IndexOf("?");

            if(i>0) InUrl=InUrl.Substring(0,i);
            InUrl=InUrl +"?dk=" + System.Web.HttpUtility.UrlEncode(DownOBJ.InitDownCacheKey(tRecFInfo));

            return InUrl;

        }
        /// <summary>
        /// Removes any entry under the same key and inserts the record with an absolute expiry
        /// after iTimeOut seconds and no sliding expiry; the key comes from DownOBJ, so it must
        /// match what SetGetFileUrl puts in dk.
        /// </summary>
        private void SetDownCache(DownLoad.RecFileInfo tRecFInfo,int iTimeOut)
        {
            string key=DownOBJ.InitDownCacheKey(tRecFInfo);

            if(Context.Cache[key]!=null)  Context.Cache.Remove(key);

            Context.Cache.Insert(key,tRecFInfo,null,DateTime.Now.AddSeconds(iTimeOut),TimeSpan.Zero);
        }

        /// <summary>
        /// Loads the messages from the resource file named by m_strResourceFileName in this
        /// assembly. Converts them to traditional characters when that language is selected, then
        /// sets the head and footer file names for the three known language types.
        /// </summary>
        private void InitResourceVar()
        {
            m_rm=new System.Resources.ResourceManager(m_strResourceFileName,System.Reflection.Assembly.GetExecutingAssembly());
            m_Msg.DownUser=m_rm.GetString("DownUser");
            m_Msg.DownPass=m_rm.GetString("DownPass");
            m_Msg.DownMsgDefault=m_rm.GetString("DownMsgDefault");
            m_Msg.DownMsg01=m_rm.GetString("DownMsg01");
            m_Msg.DownMsg02=m_rm.GetString("DownMsg02");
            m_Msg.DownMsg03=m_rm.GetString("DownMsg03");
            m_Msg.DownMsg04=m_rm.GetString("DownMsg04");
            m_Msg.DownMsg05=m_rm.GetString("DownMsg05");

            if(语言种类==LanguageType.繁体)
            {
                m_Msg.DownUser=TPI.Encode.ConvertGBToBG(m_Msg.DownUser);
                m_Msg.DownPass=TPI.Encode.ConvertGBToBG(m_Msg.DownPass);
                m_Msg.DownMsgDefault=TPI.Encode.ConvertGBToBG(m_Msg.DownMsgDefault);
                m_Msg.DownMsg01=TPI.Encode.ConvertGBToBG(m_Msg.DownMsg01);
                m_Msg.DownMsg02=TPI.Encode.ConvertGBToBG(m_Msg.DownMsg02);
                m_Msg.DownMsg03=TPI.Encode.ConvertGBToBG(m_Msg.DownMsg03);
                m_Msg.DownMsg04=TPI.Encode.ConvertGBToBG(m_Msg.DownMsg04);
                m_Msg.DownMsg05=TPI.Encode.ConvertGBToBG(m_Msg.DownMsg05);
            }
            switch(语言种类)
            {
                case LanguageType.中文:文件头="head.htm";文件尾="footer.htm";break;
                case LanguageType.繁体:文件头="head_bg.htm";文件尾="footer_bg.htm";break;
                case LanguageType.英文:文件头="head_en.htm";文件尾="footer_en.htm";break;
            }
 
        }
        /// <summary>
        /// Must run first in OnInit, because GetParamer, Render and the other helpers all use
        /// DownOBJ and the connection item it builds.
        /// </summary>
        private void InitDownOBJ()
        {
           DownOBJ=new DownLoad.DownOBJ(IsGBEnCode);
           DownOBJ.LogFileName= m_LogFileName;
           m_ConnItem=DownOBJ.BuildConnect(IsDesignMode);        
        }

        private void InitGetFileUrl()
        {
            // The comparison is case-insensitive; only the stock path is swapped, so a custom path
            // is kept as set.
            if (m_IsIndependentDown == false && m_DownLoadPagePath.ToLower() == "/cnkifulltextdown/pubdownload.aspx")
                m_DownLoadPagePath = "docdown/pubdownload.aspx";
        }

        /// <summary>
        /// Null becomes a single space so the written HTML is never built from null; traditional
        /// output is converted from simplified characters.
        /// </summary>
        private string AutoConvertToBG(string strval)
        {
            if(strval==null) strval=" ";
            if(语言种类==LanguageType.繁体)
                strval=TPI.Encode.ConvertGBToBG(strval);
            return strval;
        }

        /// <summary>
        /// Adds ".nh" to a 10-character name whose first four characters are digits, after
        /// lowercasing: "2005123456" becomes "2005123456.nh"; any other name is returned unchanged.
        /// </summary>
        private string ChangeFileNameNh(string strFileName)
        {
            if (strFileName == null || strFileName=="" || strFileName.Length!=10) return strFileName;

            strFileName = strFileName.ToLower();
            char[] tmp = strFileName.ToCharArray(0, 4);
            bool bNotNumber = false;
            foreach (char t in tmp)
            {
                if (!Char.IsNumber(t))
                {
                    bNotNumber = true; break;
                }
            }
            if (!bNotNumber)
                strFileName += ".nh";
            return strFileName;
        }
        /// <summary>
        /// Reads CRLDVersion from appSettings; true only when the value contains "REF", with case
        /// mattering.
        /// </summary>
        private bool IsFromRef()
        {
            string VersionNumber=System.Configuration.ConfigurationSettings.AppSettings["CRLDVersion"];
            if (VersionNumber == "" || VersionNumber == null) return false;
            else if (VersionNumber.IndexOf("REF") != -1) return true;
            else return false;
        }
		/// <summary>
		/// Initialization order matters: DownOBJ and the connection come first, then the encoding
		/// and language that InitResourceVar depends on, then server info, whose download host is
		/// replaced by RefDownAPPIP when that value is set and differs. InitParam runs after the
		/// messages load because it copies the default message into ErrorMsg.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
            InitDownOBJ();

            m_strEncode=GetEncode();
            InitLanguageType(m_strEncode);

            InitResourceVar();

          
            DownOBJ.InitServerInfo(Page,ref m_ServerInfo) ;
            if (m_ServerInfo.RefDownAPPIP != null && m_ServerInfo.RefDownAPPIP != "" && m_ServerInfo.DocDownAppIP != m_ServerInfo.RefDownAPPIP)
            {
                m_ServerInfo.DocDownAppIP = m_ServerInfo.RefDownAPPIP;
                m_ServerInfo.SERVER_NAME = m_ServerInfo.RefDownAPPIP;
            }
            DownOBJ.WriteLog(string.Format("SERVER_NAME={0}",m_ServerInfo.SERVER_NAME));

            InitParam(ref m_Param);
            InitPicPath();
            InitSecrecy();

		}

		/// <summary>
		/// At design time only a description is written. At runtime the steps run in a fixed order:
		/// read the request, decode the file name, log in, gate on login, look up the record, check
		/// errors and secrecy, price, and rights, then write a list or redirect. Each failure ends
		/// the method through an error page, an alert or a redirect.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			if (IsDesignMode)
				output.Write( "全文下载,CAJ,PDF,CAA 取出记录基本信息 CATALOG,SLIPDOWN显示目录或分页信列表<br>当用户没有登录,则显示用户登录入口!" );
			else
			{

                if(DownOBJ.CheckConnItem(m_ConnItem,true,false) == false) return;

              
                m_RecFileInfo.s_UserName=m_ConnItem.TPILoginObj.UserName;
                m_RecFileInfo.s_UID=m_ConnItem.TPILoginObj.UserID;
                
                InitGetFileUrl();

				GetParamer();
				if(m_DiscFileNameEncode==null || m_DiscFileNameEncode=="")
				{
                    // No file name at all sends the error page with code -1100 and nothing else is
                    // rendered.
                    new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl, "-1100");
				    return ;
				}
				else
				{
                    m_DiscFileNameDecode=DownOBJ.CodeUtility.urlGetItem(m_DiscFileNameEncode,"FileName");
                    //解码URLCode 以免flag包含 ？ 去除？的文件名称
                    if(m_DiscFileNameDecode!=null && m_DiscFileNameDecode!="")
                    {
                        m_DiscFileNameDecode=DownOBJ.ClearMark(m_DiscFileNameDecode);
						m_DiscFileNameDecode=DownOBJ.ReMarkFN(m_DiscFileNameDecode);
                    }
                   // Runs after GetParamer has set s_DownFlag from dflag or the table name, so the
                   // file-name rules apply only when both were empty.
                   m_RecFileInfo.s_DownFlag=ChangeDownType(m_RecFileInfo,m_DiscFileNameDecode);
                    

 
				}
			
                bool bLoginOK=m_ConnItem.TPILoginObj.IsUserOnLine(true);
                // A login is attempted when both credentials were posted, or when the username is
                // an empty string; a GET leaves both null and skips this.
                if( m_UserName!=null &&  m_PassWord !=null || m_UserName=="" )
                {
                        //匿名登录同样处理
                        m_LoginFlag=m_ConnItem.TPILoginObj.UserLogin(m_UserName,m_PassWord,ref m_Param.IsPreFlag);
                     
                         if(m_LoginFlag>=1)
                         {
                             // The password is kept in the session only after UserLogin returns 1
                             // or more.
                             System.Web.HttpContext.Current.Session["Password"]=m_PassWord;
                            
						    m_Param.ErrorMsg=m_Msg.DownMsg03;
                            bLoginOK=m_ConnItem.TPILoginObj.IsUserOnLine(true);
                         }
                         else if(m_LoginFlag != 1)
                         {
                             m_Param.ErrorMsg = new ErrorMsg.ErrorMsgClass().GetCodeMsg(m_ConnItem.TPILoginObj.GetErrorCode().ToString());
                            bLoginOK=false;
                         }
                }
                else if(Page.Request.RequestType=="POST")
                {
                    m_Param.ErrorMsg=m_Msg.DownMsg04;
                    bLoginOK=false;
                }

                

                // The catalog flag skips the login gate, so its list is shown to anyone and only
                // the links depend on the rights check. Other flags show the login page when the
                // user is not online or is a guest. Rendering stops there unless this request's
                // login succeeded, in which case the frame has already been written and processing
                // continues.
                if(m_RecFileInfo.s_DownFlag != "catalog" &&  (!bLoginOK || m_ConnItem.TPILoginObj.IsGusestLogin() ) )
                {
                    bool bLoginSucess=false;
                    if(m_LoginFlag<1) 
                        bLoginSucess=false;
                    else bLoginSucess=true;

                    // The template page under login/ wins when it exists; otherwise the built-in
                    // form is written after a page header.
                    string sfilename=Page.MapPath("login/")+"login.htm";
                  if (System.IO.File.Exists(sfilename))
                       DisplayLoginFrameNew(output,  m_Param.ErrorMsg,  m_LoginFlag,  m_LoginWidth,  m_LoginHeight,sfilename);
                  else
                  {
                        WriteHeader( output,m_Msg.DownMsg05,  CssClass,  "1","1",  bLoginSucess );
                      DisplayLoginFrame( output,  m_Param.ErrorMsg,  m_LoginFlag,  m_LoginWidth,  m_LoginHeight );
                  }

                    if(bLoginSucess==false)
                        return;
               }
                m_RecFileInfo = GetFileInfo(m_DiscFileNameDecode, m_TableName, out m_Param.DBPreFix);
                // Product lookup errors redirect to a code-specific page, except for guests, whose
                // record was cleared instead.
                if(m_RecFileInfo.s_ErrorCode!=null && m_RecFileInfo.s_ErrorCode!="" && !m_ConnItem.TPILoginObj.IsGusestLogin())
                {
                    m_ErrorUrl=DownOBJ.CheckErrCode(m_ErrorUrl,m_RecFileInfo.s_ErrorCode,m_Param.DBPreFix);
                    new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl, m_RecFileInfo.s_ErrorCode);
				    return ;
                }
               
                // This pair of values is the not-found marker set by ClearPuIDAndTName.
                if (m_RecFileInfo.s_FileTitle == "" && m_RecFileInfo.s_FileSize == "0")//下载时
                {
					new ErrorMsg.ErrorMsgClass().ShowAlertMsgByCode("4026",1);
					return ;
				}
                else if(m_RecFileInfo.s_FileName=="" || m_RecFileInfo.s_FileName==null)
                {
                    m_RedirectUrl = m_ErrorUrl + "?ErrorString=FileNameError&ErrorStringUrl=FileNameErrorUrl";
                    Page.Response.Redirect(m_RedirectUrl);
                }

                else
                {
                    if(m_RecFileInfo.s_RecTableName!="" && m_RecFileInfo.s_RecTableName!=null)
                    {
                        // Prefix and code are recomputed from the table that actually held the
                        // row, and the code feeds the dbcode URL parameter.
                        m_Param.DBPreFix = m_Comm.FindDbPreFix(m_RecFileInfo.s_RecTableName, ref m_Param.ViewName);
                        m_Param.DBCode=m_Comm.FindDbCode(m_RecFileInfo.s_RecTableName);
                    }

                if(!CheckSecrecyLevel(m_CdmdSecrecy,m_RecFileInfo.s_SecrecyLevel))//下载时
				{
					Page.Response.Redirect(m_ErrorUrl+ "?ErrorString=FileKeepSecret&ErrorStringUrl=FileKeepSecretUrl");
					return ;
				}
            
                    m_RecFileInfo.s_SiteID=m_ConnItem.TPILoginObj.GetStationGUID();

                    try
                    {
						// Only user type 1 gets a price and balance lookup; negative results are
						// clamped to 0. An exception from any of these calls redirects to the user
						// object error page and ends the response.
						m_RecFileInfo.i_UserType=m_ConnItem.TPILoginObj.IsChargeUser();
					if(m_RecFileInfo.i_UserType==1)
					{			
							m_RecFileInfo.d_Price=m_ConnItem.TPILoginObj.GetProductDisCountAndPrice("下载","","",m_RecFileInfo.s_ProductID,ref m_RecFileInfo.d_Discount);//获取折扣有后三个参数 不传不表示不赋值
                            DownOBJ.WriteLog("GetProductDisCountAndPrice函数返回:"+m_RecFileInfo.d_Price);
							if(m_RecFileInfo.d_Price<0.0) m_RecFileInfo.d_Price=0.0;

							m_RecFileInfo.d_AccountBalance=m_ConnItem.TPILoginObj.GetUserBanlance(m_RecFileInfo.s_ProductID,ref m_RecFileInfo.d_UserTicket);
							if(m_RecFileInfo.d_AccountBalance<0.0) m_RecFileInfo.d_AccountBalance=0.0;

						}
                    }
                    catch
                    {//下载时
                        m_RedirectUrl = m_ErrorUrl + "?ErrorString=ErrorUserObject&ErrorStringUrl=ErrorUserObjectUrl";
                        Page.Response.Redirect(m_RedirectUrl, true);
                    }

                    // The result controls both whether catalog titles become links and whether
                    // Render redirects or shows the no-right page.
                    m_RecFileInfo.b_UserRight=m_ConnItem.TPILoginObj.IsOperateTypeValid("","",m_RecFileInfo.s_ProductID,"下载");
                    if (!m_RecFileInfo.b_UserRight)
                        m_NotRightErrorCode = m_ConnItem.TPILoginObj.GetErrorCode();


                    m_Param.FileName=m_RecFileInfo.s_FileName;
                    m_Param.FileTitle=m_RecFileInfo.s_FileTitle;
                    m_Param.ProductID=m_RecFileInfo.s_ProductID;

                    // Writes the possibly shortened decoded name back into the encoded value, so
                    // fileinfo in every URL reflects the name GetFileInfo settled on.
                    m_DiscFileNameEncode=DownOBJ.CodeUtility.urlSetItem(m_DiscFileNameEncode,"FileName",m_DiscFileNameDecode);


                    if(m_DBFee)//本属性默认对国外的文献按数据库值进行即时计费
					{
                        m_DiscFileNameEncode = DownOBJ.CodeUtility.urlSetItem(m_DiscFileNameEncode, "FileName", m_DiscFileNameDecode);

							switch(m_RecFileInfo.s_DownFlag)
							{
							case "readonline":
								m_RedirectUrl=ProcessRedictUrl(DownOBJ,m_RecFileInfo);
								break;
                            case "nhdown":
                                m_RedirectUrl = ProcessRedictUrl(DownOBJ, m_RecFileInfo);
                                break;
							// An empty catalog writes a notice and stops; otherwise the list is
							// written into the control's output and no redirect is made.
							case "catalog":
                                if (m_RecFileInfo.s_Catalog == "") 
                                {
                                    Page.Response.Write("对不起,本篇文章无法抽取目录.请您使用在线阅读!");
                                    return;
                                }
								ProcessCatalog(output,DownOBJ,GetCatalog(m_RecFileInfo.s_Catalog),m_RecFileInfo,m_DiscFileNameEncode);
							m_RedirectUrl="";
							break;
							// Needs both a page count and catalog text; the page list is written
							// inline and the redirect URL is left empty.
							case "downpage":
								
                                if(m_RecFileInfo.s_FilePage=="" || m_RecFileInfo.s_Catalog=="") 
                                {
                                    Page.Response.Write("对不起,本篇文章格式特殊无法分页浏览.请您使用在线阅读!");
                                    return;
                                }
                                ProcessSlipPage(output,DownOBJ,m_RecFileInfo,m_DiscFileNameEncode);
                                	m_RedirectUrl="";

							break;
							case "pdfdown":
                            case "cpfddown":
							m_RedirectUrl=ProcessRedictUrl(DownOBJ,m_RecFileInfo);

							break;
							default:
								m_RedirectUrl=ProcessRedictUrl(DownOBJ,m_RecFileInfo);
								break;
							}
					}
					else m_RedirectUrl=ProcessRedictUrl(DownOBJ,m_RecFileInfo);


                    DownOBJ.ClearOLEObj(DownOBJ.OLEObj);
                    

                    // The catalog list is complete at this point and must not be followed by a
                    // redirect or the rights error page.
                    if (m_RecFileInfo.s_DownFlag == "catalog") return; //匿名未登陆为登陆带来的首次显示
                    if(!m_RecFileInfo.b_UserRight)
                    {
                        // Codes 0, 5044 and -1 share the generic no-right page; any other code
                        // goes to its own page with the table name as PID.
                        if(m_NotRightErrorCode==0 || m_NotRightErrorCode==5044 || m_NotRightErrorCode==-1)
                          new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl, "NoRightDownload", "NoRightDownloadUrl");
                        else
                        {
                            m_ErrorUrl=m_ErrorUrl+"?PID="+m_RecFileInfo.s_RecTableName;
                           
                            new ErrorMsg.ErrorMsgClass().TurnPageMsgByCode(m_ErrorUrl,Convert.ToString(m_NotRightErrorCode,10));
                        }
                    }
                    else
                    {
						// Independent download passes title, database code, DOI and site ID in the
						// URL. Otherwise the record is cached and the URL is cut down to its dk
						// key.
						if(m_IsIndependentDown)
						{
                            m_RedirectUrl = DownOBJ.AddParam( "filetitle",m_RecFileInfo.s_FileTitle, true,m_RedirectUrl) ;
                            m_RedirectUrl = DownOBJ.AddParam( "dbcode",m_Param.DBCode, true,m_RedirectUrl) ;
                            m_RedirectUrl = DownOBJ.AddParam( "doi",m_RecFileInfo.s_DOI, true,m_RedirectUrl) ;
                            m_RedirectUrl = DownOBJ.AddParam( "sid",m_RecFileInfo.s_SiteID, true,m_RedirectUrl) ;
						}
						else
						{
                            SetDownCache(m_RecFileInfo,Context.Session.Timeout*60);
							m_RedirectUrl=SetGetFileUrl(m_RedirectUrl,m_RecFileInfo);
						}

                        // An empty URL, as for downpage, leaves the written page in place.
                        // Otherwise a user, file, table and session line is appended to the server
                        // log, buffered output is cleared, and the browser is redirected without
                        // ending the response.
                        if (m_RedirectUrl != null && m_RedirectUrl != "")
                        {
                            string tLog = null;
                            tLog = "UN=" + m_RecFileInfo.s_UserName + "&FN=" + m_RecFileInfo.s_FileName + "&TN=" + m_RecFileInfo.s_RecTableName + "&SID=" + Page.Session.SessionID;
                         Page.Response.AppendToLog(tLog);

                         Page.Response.Clear();
						 Page.Response.Redirect(m_RedirectUrl,false);
                        }
                    }
                }
            }
        }
    }
}
