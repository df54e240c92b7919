// Stands in for System.Data.OleDb.OleDbDataReader (System.Data), which Mono leaves unimplemented:
// reads the rows of a SQLite statement.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbDataReader
	{
		private SqliteCommand		m_Cmd;
		private SqliteDataReader	m_Reader;

		internal OleDbDataReader(SqliteCommand Cmd, SqliteDataReader Reader)
		{
			m_Cmd = Cmd;
			m_Reader = Reader;
		}

		public bool Read()
		{
			return m_Reader.Read();
		}

		public object this[int Ordinal]
		{
			get { return m_Reader.GetValue(Ordinal); }
		}

		public object this[string Name]
		{
			get { return m_Reader[Name]; }
		}

		// A null value throws InvalidCastException here, as with the engine.
		public int GetInt32(int Ordinal)
		{
			return Convert.ToInt32(m_Reader.GetValue(Ordinal));
		}

		public string GetString(int Ordinal)
		{
			return (string)m_Reader.GetValue(Ordinal);
		}

		public bool GetBoolean(int Ordinal)
		{
			return Convert.ToBoolean(m_Reader.GetValue(Ordinal));
		}

		public long GetBytes(int Ordinal, long FieldOffset, byte[] Buffer, int BufferOffset, int Length)
		{
			return m_Reader.GetBytes(Ordinal, FieldOffset, Buffer, BufferOffset, Length);
		}

		public void Close()
		{
			m_Reader.Close();
			m_Cmd.Dispose();
		}
	}
}
