/*
 * Converts a small .fdb database to .sqlite with FdbToSqlite and back again with SqliteToFdb.
 * Rows, media copying and error counts are checked through the database contents and the summary
 * string each conversion returns. The constructor copies a template from the build folder into a
 * per-test temporary folder, fills its tables with SQL, writes a picture and a small binary file
 * beside it, and gives the window a Settings object that each test adjusts before converting.
 * Execute and Rows open a new SQLite connection on every call and use it for the .fdb file as
 * well. Tests that convert back call ToSqlite first, or write the .sqlite file themselves.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FamiliesSync.Tests
{
    public class LegacyTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string fdb;
        private readonly string sqlite;
        /// <summary>
        /// One window per test instance; both converters take it, and its settings and
        /// UpdateProgress method drive them.
        /// </summary>
        private readonly Form1 form1 = new Form1();

        // A Legacy 9 file from the build's template: John and Mary (F1) with their son Tom. The
        // folder is the default media folder (tblBP 1) and holds p1.jpg (2000 x 1000) and m.bin.
        public LegacyTests()
        {
            Directory.CreateDirectory(dir);
            fdb = Path.Combine(dir, "family.fdb");
            sqlite = Path.Combine(dir, "family.sqlite");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "new9-0.fdb"), fdb);
            // @p0 is the temporary folder, stored under the [fs122] item. The ID 1 row with IDIR 0
            // and the IDMR 0 row are blank rows: the tblIR check later expects the blank row "0
            // ", and the tblMR check filters out IDMR 0. Tom (IDIR 3) is linked to marriage 1
            // through tblCR.
            Execute(fdb, "INSERT INTO tblHR VALUES ('LegacyVer', '9.0.0.1'), ('Version', '9'), ('[fs122]', @p0);" +
                "INSERT INTO tblBP VALUES (1, '[Default Media Folder]');" +
                "INSERT INTO tblIR (ID, IDIR, IDAR) VALUES (1, 0, 4);" +
                "INSERT INTO tblIR (ID, IDIR, Surname, GivenName, Gender, BirthNote) VALUES (2, 1, 'Smith', 'John', 0, 'At «i»home«/i»')," +
                " (3, 2, 'Jones', 'Mary', 1, ''), (4, 3, 'Smith', 'Tom', 0, '');" +
                "INSERT INTO tblMR (ID, IDMR, IDIRHusb, IDIRWife, IDTRSeal, Notes) VALUES (1, 0, 0, 0, 2, ''), (2, 1, 1, 2, 0, 'Wed');" +
                "INSERT INTO tblCR (IDCR, IDMR, IDIR, \"Order\") VALUES (1, 1, 3, 1)", dir);
            // 2000 x 1000, so the 512 limit in ToSqlite gives 512 x 256 in the first test.
            using (Bitmap picture = new Bitmap(2000, 1000))
                picture.Save(Path.Combine(dir, "p1.jpg"), ImageFormat.Jpeg);
            // Ten zero bytes: too large for a 0 MB limit but within 1 MB. Because it is a file, no
            // folder can be made under it.
            File.WriteAllBytes(Path.Combine(dir, "m.bin"), new byte[10]);

            // A fresh Settings, without the window's save-on-change handler, so that no test
            // writes the user's settings; every setting the jobs read is set here.
            form1.settings = new Settings
            {
                Tracing = false, SeparateMediaTable = true, LegacyPath = "", CopyPictures = true, CopyPreferredPicturesOnly = false,
                CopyIndividualPictures = true, CopyEventPictures = true, CopySourcePictures = true, CopyPlacePictures = true,
                CopyDocuments = true, CopyAudio = true, CopyVideo = true, MaxDocumentSize = 5, MaxAudioSize = 5, MaxVideoSize = 5
            };
        }

        public void Dispose()
        {
            form1.Dispose();
            Directory.Delete(dir, true);
        }

        private static void Execute(string file, string sql, params object[] values)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each row is its values joined by single spaces. A NULL or empty value leaves an empty
        /// field, so a blank row reads like "0  ".
        /// </summary>
        private static List<string> Rows(string file, string sql)
        {
            List<string> rows = new List<string>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                using (SQLiteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i))));
            }
            return rows;
        }

        private void AddMedia(byte picType, byte idType, byte picPref)
        {
            Execute(fdb, "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicName, IDBPPic, PicSoundName, IDBPSound, PicPref)" +
                " VALUES (1, 1, @p0, @p1, 'p1.jpg', 1, 'm.bin', 1, @p2)", idType, picType, picPref);
        }

        private string ToSqlite()
        {
            // 512 is the size limit for pictures: the 2000 x 1000 picture comes out 512 x 256,
            // keeping its 2:1 shape.
            return FdbToSqlite.Convert(form1, 512, fdb, sqlite, false, form1.UpdateProgress);
        }

        // The templates are found in the current folder; the copy question is answered OK by a
        // timer from inside the message box's loop.
        private string ToLegacy(string back, bool copyMedia)
        {
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                // This is the Windows Forms timer, so Tick runs on this thread only while a
                // message loop is pumping. Every 200 ms it closes any open modal form with OK.
                using (Timer timer = new Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                        if (box != null)
                            box.DialogResult = DialogResult.OK;
                    };
                    timer.Start();
                    // Returning from inside the using block disposes the timer once Convert has
                    // finished.
                    return SqliteToFdb.Convert(form1, sqlite, back, Path.Combine(dir, "media"), copyMedia, form1.UpdateProgress);
                }
            }
            finally
            {
                // Restored in finally even when Convert throws, so later tests see the original
                // folder.
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void LegacyFileBecomesSqliteWithItsPeopleAndResizedPicture()
        {
            AddMedia(0, 0, 1);
            // With only pictures copied, the summary has a pictures count and no document, sound
            // or video counts.
            form1.settings.CopyDocuments = form1.settings.CopyAudio = form1.settings.CopyVideo = false;
            // The first table copied keeps its column defaults.
            Execute(fdb, "DROP TABLE tblAR; CREATE TABLE tblAR (IDAR INTEGER PRIMARY KEY, Kind BYTE DEFAULT 1, AddrName TEXT DEFAULT 'none')");

            Assert.Equal("0 errors, 3 individuals, 1 families, 1 pictures", ToSqlite());
            Assert.Equal(new[] { "IDAR ", "Kind 1", "AddrName 'none'" }, Rows(sqlite, "SELECT name, dflt_value FROM pragma_table_info('tblAR')"));
            Assert.Equal(new[] { "0  ", "1 Smith John", "2 Jones Mary", "3 Smith Tom" }, Rows(sqlite, "SELECT IDIR, Surname, GivenName FROM tblIR"));
            Assert.Equal(new[] { "1 1 2 Wed" }, Rows(sqlite, "SELECT IDMR, IDIRHusb, IDIRWife, Notes FROM tblMR WHERE IDMR > 0"));
            // The .fdb column "Order" arrives in the .sqlite as OrderX.
            Assert.Equal(new[] { "1 3 1" }, Rows(sqlite, "SELECT IDMR, IDIR, OrderX FROM tblCR"));
            List<string> items = Rows(sqlite, "SELECT Item, Setting FROM tblHR WHERE Item LIKE 'FAMILIES%'");
            // The conversion adds FAMILIES_ rows: a read-only flag of 0, the source path and a
            // sync time. The time changes on every run, so only its prefix is checked.
            Assert.Equal(new[] { "FAMILIES_READONLY 0", "FAMILIES_SOURCEFILE " + fdb }, items.Take(2));
            Assert.StartsWith("FAMILIES_SYNCDATETIME ", items[2]);
            // The media row now refers to image 1 in the Images table, which holds the picture
            // scaled to 512 x 256.
            Assert.Equal(new[] { "1" }, Rows(sqlite, "SELECT ImageId FROM tblBR"));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + sqlite))
            using (SQLiteCommand command = new SQLiteCommand("SELECT Image FROM Images WHERE ImageId = 1", connection))
            {
                connection.Open();
                using (Image image = Image.FromStream(new MemoryStream((byte[])command.ExecuteScalar())))
                    Assert.Equal(new Size(512, 256), image.Size);
            }
        }

        [Fact]
        public void LegacyVersionBeforeSixIsRefused()
        {
            Execute(fdb, "UPDATE tblHR SET Setting = '5.0' WHERE Item = 'LegacyVer'");
            // 5.0 is below six.
            Assert.Equal("This database version is not supported", Assert.Throws<Exception>(() => ToSqlite()).Message);
            // The refused file is let go, so that it can be mended and converted.
            Execute(fdb, "UPDATE tblHR SET Setting = '9.0.0.1' WHERE Item = 'LegacyVer'");
            Assert.StartsWith("0 errors", ToSqlite());
        }

        [Fact]
        public void SqliteBecomesLegacyFileWithThePhonesNewPicture()
        {
            ToSqlite();
            byte[] jpeg = File.ReadAllBytes(Path.Combine(dir, "p1.jpg"));
            // The same JPEG fills both image columns. The new tblBR row for IDIR 2 has IDBPPic -1,
            // so the picture has no folder yet.
            Execute(sqlite, "INSERT INTO Images VALUES (1, @p0, @p0);" +
                "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicName, IDBPPic, PicPref, ImageId) VALUES (1, 2, 0, 0, 'phone.jpg', -1, 1, 1)", jpeg);
            string back = Path.Combine(dir, "back.fdb");
            string media = Path.Combine(dir, "media");
            Assert.Equal("0 errors, 3 individuals, 1 families, 1 pictures", ToLegacy(back, true));

            // People, marriages and child links come back with the same values as the original
            // .fdb.
            foreach (string sql in new[] { "SELECT ID, IDIR, Surname, GivenName, Gender, BirthNote FROM tblIR", "SELECT ID, IDMR, IDIRHusb, IDIRWife, Notes FROM tblMR",
                "SELECT IDCR, IDMR, IDIR, \"Order\" FROM tblCR" })
                Assert.Equal(Rows(fdb, sql), Rows(back, sql));
            Assert.True(File.Exists(Path.Combine(media, "phone.jpg")));
            // The media folder becomes tblBP 2, the next after the default folder, and the phone
            // picture's row points to it.
            Assert.Equal(new[] { "2 " + media }, Rows(back, "SELECT IDBP, PicPath FROM tblBP WHERE IDBP > 1"));
            Assert.Equal(new[] { "2 phone.jpg 2" }, Rows(back, "SELECT IDIR, PicName, IDBPPic FROM tblBR"));
        }

        // Media that cannot be written back to their tblBP folder are errors; a link without media
        // is passed over.
        [Fact]
        public void MediaThatCannotBeWrittenBackAreErrors()
        {
            ToSqlite();
            // m.bin is a file, so no folder can be made under it.
            Execute(sqlite, "UPDATE tblBP SET PicPath = @p1 WHERE IDBP = 1; INSERT INTO Images VALUES (1, @p0, @p0), (2, @p0, @p0);" +
                "INSERT INTO tblBR (IDBR, IDIR, IDType, PicType, PicName, IDBPPic, PicSoundName, IDBPSound, PicPref, ImageId) VALUES" +
                " (1, 1, 0, 0, 'p1.jpg', 1, '', 1, 1, 1), (2, 1, 0, 1, '', 1, 'a.wav', 1, 0, 2), (3, 1, 0, 1, '', 1, 'b.wav', 1, 0, NULL)",
                File.ReadAllBytes(Path.Combine(dir, "p1.jpg")), Path.Combine(dir, "m.bin", "gone"));
            // 0 pictures, because neither image could be written.
            Assert.Equal("2 errors, 3 individuals, 1 families, 0 pictures", ToLegacy(Path.Combine(dir, "back.fdb"), true));
        }

        // Without a LegacyVer row the file is taken for Legacy 9.
        [Fact]
        public void SqliteWithoutLegacyVersionBecomesLegacy9File()
        {
            ToSqlite();
            Execute(sqlite, "DELETE FROM tblHR WHERE Item = 'LegacyVer'");
            string back = Path.Combine(dir, "back.fdb");
            // With copyMedia false the summary reports new pictures, and there are none in this
            // .sqlite.
            Assert.Equal("0 errors, 3 individuals, 1 families, 0 new pictures", ToLegacy(back, false));
            Assert.Equal(Rows(fdb, "SELECT IDIR, Surname FROM tblIR"), Rows(back, "SELECT IDIR, Surname FROM tblIR"));
        }

        [Fact]
        public void SqliteOfGedcomOriginIsRefused()
        {
            // No conversion has run yet, so this creates the .sqlite with only a header table
            // whose Version marks it as coming from GEDCOM.
            Execute(sqlite, "CREATE TABLE tblHR (Item text, Setting text); INSERT INTO tblHR VALUES ('Version', 'GEDCOM 1.0')");
            Exception ex = Assert.Throws<Exception>(() => SqliteToFdb.Convert(form1, sqlite, Path.Combine(dir, "back.fdb"), dir, false, form1.UpdateProgress));
            Assert.Equal("This file originated from a GEDCOM file and cannot be transferred to Legacy", ex.Message);
        }

        // Each setting, set as given, keeps the media of one kind out of the .sqlite without an error.
        [Theory]
        [InlineData("CopyPictures", false, 0, 0, 1)]
        [InlineData("CopyPreferredPicturesOnly", true, 0, 0, 0)]
        [InlineData("CopyIndividualPictures", false, 0, 0, 1)]
        [InlineData("CopyEventPictures", false, 0, 20, 1)]
        [InlineData("CopySourcePictures", false, 0, 40, 1)]
        [InlineData("CopyPlacePictures", false, 0, 70, 1)]
        [InlineData("CopyAudio", false, 1, 0, 0)]
        [InlineData("CopyVideo", false, 2, 0, 0)]
        [InlineData("CopyDocuments", false, 3, 0, 0)]
        public void MediaCopySettingLeavesMediaOut(string setting, bool value, byte picType, byte idType, byte picPref)
        {
            // The data pair PicType 1, 2 and 3 with the audio, video and document settings, and
            // IDType 20, 40 and 70 with the event, source and place settings. PicPref 0 is what
            // CopyPreferredPicturesOnly drops, while the other picture rows are preferred, so only
            // the switched setting leaves them out.
            AddMedia(picType, idType, picPref);
            // Settings is indexed by name, so the string from the data picks the property.
            form1.settings[setting] = value;
            Assert.StartsWith("0 errors", ToSqlite());
            // The media row is still copied, but with ImageId 0 instead of the 1 seen in the first
            // test.
            Assert.Equal(new[] { "0" }, Rows(sqlite, "SELECT ImageId FROM tblBR"));
        }

        // A file larger than its limit (in MB) is an error; one within it is copied.
        [Theory]
        [InlineData(3, "MaxDocumentSize", 0, "1 errors, 3 individuals, 1 families, 0 pictures, 0 documents, 0 sound files, 0 video files")]
        [InlineData(1, "MaxAudioSize", 0, "1 errors, 3 individuals, 1 families, 0 pictures, 0 documents, 0 sound files, 0 video files")]
        [InlineData(2, "MaxVideoSize", 0, "1 errors, 3 individuals, 1 families, 0 pictures, 0 documents, 0 sound files, 0 video files")]
        [InlineData(3, "MaxDocumentSize", 1, "0 errors, 3 individuals, 1 families, 0 pictures, 1 documents, 0 sound files, 0 video files")]
        public void MediaSizeLimit(byte picType, string setting, int megabytes, string summary)
        {
            // m.bin is ten bytes: a 0 MB limit refuses it as an error, and a 1 MB limit lets it
            // through as one document. With every copy setting on, the summary lists each media
            // count.
            AddMedia(picType, 0, 0);
            form1.settings[setting] = megabytes;
            Assert.Equal(summary, ToSqlite());
        }
    }
}
