/*
 * Holds a set of string, integer, floating-point and boolean values in one value type. It has only
 * public fields and no methods or validation, so callers set and read each field directly.
 */
namespace TPI.Web.UI.WebControls.DownLoad
{
	/// <summary>
	/// Being a struct, assignment and by-value passing copy every field, and a default instance has
	/// null strings, zero numbers and false flags.
	/// </summary>
	public struct DownInfo
	{
		public string s_objName;

		public int i_objSize;

		public string s_objRange;

		public int i_objCount;

		public string s_objSumPage;

		public string s_objDescript;

		public string s_DownType;

		public string s_DownFlag;

		public bool b_IsProhibit;

		public int i_ToDo;

		public string s_Product;

		public double d_Price;

		public double d_Discount;

		public double d_AccountBalance;

		public double d_UserTicket;

		public string s_UserID;

		public string s_SiteID;

		public string s_DBCode;

		public bool b_UserRight;

		public int i_UserType;

		public bool b_IsDispPrice;
	}
}
