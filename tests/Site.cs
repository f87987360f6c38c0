/*
 * Provides the shared fixture and helpers for the HTTP and in-process tests. Site starts the
 * sample site once for every test in the "site" collection and stops it afterwards; the assembly
 * attribute turns off parallel runs. Reader is a cookie-keeping HTTP client that does not follow
 * redirects. Links builds and parses the encoded link items. Web builds a fake HttpContext so that
 * DownOBJ can run inside the test process.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using CjnStrObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//示例站点：用 start.sh 启动，按 PID 停止；测试页 TestPaid.aspx 只在测试期间放进站点
public class Site : IDisposable
{
	public const string Root = "http://127.0.0.1:8088/";
	/// <summary>
	/// Four levels up from the build output directory, next to the test project.
	/// </summary>
	static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));

	public Site()
	{
		// The copy overwrites any TestPaid.aspx left from an earlier run; Dispose deletes it
		// again.
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/TestPaid.aspx"), Path.Combine(Example, "TestPaid.aspx"), true);
		Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Example, "start.sh")) { UseShellExecute = false });
		// start.sh must return only after the servers are up, and a nonzero exit code fails the
		// fixture before any test runs.
		p.WaitForExit();
		Assert.Equal(0, p.ExitCode);
	}

	public void Dispose()
	{
		// Stops each server by the PID that start.sh wrote under .run.
		foreach(string strPid in new string[] { "fastcgi.pid", "nginx.pid" })
			Process.Start("kill", File.ReadAllText(Path.Combine(Example, ".run", strPid)).Trim()).WaitForExit();
		File.Delete(Path.Combine(Example, "TestPaid.aspx"));
	}
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site>
{
}

//一个读者的浏览器：带会话 Cookie，不跟随转向
public class Reader
{
	/// <summary>
	/// Redirects are not followed, so the tests can read the Location header. The cookie container
	/// keeps one session per Reader.
	/// </summary>
	HttpClient m_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

	public HttpResponseMessage Get(string strUrl)
	{
		// Absolute URLs pass through unchanged; relative ones are resolved against Root. Post
		// always prefixes Root.
		return m_Client.GetAsync(strUrl.StartsWith("http") ? strUrl : Site.Root + strUrl).Result;
	}

	public HttpResponseMessage Post(string strUrl, string strForm)
	{
		return m_Client.PostAsync(Site.Root + strUrl, new StringContent(strForm, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
	}

	public string Text(string strUrl)
	{
		return Get(strUrl).Content.ReadAsStringAsync().Result;
	}

	public static string Location(HttpResponseMessage r)
	{
		// Fails the test unless the response is a 302, then joins the Location header values.
		Assert.Equal(HttpStatusCode.Found, r.StatusCode);
		return string.Join("", r.Headers.GetValues("Location"));
	}

	public Reader SignIn(string strUrl)
	{
		Post(strUrl, "username=reader&password=pw");
		return this;
	}

	//测试自己的调用：给本会话下载权限与余额，返回余额
	public double Pay(bool IsRight, double Balance)
	{
		// The test page writes the session's balance as its whole body, so the body is parsed as a
		// number.
		return double.Parse(Text("TestPaid.aspx?right=" + IsRight.ToString().ToLower() + "&balance=" + Balance));
	}

	public double Balance()
	{
		return double.Parse(Text("TestPaid.aspx"));
	}
}

public static class Links
{
	public static readonly STRClass Code = new STRClass();

	public static string Item(string strKey, string strValue)
	{
		// Starts from an empty string, so the result holds exactly one item.
		return Code.urlSetItem("", strKey, strValue);
	}

	//读者的下载页链接（TpiDownload 独立模式），iAge 秒之前生成
	public static string Download(string strDiscFile, string strDFlag, double Price, string strPykm, int iAge = 0)
	{
		// pinfo holds PC followed by DC, UR and UT. With an age of 0 the FileName item is a fresh
		// one; otherwise it comes from OldFileName.
		string strInfo = Item("PC", Price.ToString());
		foreach(string s in new string[] { "DC=1", "UR=True", "UT=1" })
			strInfo = Code.urlSetItem(strInfo, s.Split('=')[0], s.Split('=')[1]);
		return "CNKIFullTextDown/PubDownLoad.aspx?fileinfo=" + (iAge == 0 ? Item("FileName", strDiscFile) : OldFileName(strDiscFile, iAge)) + "&dflag=" + strDFlag
			+ "&filepage=" + Item("FilePage", "12") + "&pinfo=" + strInfo + "&UID=reader&pid=cjfd&dbcode=CJFD&filetitle=t&pykm=" + strPykm;
	}

	//创建于 iAgo 秒之前的 FileName 项（与 CjnStrObject 替代实现同一格式）
	public static string OldFileName(string strDiscFile, int iAgo)
	{
		// The timestamp is Unix seconds minus iAgo; for example, at 1000000060 with iAgo 60 the
		// text starts "CJN:1000000000&FileName=".
		string strItems = "CJN:" + ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - iAgo) + "&FileName=" + strDiscFile;
		// URL-safe Base64: the padding is trimmed, and '+' and '/' become '-' and '_'.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(strItems)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	public static string Query(string strUrl, string strKey)
	{
		// Returns null when the key is absent; the URL must be absolute.
		return HttpUtility.ParseQueryString(new Uri(strUrl).Query)[strKey];
	}
}

//C# 调用者的 HttpContext：请求、会话，输出写进 Output
public static class Web
{
	public static StringWriter Output;

	//System.Web 把配置系统换成网站的配置系统，而测试进程里没有网站宿主：换回读 App.config 的配置系统
	static Web()
	{
		object client = Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);
		RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
		// HttpRuntime's static constructor runs first, so its change to the configuration system
		// is already done when this call switches back.
		typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { client });
	}

	public static HttpContext NewContext(string strQuery)
	{
		Output = new StringWriter();
		// The response writes into Output, which is replaced on every call, so Written shows only
		// output since the last NewContext.
		HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/app/page.aspx", strQuery), new HttpResponse(Output));
		// Adds a new in-process session with id "s" and a timeout of 20, then makes the context
		// current so code that reads HttpContext.Current sees it.
		SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
			new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
		HttpContext.Current = context;
		return context;
	}

	public static string Written()
	{
		// Flushes first so that output still buffered in the response reaches the writer.
		HttpContext.Current.Response.Flush();
		return Output.ToString();
	}
}
