// 替代实现：CNKIOTHERENCRYLib COM 组件（外部链接的文件名加密）。
// 格式为本项目自定：UTF-8 字节逐位异或，末尾加一字节校验和，再做 base64url。
using System;
using System.Text;

namespace CNKIOTHERENCRYLib
{
	public class OtherEncryClass
	{
		public string Encode(string strText)
		{
			byte[] arrText = Encoding.UTF8.GetBytes(strText == null ? "" : strText);
			byte[] arrCode = new byte[arrText.Length + 1];
			for(int i = 0; i < arrText.Length; i++)
			{
				arrCode[i] = (byte)(arrText[i] ^ Key(i));
				arrCode[arrText.Length] += arrText[i];
			}
			return Convert.ToBase64String(arrCode).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		//不是本组件生成的值解密为空串
		public string Decode(string strCode)
		{
			try
			{
				string strBase64 = (strCode == null ? "" : strCode).Replace('-', '+').Replace('_', '/');
				byte[] arrCode = Convert.FromBase64String(strBase64.PadRight(strBase64.Length + (4 - strBase64.Length % 4) % 4, '='));
				if(arrCode.Length == 0)
					return "";
				byte[] arrText = new byte[arrCode.Length - 1];
				byte bSum = 0;
				for(int i = 0; i < arrText.Length; i++)
				{
					arrText[i] = (byte)(arrCode[i] ^ Key(i));
					bSum += arrText[i];
				}
				return bSum == arrCode[arrText.Length] ? Encoding.UTF8.GetString(arrText) : "";
			}
			catch(FormatException)
			{
				return "";
			}
		}

		private static byte Key(int i)
		{
			return (byte)(0x5A + i * 7);
		}
	}
}
