/*
 * Supports a full-text download page. It keeps an encoding and three COM helper objects in
 * application state, and opens and checks the full-text server connection. It reads appSettings
 * keys with fallbacks, cleans file names and cache keys, and counts pages and prices. It probes
 * remote download URLs over HTTP through an optional proxy kept in session state, decides whether
 * a journal may be downloaded, and searches local folders for stored files. The constructor and
 * the proxy code read HttpContext.Current, so they must run inside an HTTP request. Many methods
 * log through WriteLog, which turns itself off after its first write failure.
 */
namespace TPI.Web.UI.WebControls.DownLoad
{
    using CjnStrObject;
    using CNKIOTHERENCRYLib;
    using CODECONVERTOLEDBLib;
    using ErrorMsg;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;
    using TPI;
    using TPIManager;

    public class DownOBJ
    {
        /// <summary>
        /// The constructor fills these four fields from application state. Every instance in one
        /// application therefore shares the same encoding and COM objects.
        /// </summary>
        public STR CodeUtility = null;
        public objectClass OLEObj = null;
        public OtherEncryClass OtherEncry = null;
        public Encoding EnCodeMode = null;
        public DownParam PARAM;
        /// <summary>
        /// Target of WriteLog(object); replace it through LogFileName. The folder must already
        /// exist, because StreamWriter does not create folders, and one failed write turns logging
        /// off for this instance.
        /// </summary>
        private string strLogFileName = "C:\\CAJTMP\\down\\downlog.txt";
        /// <summary>
        /// WriteLog clears this on its first failure, and nothing in this class sets it back. One
        /// failed write silences the single-argument WriteLog for the rest of this object's life.
        /// </summary>
        public bool IsWriteLogPass = true;
        public bool m_ViewBug = false;

        /// <summary>
        /// Each Create call returns the object already stored in application state when there is
        /// one. IsGBCode therefore only counts for the first instance created in the application;
        /// later instances get that first encoding whatever they pass. An exception is logged and
        /// ends the sequence, so a failure in CreateOLEObj leaves CodeUtility and OtherEncry null.
        /// </summary>
        public DownOBJ(bool IsGBCode)
        {
            try
            {
                this.EnCodeMode = this.CreateEnCodeModeOBJ(IsGBCode);
                this.OLEObj = this.CreateOLEObj();
                this.CodeUtility = this.CreateCjnStrObj();
                this.OtherEncry = this.CreateOtherEncryObj();
            }
            catch (Exception ex)
            {
                this.WriteLog(ex.Message);
            }
        }

        public STR CreateCjnStrObj()
        {
            // Cached under "_CODEUTILITY": a cached object is returned as is, and the first one
            // created is stored for all later requests.
            if (HttpContext.Current.Application["_CODEUTILITY"] != null)
            {
                return (STR) HttpContext.Current.Application["_CODEUTILITY"];
            }
            STR Instance = new STRClass();
            if (Instance == null)
            {
                new ErrorMsgClass().TurnPageMsgByCode("RetError.aspx", "-9999");
                return null;
            }
            HttpContext.Current.Application["_CODEUTILITY"] = Instance;
            return Instance;
        }

        /// <summary>
        /// IsGBEnCode chooses gb2312 or the system default code page only while nothing is cached
        /// under "_ENCODE". Once an encoding is stored, it wins whatever the argument says.
        /// </summary>
        public Encoding CreateEnCodeModeOBJ(bool IsGBEnCode)
        {
            if (HttpContext.Current.Application["_ENCODE"] != null)
            {
                return (Encoding) HttpContext.Current.Application["_ENCODE"];
            }
            Encoding Instance = IsGBEnCode ? Encoding.GetEncoding("gb2312") : Encoding.Default;
            HttpContext.Current.Application["_ENCODE"] = Instance;
            return Instance;
        }

        /// <summary>
        /// Same cache-or-create pattern as CreateCjnStrObj, under the key "_CODEOLE".
        /// </summary>
        public objectClass CreateOLEObj()
        {
            if (HttpContext.Current.Application["_CODEOLE"] != null)
            {
                return (objectClass) HttpContext.Current.Application["_CODEOLE"];
            }
            objectClass Instance = new objectClass();
            HttpContext.Current.Application["_CODEOLE"] = Instance;
            return Instance;
        }

        /// <summary>
        /// Same cache-or-create pattern, under the key "_OTHERENCRY".
        /// </summary>
        public OtherEncryClass CreateOtherEncryObj()
        {
            if (HttpContext.Current.Application["_OTHERENCRY"] != null)
            {
                return (OtherEncryClass) HttpContext.Current.Application["_OTHERENCRY"];
            }
            OtherEncryClass Instance = new OtherEncryClass();
            HttpContext.Current.Application["_OTHERENCRY"] = Instance;
            return Instance;
        }

        /// <summary>
        /// Outside design mode, a connection already kept in the session under "TPIGlobals" is
        /// reused. Otherwise a new one is connected with the server settings that its own login
        /// object supplies, and it is returned without being stored in the session. In design mode
        /// the session is not read, and the settings come from this class's appSettings getters
        /// with their fallbacks.
        /// </summary>
        public CTpiGlobals BuildConnect(bool IsDesignMode)
        {
            CTpiGlobals ConnItem = null;
            if (!IsDesignMode)
            {
                if (HttpContext.Current.Session["TPIGlobals"] != null)
                {
                    return (CTpiGlobals) HttpContext.Current.Session["TPIGlobals"];
                }
                ConnItem = new CTpiGlobals();
                ConnItem.ConnectFTSServer(ConnItem.TPILoginObj.GetFtsServerIP(), ConnItem.TPILoginObj.GetFtsServerPort(), ConnItem.TPILoginObj.GetFtsServerUserName(), ConnItem.TPILoginObj.GetFtsServerPsw());
                return ConnItem;
            }
            ConnItem = new CTpiGlobals();
            ConnItem.ConnectFTSServer(this.GetFtsServerIP(), this.GetFtsServerPort(), this.GetFtsServerUserName(), this.GetFtsServerPsw());
            return ConnItem;
        }

        /// <summary>
        /// Returns false with an alert in three cases: ConnItem is null, a dropped connection fails
        /// to reconnect, or IsChkGuest is set and a live connection is a guest login. The branches
        /// exclude each other, so a connection that needed reconnecting skips the guest check and
        /// passes once the reconnect succeeds.
        /// </summary>
        public bool CheckConnItem(CTpiGlobals ConnItem, bool IsChkGuest)
        {
            bool bConnected = true;
            if (ConnItem == null)
            {
                new ErrorMsgClass().ShowAlertMsgByCode("OverTime", 1);
                bConnected = false;
            }
            else if (!ConnItem.IsConnected())
            {
                bConnected = ConnItem.ConnectFTSServer();
                if (!bConnected)
                {
                    new ErrorMsgClass().ShowAlertMsgByCode("-1204", 1);
                }
            }
            else if (IsChkGuest && ConnItem.TPILoginObj.IsGusestLogin())
            {
                bConnected = false;
                new ErrorMsgClass().ShowAlertMsgByCode("4050", 1);
            }
            return bConnected;
        }

        /// <summary>
        /// Works like the two-flag overload, with an online check placed before the guest check. A
        /// connected user who is no longer online is logged out, logged back in as a guest, and
        /// still gets true, because that call never reaches the guest test. Only users who are
        /// still online are checked for a guest login.
        /// </summary>
        public bool CheckConnItem(CTpiGlobals ConnItem, bool IsChkOnline, bool IsChkGuest)
        {
            bool bConnected = true;
            if (ConnItem == null)
            {
                new ErrorMsgClass().ShowAlertMsgByCode("OverTime", 1);
                bConnected = false;
            }
            else if (!ConnItem.IsConnected())
            {
                bConnected = ConnItem.ConnectFTSServer();
                if (!bConnected)
                {
                    new ErrorMsgClass().ShowAlertMsgByCode("-1204", 1);
                }
            }
            else if (IsChkOnline && !ConnItem.TPILoginObj.IsUserOnLine(true))
            {
                ConnItem.TPILoginObj.UserLogout();
                ConnItem.TPILoginObj.GuestLogin();
            }
            else if (IsChkGuest && ConnItem.TPILoginObj.IsGusestLogin())
            {
                bConnected = false;
                new ErrorMsgClass().ShowAlertMsgByCode("4050", 1);
            }
            return bConnected;
        }

        private string FilterInvalidPathChars(string sPath)
        {
            char[] invalidChars = Path.InvalidPathChars;
            foreach (char invalidChar in invalidChars)
            {
                if (sPath.IndexOf(invalidChar) > 0)
                {
                    sPath = sPath.Replace(invalidChar, '_');
                }
            }
            return sPath;
        }

        /// <summary>
        /// Builds a safe download file name. Any run of characters other than CJK, Latin letters,
        /// digits, '.' and space becomes '_'. Names longer than 42 characters keep 21 at
        /// each end with "_省略_" between them; for example, a 50-character name becomes 21 + 4 + 21
        /// = 46 characters. Null, empty or "download" yields a new GUID instead.
        /// </summary>
        public string ClearFileName(string inString)
        {
            if ((inString != null) && (inString != "") && (inString != "download"))
            {
                inString = Regex.Replace(inString, @"[^\u4e00-\u9fa5A-Za-z\. 0-9]+", "_", RegexOptions.IgnoreCase);
                inString = this.FilterInvalidPathChars(inString);
                int maxLimit = 42;
                inString = inString.Replace("\t", "");
                inString = inString.Replace("\r", "");
                inString = inString.Replace("\n", "");
                // Spaces pass the pattern above but are dropped here. The length test that follows
                // counts the name after all this stripping.
                inString = inString.Replace(" ", "");
                if (inString.Length > maxLimit)
                {
                    // maxLimit / 2 is 21, so a name of exactly 42 characters stays whole and one
                    // of 43 is cut.
                    inString = inString.Substring(0, maxLimit / 2) + "_省略_" + inString.Substring(inString.Length - (maxLimit / 2));
                }
                return inString;
            }
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uses the same character pattern as ClearFileName, but keeps spaces and has no length
        /// limit. Null, empty or "download" gives a new GUID. For example "a/b-c" becomes "a_b_c",
        /// since '/' and '-' each form a disallowed run.
        /// </summary>
        private string ClearKey(string sKey)
        {
            if ((sKey != null) && (sKey != string.Empty) && (sKey != "download"))
            {
                sKey = Regex.Replace(sKey, @"[^\u4e00-\u9fa5A-Za-z\. 0-9]+", "_", RegexOptions.IgnoreCase);
                return sKey;
            }
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Cleans a title through ClearKey, then caps it at 30 characters by keeping 15 from each
        /// end around "_Zz_". A 40-character key becomes 15 + 4 + 15 = 34 characters. A GUID
        /// fallback from ClearKey has 36 characters, so it is cut too.
        /// </summary>
        private string ClearOperator(string sFileTitle)
        {
            string strKey = this.ClearKey(sFileTitle);
            int maxLimit = 30;
            strKey = strKey.Replace("\t", "");
            strKey = strKey.Replace("\r", "");
            strKey = strKey.Replace("\n", "");
            if (strKey.Length > maxLimit)
            {
                strKey = strKey.Substring(0, maxLimit / 2) + "_Zz_" + strKey.Substring(strKey.Length - (maxLimit / 2));
            }
            return strKey;
        }

        /// <summary>
        /// Removes every "###" and "$$$" marker; null or empty input comes back unchanged.
        /// </summary>
        public string ClearMark(string inString)
        {
            if ((inString != null) && (inString != ""))
            {
                inString = inString.Replace("###", "");
                inString = inString.Replace("$$$", "");
            }
            return inString;
        }

        /// <summary>
        /// Null or empty Url gives null; otherwise the text returned is the script put together in
        /// the final two assignments.
        /// </summary>
        public string ClientOpenWindow(string Url)
        {
            string text = null;
            if ((Url != null) && (Url != ""))
            {
                text = "<html><head>\r\n";
                text = text + "</head><body>\r\n";
                text = text + "正在尝试获取全文，如果5秒种内没有下载响应！<br>";
                text = text + "请尝试访问<a href='" + HttpUtility.HtmlEncode(Url).Replace("'", "&#39;") + "' target='_blank' onClick='javascript:window.close();'>全文下载</a>，进行下载！\r\n";
                text = text + "</body></html>\r\n";
                // The script opens Url in a 500 x 230 window named "down" with no toolbar, menu or
                // status bar, focuses it and closes the current window.
                text = "<script language=\"javascript\">\r\n" + "function windowOpener(loadpos)" + "{" + "\tvar newWindow = window.open(loadpos,\"down\",\"toolbar=no,resizable=no,scrollbars=no,dependent,location=no,status=no,menubar=no,width=500,height=230\");" + "\tnewWindow.focus();" + "\twindow.close();" + "}";
                // The Url sits inside a double-quoted JavaScript literal, so EncodeJsString
                // escapes anything that could end the string or the script element.
                text = text + "windowOpener(\"" + EncodeJsString(Url) + "\");\r\n" + "</script>\r\n";
            }
            return text;
        }

        private static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if ((c < 0x20) || (c == '"') || (c == '\'') || (c == '\\') || (c == '<') || (c == '>') || (c == '&') || (c == '\u2028') || (c == '\u2029'))
                {
                    sb.AppendFormat("\\u{0:x4}", (int) c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Counts the pages in a range: "3-7" gives 7 - 3 + 1 = 5. A doubled dash is collapsed
        /// first, so "3--7" reads as "3-7". A '+' after the first position cuts the text there and
        /// adds one page, so "3-7+" gives 6. Text with no dash after the first position, null and
        /// empty included, counts as one page. A reversed range such as "7-3" gives -1, which the
        /// final clamp turns into 0.
        /// </summary>
        public int CountPageNum(string l_PageBound)
        {
            int iPageNum = 0;
            int mIndex = 0;
            bool IsAdd = false;
            if ((l_PageBound != null) && (l_PageBound != ""))
            {
                l_PageBound = l_PageBound.Replace("--", "-");
                if ((mIndex = l_PageBound.IndexOf('+')) > 0)
                {
                    IsAdd = true;
                    l_PageBound = l_PageBound.Substring(0, mIndex);
                }
                mIndex = l_PageBound.IndexOf('-');
            }
            if (mIndex > 0)
            {
                int startPage = 0;
                int endPage = 0;
                try
                {
                    // Both parts are parsed as Int16, and an unparsable or out-of-range part
                    // throws and is swallowed. "3-x" keeps start 3 and end 0, giving -1 and then
                    // 0. "x-7" fails on the first parse, leaves both bounds at 0 and counts 1
                    // page.
                    startPage = Convert.ToInt16(l_PageBound.Substring(0, mIndex), 10);
                    endPage = Convert.ToInt16(l_PageBound.Substring(mIndex + 1), 10);
                }
                catch
                {
                }
                iPageNum = (endPage >= startPage) ? ((endPage - startPage) + 1) : -1;
            }
            else
            {
                iPageNum = 1;
            }
            if (IsAdd)
            {
                iPageNum++;
            }
            if (iPageNum <= 0)
            {
                iPageNum = 0;
            }
            return iPageNum;
        }

        /// <summary>
        /// Reduces a size text to its number. It lower-cases the text and cuts at the first 'k'
        /// found after the first position, so "120K" gives "120" and "1.5kb" gives "1.5". Null or
        /// empty gives "0", and text with no 'k' comes back only lower-cased.
        /// </summary>
        public string ProcessObjectSize(string inValue)
        {
            if ((inValue != null) && (inValue != ""))
            {
                inValue = inValue.ToLower();
                int k = inValue.IndexOf("k");
                if (k > 0)
                {
                    inValue = inValue.Substring(0, k);
                }
            }
            else
            {
                inValue = "0";
            }
            return inValue;
        }

        /// <summary>
        /// Unlike CountPageNum, a range gives end minus start without adding one, so "3-7" gives 4,
        /// and equal or reversed bounds give -1. A value with no dash after the first position is
        /// parsed whole as Int16, and null gives 0, since Convert returns 0 for a null string.
        /// Nothing is caught, so text that does not parse as Int16 throws to the caller.
        /// </summary>
        public int GetPageCount(string l_PageBound)
        {
            int iPageNum = 0;
            int mIndex = 0;
            if ((l_PageBound != null) && (l_PageBound != ""))
            {
                mIndex = l_PageBound.IndexOf('-');
            }
            if (mIndex > 0)
            {
                int startPage = Convert.ToInt16(l_PageBound.Substring(0, mIndex), 10);
                int endPage = Convert.ToInt16(l_PageBound.Substring(mIndex + 1), 10);
                if (endPage > startPage)
                {
                    iPageNum = endPage - startPage;
                }
                else
                {
                    iPageNum = -1;
                }
            }
            else
            {
                iPageNum = Convert.ToInt16(l_PageBound, 10);
            }
            return iPageNum;
        }

        /// <summary>
        /// Fields lists candidate column names separated by ',' or ';', and the value of the first
        /// non-empty one is returned: with "title;name", a blank title falls through to name. If
        /// every candidate is empty, the value of the last one comes back, empty or null. Empty
        /// Fields returns "" without touching RsSet, and a record set with no rows also gives "".
        /// </summary>
        public string GetRsSetValue(string Fields, RecordSet RsSet)
        {
            string strValue = null;
            if (((Fields == null) || (Fields == "")) || (RsSet.GetCount() == 0))
            {
                return "";
            }
            string[] strFieldsArray = Fields.Split(new char[] { ',', ';' });
            foreach (string strLoopFields in strFieldsArray)
            {
                strValue = RsSet.GetValue(strLoopFields);
                if ((strValue != null) && (strValue != ""))
                {
                    break;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Multiplies pages by unit price and discount, then rounds to two places with Math.Round's
        /// default to-even rule at midpoints. For example 12 pages at 0.5 with a discount of 0.8
        /// gives 4.8.
        /// </summary>
        public double GetPrice(int iPageNum, double iPrice, double iDiscount)
        {
            double RetPrice = 0.0;
            RetPrice = (iPageNum * iPrice) * iDiscount;
            return Math.Round(RetPrice, 2);
        }

        /// <summary>
        /// The string getters that follow read appSettings through GetConfigValue and put their
        /// default in place of null only. A key that is present but empty therefore comes back
        /// empty.
        /// </summary>
        public string GetFtsServerIP()
        {
            string FtsServerIP = null;
            FtsServerIP = this.GetConfigValue("FtsServerIP");
            if (FtsServerIP == null)
            {
                FtsServerIP = "127.0.0.1";
            }
            return FtsServerIP;
        }

        /// <summary>
        /// Same null fallback as GetFtsServerIP, for the UserServerIP key.
        /// </summary>
        public string GetUserServerIP()
        {
            string UserServerIP = null;
            UserServerIP = this.GetConfigValue("UserServerIP");
            if (UserServerIP == null)
            {
                UserServerIP = "127.0.0.1";
            }
            return UserServerIP;
        }

        /// <summary>
        /// Negative or missing ports fall back to 4567. A non-numeric value throws.
        /// </summary>
        public int GetFtsServerPort()
        {
            if (this.GetConfigValue("FtsServerPort") != null)
            {
                int n = Convert.ToInt32(this.GetConfigValue("FtsServerPort"), 10);
                // Zero counts as a port; only negative values fall back to the default.
                if (n >= 0)
                {
                    return n;
                }
            }
            return 4567;
        }

        public string GetFtsServerUserName()
        {
            // "DBOWN" is the user name when FtsServerUserName is missing; GetFtsServerPsw falls
            // back to an empty password in the same way.
            string FtsServerUserName = "DBOWN";
            FtsServerUserName = this.GetConfigValue("FtsServerUserName");
            if (FtsServerUserName == null)
            {
                FtsServerUserName = "DBOWN";
            }
            return FtsServerUserName;
        }

        public string GetFtsServerPsw()
        {
            string FtsServerPsw = "";
            FtsServerPsw = this.GetConfigValue("FtsServerPsw");
            if (FtsServerPsw == null)
            {
                FtsServerPsw = "";
            }
            return FtsServerPsw;
        }

        /// <summary>
        /// Reads the four proxy settings, then returns any proxy already kept in the session under
        /// "dWebProxy". Settings changed later therefore do not reach a session that already has
        /// one. A new proxy is built only when both an address and a non-zero port are set. A
        /// non-numeric proxyport throws from Convert.ToInt32, and a missing address or port gives
        /// null with nothing cached.
        /// </summary>
        private WebProxy CreateWebProxy()
        {
            WebProxy proxyObj = null;
            string proxy = "";
            if ((this.GetConfigValue("proxyaddress") != null) && (this.GetConfigValue("proxyaddress") != ""))
            {
                proxy = this.GetConfigValue("proxyaddress");
            }
            int proxyPort = 0;
            if ((this.GetConfigValue("proxyport") != null) && (this.GetConfigValue("proxyport") != ""))
            {
                string proxyportstr = this.GetConfigValue("proxyport");
                proxyPort = Convert.ToInt32(proxyportstr);
            }
            string proxyUserName = "";
            if ((this.GetConfigValue("proxyusername") != null) && (this.GetConfigValue("proxyusername") != ""))
            {
                proxyUserName = this.GetConfigValue("proxyusername");
            }
            string proxyPassword = "";
            if ((this.GetConfigValue("proxypassword") != null) && (this.GetConfigValue("proxypassword") != ""))
            {
                proxyPassword = this.GetConfigValue("proxypassword");
            }
            if (HttpContext.Current.Session["dWebProxy"] != null)
            {
                return (WebProxy) HttpContext.Current.Session["dWebProxy"];
            }
            if (((proxy != null) && (proxy != "")) && (proxyPort != 0))
            {
                proxyObj = new WebProxy(proxy, proxyPort) {
                    BypassProxyOnLocal = true
                };
                // Credentials are attached only when a password is set, and they use the proxy
                // address as the credential domain.
                if (((proxyUserName != null) && (proxyPassword != null)) && ((proxyPassword != "") && (proxyPassword != "")))
                {
                    ICredentials myicc = new NetworkCredential(proxyUserName, proxyPassword, proxy);
                    proxyObj.Credentials = myicc;
                }
                HttpContext.Current.Session["dWebProxy"] = proxyObj;
            }
            return proxyObj;
        }

        /// <summary>
        /// Requests strUrl, through the proxy when one is set, and returns the open response only
        /// when its status is 200. bRetVal is true only for the five document content types.
        /// text/html closes the response and gives null. A missing or other content type returns
        /// the open response with bRetVal false, and the caller must then close it. A WebException
        /// closes any error response, shows an alert with the full exception text and gives null.
        /// </summary>
        public HttpWebResponse GetRemoteFile(string strUrl, out bool bRetVal)
        {
            HttpWebResponse objResponse = null;
            bRetVal = false;
            try
            {
                string strConntentType;
                HttpWebRequest objRquest = (HttpWebRequest) WebRequest.Create(strUrl);
                WebProxy proxyObj = this.CreateWebProxy();
                if (proxyObj != null)
                {
                    objRquest.Proxy = proxyObj;
                }
                // GetResponse throws WebException for error statuses, so the OK test below only
                // screens statuses that do not throw.
                objResponse = (HttpWebResponse) objRquest.GetResponse();
                if (objResponse.StatusCode != HttpStatusCode.OK)
                {
                    objResponse.Close();
                    return null;
                }
                if ((strConntentType = objResponse.GetResponseHeader("Content-Type")) != null)
                {
                    strConntentType = strConntentType.ToLower();
                    // The whole lower-cased header is matched, so a value with parameters such as
                    // "; charset=" matches none of the cases.
                    switch (strConntentType)
                    {
                        case "application/caj":
                        case "application/pdf":
                        case "application/caa":
                        case "application/kdh":
                        case "application/nh":
                            bRetVal = true;
                            break;

                        case "text/html":
                            bRetVal = false;
                            objResponse.Close();
                            return null;
                    }
                }
            }
            catch (WebException excw)
            {
                if (excw.Response != null)
                {
                    excw.Response.Close();
                }
                new ErrorMsgClass().ShowAlertMsg(excw.ToString(), 1);
                bRetVal = false;
                return null;
            }
            return objResponse;
        }

        /// <summary>
        /// The size of the file at FileUrl, read as CheckUrl reads it: the response's
        /// ContentLength. A WebException is logged and gives null.
        /// </summary>
        public string GetFileSizeByUrl(string FileUrl)
        {
            try
            {
                HttpWebRequest objRquest = (HttpWebRequest) WebRequest.Create(FileUrl);
                WebProxy proxyObj = this.CreateWebProxy();
                if (proxyObj != null)
                {
                    objRquest.Proxy = proxyObj;
                }
                HttpWebResponse objResponse = (HttpWebResponse) objRquest.GetResponse();
                // ContentLength is -1 when the response states no length, so "-1" can come back.
                string strFileSize = objResponse.ContentLength.ToString();
                objResponse.Close();
                return strFileSize;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                this.WriteLog(FileUrl + "\r\n 请求异常!");
                this.WriteLog(e.Message);
                return null;
            }
        }

        /// <summary>
        /// "server" is used when RemoteDownMode is missing; an empty setting comes back empty.
        /// </summary>
        public string GetFileMode()
        {
            string FileMode = "";
            FileMode = this.GetConfigValue("RemoteDownMode");
            if (FileMode == null)
            {
                FileMode = "server";
                return FileMode;
            }
            return FileMode;
        }

        /// <summary>
        /// No fallback: a missing RemoteDownLoadIP gives null.
        /// </summary>
        public string GetRemoteDownIP()
        {
            string RemoteIP = "";
            RemoteIP = this.GetConfigValue("RemoteDownLoadIP");
            return RemoteIP;
        }

        /// <summary>
        /// Redirecting stays on unless the setting is exactly "false". The comparison is
        /// case-sensitive, so "False" keeps it on.
        /// </summary>
        public bool GetIsRedirectUrl()
        {
            string IsRedirectUrl = "";
            bool IsRedirect = true;
            IsRedirectUrl = this.GetConfigValue("IsRedirectUrl");
            if ((IsRedirectUrl != null) && (IsRedirectUrl == "false"))
            {
                IsRedirect = false;
            }
            return IsRedirect;
        }

        /// <summary>
        /// Checking stays on unless the setting is exactly "false" or "no", compared
        /// case-sensitively.
        /// </summary>
        public bool GetIsCheckGetFileUrl()
        {
            string IsCheckGetFile = "";
            bool IsCheckGetFileUrl = true;
            IsCheckGetFile = this.GetConfigValue("IsCheckGetFileUrl");
            if ((IsCheckGetFile != null) && ((IsCheckGetFile == "false") || (IsCheckGetFile == "no")))
            {
                IsCheckGetFileUrl = false;
            }
            return IsCheckGetFileUrl;
        }

        /// <summary>
        /// "edu" is used when LocalNetType is missing.
        /// </summary>
        public string GetNetType()
        {
            string NetType = "";
            NetType = this.GetConfigValue("LocalNetType");
            if (NetType == null)
            {
                NetType = "edu";
                return NetType;
            }
            return NetType;
        }

        /// <summary>
        /// The setting may list several hosts separated by '|', and each call picks one at random.
        /// A missing key gives "none", and a single entry is returned as is.
        /// </summary>
        public string GetLANDownLoadIP()
        {
            string LocalIP = null;
            LocalIP = this.GetConfigValue("LANDownLoadIP");
            if (LocalIP == null)
            {
                LocalIP = "none";
                return LocalIP;
            }
            Random rd = new Random();
            string[] IPArr = LocalIP.Split(new char[] { '|' });
            int IPCount = IPArr.Length;
            if (IPCount > 1)
            {
                // This reduces to floor(count * r) with r in [0, 1). For three hosts and r = 0.7:
                // 3 * 0.7 + 1 = 3.1, which truncates to 3, and minus 1 gives index 2.
                int RetIndex = (int) ((((IPCount - 1) + 1) * rd.NextDouble()) + 1.0) - 1;
                LocalIP = IPArr[RetIndex];
            }
            return LocalIP;
        }

        /// <summary>
        /// Same '|' split and random pick as GetLANDownLoadIP, with a fixed built-in host when the
        /// key is missing.
        /// </summary>
        public string GetRMCAJDownLoadIP()
        {
            string DownLoadIP = null;
            DownLoadIP = this.GetConfigValue("RMCAJDownLoadIP");
            if (DownLoadIP == null)
            {
                DownLoadIP = "c68.fulltext.example";
                return DownLoadIP;
            }
            Random rd = new Random();
            string[] IPArr = DownLoadIP.Split(new char[] { '|' });
            int IPCount = IPArr.Length;
            if (IPCount > 1)
            {
                int RetIndex = (int) ((((IPCount - 1) + 1) * rd.NextDouble()) + 1.0) - 1;
                DownLoadIP = IPArr[RetIndex];
            }
            return DownLoadIP;
        }

        /// <summary>
        /// Same split-and-pick rule for the RMCDMDDownLoadIP key.
        /// </summary>
        public string GetRMCDMDDownLoadIP()
        {
            string DownLoadIP = null;
            DownLoadIP = this.GetConfigValue("RMCDMDDownLoadIP");
            if (DownLoadIP == null)
            {
                DownLoadIP = "c60.fulltext.example";
                return DownLoadIP;
            }
            Random rd = new Random();
            string[] IPArr = DownLoadIP.Split(new char[] { '|' });
            int IPCount = IPArr.Length;
            if (IPCount > 1)
            {
                int RetIndex = (int) ((((IPCount - 1) + 1) * rd.NextDouble()) + 1.0) - 1;
                DownLoadIP = IPArr[RetIndex];
            }
            return DownLoadIP;
        }

        /// <summary>
        /// Same split-and-pick rule for the RMPDFDownLoadIP key.
        /// </summary>
        public string GetRMPDFDownLoadIP()
        {
            string DownLoadIP = null;
            DownLoadIP = this.GetConfigValue("RMPDFDownLoadIP");
            if (DownLoadIP == null)
            {
                DownLoadIP = "c60.fulltext.example";
                return DownLoadIP;
            }
            Random rd = new Random();
            string[] IPArr = DownLoadIP.Split(new char[] { '|' });
            int IPCount = IPArr.Length;
            if (IPCount > 1)
            {
                int RetIndex = (int) ((((IPCount - 1) + 1) * rd.NextDouble()) + 1.0) - 1;
                DownLoadIP = IPArr[RetIndex];
            }
            return DownLoadIP;
        }

        /// <summary>
        /// A missing FullTextProgramIP becomes empty, and InitServerInfo then replaces it with the
        /// request authority.
        /// </summary>
        public string GetFullTextProgramIP()
        {
            string DocDowAppIP = null;
            DocDowAppIP = this.GetConfigValue("FullTextProgramIP");
            if (DocDowAppIP == null)
            {
                DocDowAppIP = "";
            }
            return DocDowAppIP;
        }

        /// <summary>
        /// Reads the same FullTextProgramIP key as GetFullTextProgramIP, with the same empty
        /// fallback.
        /// </summary>
        public string GetDocDownAppPath()
        {
            string DocDowAppPath = null;
            DocDowAppPath = this.GetConfigValue("FullTextProgramIP");
            if (DocDowAppPath == null)
            {
                DocDowAppPath = "";
            }
            return DocDowAppPath;
        }

        public string ProcessHttpUrl(string ServerIP, string strRemoteUrl, ServerInfo SERVERINFO)
        {
            string serverHost = SERVERINFO.SERVER_NAME;
            string strPort = (SERVERINFO.SERVER_PORT == "80") ? "" : (":" + SERVERINFO.SERVER_PORT);
            string scriptPath = SERVERINFO.SCRIPT_NAME;
            // SCRIPT_NAME must contain '/', and this runs before the URL checks. Without a slash,
            // LastIndexOf gives -1 and Substring throws, even for an absolute URL.
            scriptPath = scriptPath.Substring(0, scriptPath.LastIndexOf("/"));
            string strRetUrl = null;
            if ((strRemoteUrl != null) && (strRemoteUrl.Length > 0))
            {
                if ((strRemoteUrl.Length > 4) && (strRemoteUrl.Substring(0, 4) == "http"))
                {
                    return strRemoteUrl;
                }
                if (strRemoteUrl.StartsWith("/"))
                {
                    strRetUrl = ((ServerIP == null) || (ServerIP == "")) ? ("http://" + serverHost + strPort + strRemoteUrl) : ("http://" + ServerIP + strRemoteUrl);
                }
                else
                {
                    strRetUrl = ((ServerIP == null) || (ServerIP == "")) ? ("http://" + serverHost + strPort + scriptPath + "/" + strRemoteUrl) : ("http://" + ServerIP + "/" + strRemoteUrl);
                }
            }
            // A null or empty strRemoteUrl arrives here, is logged and gives null.
            this.WriteLog("AURL::->" + strRetUrl);
            return strRetUrl;
        }

        /// <summary>
        /// Follows the same rules as the ServerInfo overload, but strHttpHostIP is used as given,
        /// with no port handling and no script folder. A relative path without ServerIP therefore
        /// goes straight under the host root, and nothing is logged.
        /// </summary>
        public string ProcessHttpUrl(string ServerIP, string strRemoteUrl, string strHttpHostIP)
        {
            string strRetUrl = null;
            if ((strRemoteUrl != null) && (strRemoteUrl.Length > 0))
            {
                if ((strRemoteUrl.Length > 4) && (strRemoteUrl.Substring(0, 4) == "http"))
                {
                    return strRemoteUrl;
                }
                if (strRemoteUrl.StartsWith("/"))
                {
                    strRetUrl = ((ServerIP == null) || (ServerIP == "")) ? ("http://" + strHttpHostIP + strRemoteUrl) : ("http://" + ServerIP + strRemoteUrl);
                }
                else
                {
                    strRetUrl = ((ServerIP == null) || (ServerIP == "")) ? ("http://" + strHttpHostIP + "/" + strRemoteUrl) : ("http://" + ServerIP + "/" + strRemoteUrl);
                }
            }
            return strRetUrl;
        }

        /// <summary>
        /// Returns true when the journal named by inPYKM may be downloaded, and sets iToDo to the
        /// rule that applied. An empty inPYKM, or no matching row in inTableName, allows it with
        /// iToDo 0, while an empty table name alerts and refuses. A matching row starts out
        /// refused; the three flags can settle the result, and otherwise the 条件禁止 text decides.
        /// </summary>
        public bool SearchProhibit(string inPYKM, string inTableName, CTpiGlobals ConnItem, out int iToDo)
        {
            bool RetFlag = true;
            iToDo = 0;
            if ((inPYKM == null) || (inPYKM == ""))
            {
                return RetFlag;
            }
            if ((inTableName == null) || (inTableName == ""))
            {
                new ErrorMsgClass().ShowAlertMsgByCode("4052", 1);
                return false;
            }
            RecordSet iRs = null;
            try
            {
                string SQL = "SELECT * FROM " + inTableName + " WHERE 拼音刊名='" + inPYKM.Replace("'", "''") + "'";
                int recCount = 0;
                iRs = ConnItem.OpenRecordSet(SQL);
                recCount = iRs.GetCount();
                if (recCount <= 0)
                {
                    iRs.Close();
                    return true;
                }
                RetFlag = false;
                // "无" in the condition column counts as no condition.
                string ProhibitConditions = ((iRs.GetValue("条件禁止") != null) && (iRs.GetValue("条件禁止") != "无")) ? iRs.GetValue("条件禁止") : "";
                string AllProhibit = iRs.GetValue("全禁");
                // An empty flag counts as "0", so each flag adds exactly one digit to the key
                // built below.
                if (AllProhibit == "")
                {
                    AllProhibit = "0";
                }
                string AbroadProhibit = iRs.GetValue("国外禁");
                if (AbroadProhibit == "")
                {
                    AbroadProhibit = "0";
                }
                string MailProhibit = iRs.GetValue("邮件");
                if (MailProhibit == "")
                {
                    MailProhibit = "0";
                }
                iRs.Close();
                // The flags are read in the order 全禁, 国外禁, 邮件. "100" gives iToDo 1, "010" gives 2
                // and "001" gives 3, and all three refuse, since RetFlag is already false for
                // "001". Any other mix, such as "000" or "110", falls through to the condition
                // text.
                string ProhibitFlags = string.Concat(AllProhibit, AbroadProhibit, MailProhibit);
                switch (ProhibitFlags)
                {
                    case "100":
                        iToDo = 1;
                        RetFlag = false;
                        return RetFlag;

                    case "010":
                        iToDo = 2;
                        RetFlag = false;
                        return RetFlag;

                    case "001":
                        iToDo = 3;
                        return RetFlag;
                }
                // No single flag matched and there is no condition text, so the journal is allowed
                // with iToDo still 0.
                if ((ProhibitConditions == null) || (ProhibitConditions == ""))
                {
                    return true;
                }
                string ConditionValue = "";
                RetFlag = true;
                iToDo = 4;
                // A condition of five characters or fewer counts as a refusal with iToDo 1. Longer
                // text that starts with neither SQL nor DATE, compared case-insensitively, allows
                // with iToDo 4.
                if (ProhibitConditions.Length > 5)
                {
                    if (ProhibitConditions.ToUpper().StartsWith("SQL"))
                    {
                        // Everything after the first ':' is the condition. With no ':', IndexOf
                        // gives -1 and the whole text, prefix included, is taken.
                        ConditionValue = ProhibitConditions.Substring(ProhibitConditions.IndexOf(":") + 1);
                        // An "SQL:condition" rule blocks when the journal's row meets the condition.
                        iRs = ConnItem.OpenRecordSet(SQL + " AND (" + ConditionValue + ")");
                        if (iRs.GetCount() > 0)
                        {
                            RetFlag = false;
                        }
                        iRs.Close();
                    }
                    else if (ProhibitConditions.ToUpper().StartsWith("DATE"))
                    {
                        ConditionValue = ProhibitConditions.Substring(ProhibitConditions.IndexOf(":") + 1);
                        try
                        {
                            // "DATE:2100" refuses while the current year is before 2100; a year
                            // that does not parse leaves the journal allowed.
                            int proYear = Convert.ToInt32(ConditionValue, 10);
                            if (proYear > DateTime.Now.Year)
                            {
                                RetFlag = false;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    iToDo = 1;
                    RetFlag = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, the record set is closed and the journal is refused.
                this.WriteLog(ex.Message);
                if (iRs != null)
                {
                    iRs.Close();
                }
                RetFlag = false;
            }
            return RetFlag;
        }

        /// <summary>
        /// Probes a download URL and fills tConntent with what came back. It returns 1 for a
        /// document content type or an HTML reply that passes as a file, and -1 for an HTML reply
        /// that does not. It returns -2 when the reply has no Content-Type, 2 for any other type
        /// and 3 for a WebException. FileSize starts as "10" and stays so when no response is read.
        /// Other exception types are not caught; they reach the caller after the finally block
        /// logs.
        /// </summary>
        public int CheckUrl(string url, ref ResponseStatut tConntent)
        {
            int retCnt = 0;
            tConntent.Clear();
            tConntent.FileSize = "10";
            try
            {
                try
                {
                    HttpWebResponse objResponse;
                    HttpWebRequest objRquest = (HttpWebRequest) WebRequest.Create(url);
                    // 20000 ms: a server that does not answer fails after 20 seconds with a
                    // WebException, giving 3.
                    objRquest.Timeout = 20000;
                    WebProxy proxyObj = this.CreateWebProxy();
                    if (proxyObj != null)
                    {
                        objRquest.Proxy = proxyObj;
                    }
                    // Header, size, status and final URI are recorded before any check, so even
                    // the -2 return leaves them filled in.
                    tConntent.ConntentType = (objResponse = (HttpWebResponse) objRquest.GetResponse()).GetResponseHeader("Content-Type");
                    tConntent.FileSize = objResponse.ContentLength.ToString();
                    tConntent.StatusCode = objResponse.StatusCode;
                    tConntent.StatusDescription = objResponse.StatusDescription;
                    tConntent.AbsoluteUri = objResponse.ResponseUri.AbsoluteUri;
                    if (tConntent.ConntentType != null)
                    {
                        tConntent.ConntentType = tConntent.ConntentType.ToLower();
                    }
                    else
                    {
                        objResponse.Close();
                        retCnt = -2;
                        // This return still passes through the finally block's summary log but
                        // skips the success and failure lines after it.
                        return retCnt;
                    }
                    switch (tConntent.ConntentType)
                    {
                        case "application/caj":
                        case "application/pdf":
                        case "application/caa":
                        case "application/kdh":
                        case "application/nh":
                            retCnt = 1;
                            break;

                        case "text/html":
                        {
                            // The first line is tested on its own: a body whose first line passes
                            // CheckHead, such as one starting "%PDF", is accepted without reading
                            // the rest.
                            StreamReader sr = new StreamReader(objResponse.GetResponseStream(), Encoding.Default);
                            tConntent.ConntentBody = sr.ReadLine();
                            if (!this.CheckHead(tConntent.ConntentBody))
                            {
                                tConntent.ConntentBody = tConntent.ConntentBody + sr.ReadToEnd();
                                // Only bodies longer than 20480 characters are inspected
                                // further. Such a body counts as success only if it contains an
                                // HTML tag past the first character.
                                if (tConntent.ConntentBody.Length > 20480)
                                {
                                    retCnt = this.IsHtml(tConntent.ConntentBody) ? 1 : -1;
                                }
                                else
                                {
                                    retCnt = -1;
                                }
                            }
                            else
                            {
                                retCnt = 1;
                            }
                            sr.Close();
                            break;
                        }

                        // Any other type lands here as 2, including text/html followed by
                        // parameters such as "; charset=".
                        default:
                            retCnt = 2;
                            this.WriteLog("|Conntent-Type=" + tConntent.ConntentType);
                            break;
                    }
                    objResponse.Close();
                }
                catch (WebException e)
                {
                    retCnt = 3;
                    tConntent.ConntentBody = e.Message;
                    // Only a protocol error carries an HTTP response whose status and final URI
                    // can be copied. For a timeout or a failed connection, the requested url is
                    // used when AbsoluteUri is still "".
                    if (e.Status == WebExceptionStatus.ProtocolError)
                    {
                        tConntent.AbsoluteUri = ((HttpWebResponse) e.Response).ResponseUri.AbsoluteUri;
                        tConntent.StatusCode = ((HttpWebResponse) e.Response).StatusCode;
                        tConntent.StatusDescription = ((HttpWebResponse) e.Response).StatusDescription;
                        e.Response.Close();
                    }
                    if (tConntent.AbsoluteUri == "")
                    {
                        tConntent.AbsoluteUri = url;
                    }
                    this.WriteLog(url + "\r\n 请求异常!");
                    this.WriteLog(e.Message);
                }
            }
            finally
            {
                // Runs on every exit, the -2 return and exceptions included. The body is logged
                // only as the bold text that RegexDownError extracts.
                this.WriteLog(string.Format("\r\n AbsoluteUri::\t{0}\r\n ConntentType::\t{1}\r\n FileSize::\t{2}\r\n StatusCode::\t{3}\r\n StatusDescription::\t{4}\r\n ConntentBody::\t{5}", new object[] { tConntent.AbsoluteUri, tConntent.ConntentType, tConntent.FileSize, tConntent.StatusCode, tConntent.StatusDescription, this.RegexDownError(tConntent.ConntentBody) }));
            }
            this.WriteLog("请求的URL\r\n" + url);
            if (retCnt == 1)
            {
                this.WriteLog("请求成功！");
            }
            else
            {
                this.WriteLog("请求失败！");
            }
            return retCnt;
        }

        /// <summary>
        /// Pulls the text of &lt;b&gt;...&lt;/b&gt; pairs out of an error page for the log. The
        /// matches are joined with no separator, then tags, tabs, CR and LF are removed and
        /// &lt;br&gt; becomes a space. For example "x&lt;b&gt;Not
        /// found&lt;/b&gt;y&lt;b&gt;Retry&lt;/b&gt;" gives "Not foundRetry". Only lower-case
        /// &lt;b&gt; pairs match. When nothing matches, the whole body is returned, and null or
        /// empty becomes a fixed placeholder first.
        /// </summary>
        public string RegexDownError(string sConntentBody)
        {
            if ((sConntentBody == null) || (sConntentBody == string.Empty))
            {
                sConntentBody = "未知";
            }
            string strRegex = @"(<b>)[\s\w\\/<>='%?&.,，！!()]+(</b>)";
            string strRet = "";
            Regex r = new Regex(strRegex);
            MatchCollection mc = r.Matches(sConntentBody);
            if (mc.Count > 0)
            {
                foreach (Match m in mc)
                {
                    strRet = string.Format("{0}{1}", strRet, m.Value);
                }
                strRet = strRet.Replace("\r", "");
                strRet = strRet.Replace("\n", "");
                strRet = strRet.Replace("\t", "");
                strRet = strRet.Replace("<b>", "");
                strRet = strRet.Replace("</b>", "");
                strRet = strRet.Replace("<br>", " ");
                strRet = strRet.Replace("<B>", "");
                strRet = strRet.Replace("</B>", "");
                strRet = strRet.Replace("<BR>", " ");
            }
            else
            {
                strRet = sConntentBody;
            }
            return strRet;
        }

        /// <summary>
        /// Lower-cases the text and looks for the opening or closing html, head, body and title
        /// tags. A body that starts with "&lt;html&gt;" and holds no other listed tag returns
        /// false.
        /// </summary>
        private bool IsHtml(string inStr)
        {
            bool isHtml = false;
            inStr = inStr.ToLower();
            if (inStr.IndexOf("<html>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("</html>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("<body>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("</body>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("<head>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("</head>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("<title>") > 0)
            {
                isHtml = true;
            }
            else if (inStr.IndexOf("</title>") > 0)
            {
                isHtml = true;
            }
            return isHtml;
        }

        /// <summary>
        /// Trims and lower-cases the text, then accepts it only if it starts with "%pdf", "kdh",
        /// "caj", "nh" or "[target]". Null or empty is rejected, "  %PDF-1.4" passes and
        /// "&lt;html&gt;" does not.
        /// </summary>
        public bool CheckHead(string FileHead)
        {
            if ((FileHead == null) || (FileHead == ""))
            {
                return false;
            }
            FileHead = FileHead.Trim().ToLower();
            if (((!FileHead.StartsWith("%pdf") && !FileHead.StartsWith("kdh")) && (!FileHead.StartsWith("caj") && !FileHead.StartsWith("nh"))) && !FileHead.StartsWith("[target]"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests url and reads the first line of the body. Exactly "1" gives 1, and any other
        /// first line, an empty body included, gives -1. Any exception gives 3, after a
        /// WebException's response is closed. The result is logged either way.
        /// </summary>
        public int CheckUrlFunction(string url)
        {
            int retCnt = 0;
            string strConntentType = null;
            try
            {
                HttpWebResponse objResponse;
                HttpWebRequest objRquest = (HttpWebRequest) WebRequest.Create(url);
                WebProxy proxyObj = this.CreateWebProxy();
                if (proxyObj != null)
                {
                    objRquest.Proxy = proxyObj;
                }
                objResponse = (HttpWebResponse) objRquest.GetResponse();
                strConntentType = objResponse.GetResponseHeader("Content-Type");
                Stream streamResponse = objResponse.GetResponseStream();
                StreamReader sr = new StreamReader(streamResponse, Encoding.Default);
                string RetVal = sr.ReadLine();
                if (RetVal == "1")
                {
                    retCnt = 1;
                }
                else
                {
                    retCnt = -1;
                }
                objResponse.Close();
                sr.Close();
            }
            catch (Exception e)
            {
                if ((e is WebException) && (((WebException) e).Response != null))
                {
                    ((WebException) e).Response.Close();
                }
                retCnt = 3;
                this.WriteLog(url + "\r\n 请求失败!");
                this.WriteLog(e.Message);
            }
            this.WriteLog("请求的url" + url);
            if (retCnt == 1)
            {
                this.WriteLog("请求成功！");
            }
            else
            {
                this.WriteLog("请求失败！");
            }
            return retCnt;
        }

        /// <summary>
        /// Searches ExistPath for a stored file by trying 18 candidate paths, three folders by six
        /// names, and returns the first that exists with IsFinded true; if none exists it returns
        /// null. The folders are two derived subfolders and then ExistPath itself. For each folder,
        /// the names are tried in the order .CAJ, alternate .CAJ, .KDH, alternate .KDH, .NH,
        /// alternate .NH. Any name length other than 10, 11, 12, 13, 14, 16 or 17 returns null at
        /// once.
        /// </summary>
        public string FindExitsFilePath(string in_FileName, string ExistPath, out bool IsFinded)
        {
            int iFLen = in_FileName.Length;
            int iPathNum = 2;
            int iExtnNum = 6;
            int iALLCombine = (iPathNum + 1) * iExtnNum;
            string[] strTmpPath = new string[iPathNum];
            string[] strFileN = new string[iExtnNum];
            string[] IsExistPath = new string[iALLCombine];
            int mIndex = 0;
            string strFilePage = null;
            string strYearPath = null;
            string strYear = null;
            string strPrefix = null;
            string strOper = null;
            string strRetVal = null;
            IsFinded = false;
            switch (iFLen)
            {
                // Ten characters: the folders are the first 7 characters and the first 4 + "199" +
                // the three characters from index 5. The alternate names are the first 4 + "199" +
                // the last 6. For example "ABCD912345" gives folders "ABCD912" and "ABCD199123"
                // and the alternate "ABCD199912345.CAJ".
                case 10:
                    strTmpPath[0] = in_FileName.Substring(0, 7);
                    strTmpPath[1] = in_FileName.Substring(0, 4) + "199" + in_FileName.Substring(5, 3);
                    strFileN[0] = in_FileName + ".CAJ";
                    strFileN[1] = (in_FileName.Substring(0, 4) + "199") + in_FileName.Substring(iFLen - 6) + ".CAJ";
                    strFileN[2] = in_FileName + ".KDH";
                    strFileN[3] = (in_FileName.Substring(0, 4) + "199") + in_FileName.Substring(iFLen - 6) + ".KDH";
                    strFileN[4] = in_FileName + ".NH";
                    strFileN[5] = (in_FileName.Substring(0, 4) + "199") + in_FileName.Substring(iFLen - 6) + ".NH";
                    break;

                // 13 or 14 characters: the folders are the first 10 and the first 9 characters,
                // and each alternate name is the bare name with no extension.
                case 13:
                case 14:
                    strFilePage = in_FileName.Substring(0, 10);
                    strTmpPath[0] = strFilePage;
                    strTmpPath[1] = in_FileName.Substring(0, 9);
                    strFileN[0] = in_FileName + ".CAJ";
                    strFileN[1] = in_FileName;
                    strFileN[2] = in_FileName + ".KDH";
                    strFileN[3] = in_FileName;
                    strFileN[4] = in_FileName + ".NH";
                    strFileN[5] = in_FileName;
                    break;

                // 16 characters: the folders are the first 13 and the first 12 characters; the
                // names follow the 13 and 14 rule.
                case 16:
                    strFilePage = in_FileName.Substring(0, 13);
                    strTmpPath[0] = strFilePage;
                    strTmpPath[1] = in_FileName.Substring(0, 12);
                    strFileN[0] = in_FileName + ".CAJ";
                    strFileN[1] = in_FileName;
                    strFileN[2] = in_FileName + ".KDH";
                    strFileN[3] = in_FileName;
                    strFileN[4] = in_FileName + ".NH";
                    strFileN[5] = in_FileName;
                    break;

                // 17 characters: the folders are the first 11 and the first 12 characters; the
                // names follow the 13 and 14 rule.
                case 17:
                    strFilePage = in_FileName.Substring(0, 11);
                    strTmpPath[0] = strFilePage;
                    strTmpPath[1] = in_FileName.Substring(0, 12);
                    strFileN[0] = in_FileName + ".CAJ";
                    strFileN[1] = in_FileName;
                    strFileN[2] = in_FileName + ".KDH";
                    strFileN[3] = in_FileName;
                    strFileN[4] = in_FileName + ".NH";
                    strFileN[5] = in_FileName;
                    break;

                // Twelve characters with a '.': the three characters after the first '.' are added
                // to the first seven to make the main name. The second folder and the alternate
                // names use the first 4 + "199" + the characters at index 4 to 6. For example
                // "ABCD123.0045" gives folders "ABCD123" and "ABCD199123" and names
                // "ABCD123004.CAJ" and "ABCD199123.CAJ". Fewer than three characters after the '.'
                // make Substring throw.
                case 12:
                    mIndex = in_FileName.IndexOf(".");
                    strOper = in_FileName.Substring(mIndex + 1, 3);
                    strYear = in_FileName.Substring(4, 3);
                    strYearPath = in_FileName.Substring(0, 7);
                    strPrefix = in_FileName.Substring(0, 4);
                    strTmpPath[0] = strYearPath;
                    strTmpPath[1] = (strPrefix + "199") + strYear;
                    strFileN[0] = (strYearPath + strOper) + ".CAJ";
                    strFileN[1] = (strPrefix + "199") + strYear + ".CAJ";
                    strFileN[2] = (strYearPath + strOper) + ".KDH";
                    strFileN[3] = (strPrefix + "199") + strYear + ".KDH";
                    strFileN[4] = (strYearPath + strOper) + ".NH";
                    strFileN[5] = (strPrefix + "199") + strYear + ".NH";
                    break;

                // Eleven characters: the same rules, but the three characters are taken after the
                // last '.' instead of the first.
                case 11:
                    mIndex = in_FileName.LastIndexOf(".");
                    strOper = in_FileName.Substring(mIndex + 1, 3);
                    strYear = in_FileName.Substring(4, 3);
                    strYearPath = in_FileName.Substring(0, 7);
                    strPrefix = in_FileName.Substring(0, 4);
                    strTmpPath[0] = strYearPath;
                    strTmpPath[1] = (strPrefix + "199") + strYear;
                    strFileN[0] = (strYearPath + strOper) + ".CAJ";
                    strFileN[1] = (strPrefix + "199") + strYear + ".CAJ";
                    strFileN[2] = (strYearPath + strOper) + ".KDH";
                    strFileN[3] = (strPrefix + "199") + strYear + ".KDH";
                    strFileN[4] = (strYearPath + strOper) + ".NH";
                    strFileN[5] = (strPrefix + "199") + strYear + ".NH";
                    break;

                default:
                    return null;
            }
            int k = 0;
            // i runs up to iPathNum itself. That extra pass builds names directly under ExistPath,
            // after both subfolders, with '\' as the separator.
            for (int i = 0; i <= iPathNum; i++)
            {
                for (int j = 0; j < iExtnNum; j++)
                {
                    if (i == iPathNum)
                    {
                        IsExistPath[k] = ExistPath + @"\" + strFileN[j];
                    }
                    else
                    {
                        IsExistPath[k] = ((ExistPath + @"\" + strTmpPath[i]) + @"\") + strFileN[j];
                    }
                    k++;
                }
            }
            for (int n = 0; n < iALLCombine; n++)
            {
                if (File.Exists(IsExistPath[n]))
                {
                    IsFinded = true;
                    strRetVal = IsExistPath[n];
                    break;
                }
            }
            return strRetVal;
        }

        /// <summary>
        /// Looks for in_FileName in in_FilePath, trying .nh first and .KDH second. A name without
        /// ".nh" or ".NH" gets ".nh" added. If that file is missing, everything from the first '.'
        /// is replaced by ".KDH". So "ABC" tries "ABC.nh" and then "ABC.KDH", and "a.b.nh" falls
        /// back to "a.KDH". A null or empty path or name gives null; a found path comes back with
        /// IsFinded true.
        /// </summary>
        public string IsExitFile(string in_FilePath, string in_FileName, out bool IsFinded)
        {
            string RetVal = null;
            string[] strPath = null;
            IsFinded = false;
            if ((in_FilePath != null) && (in_FilePath != ""))
            {
                strPath = in_FilePath.Split(new char[] { '\\' });
            }
            else
            {
                return null;
            }
            if ((in_FileName == null) || (in_FileName == ""))
            {
                return null;
            }
            string strYear = null;
            if (strPath != null)
            {
                int iEntry = strPath.Length - 1;
                strYear = strPath[iEntry];
            }
            if ((in_FileName.IndexOf(".nh") < 0) && (in_FileName.IndexOf(".NH") < 0))
            {
                in_FileName = in_FileName + ".nh";
            }
            RetVal = in_FilePath + @"\" + in_FileName;
            if (!File.Exists(RetVal))
            {
                int iMark = in_FileName.IndexOf('.');
                // A name starting with '.' has no stem to put .KDH after, so the search ends here.
                if (iMark == 0)
                {
                    return null;
                }
                in_FileName = in_FileName.Substring(0, iMark) + ".KDH";
                RetVal = in_FilePath + @"\" + in_FileName;
                if (File.Exists(RetVal))
                {
                    IsFinded = true;
                }
                else
                {
                    RetVal = null;
                }
            }
            else
            {
                IsFinded = true;
            }
            return RetVal;
        }

        /// <summary>
        /// Only the field is cleared; assigning the parameter has no effect outside. The object
        /// stays in application state, so the next CreateCjnStrObj call returns it again.
        /// </summary>
        public void ClearCjnStrObj(STR CodeUtility)
        {
            if (CodeUtility != null)
            {
                CodeUtility = null;
                this.CodeUtility = null;
            }
        }

        /// <summary>
        /// As in ClearCjnStrObj: the field is cleared, while the object cached under "_CODEOLE"
        /// stays.
        /// </summary>
        public void ClearOLEObj(objectClass OLEObj)
        {
            if (OLEObj != null)
            {
                OLEObj = null;
                this.OLEObj = null;
            }
        }

        /// <summary>
        /// Splits at the first '.', trims trailing ';', ':' and spaces from both halves and removes
        /// every '?'. For example "paper ;.caj;" gives "paper.caj". A name without '.' comes back
        /// untouched, any '?' included, and a null inStr throws.
        /// </summary>
        public string ReMarkFN(string inStr)
        {
            int iMark = inStr.IndexOf(".");
            string s_FileName = "";
            string s_FileType = "";
            string s_RetValue = "";
            if (iMark < 0)
            {
                return inStr;
            }
            s_FileName = inStr.Substring(0, iMark);
            s_FileType = inStr.Substring(iMark + 1);
            s_FileName = s_FileName.TrimEnd(new char[] { ';', ':', ' ' });
            s_FileType = s_FileType.TrimEnd(new char[] { ';', ':', ' ' });
            s_RetValue = s_FileName + "." + s_FileType;
            s_RetValue = s_RetValue.Replace("?", "");
            return s_RetValue;
        }

        /// <summary>
        /// Every setting in this class comes through here. ConfigurationSettings.AppSettings
        /// returns null for a missing key, and each getter turns that null into its own default.
        /// </summary>
        public string GetConfigValue(string sKey)
        {
            string sValue = null;
            sValue = ConfigurationSettings.AppSettings[sKey];
            return sValue;
        }

        /// <summary>
        /// Returns the trimmed RechargeUrl, or "" when missing; the four URL getters after it
        /// follow the same rule for their own keys.
        /// </summary>
        public string GetChongZhiURL()
        {
            string chongzhiURL = this.GetConfigValue("RechargeUrl");
            if (chongzhiURL != null)
            {
                chongzhiURL = chongzhiURL.Trim();
            }
            else
            {
                chongzhiURL = "";
            }
            return chongzhiURL;
        }

        public string GetRegisterURL()
        {
            string registerURL = this.GetConfigValue("RegisterUrl");
            if (registerURL != null)
            {
                registerURL = registerURL.Trim();
            }
            else
            {
                registerURL = "";
            }
            return registerURL;
        }

        public string GetInstitutionRegUrl()
        {
            string sInstitutionRegUrl = this.GetConfigValue("InstitutionRegUrl");
            if (sInstitutionRegUrl != null)
            {
                sInstitutionRegUrl = sInstitutionRegUrl.Trim();
            }
            else
            {
                sInstitutionRegUrl = "";
            }
            return sInstitutionRegUrl;
        }

        public string GetBuyCardUrl()
        {
            string sURL = this.GetConfigValue("BuyCardUrl");
            if (sURL != null)
            {
                sURL = sURL.Trim();
            }
            else
            {
                sURL = "";
            }
            return sURL;
        }

        public string GetCardCityUrl()
        {
            string sURL = this.GetConfigValue("CardCityUrl");
            if (sURL != null)
            {
                sURL = sURL.Trim();
            }
            else
            {
                sURL = "";
            }
            return sURL;
        }

        /// <summary>
        /// Appends one line to LogFileName, prefixed with the local time; each call opens and
        /// closes the file and writes in the system default encoding. Once IsWriteLogPass is false
        /// it does nothing and returns false. Any failure, such as a missing folder or a null
        /// objMessage, returns false and turns logging off for this instance.
        /// </summary>
        public bool WriteLog(object objMessage)
        {
            bool IsOK = false;
            if (this.IsWriteLogPass)
            {
                try
                {
                    if (this.LogFileName != null)
                    {
                        StreamWriter w = new StreamWriter(this.LogFileName, true, Encoding.Default);
                        w.WriteLine(DateTime.Now.ToString() + " " + objMessage.ToString());
                        w.Close();
                        IsOK = true;
                    }
                }
                catch (Exception)
                {
                    this.IsWriteLogPass = false;
                }
            }
            return IsOK;
        }

        /// <summary>
        /// Writes to the given file whatever IsWriteLogPass says, and swallows every failure
        /// without turning logging off. Returns true only when the line was written.
        /// </summary>
        public bool WriteLog(string strFileName, object objMessage)
        {
            bool IsOK = false;
            try
            {
                if (strFileName != null)
                {
                    StreamWriter w = new StreamWriter(strFileName, true, Encoding.Default);
                    w.WriteLine(DateTime.Now.ToString() + " " + objMessage.ToString());
                    w.Close();
                    IsOK = true;
                }
            }
            catch
            {
            }
            return IsOK;
        }

        /// <summary>
        /// Appends ItemKey=ItemValue unless the lower-cased key already appears anywhere in the
        /// URL, compared case-insensitively. A URL ending in .aspx or .asp gets '?', and any other
        /// URL gets '&amp;'. The key is written lower-cased, and with IsEnCode the value is
        /// URL-encoded, so ("UID", "a b") on "down.aspx" gives "down.aspx?uid=a+b". A null or empty
        /// SourceUrl is returned as is, and a null value counts as empty.
        /// </summary>
        public string AddParam(string ItemKey, string ItemValue, bool IsEnCode, string SourceUrl)
        {
            if ((SourceUrl == null) || (SourceUrl == ""))
            {
                return SourceUrl;
            }
            string RetUrl = SourceUrl;
            if (ItemValue == null)
            {
                ItemValue = "";
            }
            if (IsEnCode)
            {
                ItemValue = HttpUtility.UrlEncode(ItemValue);
            }
            if ((RetUrl != null) && (ItemKey != null))
            {
                ItemKey = ItemKey.ToLower();
                // This is a plain substring test: the key "id" is also found inside "uid=", and
                // the parameter is then not added.
                if (RetUrl.ToLower().IndexOf(ItemKey) < 0)
                {
                    if (RetUrl.EndsWith(".aspx") || RetUrl.EndsWith(".asp"))
                    {
                        RetUrl = RetUrl + "?" + ItemKey + "=" + ItemValue;
                    }
                    else
                    {
                        RetUrl = RetUrl + "&" + ItemKey + "=" + ItemValue;
                    }
                }
            }
            return RetUrl;
        }

        /// <summary>
        /// Lower-cases ErrUrl, and for the codes 5035 and 5054 only, appends pid=ProductID. It uses
        /// '?' after a URL ending in .aspx and '&amp;' otherwise. A null or empty ErrUrl gives "",
        /// and any other code returns the lower-cased URL alone.
        /// </summary>
        public string CheckErrCode(string ErrUrl, string ErrCode, string ProductID)
        {
            if (ProductID == null)
            {
                ProductID = "";
            }
            if ((ErrUrl == null) || (ErrUrl == ""))
            {
                return "";
            }
            ErrUrl = ErrUrl.ToLower();
            switch (ErrCode)
            {
                case "5035":
                    if (!ErrUrl.EndsWith(".aspx"))
                    {
                        ErrUrl = ErrUrl + "&pid=" + ProductID;
                    }
                    else
                    {
                        ErrUrl = ErrUrl + "?pid=" + ProductID;
                    }
                    return ErrUrl;

                case "5054":
                    if (!ErrUrl.EndsWith(".aspx"))
                    {
                        ErrUrl = ErrUrl + "&pid=" + ProductID;
                    }
                    else
                    {
                        ErrUrl = ErrUrl + "?pid=" + ProductID;
                    }
                    return ErrUrl;
            }
            return ErrUrl;
        }

        /// <summary>
        /// Joins user, file, page range and flag into one key, then ClearKey turns each run of
        /// other characters into '_', the '-' separators included. For example "u1", "A.caj", "1-3"
        /// and "0" give "U_u1_F_A.caj_P_1_3_D_0". The template is never empty, so ClearKey's GUID
        /// fallback does not apply.
        /// </summary>
        public string InitDownCacheKey(RecFileInfo tRecFInfo)
        {
            string key = "U-{0}-F-{1}-P-{2}-D-{3}";
            key = string.Format(key, new object[] { tRecFInfo.s_UID, tRecFInfo.s_FileName, tRecFInfo.s_FilePageRange, tRecFInfo.s_DownFlag });
            key = this.ClearKey(key);
            return key;
        }

        /// <summary>
        /// Fills tServerInfo from the current request URL and the settings, logging each value.
        /// RefDownAPPIP is set only when there is a referrer whose host and port differ from this
        /// request's; otherwise it keeps whatever it held. DocDownAppIP falls back to the request
        /// authority when FullTextProgramIP is missing or empty.
        /// </summary>
        public void InitServerInfo(Page CurrPage, ref ServerInfo tServerInfo)
        {
            tServerInfo.Authority = CurrPage.Request.Url.Authority;
            tServerInfo.SERVER_NAME = CurrPage.Request.Url.Host;
            // ProcessHttpUrl compares this text with "80" to decide whether to write the port.
            tServerInfo.SERVER_PORT = CurrPage.Request.Url.Port.ToString();
            this.WriteLog(string.Format("Url.Authority =={0}", CurrPage.Request.Url.Authority));
            this.WriteLog(string.Format("Url.Host =={0}", CurrPage.Request.Url.Host));
            if (CurrPage.Request.UrlReferrer != null)
            {
                this.WriteLog(string.Format("UrlReferrer.Authority =={0}", CurrPage.Request.UrlReferrer.Authority));
                this.WriteLog(string.Format("UrlReferrer.Host =={0}", CurrPage.Request.UrlReferrer.Host));
                if (CurrPage.Request.Url.Authority != CurrPage.Request.UrlReferrer.Authority)
                {
                    tServerInfo.RefDownAPPIP = CurrPage.Request.UrlReferrer.Authority;
                    this.WriteLog(string.Format("RefDownAPPIP =={0}", tServerInfo.RefDownAPPIP));
                }
            }
            // AbsolutePath is the page path, which ProcessHttpUrl cuts at its last '/' to get the
            // script folder.
            tServerInfo.SCRIPT_NAME = CurrPage.Request.Url.AbsolutePath;
            tServerInfo.RemoteIP = this.GetRemoteDownIP();
            // A host is chosen at random here, so repeated calls can record different LocalIP
            // values.
            tServerInfo.LocalIP = this.GetLANDownLoadIP();
            tServerInfo.NetType = this.GetNetType();
            tServerInfo.DocDownAppIP = this.GetFullTextProgramIP();
            if ((tServerInfo.DocDownAppIP == null) || (tServerInfo.DocDownAppIP == ""))
            {
                tServerInfo.DocDownAppIP = tServerInfo.Authority;
            }
            this.WriteLog("Authority ==" + tServerInfo.Authority);
            this.WriteLog("SERVER_NAME ==" + tServerInfo.SERVER_NAME);
            this.WriteLog("SERVER_PORT ==" + tServerInfo.SERVER_PORT);
            this.WriteLog("SCRIPT_NAME ==" + tServerInfo.SCRIPT_NAME);
            this.WriteLog("RemoteIP ==" + tServerInfo.RemoteIP);
            this.WriteLog("LocalIP ==" + tServerInfo.LocalIP);
            this.WriteLog("NetType ==" + tServerInfo.NetType);
            this.WriteLog("DocDownAppIP ==" + tServerInfo.DocDownAppIP);
        }

        /// <summary>
        /// Setting this to null makes WriteLog(object) write nothing and return false, without
        /// turning logging off.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return this.strLogFileName;
            }
            set
            {
                this.strLogFileName = value;
            }
        }

        public bool 是否显示调试信息
        {
            get
            {
                return this.m_ViewBug;
            }
            set
            {
                this.m_ViewBug = value;
            }
        }
    }
}
