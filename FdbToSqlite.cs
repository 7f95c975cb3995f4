/*
 * Copies every user table whose name is five characters starting with "tbl" from a Jet/OLE DB
 * family file into a new SQLite file, creating each SQLite table from the source schema and
 * copying all its rows inside one transaction per table. Media rows in tblBR can have their files
 * loaded, resized and stored as base64 text or as blobs in a separate Images table. Convert drives
 * everything and first sets the static state (form1, majorVersion, defaultMediaFolder,
 * pathDictionary, familyFileFolder) that GetMediaPath and CheckMediaCopy read, so those helpers
 * only give sensible results during a Convert call. Progress and cancellation flow back through
 * Form1.SetLabelAction and the updateProgress delegate, and the method returns a one-line count
 * summary.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace FamiliesSync
{
    public class FdbToSqlite
    {
        /// <summary>
        /// Set at the start of each Convert; the helpers read its settings, user-setting lookup and
        /// logging through this reference.
        /// </summary>
        private static Form1 form1;
        /// <summary>
        /// Becomes true when a progress callback returns true; every loop checks it and stops
        /// early, and Convert throws at the end when it is set.
        /// </summary>
        private static bool cancelled = false;
        /// <summary>
        /// Maps a media location id to its raw folder text, possibly holding bracketed
        /// placeholders; cleared and filled only for files of major version 8 or later and used by
        /// GetMediaPath for those files.
        /// </summary>
        private static Dictionary<int, string> pathDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Counts tblIR rows whose IDIR is not 0, for the summary string.
        /// </summary>
        private static int individuals;
        /// <summary>
        /// Counts tblMR rows whose IDMR is not 0, for the summary string.
        /// </summary>
        private static int families;
        /// <summary>
        /// The four ok counters count media files actually stored, by type; duplicates reused
        /// through the Images table are not counted again.
        /// </summary>
        private static int okPictures;
        private static int okDocuments;
        private static int okAudio;
        private static int okVideo;
        /// <summary>
        /// Counts media rows whose file could not be found, read, size-checked or encoded.
        /// </summary>
        private static int errors;
        /// <summary>
        /// Text of the source file's version setting, or "Unknown" when it could not be read.
        /// </summary>
        private static string fileVersion;
        private static int majorVersion;
        /// <summary>
        /// Read from the source's settings table for version 8 or later and substituted for the
        /// default-folder placeholder in media paths.
        /// </summary>
        private static string defaultMediaFolder;
        /// <summary>
        /// Folder of the input file, substituted for the family-file-folder placeholder in media
        /// paths.
        /// </summary>
        private static string familyFileFolder;

        /// <summary>
        /// Members take the values 0 to 4 in this order, and they are compared against the PicType
        /// byte read from tblBR rows.
        /// </summary>
        private enum PicType { Picture, Sound, Video, Document, Url };

        /// <summary>
        /// Runs the whole conversion and returns a summary such as "2 errors, 120 individuals, 45
        /// families, 30 pictures". It throws when the version is unsupported or the user cancels.
        /// Parameter resolution caps the longer side of resized pictures in pixels. readOnly is
        /// recorded in the output tblHR table.
        /// </summary>
        public static string Convert(Form1 f1, int resolution, string inputFile, string outputFile, bool readOnly, UpdateProgressDelegate updateProgress)
        {
            familyFileFolder = Path.GetDirectoryName(inputFile);
            cancelled = false;
            form1 = f1;

            // The counters are static, so they are reset here; without that, a second conversion
            // would add to the totals of the first.
            individuals = 0;
            families = 0;
            okPictures = 0;
            okDocuments = 0;
            okAudio = 0;
            okVideo = 0;
            errors = 0;

            // maxId values track the highest real IDIR/IDMR seen, and nextId values hold the
            // counter stored in the row whose id is 0; the two are compared after each table to
            // repair the counter.
            int maxIdIR = 0;
            int maxIdMR = 0;
            int nextIdIR = 0;
            int nextIdMR = 0;
            // Next id handed out for the Images table when media goes to a separate table; the
            // first stored file gets 1.
            int pictureNumber = 1;
            // Maps a resolved media file path to its Images id, so a file referenced by several
            // tblBR rows is stored once and shared.
            Dictionary<string, int> duplicateCheck = new Dictionary<string, int>();
            // Location id to folder, filled while tblBP rows are copied, and only for folders that
            // exist; it serves tblBR lookups for pre-8 files only when tblBP comes before tblBR in
            // the schema listing.
            Dictionary<int, string> imagePaths = new Dictionary<int, string>();

            // The SQLite file is created before the source is opened, so it already exists even if
            // the version check below throws.
            SQLiteConnection.CreateFile(outputFile);

            // The input path is concatenated straight into the connection string, so it has to be
            // a plain file path.
            OleDbConnection cn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + inputFile + "; Persist Security Info=False;");
            if (form1.settings.Tracing) form1.LogMessage("Converting file " + inputFile);
            cn.Open();

            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT Setting FROM tblHR WHERE Item = 'LegacyVer'", cn);
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // If no LegacyVer row exists, the cast on the next line fails and the catch
                    // below reports an unsupported version.
                    reader.Read();
                    fileVersion = (string)reader["Setting"];
                }
                // Only the text before the first dot is parsed; a value with no dots parses whole,
                // and non-numeric text throws into the catch.
                majorVersion = int.Parse(fileVersion.Split('.')[0]);
                if (majorVersion < 6 || majorVersion > 10)
                    throw new System.Exception("This database version is not supported");
            }
            catch (System.Exception ex)
            {
                // Any failure is logged with its real message, the source connection is released,
                // and a single generic exception goes to the caller.
                form1.LogMessage("Reading file version: " + ex.Message);
                fileVersion = "Unknown";
                cn.Dispose();
                throw new System.Exception("This database version is not supported");
            }

            form1.LogMessage($"Converting {inputFile} written by Legacy {fileVersion}");
            // For files of version 8 or later, media folders live in tblBP and a default media
            // folder setting; a failure in either block is only logged, and conversion continues
            // with whatever was read.
            if (majorVersion >= 8) 
            {
                try
                {
                    OleDbCommand cmd = new OleDbCommand("SELECT Setting FROM tblHR WHERE Item = '[fs122]'", cn);
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        defaultMediaFolder = (string)reader["Setting"];
                    }
                    // The placeholder is matched case-insensitively and replaced with the "Legacy
                    // Family Tree" folder under the user's documents folder.
                    defaultMediaFolder = Replace(defaultMediaFolder, "[MyDocsLFTPath]", Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree"), StringComparison.InvariantCultureIgnoreCase);
                }
                catch (System.Exception ex)
                {
                    form1.LogMessage("Getting default media folder: " + ex.Message);
                }

                try
                {
                    // Cleared first so ids from a previously converted file cannot leak into this
                    // one; a later id overwrites an earlier one with the same key.
                    pathDictionary.Clear();
                    OleDbCommand cmd = new OleDbCommand("SELECT * FROM tblBP", cn);
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        int id = (int)reader["IDBP"];
                        string path = (string)reader["PicPath"];
                        pathDictionary[id] = path;
                    }
                }
                catch (System.Exception ex)
                {
                    form1.LogMessage("Getting media paths: " + ex.Message);
                }
            }

            // In the OLE DB Tables schema, restriction index 3 is TABLE_TYPE, so only ordinary
            // tables are listed and system tables and views are left out.
            string[] restrictions = new string[4];
            restrictions[3] = "Table";
            DataTable tables = cn.GetSchema("Tables", restrictions);

            // Stays null unless media goes to a separate table; it is shared by all tblBR rows and
            // disposed once after the table loop.
            SQLiteCommand insertImage = null;
            using (var cnn = new SQLiteConnection("Data Source=" + outputFile + ";Version=3;New=True;Compress=True;"))
            {
                if (form1.settings.Tracing) form1.LogMessage("Creating file " + outputFile);
                cnn.Open();

                // With this setting on, media blobs are stored once in an Images table, and tblBR
                // rows carry only an ImageId that refers to it.
                if (form1.settings.SeparateMediaTable)
                {
                    using (SQLiteCommand createImage = cnn.CreateCommand())
                    {
                        // The Images primary key is set explicitly from pictureNumber on insert,
                        // so AUTOINCREMENT is not what assigns the ids.
                        createImage.CommandText = "CREATE TABLE Images (ImageId integer PRIMARY KEY AUTOINCREMENT, Image blob, Thumbnail blob)";
                        createImage.CommandType = CommandType.Text;
                        if (form1.settings.Tracing) form1.LogMessage("Creating table Images");
                        createImage.ExecuteNonQuery();
                        createImage.CommandText = "CREATE INDEX Images_ImageId_X ON Images(ImageId)";
                        createImage.ExecuteNonQuery();
                    }

                    // Prepare the SQL that we'll use to insert images, once per database
                    insertImage = cnn.CreateCommand();
                    insertImage.CommandType = CommandType.Text;
                    insertImage.CommandText = "INSERT INTO Images VALUES (:ImageId,:Image,:Thumbnail)";
                    insertImage.Parameters.Add("ImageId", DbType.Int32);
                    insertImage.Parameters.Add("Image", DbType.Binary);
                    insertImage.Parameters.Add("Thumbnail", DbType.Binary);
                }

                for (int rowIndex = 0; rowIndex < tables.Rows.Count; rowIndex++)
                {
                    // Column 2 of the Tables schema row is TABLE_NAME.
                    string tableName = tables.Rows[rowIndex][2].ToString();
                    // Only names of exactly five characters starting with "tbl" are copied, e.g.
                    // tblIR or tblBR; any other table is skipped.
                    if (tableName.StartsWith("tbl") && tableName.Length == 5)
                    {
                        if (form1.settings.Tracing) form1.LogMessage("Converting table to SqLite: " + tableName);
                        // TableDirect with SchemaOnly returns column metadata (name, .NET type,
                        // nullability) without reading any rows.
                        OleDbCommand srcCommand = new OleDbCommand(tableName, cn);
                        srcCommand.CommandType = CommandType.TableDirect;

                        DataTable srcSchemaTable;
                        using (OleDbDataReader srcReader = srcCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            if (form1.settings.Tracing) form1.LogMessage("Reading schema table for " + tableName);
                            srcSchemaTable = srcReader.GetSchemaTable();
                        }

                        SQLiteCommand insert;
                        using (SQLiteCommand createTable = cnn.CreateCommand())
                        {
                            // All column rows of the file are fetched and then filtered in memory
                            // to this table; ItemArray[3] below is COLUMN_NAME.
                            DataRow[] cols = cn.GetSchema("Columns", new string[4]).Select("[TABLE_NAME]='" + tableName + "'");

                            Dictionary<string, object> colDefaults = new Dictionary<string, object>();
                            foreach (DataRow row in cols)
                            {
                                string colName = (string)row.ItemArray[3];
                                // ORDER and REFERENCES are SQL keywords, so columns with these
                                // names are renamed in the SQLite table. The same renaming is
                                // applied to the schema columns below, so the default lookup keys
                                // match.
                                if (colName == "Order")
                                    colName = "OrderX";
                                if (colName == "References")
                                    colName = "ReferencesX";
                                // Add throws on a repeated name, so this expects each column name
                                // to appear once per table.
                                colDefaults.Add(colName, row["COLUMN_DEFAULT"]);
                            }

                            StringBuilder createSql = new StringBuilder();
                            createSql.Append(string.Format("CREATE TABLE {0} (", tableName));

                            // Create insert command for SqLite
                            int index = 0;
                            insert = cnn.CreateCommand();
                            insert.CommandType = CommandType.Text;
                            StringBuilder insertSql = new StringBuilder();
                            insertSql.Append(string.Format("INSERT INTO {0} VALUES (", tableName));
                            string primaryKey = null;
                            // Original source names, kept for the version-6 checks of columns that
                            // may be missing.
                            List<string> srcColumns = new List<string>();

                            // Each source column adds one column to CREATE TABLE, one placeholder
                            // to INSERT and one parameter, all in the same order. That lets the
                            // copy loop set parameter i from field i of the reader.
                            foreach (DataRow schemaRow in srcSchemaTable.Rows)
                            {
                                string srcName = (string)schemaRow["ColumnName"];
                                srcColumns.Add(srcName);
                                string colName = srcName;
                                if (colName == "Order")
                                    colName = "OrderX";
                                if (colName == "References")
                                    colName = "ReferencesX";

                                Type colType = (Type)schemaRow["DataType"];
                                DbType paraType = DbType.String;
                                string sqlType = "text";

                                // Integer, short and byte columns map to SQLite integer. Double is
                                // kept as text and later written as an invariant-culture string.
                                // Every other type, dates included, is text and filled with
                                // ToString.
                                if (colType == typeof(int) || colType == typeof(short) || colType == typeof(byte))
                                {
                                    paraType = DbType.Int32;
                                    sqlType = "integer";
                                }
                                else if (colType == typeof(double))
                                {
                                    paraType = DbType.String;
                                    sqlType = "text";
                                }

                                insert.Parameters.Add(colName, paraType);
                                bool allowNull = (bool)schemaRow["AllowDBNull"];

                                // A comma is added only when the last character isn't the opening
                                // parenthesis, so the first column gets none.
                                if (createSql[createSql.Length - 1] != '(') createSql.Append(", ");
                                createSql.Append(string.Format("{0} {1}", colName, sqlType));
                                if (insertSql[insertSql.Length - 1] != '(') insertSql.Append(", ");
                                insertSql.Append(string.Format(":{0}", colName));
                                bool unique = false;
                                bool autoIncrement = false;
                                bool primary = false;

                                // tblIR and tblMR use their ID column as the autoincrement key and
                                // make IDIR/IDMR unique. Any other table gets its first column as
                                // key, except the listed tables, which get no primary key at all.
                                if (tableName == "tblIR" || tableName == "tblMR")
                                {
                                    if (colName == "ID")
                                    {
                                        autoIncrement = true;
                                        primary = true;
                                        unique = true;
                                    }
                                    else if (colName == "IDIR" || colName == "IDMR")
                                    {
                                        unique = true;
                                    }
                                }
                                else if (index == 0 && tableName != "tblDM" && tableName != "tblHR" && tableName != "tblIV" && 
                                    tableName != "tblXI" && tableName != "tblXM" && tableName != "tblFS" && tableName != "tblFX")
                                {
                                    autoIncrement = true;
                                    primary = true;
                                    unique = true;
                                }

                                if (unique)
                                {
                                    createSql.Append(" UNIQUE");
                                }
                                if (primary)
                                {
                                    createSql.Append(" PRIMARY KEY");
                                    // Remembered so that the index loop below doesn't create a
                                    // second index on the key column.
                                    primaryKey = colName;
                                }
                                if (autoIncrement)
                                {
                                    createSql.Append(" AUTOINCREMENT");
                                }

                                // A source default given as a string is copied with double quotes
                                // turned into single quotes, e.g. "\"N\"" becomes 'N', which
                                // SQLite reads as a string literal. A text column missing from
                                // colDefaults gets an empty-string default.
                                if (colDefaults.ContainsKey(colName))
                                {
                                    string defaultValue = colDefaults[colName] as string;
                                    if (defaultValue != null)
                                    {
                                        createSql.Append(string.Format(" DEFAULT {0}", defaultValue.Replace("\"", "'")));
                                    }
                                }
                                else if (sqlType == "text")
                                {
                                    createSql.Append(" DEFAULT ''");
                                }
                                index++;
                            }

                            // tblBR gets three extra trailing columns. Their parameters sit at
                            // positions values.Length, +1 and +2, which is how the media code
                            // addresses them, and every tblBR row must set all three before the
                            // insert runs.
                            if (tableName == "tblBR")
                            {
                                createSql.Append(", Image text");
                                insertSql.Append(",:Image");
                                insert.Parameters.Add("Image", DbType.String);
                                createSql.Append(", Thumbnail text");
                                insertSql.Append(",:Thumbnail");
                                insert.Parameters.Add("Thumbnail", DbType.String);
                                createSql.Append(", ImageId integer");
                                insertSql.Append(",:ImageId");
                                insert.Parameters.Add("ImageId", DbType.Int32);
                            }
                            else if (tableName == "tblCR" && majorVersion == 6)
                            {
                                if (!srcColumns.Contains("CPDadPrivate"))
                                {
                                    createSql.Append(", CPDadPrivate integer");
                                    insertSql.Append(",:CPDadPrivate");
                                    insert.Parameters.Add("CPDadPrivate", DbType.Int32);
                                }
                                if (!srcColumns.Contains("CPMomPrivate"))
                                {
                                    createSql.Append(", CPMomPrivate integer");
                                    insertSql.Append(",:CPMomPrivate");
                                    insert.Parameters.Add("CPMomPrivate", DbType.Int32);
                                }
                            }
                            else if (tableName == "tblIR" && majorVersion == 6)
                            {
                                if (!srcColumns.Contains("FSID"))
                                {
                                    createSql.Append(", FSID text");
                                    insertSql.Append(",:FSID");
                                    insert.Parameters.Add("FSID", DbType.String);
                                }
                            }
                            else if (tableName == "tblMR" && majorVersion == 6)
                            {
                                if (!srcColumns.Contains("Private"))
                                {
                                    createSql.Append(", Private integer");
                                    insertSql.Append(",:Private");
                                    insert.Parameters.Add("Private", DbType.Int32);
                                }
                            }

                            createSql.Append(");");
                            insertSql.Append(");");
                            createTable.CommandText = createSql.ToString();
                            insert.CommandText = insertSql.ToString();
                            createTable.CommandType = CommandType.Text;

                            if (form1.settings.Tracing) form1.LogMessage("Creating table " + tableName);
                            createTable.ExecuteNonQuery();

                            // Create index on ID columns not already done as primary key
                            restrictions = new string[4];
                            // The source's index list is read for the whole file and filtered to
                            // this table; only columns whose names start with "ID" get a SQLite
                            // index.
                            DataTable indexes = cn.GetSchema("Indexes", restrictions);
                            if (indexes.Rows.Count > 0)
                            {
                                DataRow[] indexRows = indexes.Select("[TABLE_NAME]='" + tableName + "'");
                                if (indexRows != null)
                                {
                                    foreach (DataRow dr in indexRows)
                                    {
                                        string columnName = System.Convert.ToString(dr["COLUMN_NAME"]);
                                        if (columnName != primaryKey && columnName.StartsWith("ID"))
                                        {
                                            // IF NOT EXISTS matters because a column in a
                                            // multi-column source index appears once per index,
                                            // e.g. tblEA_IDIR_X would be created only once.
                                            createTable.CommandText = string.Format("CREATE INDEX IF NOT EXISTS {0}_{1}_X ON {0}({1})", tableName, columnName);
                                            createTable.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }

                            if (form1.settings.Tracing) form1.LogMessage("Copying data to " + tableName);

                            // Transfer the data from source to destination
                            OleDbCommand selectCommand = new OleDbCommand(string.Format("SELECT * FROM {0}", tableName), cn);

                            // All rows of a table go in one transaction. If the loop stops for
                            // cancellation, the break at 727 or 746 skips Commit and disposing the
                            // transaction rolls this table back, while earlier tables stay
                            // committed.
                            using (OleDbDataReader reader = selectCommand.ExecuteReader())
                            using (DbTransaction dbTransaction = cnn.BeginTransaction())
                            {
                                int row = 0;
                                int media = 0;
                                while (reader.Read())
                                {
                                    row++;
                                    // The label is refreshed every 100 rows, e.g. at rows 100, 200
                                    // and so on, and its return value is the cancel flag.
                                    if (row % 100 == 0)
                                    {
                                        cancelled = form1.SetLabelAction(string.Format("Converting {0} to SQLite: {1} - {2} records", Path.GetFileNameWithoutExtension(inputFile), tableName, row));
                                    }
                                    if (cancelled) break;

                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                                    // The number of values equals the number of source columns,
                                    // which is also the index of the first extra tblBR parameter.
                                    object[] values = new object[reader.VisibleFieldCount];
                                    reader.GetValues(values);
                                    // Rows with IDIR or IDMR equal to 0 are not counted as people
                                    // or families; the copy code below reads a next-id counter
                                    // from them.
                                    if (tableName == "tblIR" && (int)reader["IDIR"] != 0)
                                        individuals++;
                                    else if (tableName == "tblMR" && (int)reader["IDMR"] != 0)
                                        families++;

                                    // Save the converted data in the SQLite file
                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        object value = values[i];
                                        if (value is string)
                                        {
                                            // Transform extended characters
                                            if (insert.Parameters[i].ParameterName.Contains("Note") || insert.Parameters[i].ParameterName == "ReferencesX" || insert.Parameters[i].ParameterName == "Medical" ||
                                                (insert.Parameters[i].ParameterName == "Desc" && tableName == "tblER") ||
                                                insert.Parameters[i].ParameterName == "SrcNote" || insert.Parameters[i].ParameterName == "SrcText" ||
                                                insert.Parameters[i].ParameterName == "SrcDetNote" || insert.Parameters[i].ParameterName == "SrcDetText")
                                            {
                                                StringBuilder sb = new StringBuilder((string)value);
                                                sb.Replace("«", "<");
                                                sb.Replace("»", ">");
                                                sb.Replace("<tab>", "\t");
                                                value = sb.ToString();
                                            }
                                            insert.Parameters[i].Value = value;
                                        }
                                        // ISNULL occurs for int and double, as well as string.
                                        // For Integers Access inserts NULL instead of 0 and this causes NULL for empty Spouse IDs on tblMR.
                                        else if (value is DBNull)
                                        {
                                            if (insert.Parameters[i].DbType == DbType.String)
                                                insert.Parameters[i].Value = "";
                                            else
                                                insert.Parameters[i].Value = 0;
                                        }
                                        else if (value is double)
                                        {
                                            // Invariant culture keeps the dot as separator, e.g.
                                            // 1.5 is stored as "1.5" even where the local culture
                                            // writes "1,5".
                                            insert.Parameters[i].Value = ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            // Other values, such as dates and booleans, are stored
                                            // through ToString, so their text follows the current
                                            // culture.
                                            insert.Parameters[i].Value = value.ToString();
                                        }
                                    }

                                    // The id-0 row's IDAR is read as the stored next free IDIR;
                                    // for every other row the largest IDIR is tracked. tblMR below
                                    // does the same with IDTRSeal.
                                    if (tableName == "tblIR")
                                    {
                                        int idir = (int)reader["IDIR"];
                                        if (idir == 0)
                                            nextIdIR = (int)reader["IDAR"];
                                        else if (idir > maxIdIR)
                                            maxIdIR = idir;
                                    }
                                    else if (tableName == "tblMR")
                                    {
                                        int idmr = (int)reader["IDMR"];
                                        if (idmr == 0)
                                            nextIdMR = (int)reader["IDTRSeal"];
                                        else if (idmr > maxIdMR)
                                            maxIdMR = idmr;
                                    }
                                    else if (tableName == "tblBP") 
                                    { 
                                        // Save the base media path of each media location
                                        try
                                        {
                                            // The first two columns are taken as the location id
                                            // and folder. Folders that don't exist are left out,
                                            // and any cast or duplicate-key error here is
                                            // swallowed.
                                            if (Directory.Exists((string)values[1]))
                                            {
                                                imagePaths.Add((int)values[0], (string)values[1]);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else if (tableName == "tblBR")
                                    {
                                        // The database may include references to media that don't exist within the database.
                                        // These are just ignored.

                                        // Check whether media is to be converted
                                        byte picType = (byte)reader["PicType"];
                                        // When CheckMediaCopy rejects the row, it is still
                                        // inserted, with empty media text and ImageId 0.
                                        if (!CheckMediaCopy(picType, (byte)reader["IDType"], (byte)reader["PicPref"]))
                                        {
                                            insert.Parameters[values.Length].Value = "";
                                            insert.Parameters[values.Length + 1].Value = "";
                                            insert.Parameters[values.Length + 2].Value = 0;
                                        }
                                        else
                                        {
                                            media++;
                                            if (media % 10 == 0)
                                            {
                                                // Every tenth media file updates the label. A cancel
                                                // here breaks out of the row loop before this row is
                                                // inserted.
                                                cancelled = form1.SetLabelAction(string.Format("Converting {0} to SqLite: tblBR (encoding media: {1})", Path.GetFileNameWithoutExtension(inputFile), media));
                                                if (cancelled) break;
                                            }

                                            string sound = "";
                                            string name = null;
                                            int idBPPath = 0;
                                            // Pictures take their file name and folder id from the
                                            // Pic columns, URLs take the URL text and no folder,
                                            // and sound, video and documents take the sound
                                            // columns. For those three, PicName is kept in sound
                                            // as a possible thumbnail.
                                            if (picType == (byte)PicType.Picture)
                                            {
                                                name = (string)reader["PicName"];
                                                idBPPath = (int)reader["IDBPPic"];
                                            }
                                            else if ((picType == (byte)PicType.Url))
                                            {
                                                name = (string)reader["PicSoundNameURL"];
                                            }
                                            else
                                            {
                                                name = (string)reader["PicSoundName"];
                                                sound = (string)reader["PicName"];
                                                idBPPath = (int)reader["IDBPSound"];
                                            }

                                            // continue skips the insert at the end of the loop
                                            // body, so a media row with no file name is not copied
                                            // to the SQLite table at all.
                                            if (string.IsNullOrEmpty(name))
                                            {
                                                continue;
                                            }

                                            if (!string.IsNullOrEmpty(name) && picType != (byte)PicType.Url)
                                            {
                                                string mediaPath = null;

                                                try
                                                {
                                                    // Returns null or "" when the file can't be located.
                                                    // Both count as missing, are logged as errors and
                                                    // leave the row with empty media.
                                                    mediaPath = GetMediaPath(idBPPath, name, imagePaths);

                                                    if (mediaPath == null || mediaPath.Length == 0)
                                                        throw new Exception(string.Format("Media file {0} missing", name));

                                                    int idImage = 0;
                                                    bool duplicateFile = false;
                                                    string image = "";
                                                    string thumbNail = "";

                                                    byte[] blobImage = null;
                                                    byte[] blobThumbNail = null;

                                                    // The dictionary is keyed by the exact resolved path
                                                    // string. A path seen before reuses its Images id
                                                    // and skips loading, encoding and counting. A new
                                                    // path takes the next id, e.g. 1, 2, 3.
                                                    if (form1.settings.SeparateMediaTable)
                                                    {
                                                        if (duplicateCheck.ContainsKey(mediaPath))
                                                        {
                                                            idImage = duplicateCheck[mediaPath];
                                                            duplicateFile = true;
                                                        }
                                                        else
                                                        {
                                                            idImage = pictureNumber++;
                                                            duplicateCheck[mediaPath] = idImage;
                                                        }
                                                    }

                                                    if (!duplicateFile)
                                                    {
                                                        if (picType == (byte)PicType.Picture)
                                                        {
                                                            if (form1.settings.Tracing) form1.LogMessage("Converting picture file " + mediaPath);

                                                            // Load picture
                                                            Image inputPic;
                                                            // Both catch blocks rethrow with a message naming
                                                            // the file, and the outer catch at 690 logs that
                                                            // message and counts the error.
                                                            try
                                                            {
                                                                inputPic = Image.FromFile(mediaPath);
                                                            }
                                                            catch (FileNotFoundException ex)
                                                            {
                                                                throw new Exception(string.Format("Picture file not found: {0}", ex.Message));
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                throw new Exception(string.Format("Error reading picture file {0}: {1}", mediaPath, ex.Message));
                                                            }

                                                            // Create reduced resolution image
                                                            int maxSize = resolution;
                                                            int imageWidth = maxSize;
                                                            int imageHeight;

                                                            // Width is capped at resolution, then height follows
                                                            // the aspect ratio; if height is still too large,
                                                            // both are scaled by height instead. With resolution
                                                            // 800, 1600x1200 gives 800x600 and 1000x2000 gives
                                                            // 400x800. Smaller pictures keep their size, e.g.
                                                            // 500x300.
                                                            if (inputPic.Width <= imageWidth)
                                                                imageWidth = inputPic.Width;
                                                            imageHeight = (int)((double)inputPic.Height * imageWidth / inputPic.Width);
                                                            if (imageHeight > maxSize)
                                                            {
                                                                imageWidth = (int)((double)inputPic.Width * maxSize / inputPic.Height);
                                                                imageHeight = maxSize;
                                                            }
                                                            try
                                                            {
                                                                // Disposing graphics before Save makes sure the
                                                                // drawing is finished on the bitmap before it is
                                                                // encoded.
                                                                Bitmap resizedBitmap = new Bitmap(imageWidth, imageHeight);
                                                                Graphics graphics = Graphics.FromImage(resizedBitmap);
                                                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                                                graphics.DrawImage(inputPic, 0, 0, imageWidth, imageHeight);
                                                                graphics.Dispose();

                                                                // Encode image as JPEG
                                                                using (MemoryStream ms = new MemoryStream())
                                                                {
                                                                    resizedBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                                    ms.Seek(0, SeekOrigin.Begin);
                                                                    using (BinaryReader binaryReader = new BinaryReader(ms))
                                                                    {
                                                                        blobImage = binaryReader.ReadBytes((int)ms.Length);
                                                                    }
                                                                }
                                                                resizedBitmap.Dispose();

                                                                // Create thumbnail
                                                                float widthScale = 64 / (float)inputPic.Width;
                                                                float heightScale = 64 / (float)inputPic.Height;
                                                                float scale = Math.Max(widthScale, heightScale);
                                                                imageWidth = (int)(inputPic.Width * scale);
                                                                imageHeight = (int)(inputPic.Height * scale);

                                                                // Encode thumbnail as JPEG
                                                                using (Image thumbnail = inputPic.GetThumbnailImage(imageWidth, imageHeight, null, IntPtr.Zero))
                                                                using (MemoryStream ms = new MemoryStream())
                                                                {
                                                                    thumbnail.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                                    ms.Seek(0, SeekOrigin.Begin);
                                                                    using (BinaryReader binaryReader = new BinaryReader(ms))
                                                                    {
                                                                        blobThumbNail = binaryReader.ReadBytes((int)ms.Length);
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                throw new Exception(string.Format("Error reformatting picture {0}: {1}", mediaPath, ex.Message));
                                                            }
                                                            finally
                                                            {
                                                                // The source image is released whether resizing
                                                                // succeeded or not, which frees the picture file.
                                                                inputPic.Dispose();
                                                            }
                                                            // The base64 strings fill the inline tblBR columns;
                                                            // the raw byte arrays are used when storing in the
                                                            // Images table.
                                                            image = System.Convert.ToBase64String(blobImage);
                                                            thumbNail = System.Convert.ToBase64String(blobThumbNail);
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                FileInfo fileInfo = new FileInfo(mediaPath);

                                                                // Check that size is within limit
                                                                if (picType == (byte)PicType.Document && fileInfo.Length > form1.settings.MaxDocumentSize * 1000000)
                                                                    throw new Exception(string.Format("Document file {0} exceeds maximum length", mediaPath));
                                                                if (picType == (byte)PicType.Sound && fileInfo.Length > form1.settings.MaxAudioSize * 1000000)
                                                                    throw new Exception(string.Format("Audio file {0} exceeds maximum length", mediaPath));
                                                                if (picType == (byte)PicType.Video && fileInfo.Length > form1.settings.MaxVideoSize * 1000000)
                                                                    throw new Exception(string.Format("Video file {0} exceeds maximum length", mediaPath));

                                                                blobImage = File.ReadAllBytes(mediaPath);
                                                                image = System.Convert.ToBase64String(blobImage);
                                                                // Non-picture media take their thumbnail from the
                                                                // file named in PicName under the IDBPSound
                                                                // location. Any failure leaves thumbNail empty and
                                                                // blobThumbNail null, without counting an error.
                                                                try
                                                                {
                                                                    blobThumbNail = File.ReadAllBytes(GetMediaPath((int)reader["IDBPSound"], sound, imagePaths));
                                                                    thumbNail = System.Convert.ToBase64String(blobThumbNail);
                                                                }
                                                                catch { }
                                                            }
                                                            catch (FileNotFoundException ex)
                                                            {
                                                                throw new Exception(string.Format("Media file not found: {0}", ex.Message));
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                throw new Exception(string.Format("Error reading media file {0}: {1}", mediaPath, ex.Message));
                                                            }
                                                        }
                                                    }

                                                    // In separate-table mode only the first row using a
                                                    // file writes the Images row and adds to the counts;
                                                    // every row stores the shared id in ImageId and
                                                    // leaves Image and Thumbnail empty.
                                                    if (form1.settings.SeparateMediaTable)
                                                    {
                                                        if (!duplicateFile)
                                                        {
                                                            // Save image in separate SQLite Images table
                                                            insertImage.Parameters[0].Value = idImage;
                                                            insertImage.Parameters[1].Value = blobImage;
                                                            insertImage.Parameters[2].Value = blobThumbNail;
                                                            insertImage.ExecuteNonQuery();

                                                            if (picType == (byte)PicType.Picture)
                                                                okPictures++;
                                                            else if (picType == (byte)PicType.Document)
                                                                okDocuments++;
                                                            else if (picType == (byte)PicType.Sound)
                                                                okAudio++;
                                                            else if (picType == (byte)PicType.Video)
                                                                okVideo++;
                                                        }

                                                        // Save image reference in original SQLite table
                                                        insert.Parameters[values.Length].Value = "";
                                                        insert.Parameters[values.Length + 1].Value = "";
                                                        insert.Parameters[values.Length + 2].Value = idImage++;
                                                    }
                                                    else
                                                    {
                                                        // Save reduced resolution image in original SQLite table
                                                        insert.Parameters[values.Length].Value = image;
                                                        insert.Parameters[values.Length + 1].Value = thumbNail;
                                                        insert.Parameters[values.Length + 2].Value = 0;

                                                        if (picType == (byte)PicType.Picture)
                                                            okPictures++;
                                                        else if (picType == (byte)PicType.Document)
                                                            okDocuments++;
                                                        else if (picType == (byte)PicType.Sound)
                                                            okAudio++;
                                                        else if (picType == (byte)PicType.Video)
                                                            okVideo++;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure the row still goes in, with empty
                                                    // media. The path is removed from duplicateCheck so
                                                    // a later row with the same path tries the file
                                                    // again instead of reusing an id with no Images row.
                                                    errors++;
                                                    form1.LogMessage(ex.Message);
                                                    insert.Parameters[values.Length].Value = "";
                                                    insert.Parameters[values.Length + 1].Value = "";
                                                    insert.Parameters[values.Length + 2].Value = 0;
                                                    if (mediaPath != null && duplicateCheck.ContainsKey(mediaPath))
                                                    {
                                                        duplicateCheck.Remove(mediaPath);
                                                    }
                                                }
                                            }
                                            else if (picType == (byte)PicType.Url)
                                            {
                                                // Remove image from URL's
                                                insert.Parameters[values.Length].Value = "";
                                                insert.Parameters[values.Length + 1].Value = "";
                                                insert.Parameters[values.Length + 2].Value = -1;
                                            }
                                        }
                                    }

                                    // Runs for every row that wasn't skipped by the continue,
                                    // using the parameter values set above; tblBR extras keep this
                                    // row's values.
                                    insert.ExecuteNonQuery();
                                }

                                // Insert family file details
                                if (tableName == "tblHR")
                                {
                                    // Three extra tblHR rows record the read-only flag as "1" or
                                    // "0", the source path with single quotes doubled (e.g.
                                    // O'Brien becomes O''Brien) and the sync time in dd-MMM-yyyy
                                    // HH:mm:ss form.
                                    createTable.CommandText = string.Format("INSERT INTO tblHR (Item, Setting) VALUES ('FAMILIES_READONLY', '{0}')", readOnly ? "1" : "0");
                                    createTable.ExecuteNonQuery();
                                    createTable.CommandText = string.Format("INSERT INTO tblHR (Item, Setting) VALUES ('FAMILIES_SOURCEFILE', '{0}')", inputFile.Replace("'", "''"));
                                    createTable.ExecuteNonQuery();
                                    createTable.CommandText = string.Format("INSERT INTO tblHR (Item, Setting) VALUES ('FAMILIES_SYNCDATETIME', '{0}')", DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                                    createTable.ExecuteNonQuery();
                                }

                                if (cancelled) break;
                                if (form1.settings.Tracing) form1.LogMessage("Copied data to " + tableName);

                                // Update the next free IDIR when there are holes in the data
                                if (tableName == "tblIR" && nextIdIR != maxIdIR + 1)
                                {
                                    createTable.CommandText = string.Format("UPDATE tblIR SET IDAR = {0} WHERE ID = 1", maxIdIR + 1);
                                    createTable.ExecuteNonQuery();
                                }

                                // Update the next free IDMR when there are holes in the data
                                if (tableName == "tblMR" && nextIdMR != maxIdMR + 1)
                                {
                                    createTable.CommandText = string.Format("UPDATE tblMR SET IDTRSeal = {0} WHERE ID = 1", maxIdMR + 1);
                                    createTable.ExecuteNonQuery();
                                }

                                // The label is set with the final row count of the table, and a
                                // cancel here stops the conversion before this table's data is
                                // committed.
                                cancelled = form1.SetLabelAction(string.Format("Converting {0} to SQLite: {1} - {2} records",
                                    Path.GetFileNameWithoutExtension(inputFile), tableName, row));
                                if (cancelled) break;

                                if (form1.settings.Tracing) form1.LogMessage("Committing transaction");
                                dbTransaction.Commit();
                            }
                        }

                        // A new insert command is built for every table, so this one is released
                        // before the next table starts.
                        insert.Dispose();

                        // Update progress bar
                        cancelled = updateProgress((rowIndex + 1) * 100 / tables.Rows.Count);
                        if (cancelled) break;
                    }
                }

                // Runs even after a cancel break; its return value is ignored here.
                updateProgress(100);

                if (form1.settings.Tracing) form1.LogMessage("Closing SQLite file");

                if (insertImage != null) insertImage.Dispose();
            }

            // Close MS Jet
            cn.Close();
            cn.Dispose();

            // This runs finalizers for commands that were not disposed, so their handles on the
            // files are let go before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The pause also runs when the transfer was cancelled, before the exception below is
            // thrown.
            System.Threading.Thread.Sleep(1000);

            // The SQLite file stays on disk with the tables committed before the cancel.
            if (cancelled) throw new Exception("Transfer was cancelled by user");

            StringBuilder result = new StringBuilder();

            if (form1.settings.Tracing)
                form1.LogMessage("Conversion complete");

            result.Append(string.Format("{0} errors, {1} individuals, {2} families",
                errors,
                individuals,
                families));

            // Media counts appear only for the media types that the settings allowed to be copied.
            if (form1.settings.CopyPictures)
                result.Append(string.Format(", {0} pictures",
                    okPictures));

            if (form1.settings.CopyDocuments)
                result.Append(string.Format(", {0} documents",
                    okDocuments));

            if (form1.settings.CopyAudio)
                result.Append(string.Format(", {0} sound files",
                    okAudio));

            if (form1.settings.CopyVideo)
                result.Append(string.Format(", {0} video files",
                    okVideo));

            return result.ToString();
        }

        /// <summary>
        /// Turns a media folder id and file name into a full path. For version 8 or later it
        /// expands the placeholders in the tblBP folder and joins the name without checking that
        /// the file exists; it returns null when the id is unknown. For earlier versions it tries
        /// several folders in turn and returns the first existing file, or "" when none matches.
        /// </summary>
        private static string GetMediaPath(int idBPPic, string filename, Dictionary<int, string> imagePaths)
        {
            string result;
            if (majorVersion >= 8) // New as from Legacy 8, stored in table tblBP
            {
                if (!pathDictionary.ContainsKey(idBPPic))
                    return null;
                string bpPath = pathDictionary[idBPPic];
                // Each placeholder is replaced case-insensitively. A null setting used as the
                // replacement, such as a defaultMediaFolder that was never read, removes the
                // placeholder, because StringBuilder.Append ignores a null string.
                bpPath = Replace(bpPath, "[Default Media Folder]", defaultMediaFolder, StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[My Documents]", Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[Family File Folder]", familyFileFolder, StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[My Pictures]", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[Desktop]", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[MyDocsLFTPath]", Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree"), StringComparison.InvariantCultureIgnoreCase);
                bpPath = Replace(bpPath, "[AppPath]", form1.settings.LegacyPath, StringComparison.InvariantCultureIgnoreCase);
                if (!string.IsNullOrEmpty(bpPath))
                {
                    // Trailing backslashes are stripped, e.g. "C:\Media\\" becomes "C:\Media", and
                    // Path.Combine then adds a single separator.
                    while (bpPath[bpPath.Length - 1] == '\\')
                        bpPath = bpPath.Substring(0, bpPath.Length - 1);
                }
                // If filename is itself a rooted path, Path.Combine returns it unchanged and the
                // folder is ignored.
                result = Path.Combine(bpPath, filename);
            }
            else // Pre Legacy 8
            {
                // Media location set up in FDB
                string folder;
                // The folder from the media's own location id is tried first, then the application
                // folder, its Pictures subfolder and the user's default picture path setting.
                // Last, every known location is scanned.
                if (imagePaths.ContainsKey(idBPPic))
                {
                    folder = imagePaths[idBPPic];
                    if (!string.IsNullOrEmpty(folder))
                    {
                        result = Path.Combine(folder, filename);
                        if (File.Exists(result))
                            return result;
                    }
                }

                // Check Legacy folder
                folder = form1.settings.LegacyPath;
                if (!string.IsNullOrEmpty(folder))
                {
                    result = Path.Combine(folder, filename);
                    if (File.Exists(result))
                        return result;
                }

                // Check Pictures folder
                folder = Path.Combine(form1.settings.LegacyPath, "Pictures");
                if (!string.IsNullOrEmpty(folder))
                {
                    result = Path.Combine(folder, filename);
                    if (File.Exists(result))
                        return result;
                }

                // Check Legacy Settings folder
                folder = form1.GetUserSetting(form1.DefaultPicturePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    result = Path.Combine(folder, filename);
                    if (File.Exists(result))
                        return result;
                }

                // Check anywhere for this file
                result = "";
                // Bad folder text makes Path.Combine or File.Exists throw, and such an entry is
                // skipped instead of ending the search.
                foreach (string path in imagePaths.Values)
                {
                    try
                    {
                        string test = Path.Combine(path, filename);
                        if (File.Exists(test))
                        {
                            result = test;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns whether a tblBR row's media should be copied. The media type's setting is
        /// checked first; for pictures the preferred-only setting also rejects rows with picPref 0.
        /// Then the owner type's setting is checked: 0 is an individual, and the three lists group
        /// other owner codes. Codes in no list and URL rows pass the type stage and need no owner
        /// setting.
        /// </summary>
        private static bool CheckMediaCopy(byte picType, byte idType, byte picPref)
        {
            // Check if media is to be copied
            List<int> domainsTBE = new List<int>() { 1, 2, 3, 4, 20, 30, 50, 72 }; // Event
            List<int> domainsTSS = new List<int>() { 40, 41}; // Source
            List<int> domainsTPL = new List<int>() { 70, 71 }; // Place

            if (picType == (byte)PicType.Picture)
            {
                if (!form1.settings.CopyPictures)
                    return false;
                if (form1.settings.CopyPreferredPicturesOnly && picPref == 0)
                    return false;
            }
            else
            {
                if (picType == (byte)PicType.Document && !form1.settings.CopyDocuments)
                    return false;
                if (picType == (byte)PicType.Sound && !form1.settings.CopyAudio)
                    return false;
                if (picType == (byte)PicType.Video && !form1.settings.CopyVideo)
                    return false;
            }

            if (idType == 0 && !form1.settings.CopyIndividualPictures)
                return false;
            if (domainsTBE.Contains(idType) && !form1.settings.CopyEventPictures)
                return false;
            if (domainsTSS.Contains(idType) && !form1.settings.CopySourcePictures)
                return false;
            if (domainsTPL.Contains(idType) && !form1.settings.CopyPlacePictures)
                return false;

            return true;
        }

        /// <summary>
        /// Replaces every occurrence of oldValue using the given comparison, which string.Replace
        /// on these targets couldn't do case-insensitively. For example, replacing "[desktop]" in
        /// "[Desktop]\a.jpg" ignoring case yields the desktop folder followed by \a.jpg.
        /// </summary>
        public static string Replace(string str, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                // The search resumes after the replaced text, so a newValue that contains oldValue
                // is not replaced again.
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            // Appends the text after the last match, or the whole string when there was no match.
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }
    }
}
