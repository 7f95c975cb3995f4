using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Gedcom.Common;
using Gedcom.Structures;

namespace Gedcom.Common
{
    // Tags looked up through the enum; the member name is the tag text.
    public enum GedcomTag
    {
        ADDR,
        CHIL,
        HUSB,
        NAME,
        OBJE,
        PHON,
        SOUR,
        WIFE
    }

    public enum Sex
    {
        Male,
        Female,
        Unknown
    }
}

namespace Gedcom.Records
{
    /// <summary>
    /// One GEDCOM line with its sub-lines. Id is the line's own cross-reference (@I1@, written
    /// before the tag) and XRefId a pointer value (written after the tag); both keep their @s.
    /// </summary>
    public class GedcomRecord
    {
        private static readonly Regex digits = new Regex(@"\d+");

        public GedcomRecord(int level, string id, string xRefId, string tag, string data)
        {
            Level = level;
            Id = id ?? "";
            XRefId = xRefId ?? "";
            Tag = tag;
            Data = data ?? "";
            ChildRecords = new GedcomRecordList();
        }

        // A view of another record that shares its sub-lines
        protected GedcomRecord(GedcomRecord record)
        {
            Level = record.Level;
            Id = record.Id;
            XRefId = record.XRefId;
            Tag = record.Tag;
            Data = record.Data;
            ChildRecords = record.ChildRecords;
        }

        public int Level { get; }
        public string Id { get; }
        public string XRefId { get; }
        public string Tag { get; }
        // The value, with CONT lines joined by "\n" and CONC lines appended
        public string Data { get; internal set; }
        public GedcomRecordList ChildRecords { get; }

        // The first run of digits in Id (@I12@ gives 12), or -1 when there is none
        public int GetId()
        {
            Match match = digits.Match(Id);
            int id;
            return match.Success && int.TryParse(match.Value, out id) ? id : -1;
        }

        public void AddChild(string tag, string data)
        {
            ChildRecords.Add(new GedcomRecord(Level + 1, "", "", tag, data));
        }

        // Value of the first sub-line with this tag, "" when there is none
        internal string ChildData(string tag)
        {
            GedcomRecord child = ChildRecords.GetLineByTag(tag);
            return child == null ? "" : child.Data;
        }

        // Sets the value of the first sub-line with this tag (keeping its own sub-lines), adds
        // one when there is none, and removes it when the value is empty.
        internal void SetChild(string tag, string data)
        {
            GedcomRecord child = ChildRecords.GetLineByTag(tag);
            if (string.IsNullOrEmpty(data))
                ChildRecords.Set(tag, null);
            else if (child != null)
                child.Data = data;
            else
                AddChild(tag, data);
        }

        // The first sub-line with this tag, added empty when there is none
        internal GedcomRecord GetOrAddChild(string tag)
        {
            GedcomRecord child = ChildRecords.GetLineByTag(tag);
            if (child == null)
            {
                child = new GedcomRecord(Level + 1, "", "", tag, "");
                ChildRecords.Add(child);
            }
            return child;
        }

        internal List<GedcomRecord> ChildrenByTag(string tag)
        {
            return ChildRecords.Where(r => r.Tag == tag).ToList();
        }
    }

    /// <summary>
    /// Ordered list of records, also found by Id.
    /// </summary>
    public class GedcomRecordList : IEnumerable<GedcomRecord>
    {
        private readonly List<GedcomRecord> records = new List<GedcomRecord>();
        // Made when the first record with an Id is added; the first record with an Id wins
        private Dictionary<string, GedcomRecord> ids;

        public int Count => records.Count;

        public GedcomRecord this[int index] => records[index];

        public GedcomRecord this[string id]
        {
            get
            {
                GedcomRecord record = null;
                if (ids == null || !ids.TryGetValue(id, out record))
                    throw new KeyNotFoundException(string.Format("GEDCOM record {0} not found", id));
                return record;
            }
        }

        public void Add(GedcomRecord item)
        {
            records.Add(item);
            if (item.Id != "")
            {
                if (ids == null)
                    ids = new Dictionary<string, GedcomRecord>();
                if (!ids.ContainsKey(item.Id))
                    ids[item.Id] = item;
            }
        }

        // Replaces the first record with this tag, or removes it when item is null, or appends
        // item when there is none.
        internal void Set(string tag, GedcomRecord item)
        {
            int i = records.FindIndex(r => r.Tag == tag);
            if (i < 0 && item != null)
                records.Add(item);
            else if (i >= 0 && item != null)
                records[i] = item;
            else if (i >= 0)
                records.RemoveAt(i);
        }

        public GedcomRecord GetLineByTag(string tag)
        {
            return records.FirstOrDefault(r => r.Tag == tag);
        }

        public GedcomRecord GetLineByTag(GedcomTag tag)
        {
            return GetLineByTag(tag.ToString());
        }

        public GedcomRecordList GetLinesByTag(GedcomTag tag)
        {
            GedcomRecordList list = new GedcomRecordList();
            string text = tag.ToString();
            foreach (GedcomRecord record in records)
            {
                if (record.Tag == text)
                    list.Add(record);
            }
            return list;
        }

        public IEnumerator<GedcomRecord> GetEnumerator()
        {
            return records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// What the level-0 records share: their notes, media, change date and REFN lines.
    /// </summary>
    public class GedcomBaseRecord : GedcomRecord
    {
        internal GedcomBaseRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public List<GedcomNoteStructure> Notes => ChildRecords.OfType<GedcomNoteStructure>().ToList();
        public List<GedcomMultimediaStructure> Multimedia => ChildRecords.OfType<GedcomMultimediaStructure>().ToList();
        // The CHAN line, or null
        public GedcomChangeDateStructure ChangeDate => ChildRecords.GetLineByTag("CHAN") as GedcomChangeDateStructure;
        public List<GedcomRecord> UserDefinedIDs => ChildrenByTag("REFN");
    }

    public class GedcomHeaderRecord : GedcomRecord
    {
        public GedcomHeaderRecord() : base(0, "", "", "HEAD", "")
        {
        }

        internal GedcomHeaderRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public GedcomHeaderSourceStructure Source
        {
            get { return ChildRecords.GetLineByTag("SOUR") as GedcomHeaderSourceStructure; }
            set { ChildRecords.Set("SOUR", value); }
        }

        public string Destination
        {
            get { return ChildData("DEST"); }
            set { SetChild("DEST", value); }
        }

        public string TransmissionDate { set { SetChild("DATE", value); } }
        // A pointer such as "@U0@"
        public string Submitter { set { ChildRecords.Set("SUBM", string.IsNullOrEmpty(value) ? null : new GedcomRecord(Level + 1, "", value, "SUBM", "")); } }
        public string FileName { set { SetChild("FILE", value); } }
        public string GEDCOMVersion { set { GetOrAddChild("GEDC").SetChild("VERS", value); } }
        public string GEDCOMForm { set { GetOrAddChild("GEDC").SetChild("FORM", value); } }
        public string CharacterSet { set { SetChild("CHAR", value); } }
    }

    public class GedcomSubmitterRecord : GedcomBaseRecord
    {
        // The one submitter has the id @U0@
        public GedcomSubmitterRecord() : base(0, "@U0@", "", "SUBM", "")
        {
        }

        internal GedcomSubmitterRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public string Name => ChildData("NAME");
    }

    public class GedcomIndividualRecord : GedcomBaseRecord
    {
        public GedcomIndividualRecord(int id) : base(0, "@I" + id + "@", "", "INDI", "")
        {
        }

        internal GedcomIndividualRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        // The first NAME line
        public GedcomNameStructure Name
        {
            get { return ChildRecords.GetLineByTag("NAME") as GedcomNameStructure; }
            set { ChildRecords.Set("NAME", value); }
        }

        public Sex Sex
        {
            get
            {
                string sex = ChildData("SEX");
                return sex == "M" ? Sex.Male : sex == "F" ? Sex.Female : Sex.Unknown;
            }
            set { SetChild("SEX", value == Sex.Male ? "M" : value == Sex.Female ? "F" : "U"); }
        }

        // Events only (BIRT, DEAT, EVEN, ...)
        public List<GedcomEventStructure> Events => EventsAndAttributes.Where(e => e.IndividualEventType != IndividualEventType.Unknown).ToList();
        // Events and attributes (OCCU, RESI, _ATTR, ...) in file order
        public List<GedcomEventStructure> EventsAndAttributes => ChildRecords.OfType<GedcomEventStructure>().ToList();
        public GedcomAddressStructure Address => ChildRecords.GetLineByTag("ADDR") as GedcomAddressStructure;
    }

    public class GedcomFamilyRecord : GedcomBaseRecord
    {
        public GedcomFamilyRecord(int id) : base(0, "@F" + id + "@", "", "FAM", "")
        {
        }

        internal GedcomFamilyRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        // The pointer of every CHIL line, in the order of the lines
        public List<string> Children => ChildrenByTag("CHIL").Select(r => r.XRefId).ToList();
        public List<GedcomEventStructure> Events => ChildRecords.OfType<GedcomEventStructure>().ToList();
    }

    public class GedcomSourceRecord : GedcomBaseRecord
    {
        // The id matches the pointer of GedcomSourceCitationStructure for the same number
        public GedcomSourceRecord(int id) : base(0, "@S" + id + "@", "", "SOUR", "")
        {
        }

        internal GedcomSourceRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public string Title => ChildData("TITL");
        public string AbbreviatedTitle => ChildData("ABBR");
        public string PublisherInfo => ChildData("PUBL");
        public string Author => ChildData("AUTH");
        // The REPO lines; XRefId points at the repository
        public List<GedcomRecord> SourceRepositories => ChildrenByTag("REPO");
    }

    public class GedcomRepositoryRecord : GedcomBaseRecord
    {
        public GedcomRepositoryRecord(int id) : base(0, "@R" + id + "@", "", "REPO", "")
        {
        }

        internal GedcomRepositoryRecord(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public GedcomAddressStructure Address => ChildRecords.GetLineByTag("ADDR") as GedcomAddressStructure;
    }
}
