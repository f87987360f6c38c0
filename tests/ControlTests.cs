/*
 * Checks that the download controls' initialisers, called by reflection as non-public instance
 * methods, fill in defaults without overwriting what the page set: a set PDF entry and a non-empty
 * secrecy list survive, while an empty list is refilled.
 */
using System.Reflection;
using TPI.Web.UI.WebControls;
using Xunit;

//控件的默认值不覆盖页面设置的属性
public class ControlTests
{
	static void Invoke(object c, string strMethod)
	{
		c.GetType().GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
	}

	[Fact]
	public void Download_DefaultsKeepPageSettings()
	{
		TpiDownload c = new TpiDownload();
		Assert.Equal("PRIBEZA_PROHIBIT", c.禁止上网文件);
		Assert.Equal("checkfile.asp", c.检测接口文件);
		c.本地PDF文件下载入口 = "/fulltext/pdf.asp";
		Invoke(c, "InitLocalUrl");
		Assert.Equal("/fulltext/pdf.asp", c.本地PDF文件下载入口);
		Assert.Equal("/PribezaFullTextDown/LocalDownload.asp", c.本地CAJ文件下载入口);
	}

	[Fact]
	public void LocalRedirect_KeepsPageSecrecyList()
	{
		TpiLocalRedirect c = new TpiLocalRedirect();
		c.博硕数据库时浏览限制 = "绝密";
		Invoke(c, "InitSecrecy");
		Assert.Equal("绝密", c.博硕数据库时浏览限制);
		c.博硕数据库时浏览限制 = "";
		Invoke(c, "InitSecrecy");
		Assert.StartsWith("一级,内部交流", c.博硕数据库时浏览限制);
	}
}
