// Stand-in for the Jet OLE DB provider: the tables of the family file are kept in a SQLite file,
// and System.Data.SQLite does the storing, the SQL and the transactions.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : IDisposable
    {
        // The Access types, by the type names declared in the file. INTEGER is Jet's name for
        // Long Integer too.
        private static readonly Dictionary<string, Type> accessTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "INTEGER", typeof(int) }, { "LONG", typeof(int) }, { "SHORT", typeof(short) }, { "BYTE", typeof(byte) },
            { "DOUBLE", typeof(double) }, { "TEXT", typeof(string) }, { "LONGTEXT", typeof(string) }
        };

        private readonly SQLiteDataReader reader;
        private readonly Type[] types;

        internal OleDbDataReader(SQLiteDataReader reader)
        {
            this.reader = reader;
            types = new Type[reader.FieldCount];
            for (int i = 0; i < types.Length; i++)
                accessTypes.TryGetValue(reader.GetDataTypeName(i), out types[i]);
        }

        public int VisibleFieldCount
        {
            get { return reader.VisibleFieldCount; }
        }

        public object this[string name]
        {
            get { return GetValue(reader.GetOrdinal(name)); }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, reader.FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        // A value of no declared Access type keeps SQLite's type, but a whole number is an Int32:
        // Jet has no 64-bit integers.
        internal object GetValue(int ordinal)
        {
            object value = reader.GetValue(ordinal);
            if (value is DBNull)
                return value;
            if (types[ordinal] == null)
                return value is long ? System.Convert.ToInt32(value) : value;
            return System.Convert.ChangeType(value, types[ordinal], CultureInfo.InvariantCulture);
        }

        // SQLite's schema table with the Access types in DataType.
        public DataTable GetSchemaTable()
        {
            DataTable schema = reader.GetSchemaTable();
            foreach (DataRow row in schema.Rows)
            {
                int ordinal = System.Convert.ToInt32(row["ColumnOrdinal"]);
                if (types[ordinal] != null)
                    row["DataType"] = types[ordinal];
            }
            return schema;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
