/*
 * Base web control that holds table styling, download and language settings and writes HTML by
 * hand through an HtmlTextWriter. Designer properties store into fields. The colour setters also
 * save "#rrggbb" strings, and the alignment setter saves an align word, which the writers read.
 * The Write helpers come in Start/End pairs plus WriteHeader/WriteFooter, so the caller must keep
 * the nesting right. InitLanguageType maps an encoding code to a LanguageType, whose setter picks
 * the resource file name. InitPicPath needs m_strEncode set first. ResponseStatut is a separate
 * struct holding one HTTP response's type, size, status, address and body.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

namespace TPI.Web.UI.WebControls
{
    public class TpiDownOutTable : WebControl
    {

        protected ResourceManager m_rm;
        /// <summary>
        /// Set only by the 语言种类 setter; the default matches the file that setter picks for 中文.
        /// </summary>
        protected string m_strResourceFileName = "TpiDownload.strings";
        /// <summary>
        /// Must be assigned before InitPicPath runs, because that method calls ToLower on it.
        /// </summary>
        protected string m_strEncode;
        /// <summary>
        /// Assigning the field directly skips the setter, so it does not change
        /// m_strResourceFileName.
        /// </summary>
        protected LanguageType m_Language = LanguageType.中文;
        /// <summary>
        /// Prefix chosen by InitPicPath: "" for "gb" and unknown codes, "/bg" or "/en" otherwise.
        /// </summary>
        protected string m_strPicPath = "";


        protected TableAlign m_enum_tablealign;
        /// <summary>
        /// Indexed by the TableAlign value: 0 is "left", 1 "center", 2 "right".
        /// </summary>
        private string[] m_sArrAlign = new string[] { "left", "center", "right" };
        private string[] m_sArrValign = new string[] { "top", "center", "bottom" };

        /// <summary>
        /// The Color getters return these until a setter runs. Only the setters copy a colour into
        /// the hex string fields, so until then the string defaults below are the values that get
        /// written.
        /// </summary>
        private Color m_firsttdcolor = Color.FromArgb(0);
        private Color m_lasttdcolor = Color.FromArgb(0);
        private Color tablecolor = Color.FromArgb(0);
        private Color tbodycolor = Color.FromArgb(0);
        public string m_tablecss = "tableborder";
        public string m_evennumbercolor = "#F9F9F9";
        public string m_oddnumbercolor = "#E4E4E4";
        /// <summary>
        /// Written as the align attribute by the table writers; it starts as "center" and changes
        /// only through 表格水平对齐.
        /// </summary>
        private string m_tablealign = "center";

        public string m_tablebgcolor = "#f9f9f9";
        public string m_tbodycolor = "#f8f8f8";
        public string m_tableattribute = "";
        public string m_cellpadding = "0";
        public string m_cellspacing = "0";
        public string m_fieldwidth = "100";
        /// <summary>
        /// Written as the height attribute only by the two-argument WriteTrStart.
        /// </summary>
        private string m_trheight = "22";
        public string m_refheight = "120%";
        public string m_pheight = "120%";
        public string m_HeadCSS = "DBlueText";

        /// <summary>
        /// Filled by InitAppPath with the first path segment of the request, e.g. "/app/".
        /// </summary>
        protected string m_AppPath = "";
        /// <summary>
        /// InitAppPath overwrites this from application settings, so a value set through IsGBEnCode
        /// holds only until that method runs.
        /// </summary>
        protected bool m_IsGBEnCode = false;
        protected bool m_IsIndependentDown = true;

        /// <summary>
        /// The date is taken once when the control is constructed, as yyyy-MM-dd whatever the
        /// server's culture.
        /// </summary>
        protected string m_LogFileName = "C:\\CAJTMP\\down\\download_" + System.DateTime.Today.ToString("yyyy-MM-dd") + ".log";


        public TpiDownOutTable()
        {
        }


        [
        Category("下载属性"),
        DefaultValue(""),
        Bindable(false),
        Description("是否对URL使用GB编码")
        ]
        public bool IsGBEnCode
        {
            get
            {
                return this.m_IsGBEnCode;
            }

            set
            {
                this.m_IsGBEnCode = value;
            }
        }

        [
        Category("下载属性"),
        DefaultValue(true),
        Bindable(false),
        Description("是否使用独立下载应用程序 PRIBEZAFullTextDown 处理全文下载")
        ]
        public bool 是否独立下载程序
        {
            get
            {
                return this.m_IsIndependentDown;
            }

            set
            {
                this.m_IsIndependentDown = value;
            }
        }

        [
        Category("下载属性"),
        DefaultValue(""),
        Bindable(false),
        Description("下载日志文件名")
        ]
        public string 下载日志文件名
        {
            get
            {
                return this.m_LogFileName;
            }

            // Replaces the whole default path, including its date part.
            set
            {
                this.m_LogFileName = value;
            }
        }

        [Category("自定义表的基本属性"),

        DefaultValue(""),

        Bindable(true),
        Description("表格水平对齐")
        ]
        public TableAlign 表格水平对齐
        {
            get
            {
                return m_enum_tablealign;
            }
            set
            {
                m_enum_tablealign = value;
                // The enum value is used as an array index: 居中对齐 (1) gives "center". A value
                // outside 0 to 2 throws IndexOutOfRangeException.
                m_tablealign = m_sArrAlign[(int)m_enum_tablealign];
            }
        }

        /// <summary>
        /// 网页中表格对应的样式表
        /// </summary>
        [Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("表格的样式表")
        ]
        public string 表格样式表
        {
            get
            {
                return this.m_tablecss;
            }
            set
            {
                this.m_tablecss = value;
            }
        }

        /// <summary>
        /// 表格的其它属性
        /// </summary>
        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("表格的其它属性")
        ]
        public string 表格的其它属性
        {
            get
            {
                return this.m_tableattribute;
            }
            set
            {
                this.m_tableattribute = value;
            }
        }


        [Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("表格的 cellpadding 距离,象素值")
        ]
        public string 表格cellpadding象素
        {

            get
            {
                return this.m_cellpadding;
            }
            set
            {
                this.m_cellpadding = value;
            }
        }


        [Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("表格的 cellspacing 距离,象素值")
        ]
        public string 表格cellspacing象素
        {

            get
            {
                return this.m_cellspacing;
            }
            set
            {
                this.m_cellspacing = value;
            }
        }

        /// <summary>
        /// 字段列表的单元格宽度
        /// </summary>
        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("字段列表的宽度")
        ]
        public string 字段列表的宽度
        {
            get
            {
                return this.m_fieldwidth;
            }
            set
            {
                this.m_fieldwidth = value;
            }
        }
        /// <summary>
        /// 网页中表格中每条数据之间的行高度
        /// </summary>
        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("数据行之间的高度")
        ]
        public string 数据行之间的高度
        {
            get
            {
                return this.m_trheight;
            }
            set
            {
                this.m_trheight = value;
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("引用文献之间的距离")
        ]
        public string 引用文献之间的距离
        {
            get
            {
                return this.m_refheight;
            }
            set
            {
                this.m_refheight = value;
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("各行之间的距离")
        ]
        public string 行间距
        {
            get
            {
                return this.m_pheight;
            }
            set
            {
                this.m_pheight = value;
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue("#E4E4E4"),
        Bindable(true),
        Description("奇数行颜色")
        ]
        public Color 奇数行颜色
        {
            get
            {
                return m_firsttdcolor;
            }
            set
            {
                m_firsttdcolor = value;
                // Odd rows get this hex form, e.g. Color.FromArgb(228, 228, 228) gives "#e4e4e4".
                m_oddnumbercolor = ColorToHexString(m_firsttdcolor);
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue("#F9F9F9"),
        Bindable(true),
        Description("偶数行颜色")
        ]
        public Color 偶数行颜色
        {
            get
            {
                return m_lasttdcolor;
            }
            set
            {
                m_lasttdcolor = value;
                m_evennumbercolor = ColorToHexString(m_lasttdcolor);
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue("#F9F9F9"),
        Bindable(true),
        Description("表格背景颜色")
        ]
        public Color 表格背景颜色
        {
            get
            {
                return tablecolor;
            }
            set
            {
                tablecolor = value;
                m_tablebgcolor = ColorToHexString(tablecolor);
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue("#F9F9F9"),
        Bindable(true),
        Description("表头行颜色")
        ]
        public Color 表头行颜色
        {
            get
            {
                return tbodycolor;
            }
            set
            {
                tbodycolor = value;
                m_tbodycolor = ColorToHexString(tbodycolor);
            }
        }

        [
        Category("自定义表的基本属性"),
        DefaultValue(""),
        Bindable(true),
        Description("表格标题行CSS")
        ]
        public string HEADCSS
        {
            get
            {
                return this.m_HeadCSS;
            }
            set
            {
                this.m_HeadCSS = value;
            }
        }

        /// <summary>
        /// Alpha is dropped. Each channel becomes lower-case hex padded to two digits, e.g. R 9, G
        /// 0, B 255 gives "#0900ff", because Convert.ToString(byte, 16) does not pad.
        /// </summary>
        internal static string ColorToHexString(Color c)
        {
            string r = Convert.ToString(c.R, 16);
            if (r.Length < 2)
            {
                r = "0" + r;
            }
            string g = Convert.ToString(c.G, 16);
            if (g.Length < 2)
            {
                g = "0" + g;
            }
            string b = Convert.ToString(c.B, 16);
            if (b.Length < 2)
            {
                b = "0" + b;
            }
            string rgb = "#" + r + g + b;
            return rgb;
        }

        /// <summary>
        /// Width is always "100%". Each other attribute is skipped when null or empty, and align
        /// comes from m_tablealign, not from a parameter.
        /// </summary>
        public void WriteTableStyle(
            System.Web.UI.HtmlTextWriter output,
            string in_tablecss,
            string in_cellpadding,
            string in_cellspacing,
            string in_tablebgcolor)
        {
            output.WriteBeginTag("table");
            output.WriteAttribute("width", "100%");
            if (in_cellpadding != null && in_cellpadding != "")
                output.WriteAttribute("cellpadding", in_cellpadding);
            if (in_cellspacing != null && in_cellspacing != "")
                output.WriteAttribute("cellspacing", in_cellspacing);
            if (in_tablecss != null && in_tablecss != "")
                output.WriteAttribute("class", in_tablecss);
            if (m_tablealign != null && m_tablealign != "")
                output.WriteAttribute("align", m_tablealign);
            if (in_tablebgcolor != null && in_tablebgcolor != "")
                output.WriteAttribute("bgcolor", in_tablebgcolor);

            // A char plus a string gives the string ">\r\n", which closes the tag that
            // WriteBeginTag left open.
            output.Write('>' + "\r\n");

        }

        /// <summary>
        /// Same as the five-argument form, but without bgcolor.
        /// </summary>
        public void WriteTableStyle(
            System.Web.UI.HtmlTextWriter output,
            string in_tablecss,
            string in_cellpadding,
            string in_cellspacing
            )
        {
            output.WriteBeginTag("table");
            output.WriteAttribute("width", "100%");
            if (in_cellpadding != null && in_cellpadding != "")
                output.WriteAttribute("cellpadding", in_cellpadding);
            if (in_cellspacing != null && in_cellspacing != "")
                output.WriteAttribute("cellspacing", in_cellspacing);
            if (in_tablecss != null && in_tablecss != "")
                output.WriteAttribute("class", in_tablecss);
            if (m_tablealign != null && m_tablealign != "")
                output.WriteAttribute("align", m_tablealign);

            output.Write('>' + "\r\n");

        }

        /// <summary>
        /// Unlike WriteTableStyle, only null values are skipped here, so an empty string still
        /// produces the attribute.
        /// </summary>
        public void WriteTableStart(
            System.Web.UI.HtmlTextWriter output,
            string in_tablewidth,
            string in_cellpadding,
            string in_cellspacing)
        {
            output.WriteBeginTag("table");
            output.WriteAttribute("width", in_tablewidth);
            if (in_cellpadding != null)
                output.WriteAttribute("cellpadding", in_cellpadding);
            if (in_cellspacing != null)
                output.WriteAttribute("cellspacing", in_cellspacing);
            if (m_tablealign != null)
                output.WriteAttribute("align", m_tablealign);
            output.Write('>' + "\r\n");

        }

        public void WriteTableStart(
            System.Web.UI.HtmlTextWriter output,
            string in_tablewidth,
            string in_cellpadding,
            string in_cellspacing,
            string strAttribute)
        {
            output.WriteBeginTag("table");
            output.WriteAttribute("width", in_tablewidth);
            if (in_cellpadding != null)
                output.WriteAttribute("cellpadding", in_cellpadding);
            if (in_cellspacing != null)
                output.WriteAttribute("cellspacing", in_cellspacing);
            if (m_tablealign != null)
                output.WriteAttribute("align", m_tablealign);

            // The text goes in raw after a space, so it must already be valid attribute markup
            // such as "border=1".
            if (strAttribute != null && strAttribute != "")
                output.Write(" " + strAttribute);
            output.Write('>' + "\r\n");

        }

        public void WriteTableEnd(
            System.Web.UI.HtmlTextWriter output)
        {
            output.WriteEndTag("table");
            output.Write("\r\n");
        }

        /* tr */
        public void WriteTrStart(System.Web.UI.HtmlTextWriter output)
        {
            output.WriteBeginTag("tr");
            output.Write('>' + "\r\n");
        }

        /// <summary>
        /// Unlike the three-argument form, this one also writes the row height from m_trheight.
        /// </summary>
        public void WriteTrStart(System.Web.UI.HtmlTextWriter output, string strbgcolor)
        {
            output.WriteBeginTag("tr");
            if (strbgcolor != null)
                output.WriteAttribute("bgcolor", strbgcolor);
            if (m_trheight != null)
                output.WriteAttribute("height", m_trheight);
            output.Write('>' + "\r\n");
        }

        public void WriteTrStart(
            System.Web.UI.HtmlTextWriter output,
            string strbgcolor,
            string strAtrribute)
        {
            output.WriteBeginTag("tr");
            if (strbgcolor != null)
                output.WriteAttribute("bgcolor", strbgcolor);
            // The text goes in raw after a space, with no escaping.
            if (strAtrribute != null && strAtrribute != "")
                output.Write(" " + strAtrribute);
            output.Write('>' + "\r\n");
        }

        public void WriteTrEnd(
            System.Web.UI.HtmlTextWriter output)
        {
            output.WriteEndTag("tr");
            output.Write("\r\n");
        }


        public void WriteTdStart(
            System.Web.UI.HtmlTextWriter output,
            string strWidth)
        {
            output.WriteBeginTag("td");
            if (strWidth != null)
                output.WriteAttribute("width", strWidth);
            output.Write('>' + "\r\n");

        }
        public void WriteTdStart(
            System.Web.UI.HtmlTextWriter output)
        {
            output.WriteBeginTag("td");
            output.Write('>' + "\r\n");

        }
        public void WriteTdStart(
            System.Web.UI.HtmlTextWriter output,
            string strWidth,
            string strOtherAttribute)
        {
            output.WriteBeginTag("td");
            if (strWidth != null)
                output.WriteAttribute("width", strWidth);
            if (strOtherAttribute != null && strOtherAttribute != "")
                output.Write(" " + strOtherAttribute);
            output.Write('>' + "\r\n");
        }
        public void WriteTdEnd(
            System.Web.UI.HtmlTextWriter output)
        {
            output.WriteEndTag("td");
            output.Write("\r\n");
        }


        /// <summary>
        /// Nothing is written when IsWrite is false; otherwise the output is the same as the
        /// two-argument overload.
        /// </summary>
        public void WriteErr(
            System.Web.UI.HtmlTextWriter output,
            string strError,
            bool IsWrite)
        {
            if (IsWrite)
            {
                // A one-row, one-cell table with a 600-wide cell on "#f9f9f9", showing the text in
                // red. The table itself uses the control's css, padding, spacing and background
                // fields.
                WriteTableStyle(output, m_tablecss, m_cellpadding, m_cellspacing, m_tablebgcolor);
                WriteTrStart(output, "#f9f9f9");
                WriteTdStart(output, "600");
                output.Write("<span style='color:red'>");
                output.Write(strError);
                output.Write("</span>");
                WriteTdEnd(output);
                WriteTrEnd(output);
                WriteTableEnd(output);
            }
        }

        public void WriteErr(
            System.Web.UI.HtmlTextWriter output,
            string strError)
        {
            WriteTableStyle(output, m_tablecss, m_cellpadding, m_cellspacing, m_tablebgcolor);
            WriteTrStart(output, "#f9f9f9");
            WriteTdStart(output, "600");
            output.Write("<span style='color:red'>");
            output.Write(strError);
            output.Write("</span>");
            WriteTdEnd(output);
            WriteTrEnd(output);
            WriteTableEnd(output);
        }

        /// <summary>
        /// Opens the document up to and including BODY; WriteFooter must be called after the
        /// content to close BODY and HTML.
        /// </summary>
        public void WriteHeader(
            System.Web.UI.HtmlTextWriter output,
            string strHead)
        {
            output.Write("<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>\r\n");
            output.Write("<HTML><HEAD>\r\n");
            // strHead is written into the title as given, with a space on each side.
            output.Write("<TITLE> " + strHead + " </TITLE>\r\n");
            output.Write("</HEAD>\r\n");
            output.Write("<BODY>\r\n");
        }
        public void WriteHeader(
            System.Web.UI.HtmlTextWriter output,
            string strHead,
            string cssFile,
            string sleft,
            string stop)
        {
            output.Write("<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>\r\n");
            output.Write("<HTML><HEAD>\r\n");
            output.Write("<TITLE> " + strHead + " </TITLE>\r\n");
            output.Write("<LINK href='" + cssFile + "' type='text/css' rel='stylesheet'>\r\n");
            output.Write("</HEAD>\r\n");
            // sleft and stop become the body's leftmargin and topmargin values as given.
            output.Write("<BODY leftmargin='" + sleft + "' topmargin='" + stop + "'>\r\n");

        }
        public void WriteHeader(
            System.Web.UI.HtmlTextWriter output,
            string strHead,
            string cssFile,
            string sleft,
            string stop,
            bool IsClose)
        {
            output.Write("<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>\r\n");
            output.Write("<HTML><HEAD>\r\n");
            output.Write("<TITLE> " + strHead + " </TITLE>\r\n");
            output.Write("<LINK href='" + cssFile + "' type='text/css' rel='stylesheet'>\r\n");

            // With IsClose, the page navigates to "JavaScript:window.close()" two seconds after it
            // loads.
            if (IsClose)
                output.Write("<meta http-equiv=\"refresh\" content=\"2;URL=JavaScript:window.close()\">");

            output.Write("</HEAD>\r\n");
            output.Write("<BODY leftmargin='" + sleft + "' topmargin='" + stop + "'>\r\n");

        }

        public void WriteFooter(
            System.Web.UI.HtmlTextWriter output)
        {
            output.Write("</BODY>");
            output.Write("</HTML>");
        }


        /// <summary>
        /// 语言种类
        /// </summary>
        public LanguageType 语言种类
        {
            get
            {
                return m_Language;
            }
            set
            {
                m_Language = value;
                // 繁体 and 中文 share the same resource file; only 英文 picks the "_en" one.
                switch (value)
                {
                    case LanguageType.中文:
                        m_strResourceFileName = "TpiDownload.strings";
                        break;
                    case LanguageType.英文:
                        m_strResourceFileName = "TpiDownload.strings_en";
                        break;
                    case LanguageType.繁体:
                        m_strResourceFileName = "TpiDownload.strings";
                        break;
                    default:
                        m_strResourceFileName = "TpiDownload.strings";
                        break;
                }
            }
        }

        protected string GetEncode()
        {
            return TPI.Encode.GetEncode();
        }

        /// <summary>
        /// "gb" and any unrecognised code map to 中文. A null code throws, because ToLower is called
        /// on it.
        /// </summary>
        protected void InitLanguageType(string strEncode)
        {
            switch (strEncode.ToLower())
            {
                case "gb":
                    语言种类 = LanguageType.中文;
                    break;
                case "bg":
                    语言种类 = LanguageType.繁体;
                    break;
                case "en":
                    语言种类 = LanguageType.英文;
                    break;
                default:
                    语言种类 = LanguageType.中文;
                    break;
            }
        }

        /// <summary>
        /// For example, "en" sets m_strPicPath to "/en", ready to be placed in front of image
        /// paths.
        /// </summary>
        protected void InitPicPath()
        {
            switch (m_strEncode.ToLower())
            {
                case "gb":
                    m_strPicPath = "";
                    break;
                case "bg":
                    m_strPicPath = "/bg";
                    break;
                case "en":
                    m_strPicPath = "/en";
                    break;
                default:
                    m_strPicPath = "";
                    break;
            }
        }

        /// <summary>
        /// Returns null when the key is missing from application settings.
        /// </summary>
        private string GetConfigValue(string sKey)
        {
            string sValue = null;
            sValue = System.Configuration.ConfigurationSettings.AppSettings[sKey];
            return sValue;
        }

        protected void InitAppPath()
        {
            // With "/app/page.aspx", the second slash is at index 4, so m_AppPath becomes "/app/".
            // With "/page.aspx" there is no second slash, so the whole path is kept. Page must be
            // set, so call this only during the page lifecycle.
            m_AppPath = this.Page.Request.Path;
            int nPos = m_AppPath.IndexOf("/", 1);
            if (nPos > 1)
                m_AppPath = m_AppPath.Substring(0, nPos + 1);

            // Only the exact lower-case strings "true" or "yes" turn it on; anything else,
            // including a missing key, turns it off.
            if (GetConfigValue("IsGBEnCode") == "true" || GetConfigValue("IsGBEnCode") == "yes")
                m_IsGBEnCode = true;
            else
                m_IsGBEnCode = false;
        }

        /// <summary>
        /// The numbers matter only for the switch in the 语言种类 setter and for assignment by value.
        /// </summary>
        public enum LanguageType
        {
            英文 = 0,
            中文 = 1,
            繁体 = 2
        }

        /// <summary>
        /// The values double as indexes into m_sArrAlign, so their order must match that array.
        /// </summary>
        public enum TableAlign
        {
            左对齐 = 0,
            居中对齐 = 1,
            右对齐 = 2
        }


    }
}

namespace TPI.Web.UI.WebControls.DownLoad
{
    /// <summary>
    /// Plain value type; copies are independent, and nothing is set until the fields are assigned
    /// or Clear is called.
    /// </summary>
    public struct ResponseStatut
    {
        public string ConntentType;
        public string FileSize;

        public System.Net.HttpStatusCode StatusCode;
        public string StatusDescription;

        public string AbsoluteUri;

        public string ConntentBody;

        /// <summary>
        /// Resets the text fields to "" and sets StatusCode to GatewayTimeout (504), so a cleared
        /// value carries that code instead of the enum default of zero.
        /// </summary>
        public void Clear()
        {
            ConntentType = "";
            FileSize = "";
            StatusDescription = "";
            AbsoluteUri = "";
            ConntentBody = "";
            StatusCode = System.Net.HttpStatusCode.GatewayTimeout;
        }
    }
}
