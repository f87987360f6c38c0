/*
 * Calls DownOBJ directly inside a fresh HttpContext to probe the sample site's full-text download
 * script: an existing file, a missing file and a loopback port with no server. It then checks the
 * check-interface call and the file-head and error-text helpers. One ResponseStatut is reused, so
 * each CheckUrl overwrites the fields that the following asserts read.
 */
using System.Net;
using TPI.Web.UI.WebControls.DownLoad;
using Xunit;

//DownOBJ 对全文下载程序（示例站点上的替代实现）的探测
[Collection("site")]
public class ProbeTests
{
	static string FullText(string strDiscFile)
	{
		return Site.Root + "PribezaFullTextDown/LocalDownload.asp?filename=" + Links.Item("FileName", strDiscFile);
	}

	[Fact]
	public void Probes_FileHtmlAndNoServer()
	{
		Web.NewContext("");
		DownOBJ o = new DownOBJ(false);
		ResponseStatut r = new ResponseStatut();
		// Code 1 means the URL answered with a file, and the same call fills ConntentType and
		// FileSize for the next asserts.
		Assert.Equal(1, o.CheckUrl(FullText("CJFD2005.JSJX200501001"), ref r));
		Assert.Equal("application/caj", r.ConntentType);
		Assert.Equal(r.FileSize, o.GetFileSizeByUrl(FullText("CJFD2005.JSJX200501001")));
		Assert.NotEqual("10", r.FileSize);
		bool IsFile;
		o.GetRemoteFile(FullText("CJFD2005.JSJX200501001"), out IsFile).Close();
		Assert.True(IsFile);

		Assert.Equal(-1, o.CheckUrl(FullText("CJFD2005.JSJX200501002"), ref r));
		Assert.Equal("没有找到全文文件 CJFD2005.JSJX200501002", o.RegexDownError(r.ConntentBody));
		Assert.Null(o.GetRemoteFile(FullText("CJFD2005.JSJX200501002"), out IsFile));
		Assert.False(IsFile);

		// Nothing listens on loopback port 1, so the request cannot connect: CheckUrl returns code
		// 3 but still records the requested URI.
		Assert.Equal(3, o.CheckUrl("http://127.0.0.1:1/LocalDownload.asp", ref r));
		Assert.Equal("http://127.0.0.1:1/LocalDownload.asp", r.AbsoluteUri);
		Assert.Null(o.GetFileSizeByUrl("http://127.0.0.1:1/LocalDownload.asp"));

		//检测接口：第一行为 1 才算通过（测试页写出余额）
		Assert.Equal(1, o.CheckUrlFunction(Site.Root + "TestPaid.aspx?right=false&balance=1"));
		Assert.Equal(-1, o.CheckUrlFunction(Site.Root + "TestPaid.aspx?right=false&balance=2"));
		Assert.Equal(3, o.CheckUrlFunction("http://127.0.0.1:1/checkfile.asp"));

		Assert.True(o.CheckHead(" %PDF-1.4"));
		Assert.True(o.CheckHead("CAJ"));
		Assert.False(o.CheckHead("<html>"));
		Assert.Equal("未知", o.RegexDownError(""));
		Assert.Equal("没有 b 标记", o.RegexDownError("没有 b 标记"));
	}
}
