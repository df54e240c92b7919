/*
 * Declares the database calls a host offers plugins: connect, close, and run SQL text, reading
 * rows through an OLE DB reader.
 */
using System.Data.OleDb;

namespace SKPluginDefs
{
    public interface ISKDBCallback
    {
        void               ConnectDB   ();
        OleDbDataReader    OpenSQL     ( string Sql );
        void               ExecuteSQL  ( string Sql );
        int                InsertSql   ( string Sql );
        void               CloseDB     ();
    }
}
