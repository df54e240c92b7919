// Stands in for System.Data.OleDb.OleDbConnection (System.Data), which Mono leaves unimplemented:
// opens the database file named by "Data Source=" in the connection string with SQLite.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection	m_Conn;
		// The AutoNumber made by the last INSERT on this connection, the answer to SELECT @@IDENTITY.
		internal long				m_Identity = 0;

		public OleDbConnection(string ConnectionString)
		{
			string	File = "";
			foreach(string Part in ConnectionString.Split(';'))
			{
				int	Eq = Part.IndexOf('=');
				if(Eq > 0 && Part.Substring(0, Eq).Trim().ToLower() == "data source")
					File = Part.Substring(Eq + 1).Trim().Replace('\\', '/');
			}
			// A missing file fails to open, as with the engine, rather than making an empty database.
			m_Conn = new SqliteConnection("Data Source=" + File + ";FailIfMissing=True");
		}

		public void Open()
		{
			m_Conn.Open();
		}

		public void Close()
		{
			m_Conn.Close();
		}
	}
}
