// 替代实现：平台的全局连接对象 TPIManager.CTpiGlobals（每个会话一个）。
// 它连接全文检索服务器（替代实现见 TPI.cs），并带着登录对象（见 TPIClientWrapper.cs）。
using System;
using System.Configuration;
using TPI;
using TPIClientWrapper;

namespace TPIManager
{
	public class CTpiGlobals
	{
		public TPILogin TPILoginObj;
		//独立下载程序使用的登录对象，与 TPILoginObj 是同一个用户与计费状态
		public TPILogin TPILoginObjEx;

		private Client m_Client = null;
		private string m_ServerIP = null;
		private int m_ServerPort;
		private string m_UserName;
		private string m_Psw;

		public CTpiGlobals()
		{
			TPILoginObj = new TPILogin(this);
			TPILoginObjEx = TPILoginObj;
		}

		public bool ConnectFTSServer(string strServerIP, int iPort, string strUserName, string strPsw)
		{
			m_ServerIP = strServerIP;
			m_ServerPort = iPort;
			m_UserName = strUserName;
			m_Psw = strPsw;
			m_Client = new Client();
			if(!m_Client.Connect(strServerIP, iPort, strUserName, strPsw))
				m_Client = null;
			return m_Client != null;
		}

		//重新连接：用上次给出的服务器，没有时用配置
		public bool ConnectFTSServer()
		{
			if(m_ServerIP == null)
				return ConnectFTSServer(GetFtsServerIP(), GetFtsServerPort(), GetFtsServerUserName(), GetFtsServerPsw());
			return ConnectFTSServer(m_ServerIP, m_ServerPort, m_UserName, m_Psw);
		}

		public bool IsConnected()
		{
			return m_Client != null;
		}

		public RecordSet OpenRecordSet(string strSql)
		{
			return m_Client.OpenRecordSet(strSql);
		}

		public string GetFtsServerIP()
		{
			string strValue = ConfigurationManager.AppSettings["FtsServerIP"];
			return strValue == null ? "127.0.0.1" : strValue;
		}

		public int GetFtsServerPort()
		{
			string strValue = ConfigurationManager.AppSettings["FtsServerPort"];
			return (strValue == null || Convert.ToInt32(strValue, 10) < 0) ? 4567 : Convert.ToInt32(strValue, 10);
		}

		public string GetFtsServerUserName()
		{
			string strValue = ConfigurationManager.AppSettings["FtsServerUserName"];
			return strValue == null ? "DBOWN" : strValue;
		}

		public string GetFtsServerPsw()
		{
			string strValue = ConfigurationManager.AppSettings["FtsServerPsw"];
			return strValue == null ? "" : strValue;
		}
	}
}
