// 替代实现：平台的用户登录与计费对象。登录与计费服务不重建，这里只让控件的代码能运行：
// 访客在用非空用户名登录成功之前一直是访客；计费一律“未付费”——没有下载权限，余额与
// 下载券为零，超过零元的扣费被拒绝，只有免费下载被记录。只有测试自己的调用（SetPaid）能改变它。
using System;
using TPI;
using TPIManager;

namespace TPIClientWrapper
{
	public class TPILogin
	{
		public string UserID = "";
		public string UserName = "";

		private CTpiGlobals m_Globals;
		private string m_InitUID = null;
		private int m_ErrorCode = 0;
		private bool m_UserRight = false;
		private double m_Balance = 0;
		private string m_StationGUID = Guid.NewGuid().ToString();

		public TPILogin(CTpiGlobals Globals)
		{
			m_Globals = Globals;
		}

		//仅供测试调用：给出下载权限与帐户余额
		public void SetPaid(bool IsRight, double Balance)
		{
			m_UserRight = IsRight;
			m_Balance = Balance;
		}

		public int UserLogin(string strUserName, string strPassWord, ref bool IsPreFlag)
		{
			if(strUserName == null || strUserName == "")
			{
				m_ErrorCode = -1001;
				return 0;
			}
			UserID = strUserName;
			UserName = strUserName;
			m_ErrorCode = 0;
			return 1;
		}

		public bool IsUserOnLine(bool IsCheck)
		{
			return !IsGusestLogin();
		}

		public bool IsGusestLogin()
		{
			return UserID == "";
		}

		public void UserLogout()
		{
			UserID = "";
			UserName = "";
		}

		public void GuestLogin()
		{
			UserLogout();
		}

		//独立下载程序按用户ID初始化
		public int Init(string UID)
		{
			m_InitUID = UID;
			return IsUserOnline() ? 1 : 0;
		}

		public bool IsUserOnline()
		{
			return m_InitUID != null && m_InitUID != "";
		}

		public int GetErrorCode()
		{
			return m_ErrorCode;
		}

		public string GetLastError()
		{
			return m_ErrorCode == 0 ? "" : m_ErrorCode.ToString();
		}

		//记录的产品：所在表的数据库代码，小写
		public string GetRecordProductId(RecordSet RsSet, int iFlag)
		{
			return RsSet.GetRecordTableName().Substring(0, 4).ToLower();
		}

		public string GetStationGUID()
		{
			return m_StationGUID;
		}

		public int IsChargeUser()
		{
			return 1;
		}

		public double GetProductDisCountAndPrice(string strOperate, string strParam1, string strParam2, string strProductID, ref double dDiscount)
		{
			dDiscount = 1.0;
			return 0.5;
		}

		public double GetUserBanlance(string strProductID, ref double dTicket)
		{
			dTicket = 0;
			return m_Balance;
		}

		public bool IsOperateTypeValid(string strParam1, string strParam2, string strProductID, string strOperate)
		{
			return m_UserRight;
		}

		public int IsShowBalanceInfo(string strDBCode, double dPrice)
		{
			return dPrice > 0 ? 1 : 0;
		}

		public int IsReDownload(string strFileName, string strRange, string strProductID)
		{
			return 0;
		}

		public int WriteDownloadLog(string strMirrorIP, string strFileName, int iSize, string strRange, int iCount, string strTitle, string strProductID, string strDownType, double dPrice)
		{
			return Charge(dPrice);
		}

		public int WriteTPIDownloadLog(string strFileName, int iSize, string strRange, int iCount, double dPrice, string strTitle, string strProductID, string strDownType)
		{
			return Charge(dPrice);
		}

		public int WriteTurnawayDownloadLog(string strFileName, int iSize, string strRange, int iCount, string strTitle, string strProductID, string strDownType, string strReason)
		{
			return 1;
		}

		public string GetFtsServerIP()
		{
			return m_Globals.GetFtsServerIP();
		}

		public int GetFtsServerPort()
		{
			return m_Globals.GetFtsServerPort();
		}

		public string GetFtsServerUserName()
		{
			return m_Globals.GetFtsServerUserName();
		}

		public string GetFtsServerPsw()
		{
			return m_Globals.GetFtsServerPsw();
		}

		//扣费：余额不足时拒绝
		private int Charge(double dPrice)
		{
			if(dPrice > m_Balance)
			{
				m_ErrorCode = -1002;
				return -1;
			}
			m_Balance -= dPrice;
			return 1;
		}
	}
}
