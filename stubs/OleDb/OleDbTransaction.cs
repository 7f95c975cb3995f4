// Stand-in for the Jet OLE DB provider: the tables of the family file are kept in a SQLite file,
// and System.Data.SQLite does the storing, the SQL and the transactions.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    // Disposing it without Commit rolls the changes back.
    public sealed class OleDbTransaction : IDisposable
    {
        internal readonly SQLiteTransaction Sqlite;

        internal OleDbTransaction(SQLiteTransaction transaction)
        {
            Sqlite = transaction;
        }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }
}
