using System;
using System.Data.OleDb;

using RalriNor;

namespace ShotKeeper
{
	/// <summary>
	/// A connection to the current catalogue (the setting CurrentCatalog) and the SQL run on it.
	/// </summary>
	public class DBUtils
	{
		private ConfigManager		m_cfg;
		private OleDbConnection		m_Connection = null;
		private OleDbDataReader		m_Reader = null;
		// Statements run on this command, so parameters put on it apply to them.
		public OleDbCommand			m_Cmd = null;

		public DBUtils(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		public void Connect()
		{
			m_Connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + m_cfg.GetString("CurrentCatalog", ""));
			m_Connection.Open();
			m_Cmd = new OleDbCommand("", m_Connection);
		}

		public void Close()
		{
			CloseReader();
			if (m_Connection != null)
				m_Connection.Close();
		}

		/// <summary>
		/// Closes the reader still open on this connection and opens one on the statement; null
		/// when the statement fails.
		/// </summary>
		public OleDbDataReader OpenSql(string Sql)
		{
			CloseReader();
			try
			{
				m_Cmd.CommandText = Sql;
				m_Reader = m_Cmd.ExecuteReader();
			}
			catch(Exception)
			{
			}
			return m_Reader;
		}

		public void CloseReader()
		{
			if (m_Reader != null)
				m_Reader.Close();
			m_Reader = null;
		}

		/// <summary>
		/// Runs the statement and returns the number of rows it changed.
		/// </summary>
		public int ExecuteSql(string Sql)
		{
			m_Cmd.CommandText = Sql;
			return m_Cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs the statement and returns the AutoNumber made by the last insert.
		/// </summary>
		public int InsertSql(string Sql)
		{
			ExecuteSql(Sql);
			m_Cmd.CommandText = "SELECT @@IDENTITY";
			return Convert.ToInt32(m_Cmd.ExecuteScalar());
		}

		/// <summary>
		/// Doubles single quotes, so a value can stand between quotes in SQL text.
		/// </summary>
		public static string SecureSqlString(string Str)
		{
			return Str.Replace("'", "''");
		}
	}
}
