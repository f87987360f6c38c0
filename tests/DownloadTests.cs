/*
 * Drives the sample site over HTTP as a reader: a download link shows a price page, and confirming
 * it charges the account and redirects to the full-text file. Refusals, the error table when no
 * server has the file, the page chosen for each download flag and the path through
 * OtherRedirect.aspx are also checked.
 */
using System.Net.Http;
using Xunit;

//TpiDownload：计价、检查、探测全文服务器、把浏览器转向全文文件
[Collection("site")]
public class DownloadTests
{
	[Fact]
	public void Independent_PricePage_Confirm_ChargesAndRedirectsToFile()
	{
		Reader reader = new Reader();
		// A balance of 10 pays for 12 pages at 0.5, which is 6, leaving 4 after the confirm post.
		reader.Pay(true, 10);
		string strLink = Links.Download("CJFD2005.JSJX200501001", "", 0.5, "JSJX");
		string strPage = reader.Text(strLink);
		Assert.Contains("12 页 * 0.5 元(RMB)   = 6 元(RMB)", strPage);
		Assert.Contains("name='pagedown'", strPage);

		string strFile = Reader.Location(reader.Post(strLink, "pagedown=ok&uid=reader"));
		Assert.StartsWith(Site.Root + "PribezaFullTextDown/LocalDownload.asp?display=chinese&encode=gb&filename=", strFile);
		HttpResponseMessage file = reader.Get(strFile);
		Assert.Equal("application/caj", file.Content.Headers.ContentType.MediaType);
		Assert.StartsWith("CAJ", file.Content.ReadAsStringAsync().Result);
		Assert.Equal(4, reader.Balance());
	}

	[Fact]
	public void Independent_ShortBalance_NoButton()
	{
		// A new reader has no balance, so the page warns and shows no confirm button.
		string strPage = new Reader().Text(Links.Download("CJFD2005.JSJX200501001", "", 0.5, "JSJX"));
		Assert.Contains("您的帐户余额不足", strPage);
		Assert.DoesNotContain("name='pagedown'", strPage);
	}

	[Fact]
	public void Independent_Refusals()
	{
		Reader reader = new Reader();
		string strKeepSecret = "alert(\"本文不能下载（保密文献或下载链接已过期）！\");";
		//超过 12 小时的链接
		Assert.Contains(strKeepSecret, reader.Text(Links.Download("CJFD2005.JSJX200501001", "", 0, "JSJX", 43200)));
		// 43000 seconds is under the 12 hours (43200 seconds) allowed, so this link is not
		// refused.
		Assert.DoesNotContain(strKeepSecret, reader.Text(Links.Download("CJFD2005.JSJX200501001", "", 0, "JSJX", 43000)));
		//全禁的期刊
		Assert.Contains(strKeepSecret, reader.Text(Links.Download("CJFD2005.MMXB200502003", "", 0, "MMXB")));
		//只有邮件标志：转向发送邮件的请求
		Assert.StartsWith(Site.Root + "PrepareEmail.asp?display=chinese", Reader.Location(reader.Get(Links.Download("CJFD2005.YJXB200503004", "", 0, "YJXB"))));
	}

	[Fact]
	public void Independent_NoServerHasFile_ErrorTableWithReason()
	{
		string strPage = new Reader().Text(Links.Download("CJFD2005.JSJX200501002", "", 0, "JSJX"));
		Assert.Contains("<span style='color:red'>[篇名]: t", strPage);
		// Each server tried is listed with host, port, page and the reason taken from its answer,
		// here the handler's not-found text.
		Assert.Contains("@127.0.0.1|8088|/cjfdsearch/downloadnew.asp|OK|没有找到全文文件 CJFD2005.JSJX200501002|OK", strPage);
	}

	[Theory]
	[InlineData("pdfdown", "LocalPDFDownLoad.asp")]
	[InlineData("readonline", "LocalReadOnline.asp")]
	[InlineData("nhdown", "LocalCdmdDownload.asp")]
	[InlineData("catalog", "LocalCatalogDFP.asp")]
	[InlineData("downpage", "LocalCatalogDFP.asp")]
	[InlineData("cpfddown", "LocalCpfdDownLoad.asp")]
	[InlineData("cyfddown", "LocalCatalogDFP.asp")]
	[InlineData("ccnddown", "LocalDownload.asp")]
	[InlineData("", "LocalDownload.asp")]
	public void Independent_EachDownloadFlag_GoesToItsLocalPage(string strDFlag, string strPage)
	{
		// catalog, downpage and cyfddown share one local page, and ccnddown goes where an empty
		// flag goes.
		Assert.StartsWith(Site.Root + "PribezaFullTextDown/" + strPage + "?", Reader.Location(new Reader().Get(Links.Download("CJFD2005.JSJX200501001", strDFlag, 0, ""))));
	}

	[Fact]
	public void NonIndependent_CachedRecord_SignedIn_GuestAndMissingKeyRefused()
	{
		Reader reader = new Reader();
		string strLink = "OtherRedirect.aspx?filename=" + new CNKIOTHERENCRYLib.OtherEncryClass().Encode("CJFD2005.JSJX200501001") + "&product=CNKI";
		reader.SignIn(strLink).Pay(true, 10);
		// The redirect's target, taken relative to the site root, serves both the price page and
		// the confirm post.
		string strDk = Reader.Location(reader.Get(strLink)).Substring(Site.Root.Length);
		Assert.Contains("= 6 元(RMB)", reader.Text(strDk));
		Assert.StartsWith(Site.Root + "docdown/LocalDownload.asp?", Reader.Location(reader.Post(strDk, "pagedown=ok")));

		string strNoRight = "alert(\"您尚未登录或下载信息已失效，请重新登录后下载！\");";
		// Both a reader who never signed in and a dk naming no cached record get the not-signed-in
		// alert.
		Assert.Contains(strNoRight, new Reader().Text(strDk));
		Assert.Contains(strNoRight, reader.Text("docdown/pubdownload.aspx?dk=U_nobody"));
	}
}
