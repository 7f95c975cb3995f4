// Stand-in for the Jet OLE DB provider: the tables of the family file are kept in a SQLite file,
// and System.Data.SQLite does the storing, the SQL and the transactions.
using System.Data.Common;

namespace System.Data.OleDb
{
    // Thrown for every failure of the SQL engine.
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
