/*
 * Calls DownOBJ's public methods straight from C#: page counts and prices, name cleanup, URL
 * building, the lookup of stored full-text files, the prohibit-rule check, settings, logging,
 * shared objects and connection checks. Each test opens a new web context before building a
 * DownOBJ and reads what the code wrote to the response through Web.Written.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using TPI.Web.UI.WebControls;
using TPI.Web.UI.WebControls.DownLoad;
using TPIManager;
using Xunit;

//DownOBJ 的公开方法，由 C# 调用
public class DownOBJTests
{
	static DownOBJ NewDownOBJ()
	{
		Web.NewContext("");
		return new DownOBJ(false);
	}

	[Fact]
	public void PageAndPriceRules()
	{
		DownOBJ o = NewDownOBJ();
		// Pages are counted inclusively (12 to 15 is 4), GetPageCount takes the difference (3),
		// and the price is pages × unit price × discount: 4 × 0.5 × 0.8 = 1.6.
		Assert.Equal(4, o.CountPageNum("12-15"));
		Assert.Equal(3, o.GetPageCount("12-15"));
		Assert.Equal(1.6, o.GetPrice(4, 0.5, 0.8));
		Assert.Equal("125", o.ProcessObjectSize("125K"));
		// Slashes and colons become underscores; ReMarkFN drops semicolons, spaces and colons, and
		// ClearMark drops the ### and $$$ marks.
		Assert.Equal("a_b_c.pdf", o.ClearFileName("a/b:c.pdf"));
		Assert.Equal("abc.caj", o.ReMarkFN("abc; .caj:"));
		Assert.Equal("标题", o.ClearMark("###标题$$$"));
	}

	[Fact]
	public void PageCountAndPrice_Branches()
	{
		DownOBJ o = NewDownOBJ();
		// A doubled dash still gives 4 and the extra +3 part adds one (5); a single page counts 1,
		// a reversed range 0 and letters 1, while GetPageCount gives -1 for a reversed range and
		// the number itself for a single one.
		Assert.Equal(4, o.CountPageNum("12--15"));
		Assert.Equal(5, o.CountPageNum("12-15+3"));
		Assert.Equal(1, o.CountPageNum("7"));
		Assert.Equal(0, o.CountPageNum("15-12"));
		Assert.Equal(1, o.CountPageNum("a-b"));
		Assert.Equal(-1, o.GetPageCount("15-12"));
		Assert.Equal(9, o.GetPageCount("9"));
		// Prices are rounded to two decimals: one page at a third is 0.33.
		Assert.Equal(0.33, o.GetPrice(1, 1.0 / 3, 1));
		Assert.Equal("0", o.ProcessObjectSize(""));
		// A 50-character name keeps its first and last 21 characters around _省略_; "download" is
		// replaced by a 36-character name.
		string strName = o.ClearFileName(new string('长', 50));
		Assert.Equal(new string('长', 21) + "_省略_" + new string('长', 21), strName);
		Assert.Equal(36, o.ClearFileName("download").Length);
	}

	[Fact]
	public void Urls()
	{
		DownOBJ o = NewDownOBJ();
		ServerInfo info = new ServerInfo { SERVER_NAME = "127.0.0.1", SERVER_PORT = "8088", SCRIPT_NAME = "/docdown/pubdownload.aspx" };
		// A relative page goes in the folder of SCRIPT_NAME on the request's host and port; a
		// given host:port replaces them, an absolute URL is kept and port 80 is left out.
		Assert.Equal("http://127.0.0.1:8088/docdown/LocalDownload.asp", o.ProcessHttpUrl(null, "LocalDownload.asp", info));
		Assert.Equal("http://127.0.0.1:9000/PribezaFullTextDown/LocalDownload.asp", o.ProcessHttpUrl("127.0.0.1:9000", "/PribezaFullTextDown/LocalDownload.asp", info));
		Assert.Equal("http://127.0.0.1:8088/a.asp", o.ProcessHttpUrl("", "http://127.0.0.1:8088/a.asp", info));
		info.SERVER_PORT = "80";
		Assert.Equal("http://127.0.0.1/x.asp", o.ProcessHttpUrl(null, "/x.asp", info));
		Assert.Equal("http://127.0.0.1:8088/DetractRequestUrl.aspx", o.ProcessHttpUrl(null, "DetractRequestUrl.aspx", "127.0.0.1:8088"));

		// AddParam lower-cases the key, URL-encodes the value when asked (/ becomes %2f), turns
		// null into empty and leaves a key already present untouched.
		Assert.Equal("a.aspx?doi=10.1%2f2", o.AddParam("DOI", "10.1/2", true, "a.aspx"));
		Assert.Equal("a.aspx?x=1&sid=", o.AddParam("sid", null, false, "a.aspx?x=1"));
		Assert.Equal("a.aspx?sid=1", o.AddParam("sid", "2", false, "a.aspx?sid=1"));
		// CheckErrCode lower-cases the page and adds pid for codes 5035 and 5054, not for code 1.
		Assert.Equal("reterror.aspx?pid=cjfd", o.CheckErrCode("RetError.aspx", "5035", "cjfd"));
		Assert.Equal("e.aspx?a=1&pid=cjfd", o.CheckErrCode("e.aspx?a=1", "5054", "cjfd"));
		Assert.Equal("e.aspx", o.CheckErrCode("E.aspx", "1", "cjfd"));

		RecFileInfo rec = new RecFileInfo { s_UID = "reader", s_FileName = "JSJX200501001", s_FilePageRange = "1-12", s_DownFlag = "catalog" };
		Assert.Equal("U_reader_F_JSJX200501001_P_1_12_D_catalog", o.InitDownCacheKey(rec));
		Assert.Contains("windowOpener(\"http://127.0.0.1/a.asp?x=1\\u0026y=\\u0027\");", o.ClientOpenWindow("http://127.0.0.1/a.asp?x=1&y='"));
		Assert.Null(o.ClientOpenWindow(""));
	}

	[Fact]
	public void StoredFiles_ByNameLength()
	{
		DownOBJ o = NewDownOBJ();
		string strDir = Path.Combine(Path.GetTempPath(), "fulltext-" + Guid.NewGuid().ToString("N"));
		//文件名长度 → 子目录\文件
		string[,] arrCases = {
			{ "JSJX200501", @"JSJX200\JSJX200501.CAJ" },
			{ "JSJX200.0125", @"JSJX200\JSJX200012.KDH" },
			{ "JSJX200.125", @"JSJX199200\JSJX199200.NH" },
			{ "JSJX200501001", @"JSJX200501\JSJX200501001" },
			{ "JSJX2005010012345", @"JSJX2005010\JSJX2005010012345.CAJ" },
			{ "JSJX200501001234", @"JSJX200501001\JSJX200501001234.NH" },
		};
		for(int i = 0; i < arrCases.GetLength(0); i++)
		{
			// Files are made with forward slashes so the test runs on any OS, but the found path
			// is expected joined with backslashes.
			string strFile = Path.Combine(strDir, arrCases[i, 1].Replace('\\', '/'));
			Directory.CreateDirectory(Path.GetDirectoryName(strFile));
			File.WriteAllText(strFile, "CAJ");
			bool IsFinded;
			Assert.Equal(strDir + "\\" + arrCases[i, 1], o.FindExitsFilePath(arrCases[i, 0], strDir, out IsFinded));
			Assert.True(IsFinded);
		}
		bool IsFound;
		Assert.Null(o.FindExitsFilePath("JSJX20050100123", strDir, out IsFound));
		Assert.Null(o.FindExitsFilePath("JSJX200509", strDir, out IsFound));
		Assert.False(IsFound);

		File.WriteAllText(Path.Combine(strDir, "2005012345.nh"), "NH");
		File.WriteAllText(Path.Combine(strDir, "2005099999.KDH"), "KDH");
		// IsExitFile finds the bare name with any extension, in its case on disk, and ignores an
		// extension in the name: 2005099999.nh finds the .KDH file.
		Assert.Equal(strDir + "\\2005012345.nh", o.IsExitFile(strDir, "2005012345", out IsFound));
		Assert.Equal(strDir + "\\2005099999.KDH", o.IsExitFile(strDir, "2005099999.nh", out IsFound));
		Assert.Null(o.IsExitFile(strDir, "2005000000", out IsFound));
		Directory.Delete(strDir, true);
		//没有光盘号：找不到
		Assert.Null(new TpiDownload().GetExistFileName("", "JSJX200501001", null, "pdfdown"));
	}

	[Fact]
	public void SearchProhibit_JournalRule()
	{
		DownOBJ o = NewDownOBJ();
		int iToDo;
		Assert.False(o.SearchProhibit("QJKM", "PRIBEZA_PROHIBIT", o.BuildConnect(true), out iToDo));
		Assert.Equal(1, iToDo);
	}

	[Fact]
	public void SearchProhibit_FlagsDateAndConditions()
	{
		DownOBJ o = NewDownOBJ();
		CTpiGlobals ConnItem = o.BuildConnect(true);
		// Each row holds the journal code, whether download is allowed and the action code handed
		// back; unknown and empty codes pass with 0.
		object[,] arrCases = {
			{ "GWKM", false, 2 }, { "YJKM", false, 3 }, { "LAKM", false, 4 }, { "GQKM", true, 4 },
			{ "DTKM", false, 1 }, { "SQKM", false, 4 }, { "WXKM", true, 0 }, { "NOSUCH", true, 0 }, { "", true, 0 },
		};
		for(int i = 0; i < arrCases.GetLength(0); i++)
		{
			int iToDo;
			Assert.Equal((bool)arrCases[i, 1], o.SearchProhibit((string)arrCases[i, 0], "PRIBEZA_PROHIBIT", ConnItem, out iToDo));
			Assert.Equal((int)arrCases[i, 2], iToDo);
		}
		int iNone;
		//规则表读不出时不放行
		Assert.False(o.SearchProhibit("QJKM", "NO_SUCH_TABLE", ConnItem, out iNone));
		Assert.False(o.SearchProhibit("QJKM", "", ConnItem, out iNone));
		Assert.Contains("没有设置禁止上网文件", Web.Written());
	}

	[Fact]
	public void Settings_AndLog()
	{
		DownOBJ o = NewDownOBJ();
		Assert.Equal("127.0.0.1", o.GetFtsServerIP());
		Assert.Equal(5678, o.GetFtsServerPort());
		Assert.Equal("DBOWN", o.GetFtsServerUserName());
		Assert.Equal("", o.GetFtsServerPsw());
		Assert.Equal("client", o.GetFileMode());
		Assert.Equal("127.0.0.1:8088", o.GetRemoteDownIP());
		Assert.Contains(o.GetLANDownLoadIP(), new string[] { "127.0.0.1:8081", "127.0.0.1:8082" });
		Assert.Equal("127.0.0.1:8083", o.GetRMCAJDownLoadIP());
		Assert.False(o.GetIsRedirectUrl());
		Assert.False(o.GetIsCheckGetFileUrl());
		Assert.Equal("lan", o.GetNetType());
		Assert.Equal("http://127.0.0.1:8088/pay.aspx", o.GetChongZhiURL());
		Assert.Equal("", o.GetRegisterURL());

		// WriteLog appends the message after a space; a path in a missing folder makes it return
		// false and leaves IsWriteLogPass false.
		o.LogFileName = Path.GetTempFileName();
		Assert.True(o.WriteLog("下载记录"));
		Assert.EndsWith(" 下载记录", File.ReadAllText(o.LogFileName).Trim());
		File.Delete(o.LogFileName);
		o.LogFileName = "/nonexistent/dir/log.txt";
		Assert.False(o.WriteLog("x"));
		Assert.False(o.IsWriteLogPass);
	}

	[Fact]
	public void SharedObjects_InApplicationState()
	{
		NewDownOBJ();
		// Instances built with true and with false hand back the very same shared objects.
		DownOBJ o = new DownOBJ(true);
		Assert.Same(o.EnCodeMode, new DownOBJ(false).EnCodeMode);
		Assert.Same(o.CodeUtility, new DownOBJ(false).CodeUtility);
	}

	[Fact]
	public void Connection()
	{
		DownOBJ o = NewDownOBJ();
		CTpiGlobals ConnItem = o.BuildConnect(true);
		Assert.True(ConnItem.IsConnected());
		System.Web.HttpContext.Current.Session["TPIGlobals"] = ConnItem;
		Assert.Same(ConnItem, o.BuildConnect(false));

		//未连接时重新连接
		Assert.True(o.CheckConnItem(new CTpiGlobals(), true));
		//访客：第一种形式拒绝；第二种形式只检查在线时按访客重新登录
		Assert.True(o.CheckConnItem(ConnItem, true, false));
		Assert.False(o.CheckConnItem(ConnItem, true));
		Assert.Contains("您尚未登录或下载信息已失效", Web.Written());
		bool IsPreFlag = false;
		ConnItem.TPILoginObj.UserLogin("reader", "pw", ref IsPreFlag);
		Assert.True(o.CheckConnItem(ConnItem, true));

		NewDownOBJ();
		Assert.False(o.CheckConnItem(null, false));
		Assert.Contains("连接已超时", Web.Written());
	}
}
