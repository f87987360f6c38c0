/*
 * Gathers string, boolean, integer and floating-point values into one value type. It has only
 * public fields and no behaviour, so any consistency between them depends entirely on the code
 * that fills them.
 */
namespace TPI.Web.UI.WebControls.DownLoad
{
	/// <summary>
	/// Every field is public and mutable; copies made by assignment or by-value passing do not
	/// share changes, and a default instance holds nulls, zeros and false.
	/// </summary>
	public struct RecFileInfo
	{
		public string s_UserName;

		public string s_PassWord;

		public string s_UID;

		public string s_SiteID;

		public bool b_UserRight;

		public bool b_IsDispPrice;

		public int i_UserType;

		public string s_ProductID;

		public double d_Price;

		public double d_Discount;

		public double d_AccountBalance;

		public double d_UserTicket;

		public string s_DownIP;

		public string s_DownPath;

		public string s_DownFlag;

		public string s_DiscFNEncode;

		public string s_DiscFNDncode;

		public string s_DiskNumber;

		public string s_FileName;

		public string s_FilePage;

		public string s_FilePageRange;

		public string s_FileSize;

		public string s_FileTitle;

		public string s_DOI;

		public string s_Catalog;

		public string s_Pykm;

		public string s_RecTableName;

		public string s_ClassifyName;

		public string s_SecrecyLevel;

		public string s_GetFileUrl;

		public string s_ErrorCode;
	}
}
