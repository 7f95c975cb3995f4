// Stand-in for the Jet OLE DB provider: the tables of the family file are kept in a SQLite file,
// and System.Data.SQLite does the storing, the SQL and the transactions.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbTransaction Transaction { get; set; }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(Run(command => command.ExecuteReader(behavior)));
        }

        public int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public void Dispose()
        {
        }

        // TableDirect names a whole table. @@Identity is the AutoNumber of the last insert, which
        // is the rowid that SQLite gave to an INTEGER PRIMARY KEY.
        private T Run<T>(Func<SQLiteCommand, T> execute)
        {
            string sql = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText + "]"
                : string.Equals(CommandText.Trim(), "Select @@Identity", StringComparison.OrdinalIgnoreCase) ? "SELECT last_insert_rowid()" : CommandText;
            try
            {
                return execute(new SQLiteCommand(sql, connection.Sqlite, Transaction?.Sqlite));
            }
            catch (SQLiteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }
    }
}
