/*
 * Maps a table name to its database code and file-name prefix by its first four letters, ignoring
 * case. FindDbCode asks FindDbPreFix, which takes the prefix from GetFileNameField and hands back
 * the table name as the view name.
 */
namespace TPI.Web.UI.WebControls
{
	/// <summary>
	///		表名与数据库代码、文件名前缀的对应
	/// </summary>
	public class Common
	{
		//表名对应的数据库代码，如 CJFD2005 得 CJFD；数据库代码得其自身
		public string FindDbCode(string sTableName)
		{
			if(sTableName == null || sTableName.Length < 3)
				return sTableName;
			string sViewName = null;
			string sDbCode = FindDbPreFix(sTableName, ref sViewName);
			// A prefix equal to the name means no known code matched, so a name of five or more
			// characters is cut to four: "xyzw2005" gives "XYZW".
			if(sDbCode == sTableName && sTableName.Length > 4)
				sDbCode = sTableName.Substring(0,4);
			return sDbCode.ToUpper();
		}

		//表名对应的文件名前缀，sViewName 为记录所在的视图（表）
		public string FindDbPreFix(string sTableName, ref string sViewName)
		{
			string l_DbPreFix = null;
			GetFileNameField(sTableName, out l_DbPreFix);
			sViewName = sTableName;
			return l_DbPreFix;
		}

		#region		 获得题录文件名字段及题录文件名前缀
		private string GetFileNameField(string s_TableName, out string l_DbPreFix)
		{
			string s_Return = null;
			string s_Temp	= null;
			l_DbPreFix = null;
			if(s_TableName.Length >= 4)
			{
				s_Temp = s_TableName.Substring(0,4).ToLower();
				switch(s_Temp)
				{
					case "cjfd":
						s_Return = "文件名";
						l_DbPreFix = "CJFD"; 
						break;
					case "cdmd":
						s_Return = "引用文件";
						l_DbPreFix = "CDMD"; 
						break;
					case "cpfd":
						s_Return = "文件名";
						l_DbPreFix = "CPFD"; 
						break;
					default: 
						s_Return = "文件名";
						l_DbPreFix =  s_TableName;
						break;
				}//switch
				
			}//if
			else
			{
				s_Return = "文件名"; 
			}
			// Only a name shorter than four characters gets here with no prefix, since every
			// switch case sets one; "bf_" then gives CCND.
			if(l_DbPreFix == null)
			{
					s_Temp = s_TableName.Substring(0,3);
				string [] sCCNDTable = {"bf_","bg_","bh_","bi_","bj_","bk_"};
				foreach(string s in sCCNDTable)
				{
					if(s == s_Temp)
					{
						s_Return = "文件名"; 
						l_DbPreFix = "CCND"; 
						break;
					}
				}
			}//if
			return s_Return;
		}
		#endregion
	}
}
