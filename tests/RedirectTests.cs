/*
 * Drives the local and encrypted-link redirect pages over HTTP as a signed-in reader. Each test
 * follows the same order: an unsigned link shows the login form, signing in without rights
 * redirects to an error, and Pay through the test page grants rights. After that, the same link
 * redirects to a download URL or renders a chapter or page list. The tests also cover the error
 * paths: a missing query, an empty user name, an unknown file, and a table that does not exist.
 */
using System.Net;
using System.Text.RegularExpressions;
using CNKIOTHERENCRYLib;
using Xunit;

//TpiLocalRedirect 与 TPIOtherRedirect：读者的链接 → 登录 → 查记录 → 转向下载页（或章节、分页列表）
[Collection("site")]
public class RedirectTests
{
	/// <summary>
	/// One encoder shared by every test builds the encrypted filename, d= and f= values that
	/// OtherRedirect expects.
	/// </summary>
	static readonly OtherEncryClass Other = new OtherEncryClass();

	//每个表格行都关闭
	static void RowsClosed(string strHtml)
	{
		// Counts opening tags against "</tr>" so that a list page whose rows are not all closed
		// fails the test.
		Assert.Equal(Regex.Matches(strHtml, "<tr").Count, Regex.Matches(strHtml, "</tr>").Count);
	}

	static string Local(string strDiscFile, string strMore)
	{
		// The file name travels as a one-item string built by Links.Item; strMore appends extra
		// query parameters such as dflag.
		return "LocalRedirect.aspx?filename=" + Links.Item("FileName", strDiscFile) + "&tablename=cjfdtotal" + strMore;
	}

	[Fact]
	public void LocalLink_SignIn_Unpaid_ThenWithRight_RedirectsToDownloadPage()
	{
		Reader reader = new Reader();
		string strLink = Local("CJFD2005.JSJX200501001", "");
		string strFrame = reader.Text(strLink);
		Assert.Contains("name='username'", strFrame);
		Assert.Contains("name='password'", strFrame);
		Assert.Contains("onsubmit='return checkform();'>", strFrame);

		// Posting the credentials signs the session in, but the reader has no download right yet,
		// so the page redirects to the error page.
		Assert.EndsWith("RetError.aspx?ErrorStringUrl=NoRightDownloadUrl&ErrorString=NoRightDownload", Reader.Location(reader.Post(strLink, "username=reader&password=pw")));

		// Pay(true, 0) grants the right with a zero balance, and the same GET now redirects
		// straight to the download page.
		reader.Pay(true, 0);
		string strUrl = Reader.Location(reader.Get(strLink));
		Assert.StartsWith(Site.Root + "CNKIFullTextDown/PubDownLoad.aspx?fileinfo=", strUrl);
		// Each query parameter is itself an encoded item string, so urlGetItem decodes it: 12
		// pages, range 1-12 for the whole text, price 0.5.
		Assert.Equal("CJFD2005.JSJX200501001", Links.Code.urlGetItem(Links.Query(strUrl, "fileinfo"), "FileName"));
		Assert.Equal("12", Links.Code.urlGetItem(Links.Query(strUrl, "filepage"), "FilePage"));
		Assert.Equal("1-12", Links.Code.urlGetItem(Links.Query(strUrl, "filerange"), "Filerange"));
		Assert.Equal("0.5", Links.Code.urlGetItem(Links.Query(strUrl, "pinfo"), "PC"));
		foreach(string s in new string[] { "dflag=&", "&pid=cjfd&", "&dbcode=CJFD&", "&filesize=356&", "&UID=reader&", "&filetitle=", "&doi=10.3969", "&sid=", "&pykm=JSJX" })
			Assert.Contains(s, strUrl);
	}

	[Fact]
	public void LocalLink_Errors()
	{
		Reader reader = new Reader();
		// With no query at all, the page rejects the request with code -1100 before asking for a
		// login.
		Assert.EndsWith("RetError.aspx?ErrorString=-1100", Reader.Location(reader.Get("LocalRedirect.aspx")));
		Assert.Contains("用户名不能为空", reader.Post(Local("CJFD2005.JSJX200501001", ""), "username=&password=pw").Content.ReadAsStringAsync().Result);
		reader.SignIn(Local("CJFD2005.JSJX200501001", ""));
		// An unknown file name returns a script that shows an alert and closes the window instead
		// of redirecting.
		Assert.Equal("<script language='javascript'>\r\nalert(\"没有找到要下载的文献！\");\r\nwindow.close();\r\n</script>", reader.Text(Local("CJFD2005.NOSUCH0001", "")).Trim());
		//检索服务器上没有的表：查询失败也是找不到
		Assert.Contains("没有找到要下载的文献", reader.Text(Local("CJFD2005.JSJX200501001", "").Replace("cjfdtotal", "cjfd2099")));
	}

	[Fact]
	public void LocalLink_ChapterAndPageLists()
	{
		// SignIn returns the same Reader, so its session cookie carries into the Pay and list
		// requests.
		Reader reader = new Reader().SignIn(Local("CJFD2005.JSJX200501001", ""));
		reader.Pay(true, 0);
		string strChapters = reader.Text(Local("CJFD2005.JSJX200501001", "&dflag=catalog"));
		RowsClosed(strChapters);
		MatchCollection chapters = Regex.Matches(strChapters, "href='([^']*)'");
		Assert.Equal(3, chapters.Count);
		//最后一章的页码延伸到全文的页数
		string[] arrRanges = { "1-2", "3-7", "8-12" };
		for(int i = 0; i < 3; i++)
		{
			string strUrl = chapters[i].Groups[1].Value;
			Assert.StartsWith(Site.Root + "CNKIFullTextDown/PubDownLoad.aspx?fileinfo=", strUrl);
			Assert.Equal(arrRanges[i], Links.Code.urlGetItem(Links.Query(strUrl, "filerange"), "Filerange"));
			// The catalog parameter ends with an underscore followed by the chapter's page range,
			// for example "_3-7".
			Assert.EndsWith("_" + arrRanges[i], Links.Query(strUrl, "catalog"));
		}

		// The downpage list splits the 12 pages into blocks of five: 1-5, 6-10 and the rest,
		// 11-12.
		MatchCollection pages = Regex.Matches(reader.Text(Local("CJFD2005.JSJX200501001", "&dflag=downpage")), "href='[^']*&catalog=([^']*)'>");
		Assert.Equal("1-5 6-10 11-12", string.Join(" ", new string[] { pages[0].Groups[1].Value, pages[1].Groups[1].Value, pages[2].Groups[1].Value }));
		Assert.Equal(3, pages.Count);

		// File 002 has no extractable table of contents, so the catalog view returns only a plain
		// message.
		Assert.Equal("对不起,本篇文章无法抽取目录.请您使用在线阅读!", reader.Text(Local("CJFD2005.JSJX200501002", "&dflag=catalog")).Trim());
		//目录没有章节标记；30 页分成两行
		Assert.Equal(HttpStatusCode.OK, reader.Get(Local("CJFD2005.JSJX200501003", "&dflag=catalog")).StatusCode);
		RowsClosed(reader.Text(Local("CJFD2005.JSJX200501003", "&dflag=downpage")));
	}

	[Fact]
	public void OtherLink_ProductViews_CachedRecord_NonIndependent()
	{
		Reader reader = new Reader();
		string strLink = "OtherRedirect.aspx?filename=" + Other.Encode("CJFD2005.JSJX200501001") + "&product=CNKI";
		Assert.Contains("onsubmit='return checkform();'>", reader.Text(strLink));
		Assert.EndsWith("ErrorString=NoRightDownload", Reader.Location(reader.Post(strLink, "username=reader&password=pw")));
		reader.Pay(true, 0);
		// The dk key packs user, file, first and last page and dflag; the dflag is empty here, so
		// the key ends with "D_".
		Assert.Equal(Site.Root + "docdown/pubdownload.aspx?dk=U_reader_F_JSJX200501001_P_1_12_D_", Reader.Location(reader.Get(strLink)));
		//d= 与 f= 两段加密的形式
		Assert.Equal(Site.Root + "docdown/pubdownload.aspx?dk=U_reader_F_JSJX200501001_P_1_12_D_",
			Reader.Location(reader.Get("OtherRedirect.aspx?d=" + Other.Encode("CJFD2005") + "&f=" + Other.Encode("JSJX200501001") + "&product=CNKI")));
		//产品的第三个视图 cdmdtotal 中的学位论文
		Assert.StartsWith(Site.Root + "docdown/pubdownload.aspx?dk=U_reader_F_2005012345.nh_",
			Reader.Location(reader.Get("OtherRedirect.aspx?filename=" + Other.Encode("CDMD2005.2005012345.nh") + "&product=CNKI")));

		string strCatalog = reader.Text(strLink + "&dflag=catalog");
		RowsClosed(strCatalog);
		RowsClosed(reader.Text("OtherRedirect.aspx?filename=" + Other.Encode("CJFD2005.JSJX200501003") + "&product=CNKI&dflag=downpage"));
		// Inside the href attribute the ampersands are HTML-encoded, and the dk ends in
		// "D_catalog" for chapter links.
		Assert.Contains("href=\"" + Site.Root + "docdown/pubdownload.aspx?dk=U_reader_F_JSJX200501001_P_1_12_D_catalog&amp;filerange=", strCatalog);
		Assert.Contains("&amp;catalog=", strCatalog);
	}

	[Fact]
	public void OtherLink_Errors()
	{
		Reader reader = new Reader();
		Assert.EndsWith("RetError.aspx?ErrorString=-1100", Reader.Location(reader.Get("OtherRedirect.aspx")));
		// Signing in works through any OtherRedirect link, even one with an invalid file name.
		reader.SignIn("OtherRedirect.aspx?filename=x&product=CNKI");
		// Even after sign-in, a link without the product parameter still fails with -1100.
		Assert.EndsWith("RetError.aspx?ErrorString=-1100", Reader.Location(reader.Get("OtherRedirect.aspx?filename=" + Other.Encode("CJFD2005.JSJX200501001"))));
		//不是这种加密的链接：找不到文献
		Assert.Contains("没有找到要下载的文献", reader.Text("OtherRedirect.aspx?filename=JSJX200501001&product=CNKI"));
		// The table cjfd2099 does not exist on the search server, so the failed query is reported
		// as a missing document.
		Assert.Contains("没有找到要下载的文献", reader.Text("OtherRedirect.aspx?filename=" + Other.Encode("CJFD2005.JSJX200501001") + "&product=CNKI&tablename=cjfd2099"));
	}
}
