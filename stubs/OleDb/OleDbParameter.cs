// Stands in for System.Data.OleDb.OleDbParameter, OleDbParameterCollection and OleDbType
// (System.Data), which Mono leaves unimplemented: the parameters an OleDbCommand binds.
using System;
using System.Collections;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Integer = 3,
		VarWChar = 202,
		LongVarWChar = 203,
		VarBinary = 204
	}

	public class OleDbParameter
	{
		public string ParameterName { get; set; }
		public object Value { get; set; }
	}

	public class OleDbParameterCollection
	{
		internal ArrayList	m_List = new ArrayList();

		public void Clear()
		{
			m_List.Clear();
		}

		// SQLite takes the type from the value.
		public OleDbParameter Add(string ParameterName, OleDbType Type)
		{
			OleDbParameter	p = new OleDbParameter();
			p.ParameterName = ParameterName;
			m_List.Add(p);
			return p;
		}
	}
}
