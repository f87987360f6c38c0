/*
 * Carries a set of mostly string values, plus three integers, in one value type. It has public
 * fields only, with no constructor, parsing or checks, so nothing ties the string fields to the
 * integer ones.
 */
namespace TPI.Web.UI.WebControls.DownLoad
{
	/// <summary>
	/// A copy made by assignment is independent, so a method that takes this by value and changes
	/// fields leaves the caller's instance unchanged unless passed by ref.
	/// </summary>
	public struct DownParam
	{
		public string itemFileInfo;

		public string itemProduct;

		public string itemFileRange;

		public string itemFileName;

		public string s_DiscFNEncode;

		public string s_DiscFNDncode;

		public string s_DownLoadFlag;

		public string s_DownType;

		public string s_DiscNum;

		public string s_FileName;

		public string s_FileTitle;

		public string s_FilePage;

		public string s_FilePageRange;

		public string s_FileSize;

		public string s_FileDirPath;

		public string s_FileCatalog;

		public string s_DOI;

		public string s_Pykm;

		public string s_Mirror;

		public string s_UserID;

		public string s_SiteID;

		public string s_ProductID;

		public string s_TableName;

		public string s_ObjName;

		public string s_ExistFileExp;

		public string s_ErrorCode;

		/// <summary>
		/// These integers start at zero in a default instance, so zero cannot be told apart from
		/// "never set".
		/// </summary>
		public int iTimeStamp;

		public int iRetVal;

		public int iFNLen;
	}
}
