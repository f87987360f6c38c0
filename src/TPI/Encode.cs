/*
 * Works out the current request's language code and serves localized strings for it. GetEncode
 * looks for an "encoding" value in the query string, then the posted form, then the session, then
 * application settings, and otherwise uses "gb". It saves the choice in the session when one
 * exists. Both GetString overloads share one static ResourceManager, which is rebuilt only when
 * the code or the requested resource file changes, and for "bg" each found string is converted to
 * Traditional Chinese. GetLanguageValue and GetLanguagePath apply the same code to free text and
 * to file paths.
 */
using System;
using System.Configuration;

using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;

namespace TPI
{
	public class Encode
	{
		/// <summary>
		/// Lower-case code that the cached manager was built for; null until the first GetString
		/// call, which forces the first build.
		/// </summary>
		private static string strEncode = null;

		/// <summary>
		/// Namespace of the last three-argument build. After a one-argument build it and
		/// strBaseName are both null, which is how each overload tells that the manager was built
		/// by the other.
		/// </summary>
		private static string strNamespace;
		private static string strBaseName;
		private static ResourceManager m_ResourceManager;
 

		/// <summary>
		/// Every member is static, and the private constructor stops instances from being created.
		/// </summary>
		private Encode()
		{
		}

		/// <summary>
		/// Each source counts only if its value is neither null nor "". A request with
		/// "?encoding=EN" stores "EN" in the session and returns "en". HttpContext.Current must be
		/// set, so this only works inside a request.
		/// </summary>
		public static string GetEncode()
		{
			string strEncoding;
            if (System.Web.HttpContext.Current.Request.QueryString["encoding"] != null && System.Web.HttpContext.Current.Request.QueryString["encoding"] != "")
            {
                strEncoding = System.Web.HttpContext.Current.Request.QueryString["encoding"];
                if (System.Web.HttpContext.Current.Session != null)
                    System.Web.HttpContext.Current.Session["encoding"] = strEncoding;
            }
            else if (System.Web.HttpContext.Current.Request.Form["encoding"] != null && System.Web.HttpContext.Current.Request.Form["encoding"] != "")
            {
                strEncoding = System.Web.HttpContext.Current.Request.Form["encoding"];
                if (System.Web.HttpContext.Current.Session != null)
                    System.Web.HttpContext.Current.Session["encoding"] = strEncoding;
            }
            else			if (System.Web.HttpContext.Current.Session != null && 
                System.Web.HttpContext.Current.Session["encoding"] != null && 
                System.Web.HttpContext.Current.Session["encoding"].ToString() != "")
            {
                // A value found in the session is returned without being written back.
                strEncoding = System.Web.HttpContext.Current.Session["encoding"].ToString();
            }
            else if (System.Configuration.ConfigurationSettings.AppSettings["encoding"] != null && System.Configuration.ConfigurationSettings.AppSettings["encoding"] != "")
            {
                strEncoding = System.Configuration.ConfigurationSettings.AppSettings["encoding"];
                if (System.Web.HttpContext.Current.Session != null)
                    System.Web.HttpContext.Current.Session["encoding"] = strEncoding;
            }
            else
            {
                strEncoding = "gb";
                if (System.Web.HttpContext.Current.Session != null)
                    System.Web.HttpContext.Current.Session["encoding"] = strEncoding;
            }

            // Only the returned value is lower-cased, so the session keeps whatever case the
            // source supplied.
            strEncoding = strEncoding.ToLower();
            return strEncoding;
		}

		// Both overloads share the static manager and encoding, so one request at a time uses them.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static string GetString(string strKey)
		{
			// The resource manager is static and reused until the resolved encoding differs from
			// the one it was built for, or it was built by the three-argument overload for another
			// file; only then is it rebuilt.
			if(m_ResourceManager==null || strEncode != GetEncode() || strNamespace != null || strBaseName != null)
			{
                // Clearing both names marks the manager as built by this overload, so a later
                // three-argument call rebuilds it whatever names it passes.
                strEncode = GetEncode();
                strNamespace = null;
                strBaseName = null;
                string strFileName = null;
                // "gb", "bg" and any unknown code share one resource; only "en" selects the "_en"
                // variant.
                switch (strEncode.ToLower())
                {
                    case "gb":
                        strFileName = "TPIDetail.strings";
                        break;
                    case "bg":
                        strFileName = "TPIDetail.strings";
                        break;
                    case "en":
                        strFileName = "TPIDetail.strings_en";
                        break;
                    default:
                        strFileName = "TPIDetail.strings";
                        break;
                }
				m_ResourceManager = new ResourceManager(strFileName, Assembly.GetExecutingAssembly());
			}
            // A missing key gives null, which skips the conversion and is returned as null.
            string strResult = m_ResourceManager.GetString(strKey);
            if (strEncode == "bg" && strResult != null)
            {
                strResult = Microsoft.VisualBasic.Strings.StrConv(strResult, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
            }
            return strResult;
		}

		// Both overloads share the static manager and encoding, so one request at a time uses them.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static string GetString(string sNamespace, string sBaseName, string strKey)
		{
			// Calls that switch between files, or between the two overloads, rebuild the manager
			// each time.
			if(m_ResourceManager==null || strEncode != GetEncode() || strNamespace != sNamespace || strBaseName != sBaseName)
			{
				strEncode = GetEncode();
                strNamespace = sNamespace;
                strBaseName = sBaseName;
                string strFileName = null;
                switch (strEncode.ToLower())
                {
                    case "gb":
                        // For example, namespace "App", base name "strings" and code "en" give
                        // "App.strings_en"; "gb" gives "App.strings".
                        strFileName = sNamespace + "." + sBaseName;
                        break;
                    case "bg":
                        strFileName = sNamespace + "." + sBaseName;
                        break;
                    case "en":
                        strFileName = sNamespace + "." + sBaseName + "_en";
                        break;
                    default:
                        strFileName = sNamespace + "." + sBaseName;
                        break;
                }
				m_ResourceManager = new ResourceManager(strFileName, Assembly.GetExecutingAssembly());
			}
            string strResult = m_ResourceManager.GetString(strKey);
            if (strEncode == "bg" && strResult != null)
            {
                strResult = Microsoft.VisualBasic.Strings.StrConv(strResult, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
            }
            return strResult;
		}

		public static string GetLanguageValue(string strSrcString)
		{
            // Only "bg" changes the text; every other code returns the input as it was passed in.
            switch(GetEncode().ToLower())
            {
                case "gb":
                    return strSrcString;
                case "bg":
                    return Microsoft.VisualBasic.Strings.StrConv(strSrcString, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
                case "en":
                    return strSrcString;
                default:
                    return strSrcString;
            }

		}


		public static string GetLanguagePath(string sPath)
		{
			// Null or whitespace-only paths are returned unchanged, and so is any path under "gb".
			if(sPath == null || sPath.Trim() == "")
				return sPath;
			// This local hides the static field of the same name, so this call leaves the cached
			// encoding untouched.
			string strEncode = TPI.Encode.GetEncode();
			if(strEncode == "gb")
				return sPath;
			string Name,Path;
			// The code folder goes just before the file name: "img/logo.gif" under "en" becomes
			// "img/en/logo.gif", while "logo.gif" with no slash becomes "en/logo.gif".
			int i = sPath.LastIndexOf("/");
			if(i == -1)
				Path = strEncode + "/" + sPath;
			else
			{
				Path = sPath.Substring(0,i);
				Name = sPath.Substring(i + 1);
				Path = Path + "/" + strEncode + "/" + Name;
			}
			return Path;	
		}

        /// <summary>
        /// 将简体转换成繁体
        /// </summary>
        /// <param name="strSrcString">原始字符串</param>
        /// <returns>转换完成后的字符串</returns>
        public static string ConvertGBToBG(string strSrcString)
        {
            return Microsoft.VisualBasic.Strings.StrConv(strSrcString, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
        }

        /// <summary>
        /// 将繁体转换成简体
        /// </summary>
        /// <param name="strSrcString">原始字符串</param>
        /// <returns>转换完成后的字符串</returns>
        public static string ConvertBGToGB(string strSrcString)
        {
            return Microsoft.VisualBasic.Strings.StrConv(strSrcString, Microsoft.VisualBasic.VbStrConv.SimplifiedChinese, 0);
        }
	}
}
