/*
 * Each test works on its own copy of empty.sqlite, placed in the temp folder under a new GUID name
 * and opened with Database(file, true). Dispose closes the Database and then deletes the copy, so
 * no test sees another's rows. The tests cover three areas: settings in tblHR, the keys Insert
 * returns inside a transaction opened by hand, and the change queries over UpdateLog rows.
 */
using System;
using System.IO;
using Xunit;

namespace FamiliesSync.Tests
{
    public class DatabaseTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
        private readonly Database db;

        public DatabaseTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.sqlite"), file);
            db = new Database(file, true);
        }

        public void Dispose()
        {
            // The Database is closed first so its connection no longer holds the file when it is
            // deleted.
            db.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void SetSettingUpdatesOrAddsAndStoresNullAsEmpty()
        {
            Assert.Null(db.GetSetting("Version"));
            db.SetSetting("Version", "GEDCOM 1");
            db.SetSetting("Version", "GEDCOM 2");
            db.SetSetting("GEDCOM_DEST", null);
            Assert.Equal("GEDCOM 2", db.GetSetting("Version"));
            Assert.Equal("", db.GetSetting("GEDCOM_DEST"));
            // A count of 1 shows that the second SetSetting replaced the row instead of adding
            // one.
            Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM tblHR WHERE Item = 'Version'"));
        }

        [Fact]
        public void InsertReturnsTheAssignedOrTheNewKeyInsideARawTransaction()
        {
            db.Execute("BEGIN TRANSACTION");
            // An entity whose key is already set gets that key back (7, then 100003), even inside
            // a transaction begun with raw SQL.
            Assert.Equal(7, db.Insert(new Address { IDAR = 7, Kind = 2 }));
            Assert.Equal(100003, db.Insert(new MasterSource { IDSR = 100003 }));
            // Place 1 is the blank place of empty.sqlite.
            LocationInfo place = new LocationInfo { Location = "Springfield" };
            // With place 1 already in the file, the next key is 2, and Insert also writes it into
            // the object's IDLR.
            Assert.Equal(2, db.Insert(place));
            Assert.Equal(2, place.IDLR);
            // The image table of empty.sqlite is empty, so the default row gets key 1.
            Assert.Equal(1, db.InsertDefault<ImageInfo>().IDBR);
            Assert.Equal(0, db.GetDefaultMarriage().IDMR);
            db.Execute("COMMIT TRANSACTION");
            // Reading the place back after COMMIT shows that the inserts made inside the raw
            // transaction were kept.
            Assert.Equal("Springfield", db.Query<LocationInfo>("SELECT * FROM tblLR WHERE IDLR = 2")[0].Location);
        }

        [Fact]
        public void ChangesAreReadFromTheUpdateLogSinceTheDate()
        {
            // An empty UpdateLog gives DateTime.MinValue, not an exception.
            Assert.Equal(DateTime.MinValue, db.GetFirstChangeDate());
            db.AddPerson(new Person { IDIR = 1 });
            db.AddPerson(new Person { IDIR = 2 });
            db.Insert(new Event { IDIR = 2, IDType = (int)Database.IdType.Person });
            // The triggers log UTC times; person 3 was deleted.
            db.Execute("INSERT INTO UpdateLog VALUES ('tblIR', 1, 1, '2020-01-01 10:00:00'), ('tblIR', 2, 3, '2020-01-02 10:00:00'), " +
                "('tblER', 1, 1, '2020-01-03 10:00:00')");
            // The earliest logged time is UTC, so it is converted to local time to match what
            // GetFirstChangeDate returns.
            DateTime first = new DateTime(2020, 1, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(first, db.GetFirstChangeDate());
            Assert.Equal(new[] { 1, 2 }, db.GetChangedPersons(first).ToArray());
            // One day later only the second tblIR log row is at or after the date, so only person
            // 2 is left.
            Assert.Equal(new[] { 2 }, db.GetChangedPersons(first.AddDays(1)).ToArray());
            Assert.Equal(new[] { 1 }, db.GetChangedEvents(first).ToArray());
            // No couple rows were logged, so the result is empty, not null.
            Assert.Empty(db.GetChangedCouples(first));
        }
    }
}
