// 替代实现：CjnStrObject COM 组件（URL 参数项编码）。
// 格式为本项目自定：令牌 = base64url( "CJN:<创建时间秒>&键=值&键=值..." )，值经 URL 转义，
// 因此令牌本身可以不经转义直接放进 URL。
using System;
using System.Text;

namespace CjnStrObject
{
	public interface ISTR
	{
		string urlSetItem(string src, string key, string value);
		string urlGetItem(string src, string key);
		int urlTimeOut(string src);
	}

	public interface STR : ISTR
	{
	}

	public class STRClass : STR
	{
		private const string MARK = "CJN:";

		//设置参数项：src 不是本组件生成的值时，生成新值
		public string urlSetItem(string src, string key, string value)
		{
			string strItems = Decode(src);
			if(strItems == null)
				strItems = MARK + Now().ToString();
			string strItem = "&" + key + "=";
			int iStart = strItems.IndexOf(strItem);
			if(iStart >= 0)
			{
				int iEnd = strItems.IndexOf('&', iStart + 1);
				strItems = strItems.Remove(iStart, (iEnd < 0 ? strItems.Length : iEnd) - iStart);
			}
			strItems += strItem + Uri.EscapeDataString(value == null ? "" : value);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(strItems)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		//取得参数项，没有时返回 null
		public string urlGetItem(string src, string key)
		{
			string strItems = Decode(src);
			if(strItems == null)
				return null;
			foreach(string strItem in strItems.Split('&'))
			{
				if(strItem.StartsWith(key + "="))
					return Uri.UnescapeDataString(strItem.Substring(key.Length + 1));
			}
			return null;
		}

		//值生成至今的秒数
		public int urlTimeOut(string src)
		{
			string strItems = Decode(src);
			if(strItems == null)
				return 0;
			int iEnd = strItems.IndexOf('&');
			long lCreated = Convert.ToInt64(iEnd < 0 ? strItems.Substring(MARK.Length) : strItems.Substring(MARK.Length, iEnd - MARK.Length));
			return (int)(Now() - lCreated);
		}

		private static long Now()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		//解出参数串，不是本组件生成的值返回 null
		private static string Decode(string src)
		{
			if(src == null || src == "")
				return null;
			try
			{
				//同名参数出现多次时表单集合以逗号连接，以最后一个为准
				string strBase64 = src.Substring(src.LastIndexOf(',') + 1).Replace('-', '+').Replace('_', '/');
				strBase64 = strBase64.PadRight(strBase64.Length + (4 - strBase64.Length % 4) % 4, '=');
				string strItems = Encoding.UTF8.GetString(Convert.FromBase64String(strBase64));
				return strItems.StartsWith(MARK) ? strItems : null;
			}
			catch(FormatException)
			{
				return null;
			}
		}
	}
}
