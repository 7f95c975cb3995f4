// Stand-in for the Jet OLE DB provider: the tables of the family file are kept in a SQLite file,
// and System.Data.SQLite does the storing, the SQL and the transactions.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SQLiteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is used; Provider and Persist Security Info are Jet's own.
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder { ConnectionString = connectionString };
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder { DataSource = (string)jet["Data Source"], FailIfMissing = true };
            Sqlite = new SQLiteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Sqlite.BeginTransaction());
        }

        public DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        // The collections list their restriction columns first, in OLE DB's order, so restriction
        // i filters column i (case-insensitively, as Jet does).
        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            const string tables = " FROM sqlite_master m";
            const string userTables = " WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' ORDER BY m.name";
            string[] columns;
            string sql;
            switch (collectionName)
            {
                case "Tables":
                    // This stub returns only these four columns, whereas the OLE DB Tables
                    // collection also has TABLE_GUID, DESCRIPTION and date columns.
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" };
                    sql = "SELECT NULL, NULL, m.name, 'TABLE'" + tables + userTables;
                    break;
                case "Columns":
                    // This stub returns only five columns, without DATA_TYPE, IS_NULLABLE or
                    // ORDINAL_POSITION, which the OLE DB Columns collection also has.
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "COLUMN_DEFAULT" };
                    sql = "SELECT NULL, NULL, m.name, c.name, c.dflt_value" + tables + ", pragma_table_info(m.name) c" + userTables + ", c.cid";
                    break;
                case "Indexes":
                    // In this stub TYPE is fixed at 1, and OLE DB Indexes columns such as
                    // PRIMARY_KEY, UNIQUE and ORDINAL_POSITION are left out.
                    columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "INDEX_NAME", "TYPE", "TABLE_NAME", "COLUMN_NAME" };
                    sql = "SELECT NULL, NULL, i.name, 1, m.name, c.name" + tables + ", pragma_index_list(m.name) i, pragma_index_info(i.name) c" +
                        userTables + ", i.name, c.seqno";
                    break;
                default:
                    throw new ArgumentException("The requested collection is not defined: " + collectionName);
            }

            DataTable result = new DataTable(collectionName);
            foreach (string column in columns)
                result.Columns.Add(column, typeof(string));
            using (SQLiteCommand command = new SQLiteCommand(sql, Sqlite))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] values = new object[columns.Length];
                    reader.GetValues(values);
                    bool match = true;
                    for (int i = 0; restrictionValues != null && i < restrictionValues.Length; i++)
                        match &= restrictionValues[i] == null || string.Equals(restrictionValues[i], System.Convert.ToString(values[i]), StringComparison.OrdinalIgnoreCase);
                    if (match)
                        result.Rows.Add(values);
                }
            }

            // Jet gives a text default in double quotes: "" rather than SQLite's ''.
            if (collectionName == "Columns")
                foreach (DataRow row in result.Rows)
                    if (row["COLUMN_DEFAULT"] is string text && text.StartsWith("'"))
                        row["COLUMN_DEFAULT"] = "\"" + text.Substring(1, text.Length - 2).Replace("''", "'").Replace("\"", "\"\"") + "\"";
            return result;
        }
    }
}
