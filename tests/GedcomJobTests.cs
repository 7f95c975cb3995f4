/*
 * These tests run the conversions end to end, from GEDCOM to .sqlite and back again. Each test
 * instance gets its own temp folder, holding in.ged and a small JPEG named photo.jpg, and its own
 * Form1, which is passed to the conversions and supplies UpdateProgress. ToSqlite runs GedToSqlite
 * and checks its summary. ToGed runs SqliteToGed and answers the modal question it asks by means
 * of a timer. Tree reads a .sqlite back as one line per record, so two files can be compared line
 * by line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FamiliesSync.Tests
{
    public class GedcomJobTests : IDisposable
    {
        // Two generations: John and Mary (F1) with son Tom, who married Ann (F2).
        private const string Ged =
            "0 HEAD\n1 SOUR TEST\n1 GEDC\n2 VERS 5.5\n2 FORM LINEAGE-LINKED\n1 CHAR UTF-8\n" +
            "0 @I1@ INDI\n1 NAME John /Smith/\n1 SEX M\n1 BIRT\n2 DATE 1 JAN 1900\n2 PLAC Springfield\n2 SOUR @S1@\n3 PAGE p. 12\n" +
            "1 DEAT\n2 DATE 5 MAR 1970\n2 PLAC Shelbyville\n2 OBJE\n3 FORM jpg\n3 FILE photo.jpg\n1 OCCU Farmer\n1 NOTE Loved horses\n" +
            "1 OBJE\n2 FORM jpg\n2 FILE photo.jpg\n2 TITL Portrait\n1 FAMS @F1@\n" +
            "0 @I2@ INDI\n1 NAME Mary /Jones/\n1 SEX F\n1 BIRT\n2 DATE 2 FEB 1902\n2 PLAC Springfield\n1 FAMS @F1@\n" +
            "0 @I3@ INDI\n1 NAME Tom /Smith/\n1 SEX M\n1 BIRT\n2 DATE 3 MAR 1925\n1 FAMC @F1@\n1 FAMS @F2@\n" +
            "0 @I4@ INDI\n1 NAME Ann /Müller/\n1 SEX F\n1 BIRT\n2 DATE 4 APR 1927\n1 FAMS @F2@\n" +
            "0 @F1@ FAM\n1 HUSB @I1@\n1 WIFE @I2@\n1 CHIL @I3@\n1 MARR\n2 DATE 10 JUN 1924\n2 PLAC Springfield\n" +
            "0 @F2@ FAM\n1 HUSB @I3@\n1 WIFE @I4@\n" +
            "0 @S1@ SOUR\n1 TITL Parish register\n1 REPO @R1@\n" +
            "0 @R1@ REPO\n1 NAME County archive\n0 TRLR\n";

        /// <summary>
        /// A new GUID folder for each test instance, deleted with everything in it by Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Form1 form1 = new Form1();

        public GedcomJobTests()
        {
            // GedToSqlite takes empty.sqlite from the running program's folder, which under a
            // test host is the host's folder.
            string empty = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite");
            // The copy is skipped when both folders are the same, because copying a file onto
            // itself fails. The overwrite flag replaces a copy left by an earlier run.
            if (Path.GetFullPath(Application.StartupPath) != Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(empty, Path.Combine(Application.StartupPath, "empty.sqlite"), true);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "in.ged"), Ged);
            // in.ged refers to photo.jpg twice, so the file has to exist for the picture rows to
            // be made.
            using (Bitmap photo = new Bitmap(16, 16))
                photo.Save(Path.Combine(dir, "photo.jpg"), ImageFormat.Jpeg);
        }

        public void Dispose()
        {
            form1.Dispose();
            Directory.Delete(dir, true);
        }

        private string ToSqlite(string ged, string name)
        {
            string sqlite = Path.Combine(dir, name);
            string summary = GedToSqlite.Convert(form1, 1024, Path.Combine(dir, ged), sqlite, false, form1.UpdateProgress);
            // Every conversion through this helper expects in.ged's count: 0 errors, 4
            // individuals, 2 families.
            Assert.StartsWith("0 errors, 4 individuals, 2 families", summary);
            return sqlite;
        }

        private string ToGed(string sqlite, DialogResult answer)
        {
            string ged = Path.Combine(dir, "out.ged");
            // The job asks in a modal dialog; a timer answers it from inside its message loop.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // The timer ticks every 200 ms while Convert blocks in the dialog. It picks a
                    // modal form that belongs to this thread, and setting its DialogResult closes
                    // it with that answer. Ticks before the dialog opens do nothing.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !f.InvokeRequired);
                    if (dialog != null)
                        dialog.DialogResult = answer;
                };
                timer.Start();
                // The timer's ticks are handled by the dialog's nested message loop, which is why
                // the blocked call can still be answered.
                Assert.StartsWith("0 errors", SqliteToGed.Convert(form1, Path.Combine(dir, sqlite), ged, form1.UpdateProgress));
            }
            return File.ReadAllText(ged);
        }

        // People, families, events, sources and pictures of a .sqlite, one line each.
        private static List<string> Tree(string sqlite)
        {
            using (Database db = new Database(sqlite, true))
            {
                // This gives the text of a place by its key. Key 0 has no place, and it shows as
                // empty text in the expected lines.
                Func<int, string> place = id => db.ExecuteScalar<string>("SELECT Location FROM tblLR WHERE IDLR = ?", id);
                // The order is people, couples, events, master sources, citations, repositories,
                // then pictures with an ImageId above 0. Tree compares equal only if both files
                // hold the same records in this order.
                return db.GetPersons().Select(p => $"I{p.IDIR} {p.GivenName} /{p.Surname}/ {p.Gender} {p.BirthSD} {place(p.IDLRBirth)} {p.DeathSD} {place(p.IDLRDeath)} F{p.IDMRParents} {p.Notes}")
                    .Concat(db.GetCouples().Select(c => $"F{c.IDMR} I{c.IDIRHusb} I{c.IDIRWife} {c.MarSD} {place(c.IDLRMar)}"))
                    .Concat(db.Query<Event>("SELECT * FROM tblER").Select(e => $"E{e.IDIR} {e.IDType} {e.Description} {e.IDLREvent}"))
                    .Concat(db.GetMasterSources().Select(m => $"S{m.IDSR} {m.SrcName} R{m.IDAR}"))
                    .Concat(db.Query<DetailSource>("SELECT * FROM tblSX").Select(d => $"C{d.IDSR} {d.IDIME} {d.Type} {d.SrcDetail}"))
                    .Concat(db.GetAddresses(Address.AddressKind.Repository).Select(a => $"R{a.IDAR} {a.AddrName}"))
                    .Concat(db.Query<ImageInfo>("SELECT * FROM tblBR WHERE ImageId > 0").Select(b => $"O{b.IDIR} {b.IDType} {b.PicName} {b.PicCaption}"))
                    .ToList();
            }
        }

        [Fact]
        public void GedcomBecomesSqlite()
        {
            List<string> tree = Tree(ToSqlite("in.ged", "a.sqlite"));
            // Worked values: "1 JAN 1900" becomes 19000101. Tom's parents are F1. John's OCCU
            // becomes an event of person 1 with the text Farmer. S1 gets key 100001. Its PAGE is a
            // citation on the birth. photo.jpg appears twice: once as John's person picture with
            // the title Portrait, and once on his death with no title.
            Assert.Equal(new[]
            {
                "I1 John /Smith/ 0 19000101 Springfield 19700305 Shelbyville F0 Loved horses",
                "I2 Mary /Jones/ 1 19020202 Springfield 0  F0 ",
                "I3 Tom /Smith/ 0 19250303  0  F1 ",
                "I4 Ann /Müller/ 1 19270404  0  F0 ",
                "F1 I1 I2 19240610 Springfield",
                "F2 I3 I4 0 ",
                "E1 0 Farmer 0",
                "S100001 Parish register R1",
                $"C100001 1 {(int)Database.IdType.Birth} p. 12",
                "R1 County archive",
                $"O1 {(int)Database.MediaIdType.Person} photo.jpg Portrait",
                $"O1 {(int)Database.MediaIdType.Death} photo.jpg "
            }, tree);
        }

        // Converted after in.ged in the same run. Bob, the first person and so the root, was born
        // in a month and year, and has a document (not copied) before his photo. Sam's line in F4
        // makes him Eve's preferred husband, though F3 is her first marriage.
        [Fact]
        public void SecondGedcomKeepsItsRootDatesMediaAndPreferredSpouse()
        {
            // in.ged is converted first with the same Form1, so the second conversion runs after
            // one has already happened.
            ToSqlite("in.ged", "a.sqlite");
            // The header of Ged, up to the first INDI record, is kept, so the CHAR record is still
            // present.
            File.WriteAllText(Path.Combine(dir, "second.ged"), Ged.Substring(0, Ged.IndexOf("0 @I1@")) +
                "0 @I5@ INDI\n1 NAME Bob /Brown/\n1 SEX M\n1 BIRT\n2 DATE MAR 1925\n" +
                "1 OBJE\n2 FORM pdf\n2 FILE doc.pdf\n1 OBJE\n2 FORM jpg\n2 FILE photo.jpg\n1 FAMS @F3@\n" +
                "0 @I6@ INDI\n1 NAME Eve /Green/\n1 SEX F\n1 FAMS @F3@\n1 FAMS @F4@\n" +
                "0 @I7@ INDI\n1 NAME Sam /White/\n1 SEX M\n1 FAMS @F4@\n" +
                "0 @F3@ FAM\n1 HUSB @I5@\n1 WIFE @I6@\n0 @F4@ FAM\n1 HUSB @I7@\n2 _PREF Y\n1 WIFE @I6@\n0 TRLR\n");
            // With CopyDocuments off, doc.pdf is not counted, which is why the summary shows 1
            // picture.
            form1.settings = new Settings { CopyDocuments = false };
            string sqlite = Path.Combine(dir, "second.sqlite");
            Assert.StartsWith("0 errors, 3 individuals, 2 families, 1 pictures", GedToSqlite.Convert(form1, 1024, Path.Combine(dir, "second.ged"), sqlite, false, form1.UpdateProgress));
            using (Database db = new Database(sqlite, true))
            {
                // A date with a month and year but no day is stored with day 00: MAR 1925 becomes
                // 19250300.
                Assert.Equal(19250300, db.GetPerson(5).BirthSD);
                // The _PREF Y under Sam's HUSB line makes F4 Eve's preferred marriage, although F3
                // comes first.
                Assert.Equal(4, db.GetPerson(6).IDMRPref);
                // The root is Bob, and his family F3 is stored as the setting.
                Assert.Equal("3", db.GetSetting("IDMRHead"));
            }
            // The skipped document does not move or drop the photo that follows it, which stays on
            // person 5.
            Assert.Contains($"O5 {(int)Database.MediaIdType.Person} photo.jpg ", Tree(sqlite));
        }

        [Fact]
        public void UnchangedSqliteGoesBackWholeAndRoundTrips()
        {
            string sqlite = ToSqlite("in.ged", "a.sqlite");
            // Yes asks for the whole file, as in FormGedcomSelect, where buttonWholeFile gives
            // Yes. The unchanged file therefore writes every record, including the repository.
            string ged = ToGed("a.sqlite", DialogResult.Yes);
            Assert.Contains("0 @I4@ INDI", ged);
            Assert.Contains("0 @R1@ REPO", ged);
            // Converting the written GEDCOM again gives the same Tree, line for line.
            Assert.Equal(Tree(sqlite), Tree(ToSqlite("out.ged", "b.sqlite")));
        }

        [Fact]
        public void ChangesGoBackWithWhatTheyPointAt()
        {
            string sqlite = ToSqlite("in.ged", "a.sqlite");
            // The update is made in tblIR through SQL, so it is logged as a change to person 4
            // like any other edit.
            using (Database db = new Database(sqlite, true))
                db.Execute("UPDATE tblIR SET Notes = 'Moved' WHERE IDIR = 4");
            // No asks for the changes only.
            string ged = ToGed("a.sqlite", DialogResult.No);
            Assert.Contains("0 @I4@ INDI", ged);
            Assert.Contains("1 NOTE Moved", ged);
            // Her marriage and husband in short form, nothing else.
            Assert.Contains("0 @F2@ FAM", ged);
            Assert.Contains("0 @I3@ INDI", ged);
            // Tom's parents' family, and the people in it, are not written, because only Ann
            // changed.
            Assert.DoesNotContain("@I1@", ged);
            Assert.DoesNotContain("@F1@", ged);
        }

        [Fact]
        public void GedcomWithoutCharIsRefused()
        {
            string ged = Path.Combine(dir, "nochar.ged");
            File.WriteAllText(ged, Ged.Replace("1 CHAR UTF-8\n", ""));
            // Assert.Throws matches the exact type, so the conversion must throw a plain
            // Exception, not a subclass of it.
            Exception x = Assert.Throws<Exception>(() => GedToSqlite.Convert(form1, 1024, ged, Path.Combine(dir, "x.sqlite"), false, form1.UpdateProgress));
            Assert.Equal($"No CHAR record in {ged}", x.Message);
        }

        [Fact]
        public void LegacySqliteIsRefused()
        {
            string sqlite = Path.Combine(dir, "legacy.sqlite");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite"), sqlite);
            using (Database db = new Database(sqlite, true))
                db.SetSetting("Version", "10.0");
            Exception x = Assert.Throws<Exception>(() => SqliteToGed.Convert(form1, sqlite, Path.Combine(dir, "x.ged"), form1.UpdateProgress));
            Assert.Equal("This file originated from Legacy and cannot be transferred to GEDCOM", x.Message);
        }
    }
}
