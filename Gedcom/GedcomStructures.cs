/*
 * Gives typed access to GEDCOM sub-record lines. Each class wraps a GedcomRecord line and reads
 * its values from child lines by tag through ChildData and ChildRecords, or writes them through
 * SetChild, AddChild and GetOrAddChild. The event structure maps its line's tag to one of three
 * enums through static tables, and the same tables decide which tags count as individual or family
 * tags and build the public name-to-tag table. Name and multimedia structures fall back to other
 * lines when the expected child is missing, and Quality and ChangeDate give -1 or
 * DateTime.MinValue instead of throwing on missing or unreadable values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Gedcom.Common;
using Gedcom.Records;

namespace Gedcom.Common
{
    // The member names are the event type names the importer stores; Other is EVEN, Unknown is
    // "not this kind".
    public enum IndividualEventType
    {
        Adoption,
        AdultChristening,
        Baptism,
        BarMitzvah,
        BasMitzvah,
        Birth,
        Blessing,
        Burial,
        /// <summary>
        /// Census is also in FamilyEventType, and both tables map it to CENS, so
        /// EventTagDictionary's one "census" key gets the same tag either way.
        /// </summary>
        Census,
        Christening,
        Confirmation,
        Cremation,
        Death,
        Emigration,
        FirstCommunion,
        Graduation,
        Immigration,
        Naturalization,
        Ordination,
        Probate,
        Retirement,
        Will,
        Other,
        Unknown
    }

    /// <summary>
    /// Unknown is what FamilyEventType returns for any tag outside the family table, such as BIRT;
    /// Other stands for EVEN.
    /// </summary>
    public enum FamilyEventType
    {
        Annulment,
        Census,
        Divorce,
        DivorceFiled,
        Engagement,
        Marriage,
        MarriageBann,
        MarriageContract,
        MarriageLicense,
        MarriageSettlement,
        Other,
        Unknown
    }

    // Other is _ATTR, an attribute named by its TYPE line
    public enum IndividualAttributeType
    {
        Caste,
        PhysicalDescription,
        Education,
        NationalId,
        Nationality,
        NumberOfChildren,
        NumberOfMarriages,
        Occupation,
        Property,
        Religion,
        Residence,
        SocialSecurityNumber,
        Title,
        Other,
        Unknown
    }
}

namespace Gedcom.Structures
{
    /// <summary>
    /// A sub-record line with its notes and media.
    /// </summary>
    public class GedcomStructure : GedcomRecord
    {
        internal GedcomStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        protected GedcomStructure(GedcomRecord record) : base(record)
        {
        }

        /// <summary>
        /// Both lists are built anew from ChildRecords on each read, so adding to a returned list
        /// adds no child line. A child counts only if it was created as that structure class,
        /// whatever its tag.
        /// </summary>
        public List<GedcomMultimediaStructure> Multimedia => ChildRecords.OfType<GedcomMultimediaStructure>().ToList();
        public List<GedcomNoteStructure> Notes => ChildRecords.OfType<GedcomNoteStructure>().ToList();
    }

    /// <summary>
    /// An event or attribute line of an individual or a family.
    /// </summary>
    public class GedcomEventStructure : GedcomStructure
    {
        /// <summary>
        /// Lookups use the default, case-sensitive comparer, so a tag must match exactly: birt
        /// gives Unknown.
        /// </summary>
        private static readonly Dictionary<string, IndividualEventType> individualEvents = new Dictionary<string, IndividualEventType>
        {
            { "ADOP", IndividualEventType.Adoption },
            { "CHRA", IndividualEventType.AdultChristening },
            { "BAPM", IndividualEventType.Baptism },
            { "BARM", IndividualEventType.BarMitzvah },
            { "BASM", IndividualEventType.BasMitzvah },
            { "BIRT", IndividualEventType.Birth },
            { "BLES", IndividualEventType.Blessing },
            { "BURI", IndividualEventType.Burial },
            { "CENS", IndividualEventType.Census },
            { "CHR", IndividualEventType.Christening },
            { "CONF", IndividualEventType.Confirmation },
            { "CREM", IndividualEventType.Cremation },
            { "DEAT", IndividualEventType.Death },
            { "EMIG", IndividualEventType.Emigration },
            { "FCOM", IndividualEventType.FirstCommunion },
            { "GRAD", IndividualEventType.Graduation },
            { "IMMI", IndividualEventType.Immigration },
            { "NATU", IndividualEventType.Naturalization },
            { "ORDN", IndividualEventType.Ordination },
            { "PROB", IndividualEventType.Probate },
            { "RETI", IndividualEventType.Retirement },
            { "WILL", IndividualEventType.Will },
            { "EVEN", IndividualEventType.Other }
        };

        /// <summary>
        /// CENS and EVEN are in both this table and the individual one, so such a line has a value
        /// in both event-type properties.
        /// </summary>
        private static readonly Dictionary<string, FamilyEventType> familyEvents = new Dictionary<string, FamilyEventType>
        {
            { "ANUL", FamilyEventType.Annulment },
            { "CENS", FamilyEventType.Census },
            { "DIV", FamilyEventType.Divorce },
            { "DIVF", FamilyEventType.DivorceFiled },
            { "ENGA", FamilyEventType.Engagement },
            { "MARR", FamilyEventType.Marriage },
            { "MARB", FamilyEventType.MarriageBann },
            { "MARC", FamilyEventType.MarriageContract },
            { "MARL", FamilyEventType.MarriageLicense },
            { "MARS", FamilyEventType.MarriageSettlement },
            { "EVEN", FamilyEventType.Other }
        };

        /// <summary>
        /// _ATTR is only in this table, yet IsFamilyTag accepts it as well.
        /// </summary>
        private static readonly Dictionary<string, IndividualAttributeType> attributes = new Dictionary<string, IndividualAttributeType>
        {
            { "CAST", IndividualAttributeType.Caste },
            { "DSCR", IndividualAttributeType.PhysicalDescription },
            { "EDUC", IndividualAttributeType.Education },
            { "IDNO", IndividualAttributeType.NationalId },
            { "NATI", IndividualAttributeType.Nationality },
            { "NCHI", IndividualAttributeType.NumberOfChildren },
            { "NMR", IndividualAttributeType.NumberOfMarriages },
            { "OCCU", IndividualAttributeType.Occupation },
            { "PROP", IndividualAttributeType.Property },
            { "RELI", IndividualAttributeType.Religion },
            { "RESI", IndividualAttributeType.Residence },
            { "SSN", IndividualAttributeType.SocialSecurityNumber },
            { "TITL", IndividualAttributeType.Title },
            { "_ATTR", IndividualAttributeType.Other }
        };

        // Lower-cased event type name (the enum member names) to its standard tag
        public static readonly Dictionary<string, string> EventTagDictionary = NamesToTags();

        internal GedcomEventStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        /// <summary>
        /// The three properties read the same Tag independently: a BIRT line is Birth here but
        /// Unknown as a family event and as an attribute.
        /// </summary>
        public IndividualEventType IndividualEventType
        {
            get
            {
                IndividualEventType type;
                // The ternary is needed because TryGetValue leaves type at its default on a miss,
                // and that default is Adoption, the first member, not Unknown.
                return individualEvents.TryGetValue(Tag, out type) ? type : IndividualEventType.Unknown;
            }
        }

        public FamilyEventType FamilyEventType
        {
            get
            {
                FamilyEventType type;
                return familyEvents.TryGetValue(Tag, out type) ? type : FamilyEventType.Unknown;
            }
        }

        public IndividualAttributeType IndividualAttributeType
        {
            get
            {
                IndividualAttributeType type;
                return attributes.TryGetValue(Tag, out type) ? type : IndividualAttributeType.Unknown;
            }
        }

        /// <summary>
        /// Returned as the text written in the file, not parsed, unlike ChangeDate.
        /// </summary>
        public string Date => ChildData("DATE");
        /// <summary>
        /// The as cast gives null when the PLAC child was not created as a GedcomPlaceStructure, so
        /// callers must check for null; Address below behaves the same.
        /// </summary>
        public GedcomPlaceStructure Place => ChildRecords.GetLineByTag("PLAC") as GedcomPlaceStructure;
        public GedcomAddressStructure Address => ChildRecords.GetLineByTag("ADDR") as GedcomAddressStructure;
        public string Cause => ChildData("CAUS");
        // The TYPE line, which names EVEN and _ATTR lines
        public string TypeDetail => ChildData("TYPE");

        /// <summary>
        /// True for individual event and attribute tags. CENS, EVEN and _ATTR also pass
        /// IsFamilyTag, so for these three the two tests do not decide between individual and
        /// family.
        /// </summary>
        internal static bool IsIndividualTag(string tag)
        {
            return individualEvents.ContainsKey(tag) || attributes.ContainsKey(tag);
        }

        internal static bool IsFamilyTag(string tag)
        {
            // _ATTR is tested by name because the family table holds no attribute tags.
            return familyEvents.ContainsKey(tag) || tag == "_ATTR";
        }

        /// <summary>
        /// Runs as the initializer of EventTagDictionary, which is declared after the three tables,
        /// so they are already filled. Declaring that field above them would make this loop over
        /// null and fail type initialization.
        /// </summary>
        private static Dictionary<string, string> NamesToTags()
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            foreach (KeyValuePair<string, IndividualEventType> pair in individualEvents)
                tags[pair.Value.ToString().ToLower()] = pair.Key;
            foreach (KeyValuePair<string, FamilyEventType> pair in familyEvents)
                tags[pair.Value.ToString().ToLower()] = pair.Key;
            foreach (KeyValuePair<string, IndividualAttributeType> pair in attributes)
                tags[pair.Value.ToString().ToLower()] = pair.Key;
            // EVEN and _ATTR take a TYPE line instead
            tags.Remove("other");
            return tags;
        }
    }

    /// <summary>
    /// Reads and writes a NAME line. Prefix, suffix and the written name parts live in GIVN, SURN,
    /// NPFX and NSFX child lines, while given and last name fall back to the slashes in the line's
    /// own value.
    /// </summary>
    public class GedcomNameStructure : GedcomStructure
    {
        // name is "Given /Surname/"
        public GedcomNameStructure(string name, int level) : base(level, "", "", "NAME", name)
        {
        }

        internal GedcomNameStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        // GIVN, or the part of the name before the first slash
        public string GivenName
        {
            get
            {
                string given = ChildData("GIVN");
                // Example: for "John Paul /Smith/ Jr" with no GIVN, Split gives "John Paul ",
                // "Smith" and " Jr", so the result is "John Paul". A value with no slash returns
                // the whole trimmed value.
                return given != "" ? given : Data.Split('/')[0].Trim();
            }
            // Only GIVN is written, and the NAME value stays as it was. Because the getter treats
            // empty text as missing, setting "" brings the slash fallback back.
            set { SetChild("GIVN", value); }
        }

        // SURN, or the part of the name between the slashes
        public string LastName
        {
            get
            {
                string surname = ChildData("SURN");
                string[] parts = Data.Split('/');
                // For "John /Smith/", parts[1] is "Smith". With no slash there is one part, so the
                // result is empty text rather than an index error.
                return surname != "" ? surname : parts.Length > 1 ? parts[1].Trim() : "";
            }
            set { SetChild("SURN", value); }
        }

        public string Prefix
        {
            get { return ChildData("NPFX"); }
            set { SetChild("NPFX", value); }
        }

        public string Suffix
        {
            get { return ChildData("NSFX"); }
            set { SetChild("NSFX", value); }
        }
    }

    public class GedcomNoteStructure : GedcomStructure
    {
        public GedcomNoteStructure(int level, string xRefId, string tag, string text) : base(level, "", xRefId, tag, text)
        {
        }

        internal GedcomNoteStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        // The inline text; "" for a pointer to a NOTE record
        public string Text => Data;
    }

    public class GedcomPlaceStructure : GedcomStructure
    {
        public GedcomPlaceStructure(int level, string place) : base(level, "", "", "PLAC", place)
        {
        }

        internal GedcomPlaceStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public string Place => Data;
    }

    public class GedcomAddressStructure : GedcomStructure
    {
        public GedcomAddressStructure(int level, string address) : base(level, "", "", "ADDR", address)
        {
        }

        internal GedcomAddressStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        /// <summary>
        /// The ADDR line's own value; the parts below are separate child lines and are not split
        /// out of it.
        /// </summary>
        public string Address => Data;
        public string AddressLine1 => ChildData("ADR1");
        public string AddressLine2 => ChildData("ADR2");
        public string City => ChildData("CITY");
        public string State => ChildData("STAE");
        public string Country => ChildData("CTRY");
        public string PostCode => ChildData("POST");
    }

    public class GedcomMultimediaStructure : GedcomStructure
    {
        // A view of a level-0 OBJE record, sharing its lines
        public GedcomMultimediaStructure(GedcomRecord record) : base(record)
        {
        }

        internal GedcomMultimediaStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public string FileReference => ChildData("FILE");
        public string Format => FileData("FORM");
        public string Title => FileData("TITL");

        // GEDCOM 5.5 puts FORM and TITL beside FILE, 5.5.1 under it
        private string FileData(string tag)
        {
            GedcomRecord file = ChildRecords.GetLineByTag("FILE");
            // A FORM or TITL child of the object itself wins; only when it is missing and a FILE
            // line exists is the tag read under FILE. Example: OBJE > FILE > FORM jpg, as in
            // 5.5.1, gives jpg through the FILE line.
            return ChildRecords.GetLineByTag(tag) == null && file != null ? file.ChildData(tag) : ChildData(tag);
        }
    }

    /// <summary>
    /// A SOUR line that points at a source record, with its PAGE, QUAY and DATA/TEXT.
    /// </summary>
    public class GedcomSourceCitationStructure : GedcomStructure
    {
        public GedcomSourceCitationStructure(int level, int sourceId, string page, int quality, string text) : base(level, "", "@S" + sourceId + "@", "SOUR", "")
        {
            if (!string.IsNullOrEmpty(page))
                AddChild("PAGE", page);
            AddChild("QUAY", quality.ToString());
            if (!string.IsNullOrEmpty(text))
                GetOrAddChild("DATA").AddChild("TEXT", text);
        }

        internal GedcomSourceCitationStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        public string Page => ChildData("PAGE");

        // QUAY as a number, -1 when missing or not a number
        public int Quality
        {
            get
            {
                int quality;
                // Example: QUAY 3 gives 3, while a missing QUAY or text such as "high" gives -1,
                // which lies outside GEDCOM's range of 0 to 3.
                return int.TryParse(ChildData("QUAY"), out quality) ? quality : -1;
            }
        }
    }

    /// <summary>
    /// The header's SOUR line: the system id, with VERS, NAME and CORP (and its ADDR).
    /// </summary>
    public class GedcomHeaderSourceStructure : GedcomStructure
    {
        /// <summary>
        /// Level 1 is fixed, as this line sits directly under the header record.
        /// </summary>
        public GedcomHeaderSourceStructure(string systemId) : base(1, "", "", "SOUR", systemId)
        {
        }

        internal GedcomHeaderSourceStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        /// <summary>
        /// These properties are write-only, so the values set cannot be read back through this
        /// class.
        /// </summary>
        public string Version { set { SetChild("VERS", value); } }
        public string ProductName { set { SetChild("NAME", value); } }
        public string Company { set { SetChild("CORP", value); } }
        // Goes under CORP
        public GedcomAddressStructure Address { set { GetOrAddChild("CORP").ChildRecords.Set("ADDR", value); } }
    }

    public class GedcomChangeDateStructure : GedcomStructure
    {
        internal GedcomChangeDateStructure(int level, string id, string xRefId, string tag, string data) : base(level, id, xRefId, tag, data)
        {
        }

        // DATE and its TIME, or DateTime.MinValue when missing or unreadable. English month
        // names are read first, then those of the current culture.
        public DateTime ChangeDate
        {
            get
            {
                GedcomRecord date = ChildRecords.GetLineByTag("DATE");
                if (date == null)
                    return DateTime.MinValue;
                // DATE and TIME are joined with a space and trimmed, so a missing TIME leaves just
                // the date text.
                string text = (date.Data + " " + date.ChildData("TIME")).Trim();
                DateTime result;
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ||
                    DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                    return result;
                return DateTime.MinValue;
            }
        }
    }
}
