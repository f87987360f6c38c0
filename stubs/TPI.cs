// 替代实现：全文检索服务器的客户端 TPI.Client 与记录集 TPI.RecordSet。
// 连接时把数据脚本（appSettings 的 FtsServerData，默认 App_Data/fts.sql）载入一个内存中的
// SQLite 库，控件的 SQL 原样交给 SQLite；另外只补上检索服务器的两点语义：FROM 后的多个表
// 是各表记录的并集（记录集能说出当前记录来自哪个表），某个表没有的字段读为空串。
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace TPI
{
	public class Client
	{
		private SqliteConnection m_Conn = null;

		public bool Connect(string strServerIP, int iPort, string strUserName, string strPsw)
		{
			string strScript = ConfigurationManager.AppSettings["FtsServerData"];
			strScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strScript == null ? "App_Data/fts.sql" : strScript);
			if(!File.Exists(strScript))
				return false;
			m_Conn = new SqliteConnection("Data Source=:memory:");
			m_Conn.Open();
			using(SqliteCommand cmd = new SqliteCommand(File.ReadAllText(strScript), m_Conn))
				cmd.ExecuteNonQuery();
			return true;
		}

		public RecordSet OpenRecordSet(string strSql)
		{
			Match m = Regex.Match(strSql, @"^\s*SELECT\s+.+?\s+FROM\s+(\S+)(\s+WHERE\s+.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			ArrayList arrRows = new ArrayList();
			foreach(string strTable in m.Groups[1].Value.Split(','))
			{
				using(SqliteCommand cmd = new SqliteCommand("SELECT * FROM " + strTable + m.Groups[2].Value, m_Conn))
				using(SqliteDataReader dr = cmd.ExecuteReader())
				{
					while(dr.Read())
					{
						Hashtable row = new Hashtable(StringComparer.OrdinalIgnoreCase);
						for(int i = 0; i < dr.FieldCount; i++)
							row[dr.GetName(i)] = dr.IsDBNull(i) ? "" : Convert.ToString(dr.GetValue(i));
						arrRows.Add(new DictionaryEntry(strTable, row));
					}
				}
			}
			return new RecordSet(arrRows);
		}

		public void Close()
		{
			if(m_Conn != null)
				m_Conn.Close();
			m_Conn = null;
		}
	}

	public class RecordSet
	{
		private static int s_LastHandler = 0;
		private ArrayList m_Rows;
		private int m_Pos = 0;
		public int Handler;

		internal RecordSet(ArrayList arrRows)
		{
			m_Rows = arrRows;
			Handler = Interlocked.Increment(ref s_LastHandler);
		}

		public int GetCount()
		{
			return m_Rows.Count;
		}

		//当前记录的字段值：表中没有的字段为空串，没有当前记录时为 null
		public string GetValue(string strField)
		{
			if(m_Pos >= m_Rows.Count)
				return null;
			string strValue = (string)((Hashtable)((DictionaryEntry)m_Rows[m_Pos]).Value)[strField];
			return strValue == null ? "" : strValue;
		}

		//检索服务器据此缓存字段；这里记录全部在内存中，无需缓存
		public void SetCacheFields(string strFields)
		{
		}

		public void MoveFirst()
		{
			m_Pos = 0;
		}

		public void MoveNext()
		{
			m_Pos++;
		}

		public string GetRecordTableName()
		{
			return m_Pos < m_Rows.Count ? (string)((DictionaryEntry)m_Rows[m_Pos]).Key : null;
		}

		public void Close()
		{
			m_Rows.Clear();
		}
	}
}
