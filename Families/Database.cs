using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SQLite;

namespace FamiliesSync
{
    /// <summary>
    /// A Families .sqlite file opened with sqlite-net. No member opens a transaction of its own:
    /// GedToSqlite wraps its calls in a plain BEGIN/COMMIT.
    /// </summary>
    public class Database : SQLiteConnection
    {
        // Owner kinds of citations (tblSX.Type) and notes; Person is also tblER.IDType of
        // individual events.
        public enum IdType
        {
            Person = 0,
            Name = 1,
            Birth = 2,
            Baptism = 3,
            Death = 4,
            Burial = 5,
            GeneralNotes = 6,
            ResearchNotes = 7,
            MedicalNotes = 8,
            DeathCause = 9,
            AltName = 10,
            Marriage = 21,
            MarriageNote = 22,
            // GedToSqlite stores family events with tblER.IDType 20. Event citations are keyed by
            // IDER, so individual and family events share one citation type, which SqliteToGed
            // reads as IndividualEvent.
            MarriageEvent = 20,
            IndividualEvent = 20
        }

        // Owner kinds of media links (tblBR.IDType).
        public enum MediaIdType
        {
            Person = 0,
            Birth = 1,
            Baptism = 2,
            Death = 3,
            Burial = 4,
            Marriage = 20,
            Event = 30,
            MasterSource = 40,
            DetailSource = 41
        }

        // tblBR.PicType
        public enum MediaType
        {
            Picture = 0,
            Audio = 1,
            Video = 2,
            Document = 3,
            Url = 4,
            InternetShortcut = 5,
            Unknown = 255
        }

        public Database(string path, bool storeDateTimeAsTicks) : base(path, storeDateTimeAsTicks)
        {
        }

        /// <summary>
        /// Inserts the row and returns its key: the one the object holds, or for an
        /// auto-increment key the one SQLite gave it (also set on the object).
        /// </summary>
        public new int Insert(object obj)
        {
            base.Insert(obj);
            return (int)GetMapping(obj.GetType()).PK.GetValue(obj);
        }

        // Inserts a row of default values and returns it with its new key.
        public T InsertDefault<T>() where T : new()
        {
            T item = new T();
            Insert(item);
            return item;
        }

        // tblHR value of the item, or null when there is none.
        public string GetSetting(string item)
        {
            return ExecuteScalar<string>("SELECT Setting FROM tblHR WHERE Item = ?", item);
        }

        // Updates or adds the item; null is stored as "".
        public void SetSetting(string item, string value)
        {
            if (Execute("UPDATE tblHR SET Setting = ? WHERE Item = ?", value ?? "", item) == 0)
                Execute("INSERT INTO tblHR (Item, Setting) VALUES (?, ?)", item, value ?? "");
        }

        public Person AddPerson(Person person)
        {
            Insert(person);
            return person;
        }

        public Person GetPerson(int idir)
        {
            return Query<Person>("SELECT * FROM tblIR WHERE IDIR = ?", idir).FirstOrDefault();
        }

        public List<Person> GetPersons()
        {
            return Query<Person>("SELECT * FROM tblIR ORDER BY IDIR");
        }

        public Couple GetMarriage(int idmr)
        {
            return Query<Couple>("SELECT * FROM tblMR WHERE IDMR = ?", idmr).FirstOrDefault();
        }

        // All families, without the counter row IDMR 0.
        public List<Couple> GetCouples()
        {
            return Query<Couple>("SELECT * FROM tblMR WHERE IDMR <> 0 ORDER BY IDMR");
        }

        // The counter row IDMR 0, whose IDTRSeal holds the next free IDMR.
        public Couple GetDefaultMarriage()
        {
            return GetMarriage(0);
        }

        // The person's marriages by marriage date.
        public List<Couple> GetMarriagesByDate(Person person)
        {
            return Query<Couple>("SELECT * FROM tblMR WHERE IDIRHusb = ? OR IDIRWife = ? ORDER BY MarSD, IDMR", person.IDIR, person.IDIR);
        }

        // The person's marriages in the person's own order (HusbOrder or WifeOrder).
        public List<Couple> GetMarriages(Person person)
        {
            return Query<Couple>("SELECT * FROM tblMR WHERE IDIRHusb = ? OR IDIRWife = ? ORDER BY CASE WHEN IDIRHusb = ? THEN HusbOrder ELSE WifeOrder END, IDMR",
                person.IDIR, person.IDIR, person.IDIR);
        }

        // The families the person is a child of.
        public List<Couple> GetParents(Person person)
        {
            return Query<Couple>("SELECT tblMR.* FROM tblCR JOIN tblMR ON tblMR.IDMR = tblCR.IDMR WHERE tblCR.IDIR = ? ORDER BY tblCR.IDCR", person.IDIR);
        }

        // The person's first child link, or null.
        public Child GetChildByIdir(int idir)
        {
            return Query<Child>("SELECT * FROM tblCR WHERE IDIR = ? ORDER BY IDCR LIMIT 1", idir).FirstOrDefault();
        }

        // The family's children in order, with their child links at the same index.
        public List<Person> GetChildren(int idmr, out List<Child> childrenList)
        {
            childrenList = Query<Child>("SELECT * FROM tblCR WHERE IDMR = ? ORDER BY OrderX", idmr);
            List<Person> children = new List<Person>();
            foreach (Child child in childrenList)
                children.Add(GetPerson(child.IDIR));
            return children;
        }

        // The person's names: the primary name of tblIR first (unless alternatesOnly), then the
        // alternate names of tblNX by OrderX.
        public List<NameRecord> GetNames(int idir, bool alternatesOnly)
        {
            List<NameRecord> names = Query<NameRecord>("SELECT * FROM tblNX WHERE IDIR = ? ORDER BY OrderX", idir);
            if (!alternatesOnly)
                names.InsertRange(0, Query<NameRecord>("SELECT IDIR, Surname, GivenName, Prefix, Title FROM tblIR WHERE IDIR = ?", idir));
            return names;
        }

        public List<DetailSource> GetDetailSources(int id, IdType type)
        {
            return Query<DetailSource>("SELECT * FROM tblSX WHERE IDIME = ? AND Type = ? ORDER BY IDSX", id, (int)type);
        }

        public List<MasterSource> GetMasterSources()
        {
            return Query<MasterSource>("SELECT * FROM tblSR ORDER BY IDSR");
        }

        public List<Address> GetAddresses(Address.AddressKind kind)
        {
            return Query<Address>("SELECT * FROM tblAR WHERE Kind = ? ORDER BY IDAR", (int)kind);
        }

        // The address, or null (also for id 0).
        public Address GetAddress(int idar)
        {
            return Query<Address>("SELECT * FROM tblAR WHERE IDAR = ?", idar).FirstOrDefault();
        }

        public int GetMarriageStatusId(string status)
        {
            return GetLookupId("tblMS", "IDMS", "MarStatus", status);
        }

        public string GetMarriageStatus(int idms)
        {
            return ExecuteScalar<string>("SELECT MarStatus FROM tblMS WHERE IDMS = ?", idms);
        }

        public int GetCPRelationshipId(string relation)
        {
            return GetLookupId("tblCP", "IDCP", "Relation", relation);
        }

        public string GetCPRelationship(int idcp)
        {
            return ExecuteScalar<string>("SELECT Relation FROM tblCP WHERE IDCP = ?", idcp);
        }

        public int GetSourceTypeId(string type)
        {
            return GetLookupId("tblST", "IDST", "SrcType", type);
        }

        // The source type text; "" for the unspecified type 1.
        public string GetSourceType(int idst)
        {
            return ExecuteScalar<string>("SELECT SrcType FROM tblST WHERE IDST = ?", idst);
        }

        // The id of the text in a lookup table, adding the text when it is new.
        private int GetLookupId(string table, string idColumn, string textColumn, string text)
        {
            int id = ExecuteScalar<int>(string.Format("SELECT {0} FROM {1} WHERE {2} = ?", idColumn, table, textColumn), text);
            if (id == 0)
            {
                Execute(string.Format("INSERT INTO {0} ({1}) VALUES (?)", table, textColumn), text);
                id = ExecuteScalar<int>("SELECT last_insert_rowid()");
            }
            return id;
        }

        // The first change the triggers logged (UpdateLog.DateTime is UTC), in local time;
        // DateTime.MinValue when none is logged.
        public DateTime GetFirstChangeDate()
        {
            string first = ExecuteScalar<string>("SELECT MIN(DateTime) FROM UpdateLog");
            if (first == null)
                return DateTime.MinValue;
            return DateTime.ParseExact(first, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        // The individuals changed since the date, or owning an event changed since then, that
        // still exist.
        public List<int> GetChangedPersons(DateTime since)
        {
            return GetChanged("tblIR", "IDIR", IdType.Person, since);
        }

        // The families changed since the date, or owning an event changed since then, that
        // still exist.
        public List<int> GetChangedCouples(DateTime since)
        {
            return GetChanged("tblMR", "IDMR", IdType.MarriageEvent, since);
        }

        public List<int> GetChangedEvents(DateTime since)
        {
            return QueryScalars<int>("SELECT DISTINCT KeyValue FROM UpdateLog WHERE TableName = 'tblER' AND DateTime >= ?", UtcText(since));
        }

        private List<int> GetChanged(string table, string key, IdType eventType, DateTime since)
        {
            string sql = string.Format("SELECT {1} FROM {0} WHERE {1} IN (SELECT KeyValue FROM UpdateLog WHERE TableName = '{0}' AND DateTime >= ?) " +
                "UNION SELECT IDIR FROM tblER WHERE IDType = ? AND IDER IN (SELECT KeyValue FROM UpdateLog WHERE TableName = 'tblER' AND DateTime >= ?) ORDER BY 1", table, key);
            return QueryScalars<int>(sql, UtcText(since), (int)eventType, UtcText(since));
        }

        private static string UtcText(DateTime date)
        {
            return date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        // The families in which one of the individuals is a spouse.
        public List<int> GetReferencedMarriages(List<int> idirs)
        {
            string list = string.Join(",", idirs.Select(i => "?"));
            return QueryScalars<int>(string.Format("SELECT IDMR FROM tblMR WHERE IDMR <> 0 AND (IDIRHusb IN ({0}) OR IDIRWife IN ({0}))", list),
                idirs.Cast<object>().Concat(idirs.Cast<object>()).ToArray());
        }
    }
}
