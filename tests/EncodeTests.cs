/*
 * Checks how Encode picks the page language (from the request, from the session, or the configured
 * default) and how picture paths and resource strings follow it. It then writes a sample page
 * through TpiDownOutTable's HTML writers and checks its colour, language and path properties.
 * Table subclasses the control only to read its protected resource name, picture path and
 * application path.
 */
using System.Drawing;
using System.IO;
using System.Resources;
using System.Web;
using System.Web.UI;
using TPI;
using TPI.Web.UI.WebControls;
using Xunit;

//TPI.Encode 与 TpiDownOutTable 的公开方法（App.config 的 encoding 为 en）
public class EncodeTests
{
	class Table : TpiDownOutTable
	{
		public string ResourceFileName { get { return m_strResourceFileName; } }

		public string PicPath(string strEncode)
		{
			m_strEncode = strEncode;
			InitPicPath();
			return m_strPicPath;
		}

		public string AppPath()
		{
			InitAppPath();
			return m_AppPath;
		}
	}

	[Fact]
	public void Encode_SourcesLanguagePathAndStrings()
	{
		Web.NewContext("encoding=GB");
		Assert.Equal("gb", Encode.GetEncode());
		// An encoding given to the new context is kept in the session as given and returned
		// lower-cased; gb leaves picture paths unchanged.
		Assert.Equal("GB", HttpContext.Current.Session["encoding"]);
		Assert.Equal("a.gif", Encode.GetLanguagePath("a.gif"));
		Assert.Equal("用户名", Encode.GetString("TpiDownload", "strings", "DownUser"));

		Web.NewContext("");
		HttpContext.Current.Session["encoding"] = "Test";
		Assert.Equal("test", Encode.GetEncode());

		Web.NewContext("");
		Assert.Equal("en", Encode.GetEncode());
		// For en the language folder is inserted just before the file name.
		Assert.Equal("images/down/en/a.gif", Encode.GetLanguagePath("images/down/a.gif"));
		Assert.Equal("en/a.gif", Encode.GetLanguagePath("a.gif"));
		Assert.Equal("全文", Encode.GetLanguageValue("全文"));
		Assert.Equal("User name", Encode.GetString("TpiDownload", "strings", "DownUser"));
		//单参数的形式读它自己的 TPIDetail.strings（本程序集没有），不沿用上面的资源
		Assert.Throws<MissingManifestResourceException>(() => Encode.GetString("DownUser"));
		Assert.Equal("User name", Encode.GetString("TpiDownload", "strings", "DownUser"));
	}

	[Fact]
	public void OutTable_WritersLanguageAndPaths()
	{
		Table t = new Table();
		StringWriter sw = new StringWriter();
		HtmlTextWriter w = new HtmlTextWriter(sw);
		t.WriteHeader(w, "标题", "a.css", "0", "0", true);
		t.WriteTableStart(w, "96%", "0", "1", "id='t'");
		t.WriteTrStart(w, "#ffffff");
		t.WriteTdStart(w, "100", "nowrap");
		t.WriteTdEnd(w);
		t.WriteTrEnd(w);
		t.WriteTableEnd(w);
		t.WriteErr(w, "出错了");
		// Passing false suppresses the error row entirely.
		t.WriteErr(w, "不写出", false);
		t.WriteFooter(w);
		string strHtml = sw.ToString();
		Assert.Contains("<TITLE> 标题 </TITLE>\r\n<LINK href='a.css' type='text/css' rel='stylesheet'>\r\n<meta http-equiv=\"refresh\"", strHtml);
		Assert.Contains("<table width=\"96%\" cellpadding=\"0\" cellspacing=\"1\" align=\"center\" id='t'>\r\n<tr bgcolor=\"#ffffff\" height=\"22\">\r\n<td width=\"100\" nowrap>\r\n</td>\r\n</tr>\r\n</table>", strHtml);
		Assert.Contains("<td width=\"600\">\r\n<span style='color:red'>出错了</span></td>", strHtml);
		Assert.DoesNotContain("不写出", strHtml);
		Assert.EndsWith("</BODY></HTML>", strHtml);
		// The default log file name carries no forward slash.
		Assert.DoesNotContain("/", t.下载日志文件名);

		t.奇数行颜色 = Color.FromArgb(10, 200, 5);
		// Colours are stored as lower-case #rrggbb hex: 10, 200, 5 gives #0ac805.
		Assert.Equal("#0ac805", t.m_oddnumbercolor);
		t.语言种类 = TpiDownOutTable.LanguageType.英文;
		// English picks the _en resource file; traditional Chinese uses the default one.
		Assert.Equal("TpiDownload.strings_en", t.ResourceFileName);
		t.语言种类 = TpiDownOutTable.LanguageType.繁体;
		Assert.Equal("TpiDownload.strings", t.ResourceFileName);
		// The encoding is lower-cased into the folder name, and gb gives no folder.
		Assert.Equal("/en", t.PicPath("EN"));
		Assert.Equal("", t.PicPath("gb"));
	}
}
