/*
 * Classes that sqlite-net maps to the tables of a Families database, one property per column
 * matched by name; Database's queries return them and its Insert writes them. Classes whose key is
 * marked AutoIncrement get their key from SQLite on insert. Person, Couple, TempleName, Address,
 * MasterSource and ImageRecord carry a plain PrimaryKey, so whoever inserts them sets the key
 * first. Rows point at each other through integer ids named after the other table's key, such as
 * IDAR on Person, Couple, Event and MasterSource pointing into tblAR.
 */
using System.Collections.Generic;

using SQLite;

namespace FamiliesSync
{
    // One individual (tblIR). Dates are kept as the coded text (xxD) and a yyyymmdd sort number (xxSD).
    [Table("tblIR")]
    public class Person
    {
        /// <summary>
        /// Not AutoIncrement: Database.Insert keeps and returns the IDIR the object already holds,
        /// and GetPerson, GetChildren and the change queries all look rows up by it.
        /// </summary>
        [PrimaryKey]
        public int IDIR { get; set; }
        public string _ID { get; set; }             // GEDCOM xref
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string Prefix { get; set; }
        public string Title { get; set; }
        public string _USED { get; set; }
        public int Gender { get; set; }             // 0 male, 1 female, 2 unknown
        public string UserRef { get; set; }
        /// <summary>
        /// Key into tblAR; for 0, Database.GetAddress finds no row and returns null.
        /// </summary>
        public int IDAR { get; set; }
        public int Living { get; set; }             // 1 = deceased
        public string _LIVING { get; set; }
        public int Private { get; set; }
        public string BirthD { get; set; }
        public int BirthSD { get; set; }
        public int IDLRBirth { get; set; }
        public int IDARBirth { get; set; }
        public string BirthNote { get; set; }
        public string ChrisD { get; set; }
        public int ChrisSD { get; set; }
        public int IDLRChris { get; set; }
        public int IDARChris { get; set; }
        public string ChrisNote { get; set; }
        public string DeathD { get; set; }
        public int DeathSD { get; set; }
        public int IDLRDeath { get; set; }
        public int IDARDeath { get; set; }
        public string DeathCause { get; set; }
        public string DeathNote { get; set; }
        public string BuriedD { get; set; }
        public int BuriedSD { get; set; }
        public int IDLRBuried { get; set; }
        public int IDARBuried { get; set; }
        public string BuriedNote { get; set; }
        public int BaptismKind { get; set; }
        public string BaptismD { get; set; }
        public int BaptismSD { get; set; }
        public int IDTRBaptism { get; set; }
        public string ConfirmationD { get; set; }
        public int ConfirmationSD { get; set; }
        public int IDTRConfirmation { get; set; }
        public string InitiatoryD { get; set; }
        public int InitiatorySD { get; set; }
        public int IDTRInitiatory { get; set; }
        public string EndowD { get; set; }
        public int EndowSD { get; set; }
        public int IDTREndow { get; set; }
        public string AncestralRef { get; set; }
        public string FSID { get; set; }
        public string IntelliShare { get; set; }
        public string Notes { get; set; }
        public string ReferencesX { get; set; }
        public string Medical { get; set; }
        public int Updated { get; set; }            // yyyymmdd
        public string UpdatedTime { get; set; }
        public int IDMRPref { get; set; }
        public int IDMRParents { get; set; }
    }

    // One family (tblMR). The row with IDMR 0 holds the next free IDMR in IDTRSeal.
    [Table("tblMR")]
    public class Couple
    {
        /// <summary>
        /// Plain key, not AutoIncrement, so a new family's IDMR is chosen before Insert; the IDMR 0
        /// row is where the next free one is held, and GetCouples and GetReferencedMarriages leave
        /// that row out.
        /// </summary>
        [PrimaryKey]
        public int IDMR { get; set; }
        public string _ID { get; set; }
        public int IDIRHusb { get; set; }
        public string HusbGivenName { get; set; }
        public string HusbSurname { get; set; }
        public int HusbBirthSD { get; set; }
        public int HusbPrefMar { get; set; }
        /// <summary>
        /// Database.GetMarriages orders a person's families by HusbOrder when the person is
        /// IDIRHusb and by WifeOrder otherwise, then by IDMR; e.g. a wife in families 7 (WifeOrder
        /// 2) and 4 (WifeOrder 1) gets 4 then 7.
        /// </summary>
        public int HusbOrder { get; set; }
        public int IDIRWife { get; set; }
        public string WifeGivenName { get; set; }
        public string WifeSurname { get; set; }
        public int WifeBirthSD { get; set; }
        public int WifePrefMar { get; set; }
        public int WifeOrder { get; set; }
        /// <summary>
        /// Key into tblMS; Database.GetMarriageStatusId adds a status text it has not seen and
        /// returns the new id.
        /// </summary>
        public int IDMS { get; set; }
        public string Notes { get; set; }
        public int IDLRMar { get; set; }
        public int IDAR { get; set; }
        public string MarD { get; set; }
        /// <summary>
        /// GetMarriagesByDate sorts by this number and then by IDMR, so families with equal or zero
        /// MarSD come in key order.
        /// </summary>
        public int MarSD { get; set; }
        public string SealD { get; set; }
        public int SealSD { get; set; }
        public int IDTRSeal { get; set; }
        public int Updated { get; set; }
        public string UpdatedTime { get; set; }
    }

    // Link of a child to a family (tblCR).
    [Table("tblCR")]
    public class Child
    {
        /// <summary>
        /// Assigned by SQLite on insert; GetParents lists a person's families in IDCR order, and
        /// GetChildByIdir takes the link with the lowest IDCR.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IDCR { get; set; }
        public int IDIR { get; set; }
        public int IDMR { get; set; }
        public int IDCS { get; set; }
        public int IDCPDad { get; set; }            // tblCP, 1 = unspecified
        public int IDCPMom { get; set; }
        /// <summary>
        /// GetChildren sorts a family's links by OrderX and fetches each child's Person, so the two
        /// lists it returns pair up index by index.
        /// </summary>
        public int OrderX { get; set; }
        public int PrefChild { get; set; }
        public string ParSealD { get; set; }
        public int ParSealSD { get; set; }
        public int IDTRParSeal { get; set; }
    }

    // Alternate name of an individual (tblNX), OrderX from 1.
    [Table("tblNX")]
    public class NameRecord
    {
        /// <summary>
        /// Database.GetNames also builds a NameRecord for the primary name from tblIR's IDIR,
        /// Surname, GivenName, Prefix and Title only, so that record has IDNX 0 and OrderX 0 and is
        /// placed first.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IDNX { get; set; }
        public int IDIR { get; set; }
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string Prefix { get; set; }
        public string Title { get; set; }
        public int OrderX { get; set; }
    }

    /// <summary>
    /// Event types (tblET) with an IDET that SQLite assigns; Event.IDET refers to these rows by
    /// that key.
    /// </summary>
    [Table("tblET")]
    public class EvtType
    {
        [PrimaryKey, AutoIncrement]
        public int IDET { get; set; }
        public string EventType { get; set; }
        public int ShowDate { get; set; }
        public int ShowDescription { get; set; }
        public int ShowPlace { get; set; }
    }

    // An event of an individual or a family (tblER); IDIR holds the owner's IDIR or IDMR.
    [Table("tblER")]
    public class Event
    {
        [PrimaryKey, AutoIncrement]
        public int IDER { get; set; }
        public int IDET { get; set; }
        public int IDIR { get; set; }
        /// <summary>
        /// 0 for an individual's event and 20 for a family's event (Database.IdType), which decides
        /// whether IDIR is read as an IDIR or an IDMR; GetChangedPersons and GetChangedCouples
        /// filter on it.
        /// </summary>
        public int IDType { get; set; }
        public string EventD { get; set; }
        public int EventSD { get; set; }
        public int IDLREvent { get; set; }
        public int IDAR { get; set; }
        public string Description { get; set; }
        public string Desc { get; set; }
    }

    // Temple as "CODE - Name" (tblTR).
    [Table("tblTR")]
    public class TempleName
    {
        [PrimaryKey]
        public int IDTR { get; set; }
        public string Temple { get; set; }
    }

    [Table("tblLR")]
    public class LocationInfo
    {
        [PrimaryKey, AutoIncrement]
        public int IDLR { get; set; }
        public string Location { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    // Address or repository (tblAR).
    [Table("tblAR")]
    public class Address
    {
        // Kind 1 is an event or person address (GedToSqlite.GetAddress).
        public enum AddressKind
        {
            /// <summary>
            /// The only named kind; GetAddresses(Repository) lists the rows with Kind 2.
            /// </summary>
            Repository = 2
        }

        [PrimaryKey]
        public int IDAR { get; set; }
        public int Kind { get; set; }               // AddressKind
        public string AddrName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Email { get; set; }
        public string HomePage { get; set; }
        public string AddrNotes { get; set; }

        // The one-line form written as the GEDCOM ADDR value: the filled parts, else the name.
        public override string ToString()
        {
            // Latitude, Longitude, phones, email, home page and notes are never part of the line.
            List<string> parts = new List<string>();
            foreach (string s in new string[] { Address1, Address2, City, State, ZipCode, Country })
            {
                if (!string.IsNullOrEmpty(s))
                    parts.Add(s);
            }
            // Example: Address1 "A" and City "C" with the rest empty give "A, C"; with every part
            // empty the result falls back to AddrName, or "" when that is null, so it is never
            // null.
            return parts.Count > 0 ? string.Join(", ", parts) : AddrName ?? "";
        }
    }

    [Table("tblSR")]
    public class MasterSource
    {
        [PrimaryKey]
        public int IDSR { get; set; }
        /// <summary>
        /// Key into tblST, read back as text by Database.GetSourceType and found or added by
        /// GetSourceTypeId.
        /// </summary>
        public int IDST { get; set; }
        public string SrcName { get; set; }
        public string SrcTitle { get; set; }
        public string SrcAuthor { get; set; }
        public string SrcPubl { get; set; }
        public string SrcNote { get; set; }
        public string SrcText { get; set; }
        public string SrcCallNum { get; set; }
        public int IDAR { get; set; }               // repository
        public string _ITALIC { get; set; }
        public string _PAREN { get; set; }
    }

    // Citation (tblSX): IDIME is the owner's id and Type its Database.IdType.
    [Table("tblSX")]
    public class DetailSource
    {
        [PrimaryKey, AutoIncrement]
        public int IDSX { get; set; }
        public int IDSR { get; set; }
        public int IDIME { get; set; }
        /// <summary>
        /// Stored as the int of Database.IdType; GetDetailSources matches IDIME and Type together,
        /// so citations of individual and family events, which share type 20, are told apart only
        /// by the IDER in IDIME.
        /// </summary>
        public int Type { get; set; }
        public string SrcDetail { get; set; }
        public int SrcSurety { get; set; }
        public string SrcDetText { get; set; }
        public string SrcDetNote { get; set; }
    }

    // Media link (tblBR): IDIR is the owner's id and IDType its Database.MediaIdType.
    [Table("tblBR")]
    public class ImageInfo
    {
        [PrimaryKey, AutoIncrement]
        public int IDBR { get; set; }
        public int IDIR { get; set; }
        /// <summary>
        /// Database.MediaIdType has its own numbering, e.g. Birth is 1 here while IdType.Birth is
        /// 2, so the two enums cannot be used for each other.
        /// </summary>
        public int IDType { get; set; }
        public int ImageId { get; set; }            // Images row, -1 for a URL
        public string PicName { get; set; }
        public string PicSoundName { get; set; }
        public string PicCaption { get; set; }
        public int PicType { get; set; }            // Database.MediaType
        public string PicDesc { get; set; }
        public int PicPref { get; set; }
        public string PicDate { get; set; }
        public string _FORM { get; set; }
        public string _SCBK { get; set; }
        public string _KEYS { get; set; }
        public string _ASID { get; set; }
        public string _AREA { get; set; }
        public string _EXCL { get; set; }
        public string _CAPT { get; set; }
    }

    // Media contents (Images).
    [Table("Images")]
    public class ImageRecord
    {
        /// <summary>
        /// Plain key, so the inserting code chooses ImageId; ImageInfo rows point here by the same
        /// value.
        /// </summary>
        [PrimaryKey]
        public int ImageId { get; set; }
        public byte[] Image { get; set; }
        public byte[] Thumbnail { get; set; }
        public int SubsetOf { get; set; }
    }

    // The Image column alone, for reading.
    public class ImageBlob
    {
        /// <summary>
        /// With no Table attribute this class serves only as a query result: sqlite-net fills Image
        /// from a column of that name, so a query selecting just that column leaves the Thumbnail
        /// blob unread.
        /// </summary>
        public byte[] Image { get; set; }
    }
}
