/*
 * Copies a family-tree database from an SQLite file into a new Access .fdb file made from a
 * version-specific template. Convert reads version settings from tblHR to pick the template and
 * caches media folders from tblBP. Then, for each user table of the copied template, it builds
 * literal INSERT statements from the same-named SQLite table, renaming some columns and rewriting
 * rich-text, null and key values. Links in tblBR can write stored image and media blobs to disk
 * through GetMediaPath, GetMediaFolder, IsInsideFolder and ReplaceStandardTokens. Run state lives
 * in static fields reset by Convert, and progress and cancellation flow through the form and the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace FamiliesSync
{
    /// <summary>
    /// Progress callback: receives a completion percentage from 0 to 100, and Convert treats a true
    /// return as a request to cancel.
    /// </summary>
    public delegate bool UpdateProgressDelegate(int progress);

    /// <summary>
    /// Static-only converter whose fields carry the state of one Convert call at a time, so two
    /// conversions running together would share counters, caches and the form reference.
    /// </summary>
    public class SqliteToFdb
    {
        /// <summary>
        /// Holds the latest cancel answer from the form or the callback; the table loop breaks when
        /// a check finds it true, and Convert throws at the end if it is still true.
        /// </summary>
        static bool cancelled = false;
        static string picPath;
        /// <summary>
        /// IDBP of the biography-path row whose folder equals newMediaPath. A value of 0 means none
        /// has been found yet; in that case the first tblBR column written inserts a new tblBP row
        /// and stores its identity here.
        /// </summary>
        static int idBP;
        static Form1 form1;
        /// <summary>
        /// Maps IDBP to its PicPath after token replacement, each entry ending in exactly one
        /// backslash; GetMediaFolder reads it.
        /// </summary>
        static Dictionary<int, string> pathDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Counted from non-zero IDIR values in tblIR, and families from non-zero IDMR values in
        /// tblMR, for the returned summary.
        /// </summary>
        static int individuals;
        static int families;
        static int okPictures;
        static int okDocuments;
        static int okAudio;
        static int okVideo;
        /// <summary>
        /// Incremented for each failed read, failed insert or failed media write; each failure is
        /// also logged through the form.
        /// </summary>
        static int errors;
        /// <summary>
        /// The tblHR Version setting; its first character decides in GetMediaFolder whether cached
        /// biography paths are used.
        /// </summary>
        static string fileVersion;
        /// <summary>
        /// Fallback media folder under the user's Documents folder, computed at the start of each
        /// Convert and substituted for the [Default Media Folder] token.
        /// </summary>
        static string defaultMediaFolder;

        /// <summary>
        /// Returns an empty string if the user declines the copy-media prompt. Otherwise it returns
        /// a summary such as "2 errors, 150 individuals, 60 families, 40 pictures", which reads "40
        /// new pictures" when copyMedia is false. It throws when the source is unusable, the
        /// version is unsupported or the user cancels. outputFile is overwritten by the template,
        /// and blobs linked with IDBPPic -1 are written into newMediaPath.
        /// </summary>
        public static string Convert(Form1 f1, string inputFile, string outputFile, string newMediaPath, bool copyMedia, UpdateProgressDelegate updateProgress)
        {
            // Resets every static counter and run value so nothing carries over from a previous
            // conversion.
            cancelled = false;
            form1 = f1;
            individuals = families = 0;
            okPictures = okDocuments = okAudio = okVideo = errors = 0;
            picPath = null;
            idBP = 0;

            // Must be set before ReplaceStandardTokens runs below, because that method substitutes
            // this folder for a token.
            defaultMediaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree\\Media");

            // The prompt comes before any file is opened, so declining it leaves the output and
            // media folders untouched.
            if (copyMedia && MessageBox.Show(f1, SR.GetString("_CopyMediaWarning"), SR.GetString("CopyMedia"), 
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return "";

            if (form1.settings.Tracing)
            {
                form1.LogMessage("Converting file " + inputFile);
            }
            // The using block closes the SQLite connection on every exit path, including the
            // rethrow at the end.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + inputFile + ";Version=3"))
            {
                conn.Open();
                try
                {
                    // Get the file version and take action as required
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT Setting FROM tblHR WHERE Item = 'Version'", conn))
                    {
                        // ExecuteScalar returns null when tblHR has no Version row, and the next
                        // check turns that into an invalid-file error.
                        fileVersion = (string)(cmd.ExecuteScalar());
                    }
                    if (fileVersion == null) throw new Exception("This is not a valid SQLite file");
                    if (fileVersion.StartsWith("GED")) throw new Exception("This file originated from a GEDCOM file and cannot be transferred to Legacy");

                    string fileLegacyVersion = "9.0";
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT Setting FROM tblHR WHERE Item = 'LegacyVer'", conn))
                    {
                        // A missing LegacyVer row keeps the 9.0 default, so such files get
                        // new9-0.fdb.
                        fileLegacyVersion = (string)(cmd.ExecuteScalar()) ?? fileLegacyVersion;
                    }

                    string templateFile;
                    // Checks run in order and the first match wins. 6.0, 7.0 and 7.4 are tested
                    // before the Version value 7o, so a 7o file with LegacyVer 7.5 gets
                    // new7-5o.fdb rather than new7-5.fdb. Template names are relative paths, so
                    // they resolve against the process's current directory.
                    if (fileLegacyVersion.StartsWith("6.0"))
                    {
                        templateFile = "new6-0.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("7.0"))
                    {
                        templateFile = "new7-0.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("7.4"))
                    {
                        templateFile = "new7-4.fdb";
                    }
                    else if(fileVersion == "7o")
                    {
                        templateFile = "new7-5o.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("7.5"))
                    {
                        templateFile = "new7-5.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("8.0"))
                    {
                        templateFile = "new8-0.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("9.0"))
                    {
                        templateFile = "new9-0.fdb";
                    }
                    else if (fileLegacyVersion.StartsWith("10.0"))
                    {
                        templateFile = "new10-0.fdb";
                    }
                    else
                    {
                        // Any other LegacyVer ends the conversion before the output file is
                        // created; the message shows the Version setting rather than LegacyVer.
                        throw new Exception("Unsupported file version " + fileVersion);
                    }
                    int.Parse(fileLegacyVersion.Substring(0, 1));

                    // Cache locations of people's pictures as referenced in biography paths tables
                    // They are stored in the biography paths table as the filesystem path, such as C:\users\...\Documents\My Pictures\
                    // and referenced in multimedia links as the filename
                    try
                    {
                        // The dictionary is static, so it is cleared here to drop folders cached
                        // by an earlier conversion.
                        pathDictionary.Clear();
                        // Every tblBP row is read, and rows with an empty PicPath are ignored.
                        using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM tblBP", conn))
                        {
                            int idBPtmp = 0;
                            string path = "";
                            using (SQLiteDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // SQLite integers arrive as long and are narrowed to int for
                                    // the dictionary key.
                                    idBPtmp = (int)((long)rdr["IDBP"]);
                                    path = (string)(rdr["PicPath"]);
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // Example: a PicPath of [My Pictures]\Family\ becomes the
                                        // Pictures folder plus \Family after token replacement and
                                        // trailing-backslash removal. The next line then adds one
                                        // backslash back, so every cached folder ends in exactly
                                        // one.
                                        path = ReplaceStandardTokens(path, outputFile);
                                        if (!path.EndsWith("\\")) path += "\\";
                                        if (!string.IsNullOrEmpty(path)) pathDictionary[idBPtmp] = path;
                                        // A case-insensitive exact match with newMediaPath lets
                                        // tblBR rows reuse that IDBP instead of inserting a new
                                        // tblBP row. Because cached paths end in a backslash,
                                        // newMediaPath only matches if it ends in one too.
                                        if (string.Compare(path, newMediaPath, true) == 0) idBP = idBPtmp;
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failure here, such as a null PicPath failing the string cast, is only
                        // logged; conversion goes on with whatever folders were cached before it.
                        form1.LogMessage("Getting media paths: " + ex.Message);
                    }
                    // The output starts as a copy of the template and replaces any existing file,
                    // so the target schema comes from the template rather than from the SQLite
                    // file.
                    File.Copy(templateFile, outputFile, true);
                    // The Jet 4.0 OLE DB provider opens the copied .fdb as an Access database.
                    using (OleDbConnection connFdb = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + outputFile + "; Persist Security Info=False;"))
                    {
                        if (form1.settings.Tracing)
                        {
                            form1.LogMessage("Creating file " + outputFile);
                        }
                        connFdb.Open();
                        // Restricting the fourth restriction column (table type) to Table lists
                        // only ordinary tables, and column 2 of each row is the table name. Each
                        // such table is then selected by the same name from SQLite, so a missing
                        // SQLite table makes that SELECT throw out of Convert.
                        DataTable schema = connFdb.GetSchema("Tables", new string[] { null, null, null, "Table" });
                        // Each iteration converts one table end to end: schema, defaults, field
                        // mapping, row copy and commit, then progress.
                        for (int tbl = 0; tbl < schema.Rows.Count; tbl++)
                        {
                            // Update progress
                            string table = schema.Rows[tbl][2].ToString();
                            // The return value of SetLabelAction is taken as the cancel flag and
                            // checked before any work is done on the table.
                            cancelled = form1.SetLabelAction(string.Format("Converting {0} from SqLite: {1}", Path.GetFileNameWithoutExtension(inputFile), table));
                            if (cancelled) break;
                            // TableDirect with the bare table name is used only to read the column
                            // schema below.
                            OleDbCommand cmdFdb = new OleDbCommand(table, connFdb);
                            cmdFdb.CommandType = CommandType.TableDirect;

                            // Get the schema of the ORIGINAL table so we can get the datatypes of each field
                            DataTable structSchema;
                            using (OleDbDataReader reader = cmdFdb.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                // GetSchemaTable yields one row per column, with ColumnName and
                                // its .NET DataType; these drive both the column list and how each
                                // value is formatted.
                                structSchema = reader.GetSchemaTable();
                            }

                            // Get a dictionary of the default value of each column in the Access table
                            DataRow[] schemaCols = connFdb.GetSchema("Columns").Select("[TABLE_NAME]='" + table + "'");
                            // Defaults come from COLUMN_DEFAULT in the Columns schema, keyed by
                            // the name in item 3 (COLUMN_NAME); only tblIR uses them, to drop
                            // values equal to the default.
                            Dictionary<string, object> defaultValues = new Dictionary<string, object>();
                            foreach (DataRow col in schemaCols)
                            {
                                string colName = (string)col.ItemArray[3];
                                if (colName == "Order") colName = "OrderX";      // Order and References are Sqlite keywords: 
                                if (colName == "References") colName = "ReferencesX";  // we renamed the FDB columns 
                                defaultValues.Add(colName, col["COLUMN_DEFAULT"]);
                            }
                            // Command for the inserts into the Access table
                            using (OleDbCommand infoCmd = connFdb.CreateCommand())
                            {
                                infoCmd.CommandType = CommandType.Text;
                                // fields maps each SQLite column name to its Access column name,
                                // and the two differ only for Order and References. columnTypes
                                // holds each Access column's .NET type.
                                Dictionary<string, DbType> fieldType = new Dictionary<string, DbType>();
                                Dictionary<string, string> fields = new Dictionary<string, string>();
                                Dictionary<string, Type> columnTypes = new Dictionary<string, Type>();
                                foreach (DataRow drField in structSchema.Rows)
                                {
                                    string fdbFieldName = (string)drField["ColumnName"];
                                    Type dataType = (Type)drField["DataType"];
                                    columnTypes[fdbFieldName] = dataType;
                                    // Int32, Int16, Byte and Double map directly; every other
                                    // type, dates and booleans included, falls back to String.
                                    DbType dbType = DbType.String;
                                    if (dataType == typeof(int))
                                        dbType = DbType.Int32;
                                    else if (dataType == typeof(short))
                                        dbType = DbType.Int16;
                                    else if (dataType == typeof(byte))
                                        dbType = DbType.Byte;
                                    else if (dataType == typeof(double))
                                        dbType = DbType.Double;
                                    fieldType[fdbFieldName] = dbType;
                                    string sqliteFieldName;
                                    if (fdbFieldName == "Order")
                                        sqliteFieldName = "OrderX";
                                    else if (fdbFieldName == "References")
                                        sqliteFieldName = "ReferencesX";
                                    else
                                        sqliteFieldName = fdbFieldName;
                                    fields[sqliteFieldName] = fdbFieldName;
                                }

                                // Now select the rows from Sqlite
                                using (SQLiteCommand cmdRdr = new SQLiteCommand(string.Format("SELECT * FROM {0}", table), conn))
                                {
                                    // SELECT * brings every SQLite column, but only those also
                                    // listed in fields are used.
                                    using (SQLiteDataReader rdr = cmdRdr.ExecuteReader())
                                    {
                                        // columns keeps the reader ordinal of each mapped column
                                        // whose ordinal is not negative; a column absent from
                                        // columns is left out of every INSERT for this table.
                                        Dictionary<string, int> columns = new Dictionary<string, int>();
                                        foreach (String key in fields.Keys)
                                        {
                                            int ordinal = rdr.GetOrdinal(key);
                                            if (ordinal >= 0)
                                            {
                                                columns[key] = ordinal;
                                            }
                                        }
                                        // Counters that renumber IDHL and IDHB from 1 within this
                                        // table; rows counts rows read, for the progress labels.
                                        int iStyle = 1;
                                        int iBackdrop = 1;
                                        int rows = 0;
                                        // Each table gets one transaction. Its inserts become
                                        // permanent only at Commit after the row loop, and single
                                        // insert failures inside it do not abort it.
                                        using (OleDbTransaction tx = connFdb.BeginTransaction())
                                        {
                                            infoCmd.Transaction = tx;
                                            while (true)
                                            {
                                                try
                                                {
                                                    // Read is guarded because a row can fail to convert
                                                    // while being read. Any such failure ends this
                                                    // table's loop, and rows already inserted are still
                                                    // committed.
                                                    if (!rdr.Read()) break;
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If an invalid cast exception happens on tblHL, just presume we are transferring a Family Tree Maker 2014 file
                                                    // where we have handled the write-in but it is a non-XLS style sheet
                                                    if (table != "tblHL")
                                                    {
                                                        errors++;
                                                        form1.LogMessage(string.Format("Error reading table {0}: {1}", table, ex.Message));
                                                    }
                                                    break;
                                                }
                                                // It is possible that user has added styles and backdrops to the FTM file and if so these are the indexes: we do not
                                                // need the now, since Legacy only has stock styles and backdrops
                                                if (table == "tblHL")
                                                {
                                                    // iStyle only rises when an IDHL value is written,
                                                    // so once 200 rows have been numbered, the remaining
                                                    // tblHL rows are skipped. The skip comes before rows
                                                    // is incremented, so those rows do not appear in
                                                    // progress labels.
                                                    if (iStyle > 200) continue;
                                                }
                                                // The column list and the value list are built side
                                                // by side. Both start out ending in an opening
                                                // parenthesis, which is how the separator checks
                                                // below detect the first column.
                                                StringBuilder sb = new StringBuilder();
                                                StringBuilder sbValues = new StringBuilder();
                                                sb.Append(string.Format("INSERT INTO {0} (", table));
                                                sbValues.Append(") VALUES (");

                                                rows++;
                                                // Example: on the 100th, 200th and later hundredth
                                                // rows, the label shows the running count. A cancel
                                                // here leaves the loop before that row is inserted.
                                                if (rows % 100 == 0)
                                                {
                                                    // Update progress on label every 100 rows
                                                    cancelled = form1.SetLabelAction(string.Format("Converting {0} from SqLite: {1} - {2} records",
                                                        Path.GetFileNameWithoutExtension(inputFile), table, rows));
                                                    if (cancelled) break;
                                                }

                                                bool skip = false;      // If we see anything in FTM specific tables, skip the record
                                                foreach (String key in fields.Keys)
                                                {
                                                    string fdbField = fields[key];
                                                    // fields is walked in schema order, so the column
                                                    // and value lists stay aligned; skipping a key here
                                                    // leaves both lists untouched.
                                                    if (!columns.ContainsKey(key)) continue;

                                                    // Get value from reader and column type
                                                    int ordinal = columns[key];
                                                    object value;
                                                    try
                                                    {
                                                        // A failed read of one column only drops that column
                                                        // from this INSERT; the row itself is still written.
                                                        value = rdr[ordinal];
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // If it isn't there, skip it
                                                        continue;
                                                    }

                                                    // Counting happens before the default and skip
                                                    // checks, so each tblIR or tblMR row with a non-zero
                                                    // key is counted once, even if its insert later
                                                    // fails.
                                                    if (table == "tblIR" && fdbField == "IDIR" && value.ToString() != "0")
                                                    {
                                                        // Count of individuals
                                                        individuals++;
                                                    }
                                                    else if (table == "tblMR" && fdbField == "IDMR" && value.ToString() != "0")
                                                    {
                                                        // Count of families
                                                        families++;
                                                    }

                                                    // Skip the value if it equals the column's default
                                                    Type dataType;
                                                    if (table == "tblIR" && defaultValues.ContainsKey(fdbField))
                                                    {
                                                        // Example: a COLUMN_DEFAULT of "0" loses its quotes
                                                        // and becomes 0, so a source value of 0 is omitted
                                                        // and Access supplies the default instead. Defaults
                                                        // that are not strings are ignored.
                                                        string defaultValueString = defaultValues[fields[key]] as string;
                                                        if (defaultValueString != null)
                                                        {
                                                            defaultValueString = defaultValueString.Replace("\"", "");
                                                            if (value.ToString() == defaultValueString) continue;
                                                        }
                                                    }
                                                    // A single GEDCOM_ or FAMILIES_ Item value marks the
                                                    // whole tblHR row as skipped; break leaves the
                                                    // column loop, and the partly built lists are
                                                    // discarded.
                                                    if (table == "tblHR" && fdbField == "Item")
                                                    {
                                                        // See above: we want to skip FTM family file specific stuff
                                                        if (value.ToString().StartsWith("GEDCOM_") ||
                                                            value.ToString().StartsWith("FAMILIES_"))
                                                        {
                                                            skip = true;
                                                            break;
                                                        }
                                                    }
                                                    // Add comma separator  for the colunn name where this isn't the first column to be appended
                                                    if (sb[sb.Length - 1] != '(')
                                                    {
                                                        // Example: after [IDIR] the text reads INSERT INTO
                                                        // tblIR ([IDIR], so the next column gets a comma
                                                        // first. A finished statement looks like INSERT INTO
                                                        // tblIR ([IDIR], [Sex]) VALUES (5, 'M');
                                                        sb.Append(", ");
                                                    }
                                                    // Square brackets let Access reserved words such as
                                                    // Order and References be used as column names.
                                                    sb.Append("[" + fdbField + "]");
                                                    if (sbValues[sbValues.Length - 1] != '(')
                                                    {
                                                        sbValues.Append(", ");
                                                    }
                                                    // The Access column type, not the SQLite value type,
                                                    // decides how the value is written below.
                                                    dataType = columnTypes[fdbField];

                                                    // Where we need a new biography path to point to the path we are pasting in, create it
                                                    // Note this comes from the earlier read of biography paths that we did
                                                    if (table == "tblBR" && idBP == 0)
                                                    {
                                                        // Runs the first time a tblBR column is reached
                                                        // while idBP is still 0. It inserts a tblBP row
                                                        // holding newMediaPath, with apostrophes doubled for
                                                        // the SQL literal, inside the current transaction.
                                                        // @@Identity then returns the new IDBP, which makes
                                                        // idBP non-zero for the rest of the run.
                                                        infoCmd.CommandType = CommandType.Text;
                                                        string newpath = newMediaPath.Replace("'", "''");
                                                        infoCmd.CommandText = string.Format("INSERT INTO tblBP ([PicPath]) VALUES ('{0}')", newpath);
                                                        infoCmd.ExecuteNonQuery();
                                                        infoCmd.CommandText = "Select @@Identity";
                                                        idBP = (int)infoCmd.ExecuteScalar();
                                                    }

                                                    // tblBR contains media links. Do we need to copy the media across
                                                    if (table == "tblBR" && fdbField == "IDBPPic")
                                                    {
                                                        // The SQLite integer arrives as long and is narrowed
                                                        // to int.
                                                        int idRef = (int)(long)value;
                                                        string destFile = "";
                                                        // If the FK is -1, obtain the directly linked resource rather than the one referenced in the path
                                                        // although that's a fallback
                                                        if (idRef == -1)
                                                        {
                                                            // An IDBPPic of -1 means the picture exists only in
                                                            // the Images table. The link is pointed at idBP, and
                                                            // the blob is always saved into newMediaPath under
                                                            // PicName, whether or not copyMedia is set.
                                                            idRef = idBP;

                                                            try
                                                            {
                                                                long imageId = (long)rdr["ImageId"];
                                                                // The blob is decoded into a Bitmap and saved from
                                                                // there, so a blob that is not a readable image
                                                                // fails and is logged.
                                                                using (SQLiteCommand blobRdr = new SQLiteCommand("SELECT Image FROM Images WHERE ImageId = " + imageId.ToString(), conn))
                                                                using (MemoryStream stream = new MemoryStream((byte[])blobRdr.ExecuteScalar()))
                                                                using (Bitmap img = new Bitmap(stream))
                                                                {
                                                                    // PicName, read from the same tblBR row, names the
                                                                    // saved file.
                                                                    string destMediaFile = (string)rdr["PicName"];
                                                                    if (!Directory.Exists(newMediaPath)) Directory.CreateDirectory(newMediaPath);
                                                                    destFile = Path.Combine(newMediaPath, destMediaFile);
                                                                    // Path.Combine returns PicName unchanged when it is
                                                                    // rooted, and a name with .. segments can climb out
                                                                    // of the folder. The full path is therefore checked
                                                                    // to lie within newMediaPath before saving.
                                                                    if (!IsInsideFolder(newMediaPath, destFile))
                                                                        throw new IOException("Invalid media file name " + destMediaFile);
                                                                    img.Save(destFile);
                                                                    okPictures++;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // destFile is still empty in this message if the
                                                                // failure came before the destination was worked
                                                                // out.
                                                                errors++;
                                                                form1.LogMessage(string.Format("Failed to write new picture to {0}", destFile));
                                                                form1.LogMessage(ex.Message);
                                                            }
                                                        }
                                                        // otherwise the reference is obtained by linking to the media linked into the file by the
                                                        // nested biography paths record
                                                        else
                                                        {
                                                            // With copyMedia off, linked pictures and media are
                                                            // not written, but the IDBPPic value is still copied
                                                            // below.
                                                            if (copyMedia)
                                                            {
                                                                long picType = (long)rdr["PicType"];
                                                                if (picType == (long)Database.MediaType.Picture)
                                                                {
                                                                    string destMediaFile = (string)rdr["PicName"];
                                                                    // The destination is the file's folder from tblBP,
                                                                    // or the default media folder, with tokens replaced
                                                                    // again, so the picture goes back to the folder its
                                                                    // IDBPPic points at.
                                                                    string destMediaPath = GetMediaPath(idRef, destMediaFile);
                                                                    destMediaPath = ReplaceStandardTokens(destMediaPath, outputFile);
                                                                    // An existing file at that path is never
                                                                    // overwritten.
                                                                    if(!File.Exists(destMediaPath))
                                                                    { 
                                                                    long imageId = 0;
                                                                    try
                                                                    {
                                                                            imageId = (long)rdr["ImageId"];
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                    // A missing or null ImageId leaves imageId at 0, and
                                                                    // then nothing is written for this link.
                                                                    if (imageId > 0)
                                                                    {
                                                                        try
                                                                        {
                                                                            // GetMediaFolder gives the same folder that
                                                                            // GetMediaPath started from, so this rejects names
                                                                            // that would escape it. CreateDirectory then builds
                                                                            // any missing folders before the save.
                                                                            if (!IsInsideFolder(GetMediaFolder(idRef), destMediaPath))
                                                                                throw new IOException("Invalid media file name " + destMediaFile);
                                                                            Directory.CreateDirectory(Path.GetDirectoryName(destMediaPath));
                                                                            using (SQLiteCommand imageRdr = new SQLiteCommand("SELECT Image FROM Images WHERE ImageId = " + imageId.ToString(), conn))
                                                                            {
                                                                                using (MemoryStream stream = new MemoryStream((byte[])imageRdr.ExecuteScalar()))
                                                                                {
                                                                                    using (Bitmap img = new Bitmap(stream))
                                                                                        img.Save(destMediaPath);
                                                                                }
                                                                            }
                                                                            // okPictures counts only files actually saved.
                                                                            okPictures++;
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            errors++;
                                                                            form1.LogMessage(string.Format("Failed to write picture to {0}: {1}", destMediaPath, ex.Message));
                                                                        }
                                                                    }
                                                                    }
                                                                }
                                                                else if (picType == (long)Database.MediaType.Audio || picType == (long)Database.MediaType.Document || picType == (long)Database.MediaType.Video)
                                                                {
                                                                    // Audio, document and video links use PicSoundName
                                                                    // and are written as raw bytes. Unlike pictures, the
                                                                    // path gets no token replacement and its folder is
                                                                    // not created, so a missing folder makes File.Open
                                                                    // fail and the error is logged.
                                                                    string mediaFile = (string)rdr["PicSoundName"];
                                                                    string destMediaPath = GetMediaPath(idRef, mediaFile);
                                                                    if (!File.Exists(destMediaPath))
                                                                    {
                                                                        // The as long? cast turns a DBNull ImageId into
                                                                        // null, and so into 0.
                                                                        long imageId = rdr["ImageId"] as long? ?? 0;
                                                                        if (imageId > 0)
                                                                        {
                                                                            try
                                                                            {
                                                                                if (!IsInsideFolder(GetMediaFolder(idRef), destMediaPath))
                                                                                    throw new IOException("Invalid media file name " + mediaFile);
                                                                                using (SQLiteCommand mediaRdr = new SQLiteCommand("SELECT Image FROM Images WHERE ImageId = " + imageId.ToString(), conn))
                                                                                {
                                                                                    byte[] bytes = (byte[])mediaRdr.ExecuteScalar();
                                                                                    // FileMode.Create makes a new file or truncates an
                                                                                    // existing one; the File.Exists check above keeps
                                                                                    // existing files from reaching this point.
                                                                                    using (BinaryWriter binWriter = new BinaryWriter(File.Open(destMediaPath, FileMode.Create)))
                                                                                    {
                                                                                        binWriter.Write(bytes);
                                                                                    }
                                                                                }
                                                                                if (picType == (long)Database.MediaType.Audio)
                                                                                {
                                                                                okAudio++;
                                                                                }
                                                                                else if (picType == (long)Database.MediaType.Document)
                                                                                {
                                                                                okDocuments++;
                                                                                }
                                                                                else if (picType == (long)Database.MediaType.Video)
                                                                                {
                                                                                    okVideo++;
                                                                                }
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                errors++;
                                                                                form1.LogMessage(string.Format("Failed to write media file to {0}: {1}", destMediaPath, ex.Message));
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The key written is idRef, so a -1 link is stored
                                                        // as idBP.
                                                        sbValues.Append(idRef.ToString());
                                                    }
                                                    else if (table == "tblHL" && fdbField == "IDHL")
                                                    {
                                                        // IDHL and IDHB ignore the source value and number
                                                        // the rows 1, 2, 3 in read order.
                                                        sbValues.Append((iStyle++).ToString());
                                                    }
                                                    else if (table == "tblHB" && fdbField == "IDHB")
                                                    {
                                                        sbValues.Append((iBackdrop++).ToString());
                                                    }
                                                    else if (dataType == typeof(string))
                                                    {
                                                        // Null text is written as an empty string literal
                                                        // rather than NULL.
                                                        if (value is DBNull) value = "";
                                                        // For note-style text fields, the HTML tags b, i, u
                                                        // and sup and tab characters are rewritten as
                                                        // «»-bracketed markers. For example, <b>Born</b>
                                                        // becomes «b»Born«/b». Other string columns keep
                                                        // their tags.
                                                        if (fdbField.Contains("Note") || fdbField == "References" || fdbField == "Medical" ||
                                                            (fdbField == "Desc" && table == "tblER") ||
                                                            fdbField == "SrcNote" || fdbField == "SrcText" ||
                                                            fdbField == "SrcDetNote" || fdbField == "SrcDetText")
                                                        {
                                                            StringBuilder sbString = new StringBuilder((string)value);
                                                            sbString.Replace("<b>", "«b»");
                                                            sbString.Replace("</b>", "«/b»");
                                                            sbString.Replace("<i>", "«i»");
                                                            sbString.Replace("</i>", "«/i»");
                                                            sbString.Replace("<u>", "«u»");
                                                            sbString.Replace("</u>", "«/u»");
                                                            sbString.Replace("<sup>", "«sup»");
                                                            sbString.Replace("</sup>", "«/sup»");
                                                            sbString.Replace("\t", "«tab»");
                                                            value = sbString.ToString();
                                                        }
                                                        // Replace \n with \r\n for HTML format fields
                                                        string val = ((string)value).Replace("\n", "\r\n");

                                                        // And then fix for situations where a field already had \r\n before we changed the \n
                                                        for (; val.Contains("\r\r"); val = val.Replace("\r\r", "\r")) { }
                                                        // Example: a\r\nb becomes a\r\r\nb after the first
                                                        // replace, and a\r\nb again after the loop. Doubling
                                                        // apostrophes then keeps it's as one SQL literal,
                                                        // 'it''s'.
                                                        val = val.Replace("'", "''");
                                                        sbValues.Append("'" + val + "'");
                                                    }
                                                    else if (dataType == typeof(double) && !(value is DBNull))
                                                    {
                                                        double d = 0;
                                                        // The value is cast to string and parsed with the
                                                        // invariant culture, and a failed parse leaves 0.
                                                        // Output also uses the invariant culture, so 1.5
                                                        // stays 1.5 whatever the machine's locale.
                                                        double.TryParse((String)value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d);
                                                        sbValues.Append(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        // Access will not accept a NULL value so we need to set it to something default
                                                        if (value is DBNull)
                                                        {
                                                            // This also catches null doubles, which skip the
                                                            // branch above, so every null value that is not text
                                                            // is written as 0.
                                                            value = 0;
                                                        }
                                                        // Other values go in as their ToString text,
                                                        // unquoted.
                                                        sbValues.Append(value.ToString());
                                                    }
                                                }
                                                // Rows flagged by the tblHR filter produce no
                                                // statement at all.
                                                if (!skip)
                                                {
                                                    infoCmd.CommandText = sb.ToString() + sbValues.ToString() + ");";
                                                    try
                                                    {
                                                        // An OleDbException costs only this row: it is
                                                        // counted, logged with the full statement, and the
                                                        // loop goes on inside the same transaction. Other
                                                        // exception types propagate out of Convert.
                                                        infoCmd.ExecuteNonQuery();
                                                    }
                                                    catch (OleDbException ex)
                                                    {
                                                        errors++;
                                                        form1.LogMessage(string.Format("Error inserting record [{0}]: {1}", infoCmd.CommandText, ex.Message));
                                                    }
                                                }
                                            }
                                            // Final progress update on label for this table
                                            cancelled = form1.SetLabelAction(string.Format("Converting {0} from SQLite: {1} - {2} records", Path.GetFileNameWithoutExtension(inputFile), table, rows));
                                            // When the label update reports cancellation, the for
                                            // loop is left before Commit, so this table's inserts
                                            // are not committed when the transaction is disposed.
                                            if (cancelled) break;

                                            // Commit makes every successful insert of this table
                                            // permanent at once.
                                            tx.Commit();
                                        }
                                    }
                                }
                                // Update progress bar (as percentage)
                                cancelled = updateProgress.Invoke(((tbl + 1) * 100) / schema.Rows.Count);
                                // Example: the third of eight tables reports (2 + 1) * 100 / 8 =
                                // 37 percent, using integer division; the callback's return value
                                // can also cancel.
                                if (cancelled) break;
                            }
                        }
                    }

                    // 100 is reported even after a cancel, before the exception below is thrown.
                    updateProgress.Invoke(100);
                    if (cancelled) throw new Exception("Transfer was cancelled by user");
                    return string.Format("{0} errors, {1} individuals, {2} families, {3} {4}pictures",
                        errors, individuals, families, okPictures, copyMedia ? "" : "new ");
                }
                catch (Exception)
                {
                    // throw without an argument keeps the original stack trace, and the using
                    // block still disposes the connection.
                    throw;
                }
            }
        }

        /// <summary>
        /// Path.Combine returns filename unchanged if it is rooted, so the result may lie outside
        /// the folder; callers check it with IsInsideFolder before writing.
        /// </summary>
        private static string GetMediaPath(int idBPPic, string filename)
        {
            // Get the original directory from the biography paths and construct the filename or
            // use the default media folder
            return Path.Combine(GetMediaFolder(idBPPic), filename);
        }

        private static string GetMediaFolder(int idBPPic)
        {
            // Only Version values starting with 8 or 9 use the cached tblBP folder; other
            // versions, and IDBP values not in the cache, get defaultMediaFolder. Example: Version
            // 7o always yields the default folder.
            if (fileVersion[0] == '8' || fileVersion[0] == '9')
            {
                if (pathDictionary.ContainsKey(idBPPic))
                {
                    return pathDictionary[idBPPic];
                }
            }
            // Else assume default media folder is the original
            return defaultMediaFolder;
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, which collapses . and .. segments, and the
        /// folder gets exactly one trailing separator before a case-insensitive prefix test.
        /// Example: folder D:\Media accepts D:\Media\a.jpg but rejects D:\Media\..\a.jpg, which
        /// resolves to D:\a.jpg. It also rejects D:\Media2\a.jpg, which a plain prefix test would
        /// accept. An empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Expands the bracketed folder tokens in a stored path through one FdbToSqlite.Replace
        /// call per token, each case-insensitive. Family File Folder becomes the output file's
        /// folder and AppPath the path held in form1.settings, so form1 and defaultMediaFolder must
        /// be set before this is called.
        /// </summary>
        private static string ReplaceStandardTokens(string path, string outputPath)
        {
            // In FTB2012 and FTM2014 standard paths to the user media folders were: [\Default Media Folder]\**** etc
            // replace the UDF link
            path = FdbToSqlite.Replace(path, "[Default Media Folder]", defaultMediaFolder, StringComparison.InvariantCultureIgnoreCase);

            // In FFT2012, FTM2014 and Legacy 7.0 tokens used in path for biography media, slice the tree file name on the end of it and try and build a path from that
            // replace [My Documents]
            path = FdbToSqlite.Replace(path, "[My Documents]", Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringComparison.InvariantCultureIgnoreCase);

            // replace [Family File Folder]
            path = FdbToSqlite.Replace(path, "[Family File Folder]", Path.GetDirectoryName(outputPath), StringComparison.InvariantCultureIgnoreCase);

            // replace [My Pictures]
            path = FdbToSqlite.Replace(path, "[My Pictures]", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), StringComparison.InvariantCultureIgnoreCase);

            // replace [Desktop]
            path = FdbToSqlite.Replace(path, "[Desktop]", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringComparison.InvariantCultureIgnoreCase);

            // replace [MyDocsLFTPath]
            path = FdbToSqlite.Replace(path, "[MyDocsLFTPath]", 
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Legacy Family Tree"), StringComparison.InvariantCultureIgnoreCase);

            // replace [AppPath]
            path = FdbToSqlite.Replace(path, "[AppPath]", form1.settings.LegacyPath, StringComparison.InvariantCultureIgnoreCase);

            // Just in case
            if (!string.IsNullOrEmpty(path))
            {
                // Every trailing backslash is removed, so callers that need a folder add one back
                // themselves; an empty result is returned as it is.
                while (path[path.Length - 1] == '\\')
                    path = path.Substring(0, path.Length - 1);
            }

            return path;
        }
    }
}
