// Stands in for System.Data.OleDb.OleDbCommand (System.Data), which Mono leaves unimplemented:
// runs its text with its parameters on the connection's SQLite database.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbCommand
	{
		private OleDbConnection				m_Connection;
		private OleDbParameterCollection	m_Parameters = new OleDbParameterCollection();

		public OleDbCommand(string CommandText, OleDbConnection Connection)
		{
			this.CommandText = CommandText;
			m_Connection = Connection;
		}

		public string CommandText { get; set; }

		public OleDbParameterCollection Parameters
		{
			get { return m_Parameters; }
		}

		/// <summary>
		/// Returns the rows changed, also those changed through a saved query (a view), which SQLite
		/// leaves to the view's INSTEAD OF triggers and does not count as the statement's own.
		/// </summary>
		public int ExecuteNonQuery()
		{
			long	Before = Convert.ToInt64(Run("SELECT total_changes()"));
			Dictionary<string, long>	Counters = AutoNumbers();
			using(SqliteCommand Cmd = Make())
				Cmd.ExecuteNonQuery();
			// last_insert_rowid() forgets a row a trigger inserted; the AUTOINCREMENT counters do not.
			foreach(KeyValuePair<string, long> c in AutoNumbers())
			{
				long	Old;
				if(!Counters.TryGetValue(c.Key, out Old) || Old != c.Value)
					m_Connection.m_Identity = c.Value;
			}
			return (int)(Convert.ToInt64(Run("SELECT total_changes()")) - Before);
		}

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand	Cmd = Make();
			try
			{
				return new OleDbDataReader(Cmd, Cmd.ExecuteReader());
			}
			catch(Exception)
			{
				Cmd.Dispose();
				throw;
			}
		}

		public object ExecuteScalar()
		{
			using(SqliteCommand Cmd = Make())
				return Cmd.ExecuteScalar();
		}

		/// <summary>
		/// The SQLite command for the text, @@IDENTITY put in as a number. Parameters bind by name,
		/// or by their order to '?' marks.
		/// </summary>
		private SqliteCommand Make()
		{
			SqliteCommand	Cmd = m_Connection.m_Conn.CreateCommand();
			Cmd.CommandText = Regex.Replace(CommandText, "@@IDENTITY", m_Connection.m_Identity.ToString(), RegexOptions.IgnoreCase);
			foreach(OleDbParameter p in m_Parameters.m_List)
				Cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
			return Cmd;
		}

		private object Run(string Sql)
		{
			using(SqliteCommand Cmd = m_Connection.m_Conn.CreateCommand())
			{
				Cmd.CommandText = Sql;
				return Cmd.ExecuteScalar();
			}
		}

		private Dictionary<string, long> AutoNumbers()
		{
			Dictionary<string, long>	Counters = new Dictionary<string, long>();
			using(SqliteCommand Cmd = m_Connection.m_Conn.CreateCommand())
			{
				Cmd.CommandText = "SELECT name, seq FROM sqlite_sequence";
				using(SqliteDataReader r = Cmd.ExecuteReader())
					while(r.Read())
						Counters[r.GetString(0)] = Convert.ToInt64(r.GetValue(1));
			}
			return Counters;
		}
	}
}
