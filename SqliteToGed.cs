/*
 * Exports a SQLite family database to a GEDCOM 5.5 file, either whole or limited to the people,
 * couples and events changed since a chosen date. Convert drives the run: it opens the database
 * into the shared static db, asks which scope to export, loads lookup tables, then adds the
 * header, submitter, individual, family, source and repository records to the shared document in
 * that order and saves it. Each Create*Record method builds one record and calls AddSources,
 * AddEvents, AddAddress, AddMedia and AddNotes to append substructures. Those helpers also record
 * which sources and repositories were cited, so in changes-only mode Convert can emit only those.
 * All state lives in static fields that Convert resets, so the Create* methods rely on db and
 * document having been set by a running Convert, and two conversions must not run at once.
 */
using Families;
using Gedcom;
using Gedcom.Common;

using Gedcom.Records;
using Gedcom.Structures;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FamiliesSync
{
    /// <summary>
    /// Stateless from the caller's view, but every member works through the static fields below,
    /// which Convert fills before any record is built.
    /// </summary>
    public class SqliteToGed
    {
        /// <summary>
        /// Owning form, used for progress labels, log messages and the CopyPictures setting.
        /// </summary>
        private static Form1 form1;
        private static Database db;
        /// <summary>
        /// Event types from tblET keyed by IDET; AddEvents looks each event's IDET up here, so the
        /// table must be loaded before any person or family is converted.
        /// </summary>
        private static Dictionary<int, EvtType> eventTypeDictionary = new Dictionary<int, EvtType>();
        /// <summary>
        /// Temple names from tblTR keyed by IDTR; ordinance records add a TEMP line only when their
        /// IDTR is a key here.
        /// </summary>
        private static Dictionary<int, TempleName> templeDictionary = new Dictionary<int, TempleName>();
        private static GedcomDocument document;
        /// <summary>
        /// Selects whether AddMedia writes each picture once as a top-level OBJE record that
        /// parents point to (true) or inline under each parent (false).
        /// </summary>
        private static bool referencedMedia = true;
        /// <summary>
        /// Selects whether AddNotes writes top-level NOTE records that parents point to (true) or
        /// inline NOTE lines (false).
        /// </summary>
        private static bool referencedNotes = false;
        /// <summary>
        /// Tag used for web addresses outside the GEDCOM_SOUR-specific branch, in both the
        /// submitter record and AddAddress.
        /// </summary>
        private static string webTag = "_URL";

        private static int nextNoteId;
        private static int individuals;
        private static int families;
        private static int okPictures;
        /// <summary>
        /// Count of pictures that failed to copy; reported in the summary string returned by
        /// Convert.
        /// </summary>
        private static int errors;
        private static bool cancelled;

        /// <summary>
        /// Pictures already written as top-level OBJE records in this run, searched by AddMedia so
        /// identical pictures share one record.
        /// </summary>
        private static List<ImageInfo> addedImages;
        private static int nextMediaId;

        private static DateTime sinceDate;
        private static bool changesOnly;
        /// <summary>
        /// Source IDs cited by any AddSources call, after the 100000 offset is removed; in
        /// changes-only mode Convert writes only master sources whose ID is in this list.
        /// </summary>
        private static List<int> idsrReferences = new List<int>();
        /// <summary>
        /// Repository IDs referenced by emitted source records; filled by CreateSourceRecord and
        /// used by Convert to filter repositories, so sources must be written before repositories.
        /// </summary>
        private static List<int> idarReferences = new List<int>();
        private static string outputPath;

        /// <summary>
        /// Persons (idirs) and couples (idmrs) selected for full export in changes-only mode; FAMS
        /// and CHIL links are filtered against these lists.
        /// </summary>
        private static List<int> idirs = new List<int>();
        private static List<int> idmrs = new List<int>();

        /// <summary>
        /// Persons and couples outside the changed set but linked to it through a changed person's
        /// marriages; they are written as skeleton records so every pointer resolves.
        /// </summary>
        private static List<int> referencedIdirs = new List<int>();
        private static List<int> referencedIdmrs = new List<int>();

        /// <summary>
        /// Returns null when the user cancels a dialog, otherwise a summary of error, individual,
        /// family and picture counts; throws when the database is refused. Every path disposes the
        /// database before leaving.
        /// </summary>
        public static string Convert(Form1 f1, string inputFile, string outputFile, UpdateProgressDelegate updateProgress)
        {
            form1 = f1;
            individuals = 0;
            families = 0;
            okPictures = 0;
            errors = 0;

            // The database stays open for the whole run because each helper queries it while
            // building records.
            db = new Database(inputFile, true);
            outputPath = Path.GetDirectoryName(outputFile);
            // Only databases whose Version setting begins with "GED" are converted; others are
            // closed and rejected with an exception before anything is written.
            if (!db.GetSetting("Version").StartsWith("GED"))
            {
                db.Dispose();
                throw new Exception("This file originated from Legacy and cannot be transferred to GEDCOM");
            }
            // MinValue means no change date is recorded, which leads to the whole-file question
            // below instead of the scope dialog.
            DateTime lastChanged = db.GetFirstChangeDate();
            if (lastChanged != DateTime.MinValue)
            {
                FormGedcomSelect form = new FormGedcomSelect(lastChanged);
                DialogResult dr = form.ShowDialog();
                // Yes exports everything (sinceDate MinValue), No exports changes since the date
                // picked in the dialog, and any other result cancels the run.
                if (dr == DialogResult.Yes)
                {
                    sinceDate = DateTime.MinValue;
                }
                else if (dr == DialogResult.No)
                {
                    sinceDate = form.GetDate();
                }
                else
                {
                    db.Dispose();
                    return null;
                }
                // Changes-only mode is on only when a real cutoff date was chosen, so picking Yes
                // behaves like a full export.
                changesOnly = sinceDate != DateTime.MinValue;
            }
            else
            {
                // With no recorded changes the only choice is a full export or nothing; No closes
                // the database and returns null.
                if (MessageBox.Show("No changes have been made to the file.  Do you want to transfer the whole file?", "Transfer whole file?", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    db.Dispose();
                    return null;
                }

                changesOnly = false;
            }
            try
            {
                // Both lookup dictionaries are static, so they are cleared and refilled on every
                // run to drop entries from a previous database.
                var evttypes = db.Query<EvtType>("SELECT * FROM tblET");
                eventTypeDictionary.Clear();
                foreach (var evt in evttypes)
                {
                    eventTypeDictionary[evt.IDET] = evt;
                }
                var temples = db.Query<TempleName>("SELECT * FROM tblTR");
                templeDictionary.Clear();
                foreach (var temple in temples)
                {
                    templeDictionary[temple.IDTR] = temple;
                }

                // Media and note numbering restart at 1 for each output file, and the reuse list
                // is emptied so pictures from an earlier run are never referenced.
                addedImages = new List<ImageInfo>();
                nextMediaId = 1;
                nextNoteId = 1;

                // Reset before any record is built because AddSources and CreateSourceRecord
                // append to these lists while the individual and family records are created.
                idsrReferences = new List<int>();
                idarReferences = new List<int>();

                // The submitter is built first because the header needs to know whether one exists
                // before it sets its submitter pointer.
                document = new GedcomDocument();
                var submitterRecord = CreateSubmitterRecord();
                // The header is added before the submitter so it comes first in the saved file.
                document.AddRecord(CreateHeaderRecord(outputFile, submitterRecord != null));
                if (submitterRecord != null)
                {
                    document.AddRecord(submitterRecord);
                }
                // The selection lists are reset even in full mode, where they stay empty and the
                // changesOnly checks keep them from being consulted.
                idirs = new List<int>();
                idmrs = new List<int>();

                referencedIdirs = new List<int>();
                referencedIdmrs = new List<int>();

                List<Person> persons = new List<Person>();
                List<Couple> couples = new List<Couple>();
                List<Couple> refCouples = new List<Couple>();
                List<Person> refPersons = new List<Person>();
                // Changes-only mode loads each changed person and couple by ID; full mode loads
                // every row at once.
                if (changesOnly)
                {
                    idirs = db.GetChangedPersons(sinceDate);
                    idmrs = db.GetChangedCouples(sinceDate);
                    // An ID of 0 is skipped rather than loaded, so it never produces a record.
                    foreach (int id in idirs)
                    {
                        if (id != 0)
                            persons.Add(db.GetPerson(id));
                    }
                    foreach (int id in idmrs)
                    {
                        if (id != 0)
                            couples.Add(db.GetMarriage(id));
                    }
                }
                else
                {
                    persons = db.GetPersons();
                    couples = db.GetCouples();
                }
                // Collects marriages of changed persons that did not change themselves, plus any
                // spouse of such a marriage who is not already exported, so the FAMS, HUSB and
                // WIFE pointers of the changed records have a target in the file.
                if (changesOnly)
                {
                    // The Contains checks keep each marriage once and keep it out of the
                    // referenced list when it is already exported in full.
                    foreach (int idmr in db.GetReferencedMarriages(idirs))
                    {
                        if (!referencedIdmrs.Contains(idmr) && !idmrs.Contains(idmr))
                            referencedIdmrs.Add(idmr);
                    }
                    // Each spouse ID is added at most once and only when the person is not already
                    // in the changed set, so no individual is written twice.
                    foreach (int idmr in referencedIdmrs)
                    {
                        if (idmr != 0)
                        {
                            Couple couple = db.GetMarriage(idmr);
                            refCouples.Add(couple);
                            int idir = couple.IDIRHusb;
                            if (idir != 0 && !idirs.Contains(idir) && !referencedIdirs.Contains(idir))
                                referencedIdirs.Add(idir);
                            idir = couple.IDIRWife;
                            if (idir != 0 && !idirs.Contains(idir) && !referencedIdirs.Contains(idir))
                                referencedIdirs.Add(idir);
                        }
                    }
                    // Referenced persons are loaded after all referenced couples are scanned,
                    // since both spouses of every couple must be collected first.
                    foreach (int idir in referencedIdirs)
                    {
                        if (idir != 0)
                            refPersons.Add(db.GetPerson(idir));
                    }
                }

                form1.SetLabelAction("Converting individuals");
                // Persons with IDIR 0 are skipped and do not count toward the individuals total or
                // trigger a progress update.
                for (int i = 0; i < persons.Count; i++)
                {
                    Person person = persons[i];
                    if (person.IDIR != 0)
                    {
                        // Percentage of the list done; the long cast keeps i * 100 from
                        // overflowing int for very large lists, e.g. i = 50 of 200 gives 25.
                        cancelled = updateProgress((int)(((long)i * 100) / persons.Count));
                        if (cancelled)
                        {
                            // A cancel leaves only this loop; the method goes on to the later
                            // phases and still saves whatever records were built.
                            break;
                        }
                        document.AddRecord(CreateIndividualRecord(person));
                        individuals++;
                        form1.SetLabelAction($"Converting: {individuals} individuals, {okPictures} pictures");
                    }
                }
                // Snapshot of the picture count so the family phase can show only the pictures it
                // adds.
                int prevPics = okPictures;
                // Skeleton records for linked persons are written without progress updates or
                // label changes.
                if (changesOnly)
                {
                    for (int i = 0; i < refPersons.Count; i++)
                    {
                        Person person = refPersons[i];
                        document.AddRecord(CreateReferencedIndividualRecord(person));
                        individuals++;
                    }
                }
                form1.SetLabelAction("Converting families");
                // Same progress scheme as the person loop, measured over the couple list.
                for (int i = 0; i < couples.Count; i++)
                {
                    cancelled = updateProgress((int)(((long)i * 100) / couples.Count));
                    if (cancelled)
                    {
                        break;
                    }
                    Couple couple = couples[i];
                    // && binds tighter than ||, so a couple is written when both spouse IDs are
                    // set, or when it has an address, marriage place, MarSD value or notes; a
                    // couple with one spouse and nothing else is dropped. CreateIndividualRecord
                    // applies the same test before writing FAMS so pointers match.
                    if (couple.IDIRHusb != 0 && couple.IDIRWife != 0 || couple.IDAR != 0 || couple.IDLRMar != 0 || couple.MarSD != 0 || !string.IsNullOrEmpty(couple.Notes))
                    {
                        document.AddRecord(CreateFamilyRecord(couple));
                        families++;
                        form1.SetLabelAction($"Converting: {families} families, {okPictures - prevPics} pictures");
                    }
                }
                // Skeleton families follow the full ones; they carry only spouse and child
                // pointers.
                if (changesOnly)
                {
                    for (int i = 0; i < refCouples.Count; i++)
                    {
                        Couple couple = refCouples[i];
                        document.AddRecord(CreateReferencedFamilyRecord(couple));
                        families++;
                    }
                }
                // Sources are written after all individuals and families so idsrReferences already
                // holds every cited source.
                foreach (MasterSource ms in db.GetMasterSources())
                {
                    int idsr = ms.IDSR;
                    // IDs above 100000 are shifted down by 100000 before matching, the same
                    // adjustment AddSources and CreateSourceRecord make; e.g. 100007 is matched as
                    // 7.
                    if (idsr > 100000)
                        idsr -= 100000;
                    // Full exports write every master source; changes-only exports write only
                    // sources cited by the records above.
                    if (!changesOnly || idsrReferences.Contains(idsr))
                        document.AddRecord(CreateSourceRecord(ms));
                }
                // Must run after the source loop, because CreateSourceRecord is what adds
                // repository IDs to idarReferences.
                foreach (Address repo in db.GetAddresses(Address.AddressKind.Repository))
                {
                    if (!changesOnly || idarReferences.Contains(repo.IDAR))
                        document.AddRecord(CreateRepositoryRecord(repo));
                }
                // Uses the same setting and UTF-8 default as the header's CHAR line, so the
                // declared and actual encodings agree.
                string ch = db.GetSetting("GEDCOM_CHAR");
                if (ch == null)
                    ch = "UTF-8";
                var enc = Util.GetEncodingFromChar(ch);
                form1.SetLabelAction("Writing GEDCOM file");
                // Saving happens inside try so the finally block still closes the database if
                // writing fails.
                document.Save(outputFile, enc);
            }
            finally
            {
                // Releases the database whether the conversion succeeded or threw.
                db.Dispose();
            }
            // Built from the static counters, which reflect only this run because they were zeroed
            // at the start.
            return $"{errors} errors, {individuals} individuals, {families} families, {okPictures} pictures";
        }

        /// <summary>
        /// Builds the HEAD record from assembly and database settings; haveSubmitter controls
        /// whether the SUBM pointer is written.
        /// </summary>
        private static GedcomHeaderRecord CreateHeaderRecord(string filename, bool haveSubmitter)
        {
            GedcomHeaderRecord headerRecord = new GedcomHeaderRecord();
            // The product name is chosen by a Form1 flag and used as both the source ID and the
            // product name.
            string prodName = Form1.IsGedFamilies ? "GedFamilies" : "Families";
            GedcomHeaderSourceStructure source = new GedcomHeaderSourceStructure(prodName);
            // The executing assembly's version number becomes the source version.
            source.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            source.ProductName = prodName;
            source.Company = "SyleVio";
            source.Address = new GedcomAddressStructure(source.Level + 2, "Exampletown");
            headerRecord.Source = source;
            // Null when the setting is absent; the destination is copied as stored.
            headerRecord.Destination = db.GetSetting("GEDCOM_DEST");
            // The transmission date uses the current culture's month abbreviation and is not
            // uppercased, unlike the CHAN dates below.
            headerRecord.TransmissionDate = DateTime.Now.ToString("d MMM yyyy");
            // The pointer is set only when CreateSubmitterRecord returned a record, so the header
            // never points at a missing submitter.
            if (haveSubmitter)
                headerRecord.Submitter = "@U0@";
            headerRecord.FileName = filename;
            headerRecord.GEDCOMVersion = "5.5";
            headerRecord.GEDCOMForm = "LINEAGE-LINKED";
            // Defaults to UTF-8 when the database has no character-set setting, matching the
            // encoding Convert passes to Save.
            string ch = db.GetSetting("GEDCOM_CHAR");
            if (ch == null)
                ch = "UTF-8";
            headerRecord.CharacterSet = ch;
            string headerNote = db.GetSetting("GEDCOM_HEADERNOTE");
            if (!string.IsNullOrEmpty(headerNote))
                headerRecord.AddChild("NOTE", headerNote);
            string headerUid = db.GetSetting("GEDCOM_HEADERUID");
            if (!string.IsNullOrEmpty(headerUid))
                headerRecord.AddChild("_UID", headerUid);
            // Only under this GEDCOM_SOUR value is a _ROOT pointer written, naming the husband of
            // the IDMRHead couple or, when there is none, the wife.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            {
                int idmr = 0;
                // A missing or non-numeric IDMRHead setting makes TryParse fail, and no _ROOT line
                // is written.
                if (int.TryParse(db.GetSetting("IDMRHead"), out idmr))
                {
                    Couple couple = db.GetMarriage(idmr);
                    if (couple != null)
                    {
                        // With both spouse IDs 0 the pointer becomes @I0@.
                        int idir = couple.IDIRHusb;
                        if (idir == 0)
                            idir = couple.IDIRWife;
                        // A pointer-valued child record one level below the header.
                        GedcomRecord rootTag = new GedcomRecord(headerRecord.Level + 1, "", $"@I{idir}@", "_ROOT", "");
                        headerRecord.ChildRecords.Add(rootTag);
                    }
                }
            }
            return headerRecord;
        }

        /// <summary>
        /// Returns null when both Compiler1 (name) and Compiler2 (first address line) are empty;
        /// otherwise builds a SUBM record from the Compiler settings.
        /// </summary>
        private static GedcomSubmitterRecord CreateSubmitterRecord()
        {
            String name = db.GetSetting("Compiler1");
            String addr = db.GetSetting("Compiler2");
            // A submitter with only later address lines or contact data is still dropped, because
            // only these two settings are tested.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(addr))
                return null;
            GedcomSubmitterRecord subRecord = new GedcomSubmitterRecord();
            // NAME is always written once the record exists, empty when the name setting is
            // missing.
            subRecord.AddChild("NAME", name == null ? "" : name);
            // Compiler2 to Compiler4 are joined with newlines into one ADDR value, skipping empty
            // ones; e.g. only Compiler2 "a" and Compiler4 "c" give "a", newline, "c".
            StringBuilder address = new StringBuilder();

            string s = addr;
            if (!string.IsNullOrEmpty(s))
                address.Append(s);
            s = db.GetSetting("Compiler3");
            if (!string.IsNullOrEmpty(s))
            {
                // A separator is added only between parts, so the value never starts with a blank
                // line.
                if (address.Length > 0)
                    address.AppendLine();
                address.Append(s);
            }
            s = db.GetSetting("Compiler4");
            if (!string.IsNullOrEmpty(s))
            {
                if (address.Length > 0)
                    address.AppendLine();
                address.Append(s);
            }
            // No ADDR line when all three address settings are empty.
            if (address.Length > 0)
                subRecord.AddChild("ADDR", address.ToString());
            // Compiler5 and Compiler6 each become a separate PHON line when present.
            s = db.GetSetting("Compiler5");
            if (!string.IsNullOrEmpty(s))
                subRecord.AddChild("PHON", s);
            s = db.GetSetting("Compiler6");
            if (!string.IsNullOrEmpty(s))
                subRecord.AddChild("PHON", s);
            s = db.GetSetting("Compiler8");
            // GEDCOM treats @ as the start of a pointer, so an @ in a line value is written as @@.
            if (!string.IsNullOrEmpty(s))
                subRecord.AddChild("_EMAIL", s.Replace("@", "@@"));
            // The web address uses the webTag field rather than a fixed tag.
            s = db.GetSetting("Compiler9");
            if (!string.IsNullOrEmpty(s))
                subRecord.AddChild(webTag, s);
            return subRecord;
        }

        /// <summary>
        /// Builds the full INDI record for one person: names, sex, vital events with sources,
        /// addresses, media and notes, other events, ordinances, change date, family links, flags
        /// and notes, in that order.
        /// </summary>
        public static GedcomIndividualRecord CreateIndividualRecord(Person person)
        {
            GedcomIndividualRecord indiRecord = new GedcomIndividualRecord(person.IDIR);
            // Produces the GEDCOM "given /surname/" form used as the NAME value.
            String fullName = FormatName("", person.GivenName, person.Surname, "");
            GedcomNameStructure name = new GedcomNameStructure(fullName, indiRecord.Level + 1);
            // Name parts are set only when non-empty, so missing parts add no empty subtags.
            if (!string.IsNullOrEmpty(person.GivenName))
                name.GivenName = person.GivenName;
            if (!string.IsNullOrEmpty(person.Surname))
                name.LastName = person.Surname;
            if (!string.IsNullOrEmpty(person.Prefix))
                name.Prefix = person.Prefix;
            if (!string.IsNullOrEmpty(person.Title))
                name.Suffix = person.Title;
            indiRecord.Name = name;

            // The _USED line is only written under this GEDCOM_SOUR value, one level below the
            // NAME structure's level.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            {
                if (!string.IsNullOrEmpty(person._USED))
                {
                    indiRecord.ChildRecords.Add(new GedcomRecord(name.Level + 1, "", "", "_USED", person._USED));
                }
            }
            // The first entry returned is treated as the primary name already written above; only
            // entries from index 1 on are exported as alternates.
            var names = db.GetNames(person.IDIR, false);
            if (names.Count > 1)
            {
                string dest = db.GetSetting("GEDCOM_DEST");
                // When GEDCOM_DEST begins with "PAF" (case-insensitive), all alternate names are
                // joined into one _AKA line, e.g. two alternates give "A /X/ or B /Y/"; other
                // destinations get one NAME structure each.
                if (dest != null && dest.ToUpper().StartsWith("PAF"))
                {
                    StringBuilder other = new StringBuilder();
                    for (int i = 1; i < names.Count; i++)
                    {
                        NameRecord nr = names[i];
                        fullName = FormatName("", nr.GivenName, nr.Surname, "");
                        if (other.Length > 0)
                            other.Append(" or ");
                        other.Append(fullName);
                    }
                    indiRecord.ChildRecords.Add(new GedcomRecord(name.Level + 1, "", "", "_AKA", other.ToString()));

                }
                else
                {
                    // Alternate NAME structures carry their own source citations, looked up by the
                    // name row's IDNX.
                    for (int i = 1; i < names.Count; i++)
                    {
                        NameRecord nr = names[i];
                        fullName = FormatName("", nr.GivenName, nr.Surname, "");
                        name = new GedcomNameStructure(fullName, indiRecord.Level + 1);
                        name.GivenName = nr.GivenName;
                        name.LastName = nr.Surname;
                        if (!string.IsNullOrEmpty(nr.Prefix))
                            name.Prefix = nr.Prefix;
                        if (!string.IsNullOrEmpty(nr.Title))
                            name.Suffix = nr.Title;
                        indiRecord.ChildRecords.Add(name);
                        // AltName citations attach to this alternate name only, not to the primary
                        // name.
                        AddSources(name, db.GetDetailSources(nr.IDNX, Database.IdType.AltName));
                    }
                }
            }
            // Primary-name citations are added after the alternates have been built.
            AddSources(indiRecord.Name, db.GetDetailSources(person.IDIR, Database.IdType.Name));

            // Gender 0 maps to male and 1 to female; any other value leaves SEX unset.
            if (person.Gender == 0)
                indiRecord.Sex = Sex.Male;
            else if (person.Gender == 1)
                indiRecord.Sex = Sex.Female;

            // Each vital event is built first and added only if something was put under it, so a
            // person with no birth data gets no empty BIRT line.
            GedcomRecord fact = new GedcomRecord(indiRecord.Level + 1, "", "", "BIRT", "");
            // FormatDate returns an empty string for a missing or unreadable date, and the DATE
            // line is then skipped.
            String date = FormatDate(person.BirthD, false);
            if (!string.IsNullOrEmpty(date))
                fact.AddChild("DATE", date);
            String place = GetLocation(person.IDLRBirth);
            if (!string.IsNullOrEmpty(place))
                fact.ChildRecords.Add(new GedcomPlaceStructure(fact.Level + 1, place));
            AddSources(fact, db.GetDetailSources(person.IDIR, Database.IdType.Birth));
            AddAddress(fact, person.IDARBirth);
            AddMedia(fact, person.IDIR, Database.MediaIdType.Birth);
            AddNotes(fact, person.BirthNote, person.IDIR, Database.IdType.Birth);
            // Sources, address, media and notes also count as content, so any one of them is
            // enough to keep the event.
            if (fact.ChildRecords.Count > 0)
                indiRecord.ChildRecords.Add(fact);

            fact = new GedcomRecord(indiRecord.Level + 1, "", "", "CHR", "");
            date = FormatDate(person.ChrisD, false);
            if (!string.IsNullOrEmpty(date))
                fact.AddChild("DATE", date);
            place = GetLocation(person.IDLRChris);
            if (!string.IsNullOrEmpty(place))
                fact.ChildRecords.Add(new GedcomPlaceStructure(fact.Level + 1, place));
            AddSources(fact, db.GetDetailSources(person.IDIR, Database.IdType.Baptism));
            AddAddress(fact, person.IDARChris);
            AddMedia(fact, person.IDIR, Database.MediaIdType.Baptism);
            AddNotes(fact, person.ChrisNote, person.IDIR, Database.IdType.Baptism);
            if (fact.ChildRecords.Count > 0)
                indiRecord.ChildRecords.Add(fact);

            // When Living is 1 and there is neither a death date nor a death place, DEAT gets the
            // value "Y" so the line is written even with no substructures.
            string yprop = "";
            if (string.IsNullOrEmpty(person.DeathD) && person.IDLRDeath == 0 && person.Living == 1)
                yprop = "Y";
            fact = new GedcomRecord(indiRecord.Level + 1, "", "", "DEAT", yprop);
            date = FormatDate(person.DeathD, false);
            if (!string.IsNullOrEmpty(date))
                fact.AddChild("DATE", date);
            place = GetLocation(person.IDLRDeath);
            if (!string.IsNullOrEmpty(place))
                fact.ChildRecords.Add(new GedcomPlaceStructure(fact.Level + 1, place));
            // The death cause becomes a CAUS line inside DEAT, with its own DeathCause citations
            // attached to it rather than to the event.
            if (!string.IsNullOrEmpty(person.DeathCause))
            {
                var deathCauseRecord = new GedcomRecord(fact.Level + 1, "", "", "CAUS", person.DeathCause);
                AddSources(deathCauseRecord, db.GetDetailSources(person.IDIR, Database.IdType.DeathCause));
                fact.ChildRecords.Add(deathCauseRecord);
            }
            AddSources(fact, db.GetDetailSources(person.IDIR, Database.IdType.Death));
            AddAddress(fact, person.IDARDeath);
            AddMedia(fact, person.IDIR, Database.MediaIdType.Death);
            AddNotes(fact, person.DeathNote, person.IDIR, Database.IdType.Death);
            // Unlike the other events, DEAT is also kept when it has only the "Y" value.
            if (fact.ChildRecords.Count > 0 || !string.IsNullOrEmpty(yprop))
                indiRecord.ChildRecords.Add(fact);

            fact = new GedcomRecord(indiRecord.Level + 1, "", "", "BURI", "");
            date = FormatDate(person.BuriedD, false);
            if (!string.IsNullOrEmpty(date))
                fact.AddChild("DATE", date);
            place = GetLocation(person.IDLRBuried);
            if (!string.IsNullOrEmpty(place))
                fact.ChildRecords.Add(new GedcomPlaceStructure(fact.Level + 1, place));
            AddSources(fact, db.GetDetailSources(person.IDIR, Database.IdType.Burial));
            AddAddress(fact, person.IDARBuried);
            AddMedia(fact, person.IDIR, Database.MediaIdType.Burial);
            AddNotes(fact, person.BuriedNote, person.IDIR, Database.IdType.Burial);
            if (fact.ChildRecords.Count > 0)
                indiRecord.ChildRecords.Add(fact);

            // Person-level citations go directly under INDI, after the vital events.
            AddSources(indiRecord, db.GetDetailSources(person.IDIR, Database.IdType.Person));

            if (!string.IsNullOrEmpty(person.AncestralRef))
                indiRecord.AddChild("AFN", person.AncestralRef);
            if (!string.IsNullOrEmpty(person.FSID))
                indiRecord.AddChild("_FSFTID", person.FSID);
            // Individual events of type Person, filtered to changed events in changes-only mode.
            AddEvents(indiRecord, person.IDIR, Database.IdType.Person);
            AddAddress(indiRecord, person.IDAR);
            // The _UID line is written only when the GEDCOM_INDIVIDUALUID setting is exactly "1"
            // and the person has a value.
            if ((db.GetSetting("GEDCOM_INDIVIDUALUID") == "1") &&
                !string.IsNullOrEmpty(person.IntelliShare))
                indiRecord.AddChild("_UID", person.IntelliShare);

            // BAPL is gated by BaptismKind 1; the other ordinances below need only a date or a
            // temple ID above 1.
            if (person.BaptismKind == 1)
            {
                // A temple ID of 0 or 1 alone does not create the record; a date alone does, and
                // the TEMP line then depends on the temple table.
                if (!string.IsNullOrEmpty(person.BaptismD) || person.IDTRBaptism > 1)
                {
                    GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "BAPL", "");
                    if (!string.IsNullOrEmpty(person.BaptismD))
                        record.AddChild("DATE", FormatDate(person.BaptismD, false));
                    if (templeDictionary.ContainsKey(person.IDTRBaptism))
                    {
                        var temple = templeDictionary[person.IDTRBaptism];
                        record.AddChild("TEMP", temple.Temple);
                    }
                    indiRecord.ChildRecords.Add(record);
                }
            }
            // CONL, WAC and ENDL follow the same rule: a date or a temple ID above 1 creates the
            // record, and TEMP is added only for a known temple ID.
            if (!string.IsNullOrEmpty(person.ConfirmationD) || person.IDTRConfirmation > 1)
            {
                GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "CONL", "");
                if (!string.IsNullOrEmpty(person.ConfirmationD))
                    record.AddChild("DATE", FormatDate(person.ConfirmationD, false));
                if (templeDictionary.ContainsKey(person.IDTRConfirmation))
                {
                    var temple = templeDictionary[person.IDTRConfirmation];
                    record.AddChild("TEMP", temple.Temple);
                }
                indiRecord.ChildRecords.Add(record);
            }
            if (!string.IsNullOrEmpty(person.InitiatoryD) || person.IDTRInitiatory > 1)
            {
                GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "WAC", "");
                if (!string.IsNullOrEmpty(person.InitiatoryD))
                    record.AddChild("DATE", FormatDate(person.InitiatoryD, false));
                if (templeDictionary.ContainsKey(person.IDTRInitiatory))
                {
                    var temple = templeDictionary[person.IDTRInitiatory];
                    record.AddChild("TEMP", temple.Temple);
                }
                indiRecord.ChildRecords.Add(record);
            }
            if (!string.IsNullOrEmpty(person.EndowD) || person.IDTREndow > 1)
            {
                GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "ENDL", "");
                if (!string.IsNullOrEmpty(person.EndowD))
                    record.AddChild("DATE", FormatDate(person.EndowD, false));
                if (templeDictionary.ContainsKey(person.IDTREndow))
                {
                    var temple = templeDictionary[person.IDTREndow];
                    record.AddChild("TEMP", temple.Temple);
                }
                indiRecord.ChildRecords.Add(record);
            }
            // The child row links this person to their parents; it supplies the parent-sealing
            // ordinance and the relationship types for PEDI.
            var child = db.GetChildByIdir(person.IDIR);
            if (child != null)
            {
                // SLGC uses the same date-or-temple rule as the other ordinances.
                if (!string.IsNullOrEmpty(child.ParSealD) || child.IDTRParSeal > 1)
                {
                    GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "SLGC", "");
                    if (!string.IsNullOrEmpty(child.ParSealD))
                        record.AddChild("DATE", FormatDate(child.ParSealD, false));
                    if (templeDictionary.ContainsKey(child.IDTRParSeal))
                    {
                        var temple = templeDictionary[child.IDTRParSeal];
                        record.AddChild("TEMP", temple.Temple);
                    }
                    indiRecord.ChildRecords.Add(record);
                }
            }
            // Updated holds a yyyymmdd integer; 0 means no change date and no CHAN record.
            if (person.Updated != 0)
            {
                DateTime dt = GetDateTime(person.Updated);
                var changeRecord = new GedcomRecord(indiRecord.Level + 1, "", "", "CHAN", "");
                // The date is uppercased and the time is copied as stored into a TIME line under
                // DATE.
                var dateRecord = new GedcomRecord(changeRecord.Level + 1, "", "", "DATE", dt.ToString("d MMM yyyy").ToUpper());
                dateRecord.AddChild("TIME", person.UpdatedTime);
                changeRecord.ChildRecords.Add(dateRecord);
                indiRecord.ChildRecords.Add(changeRecord);
            }
            AddMedia(indiRecord, person.IDIR, Database.MediaIdType.Person);
            // Writes FAMS for each marriage that Convert will also write as a full family, using
            // the same content test as the family loop, so the pointer always has a matching
            // record.
            foreach (Couple couple in db.GetMarriages(person))
            {
                // In changes-only mode the marriage must also be in idmrs, because unchanged
                // marriages are written elsewhere only as skeleton families.
                if ((!changesOnly || idmrs.Contains(couple.IDMR)) && (couple.IDIRHusb != 0 && couple.IDIRWife != 0 || couple.IDAR != 0 || couple.IDLRMar != 0 || couple.MarSD != 0 || !string.IsNullOrEmpty(couple.Notes)))
                    indiRecord.AddChild("FAMS", $"@F{couple.IDMR}@");
            }
            // Null entries in the parent list are skipped.
            List<Couple> parents = db.GetParents(person);
            foreach (Couple couple in parents)
            {
                if (couple != null)
                {
                    GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "FAMC", $"@F{couple.IDMR}@");
                    indiRecord.ChildRecords.Add(record);
                    if (child != null)
                    {
                        // Relationship types with an ID above 1 are looked up; "Biological" is
                        // renamed "Birth".
                        string pediDad = null;
                        string pediMom = null;
                        if (child.IDCPDad > 1)
                        {
                            pediDad = db.GetCPRelationship(child.IDCPDad);
                            // The mother's relationship below gets the same renaming, so the two
                            // can be compared.
                            if (pediDad == "Biological")
                                pediDad = "Birth";
                        }
                        if (child.IDCPMom > 1)
                        {
                            pediMom = db.GetCPRelationship(child.IDCPMom);
                            if (pediMom == "Biological")
                                pediMom = "Birth";
                        }
                        // Matching values give one plain PEDI; otherwise only the father's value
                        // is written with " (father)", or if he has none, the mother's with "
                        // (mother)"; e.g. father "Adopted" and mother unset give "Adopted
                        // (father)".
                        if (pediDad == pediMom && pediDad != null)
                            record.ChildRecords.Add(new GedcomRecord(fact.Level + 1, "", "", "PEDI", pediDad));
                        else if (!string.IsNullOrEmpty(pediDad))
                        {
                            record.ChildRecords.Add(new GedcomRecord(fact.Level + 1, "", "", "PEDI", pediDad + " (father)"));
                        }
                        else if (!string.IsNullOrEmpty(pediMom))
                        {
                            record.ChildRecords.Add(new GedcomRecord(fact.Level + 1, "", "", "PEDI", pediMom + " (mother)"));
                        }
                    }
                }
            }
            // The _FLGS record is written only under this GEDCOM_SOUR value and only when at least
            // one flag applies.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            {
                GedcomRecord record = new GedcomRecord(indiRecord.Level + 1, "", "", "_FLGS", "");
                // __LIVING is set only when Living is 0 and the _LIVING text is "Living".
                if (person.Living == 0 && person._LIVING == "Living")
                    record.AddChild("__LIVING", "Living");
                if (person.Private != 0)
                    record.AddChild("__PRIVATE", "Private");
                if (record.ChildRecords.Count > 0)
                    indiRecord.ChildRecords.Add(record);
            }
            // General, research and medical notes each become a separate NOTE with citations of
            // the matching IdType; the last two get a label prefix.
            if (!string.IsNullOrEmpty(person.Notes))
            {
                AddNotes(indiRecord, person.Notes, person.IDIR, Database.IdType.GeneralNotes);
            }
            if (!string.IsNullOrEmpty(person.ReferencesX))
            {
                AddNotes(indiRecord, "(Research): " + person.ReferencesX, person.IDIR, Database.IdType.ResearchNotes);
            }
            if (!string.IsNullOrEmpty(person.Medical))
            {
                AddNotes(indiRecord, "(Medical): " + person.Medical, person.IDIR, Database.IdType.MedicalNotes);
            }
            return indiRecord;
        }

        /// <summary>
        /// Builds the full FAM record: spouses, marriage event, status, events, sealing, children
        /// and change date.
        /// </summary>
        public static GedcomFamilyRecord CreateFamilyRecord(Couple couple)
        {
            GedcomFamilyRecord familyRecord = new GedcomFamilyRecord(couple.IDMR);
            // The role tag comes from the spouse's gender, not from which field holds the ID:
            // gender 0 writes HUSB and any other value writes WIFE.
            if (couple.IDIRHusb > 0)
            {
                var roleTag = db.GetPerson(couple.IDIRHusb).Gender == 0 ? "HUSB" : "WIFE";
                var record = new GedcomRecord(familyRecord.Level + 1, "", "", roleTag, $"@I{couple.IDIRHusb}@");
                // Under this GEDCOM_SOUR value, _PREF Y marks the link when the other spouse's
                // preferred marriage is this one.
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY")
                {
                    var wife = db.GetPerson(couple.IDIRWife);
                    if (wife != null && wife.IDMRPref == couple.IDMR)
                        record.AddChild("_PREF", "Y");
                }
                familyRecord.ChildRecords.Add(record);
            }
            if (couple.IDIRWife > 0)
            {
                var roleTag = db.GetPerson(couple.IDIRWife).Gender == 0 ? "HUSB" : "WIFE";
                var record = new GedcomRecord(familyRecord.Level + 1, "", "", roleTag, $"@I{couple.IDIRWife}@");
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY")
                {
                    var husb = db.GetPerson(couple.IDIRHusb);
                    if (husb != null && husb.IDMRPref == couple.IDMR)
                        record.AddChild("_PREF", "Y");
                }
                familyRecord.ChildRecords.Add(record);
            }

            // MARR collects date, place, notes, sources, address and media, and is kept only if
            // any of them exists.
            GedcomRecord fact = new GedcomRecord(familyRecord.Level + 1, "", "", "MARR", "");
            String date = FormatDate(couple.MarD, false);
            if (!string.IsNullOrEmpty(date))
                fact.AddChild("DATE", date);
            String place = GetLocation(couple.IDLRMar);
            if (!string.IsNullOrEmpty(place))
                fact.ChildRecords.Add(new GedcomPlaceStructure(fact.Level + 1, place));
            if (!string.IsNullOrEmpty(couple.Notes))
                AddNotes(fact, couple.Notes, couple.IDMR, Database.IdType.MarriageNote);
            // The marriage status is written on the family, not inside MARR.
            string marrStatus = db.GetMarriageStatus(couple.IDMS);
            if (!string.IsNullOrEmpty(marrStatus))
                familyRecord.AddChild("_STAT", marrStatus);
            // Marriage citations, address and media are added to MARR after its notes, which gives
            // their order inside MARR.
            AddSources(fact, db.GetDetailSources(couple.IDMR, Database.IdType.Marriage));
            AddAddress(fact, couple.IDAR);
            AddMedia(fact, couple.IDMR, Database.MediaIdType.Marriage);
            // A family with no marriage detail gets no empty MARR line.
            if (fact.ChildRecords.Count > 0)
                familyRecord.ChildRecords.Add(fact);

            // Family events are read with the MarriageEvent type and filtered to changed events in
            // changes-only mode.
            AddEvents(familyRecord, couple.IDMR, Database.IdType.MarriageEvent);

            // Unlike the individual ordinances, SLGS needs a temple ID above 1; a sealing date
            // alone is not exported.
            if (couple.IDTRSeal > 1)
            {
                GedcomRecord record = new GedcomRecord(familyRecord.Level + 1, "", "", "SLGS", "");
                if (!string.IsNullOrEmpty(couple.SealD))
                    record.AddChild("DATE", FormatDate(couple.SealD, false));
                if (templeDictionary.ContainsKey(couple.IDTRSeal))
                {
                    var temple = templeDictionary[couple.IDTRSeal];
                    if (!string.IsNullOrEmpty(temple.Temple))
                        record.AddChild("TEMP", temple.Temple);
                }
                familyRecord.ChildRecords.Add(record);
            }
            // GetChildren returns child persons and, through the out list, the matching child
            // rows; both are indexed by the same i.
            var children = db.GetChildren(couple.IDMR, out List<Child> childrenList);
            for (int i = 0; i < children.Count; i++)
            {
                Person person = children[i];
                var record = new GedcomRecord(familyRecord.Level + 1, "", "", "CHIL", $"@I{person.IDIR}@");
                // Under this GEDCOM_SOUR value, _PREF Y marks children whose row has PrefChild 1.
                if (db.GetSetting("GEDCOM_SOUR") == "LEGACY" && childrenList[i].PrefChild == 1)
                    record.AddChild("_PREF", "Y");
                familyRecord.ChildRecords.Add(record);
            }
            // Same CHAN layout as for individuals.
            if (couple.Updated != 0)
            {
                DateTime dt = GetDateTime(couple.Updated);
                var changeRecord = new GedcomRecord(familyRecord.Level + 1, "", "", "CHAN", "");
                var dateRecord = new GedcomRecord(changeRecord.Level + 1, "", "", "DATE", dt.ToString("d MMM yyyy").ToUpper());
                dateRecord.AddChild("TIME", couple.UpdatedTime);
                changeRecord.ChildRecords.Add(dateRecord);
                familyRecord.ChildRecords.Add(changeRecord);
            }
            return familyRecord;
        }
        /// <summary>
        /// Splits a yyyymmdd integer; e.g. 12340506 gives year 1234, month 5, day 6.
        /// </summary>
        private static DateTime GetDateTime(int date)
        {
            // Integer division and remainder pull out each part without string handling.
            int yyyy = date / 10000;
            int mm = (date / 100) % 100;
            int dd = date % 100;
            // An out-of-range month or day falls back to 1, e.g. 12341300 becomes the first day of
            // the first month of 1234.
            if (mm < 1 || mm > 12)
                mm = 1;
            if (dd < 1 || dd > 31)
                dd = 1;
            return new DateTime(yyyy, mm, dd);
        }
        /// <summary>
        /// Builds a skeleton INDI for a person linked to the changed set: name, sex, optional _UID
        /// and FAMS links only, with no events, sources or media.
        /// </summary>
        public static GedcomIndividualRecord CreateReferencedIndividualRecord(Person person)
        {

            GedcomIndividualRecord indiRecord = new GedcomIndividualRecord(person.IDIR);
            GedcomNameStructure name = new GedcomNameStructure(FormatName("", person.GivenName, person.Surname, ""), indiRecord.Level + 1);
            name.GivenName = person.GivenName;
            name.LastName = person.Surname;
            if (!string.IsNullOrEmpty(person.Prefix))
                name.Prefix = person.Prefix;
            if (!string.IsNullOrEmpty(person.Title))
                name.Suffix = person.Title;
            indiRecord.Name = name;

            if (person.Gender == 0)
                indiRecord.Sex = Sex.Male;
            else if (person.Gender == 1)
                indiRecord.Sex = Sex.Female;

            if ((db.GetSetting("GEDCOM_INDIVIDUALUID") == "1") &&
                !string.IsNullOrEmpty(person.IntelliShare))
                indiRecord.AddChild("_UID", person.IntelliShare);

            // Applies the same content test as Convert's family loop before writing FAMS.
            foreach (Couple couple in db.GetMarriages(person))
            {
                if (couple.IDIRHusb != 0 && couple.IDIRWife != 0 || couple.IDAR != 0 || couple.IDLRMar != 0 || couple.MarSD != 0 || !string.IsNullOrEmpty(couple.Notes))
                {
                    // Only marriages written in full or as skeletons get a FAMS link, so each
                    // pointer has a target.
                    if (idmrs.Contains(couple.IDMR) || referencedIdmrs.Contains(couple.IDMR))
                        indiRecord.AddChild("FAMS", $"@F{couple.IDMR}@");
                }
            }
            return indiRecord;
        }

        /// <summary>
        /// Builds a skeleton FAM with only spouse and child pointers, for marriages linked to
        /// changed persons.
        /// </summary>
        public static GedcomFamilyRecord CreateReferencedFamilyRecord(Couple couple)
        {
            GedcomFamilyRecord familyRecord = new GedcomFamilyRecord(couple.IDMR);
            if (couple.IDIRHusb > 0)
            {
                var roleTag = db.GetPerson(couple.IDIRHusb).Gender == 0 ? "HUSB" : "WIFE";
                familyRecord.AddChild(roleTag, $"@I{couple.IDIRHusb}@");
            }
            if (couple.IDIRWife > 0)
            {
                var roleTag = db.GetPerson(couple.IDIRWife).Gender == 0 ? "HUSB" : "WIFE";
                familyRecord.AddChild(roleTag, $"@I{couple.IDIRWife}@");
            }
            var children = db.GetChildren(couple.IDMR, out List<Child> childrenList);
            for (int i = 0; i < children.Count; i++)
            {
                Person person = children[i];
                // Children outside both the changed and referenced person lists are omitted, since
                // they have no record in this file.
                if (idirs.Contains(person.IDIR) || referencedIdirs.Contains(person.IDIR))
                    familyRecord.AddChild("CHIL", $"@I{person.IDIR}@");
            }
            return familyRecord;
        }

        /// <summary>
        /// Builds a SOUR record from a master source, with an optional repository pointer and
        /// media.
        /// </summary>
        public static GedcomSourceRecord CreateSourceRecord(MasterSource masterSource)
        {
            int idsr = masterSource.IDSR;
            // The same 100000 offset as in AddSources, so citations and the record share one ID;
            // e.g. 100012 is written as 12.
            if (idsr > 100000)
                idsr -= 100000;
            GedcomSourceRecord sourceRecord = new GedcomSourceRecord(idsr);
            if (!string.IsNullOrEmpty(masterSource.SrcName))
                sourceRecord.AddChild("TITL", masterSource.SrcName);
            if (!string.IsNullOrEmpty(masterSource.SrcAuthor))
                sourceRecord.AddChild("AUTH", masterSource.SrcAuthor);
            if (!string.IsNullOrEmpty(masterSource.SrcPubl))
                sourceRecord.AddChild("PUBL", masterSource.SrcPubl);
            if (!string.IsNullOrEmpty(masterSource.SrcNote))
                sourceRecord.AddChild("NOTE", masterSource.SrcNote);
            if (!string.IsNullOrEmpty(masterSource.SrcText))
                sourceRecord.AddChild("TEXT", masterSource.SrcText);
            if (!string.IsNullOrEmpty(masterSource._ITALIC))
                sourceRecord.AddChild("_ITALIC", masterSource._ITALIC);
            if (!string.IsNullOrEmpty(masterSource._PAREN))
                sourceRecord.AddChild("_PAREN", masterSource._PAREN);

            string type = db.GetSourceType(masterSource.IDST);
            if (!string.IsNullOrEmpty(type))
                sourceRecord.AddChild("_TYPE", type);

            // A repository pointer also registers the repository ID so Convert writes that
            // repository later.
            if (masterSource.IDAR != 0)
            {
                if (!idarReferences.Contains(masterSource.IDAR))
                    idarReferences.Add(masterSource.IDAR);
                sourceRecord.AddChild("REPO", $"@R{masterSource.IDAR}@");
            }
            // Media is looked up with the unadjusted IDSR, not the shifted ID.
            AddMedia(sourceRecord, masterSource.IDSR, Database.MediaIdType.MasterSource);
            return sourceRecord;
        }

        /// <summary>
        /// Builds a REPO record with NAME, then the address substructures read from the same IDAR.
        /// </summary>
        public static GedcomRepositoryRecord CreateRepositoryRecord(Address address)
        {
            var repoRecord = new GedcomRepositoryRecord(address.IDAR);
            repoRecord.AddChild("NAME", address.AddrName);
            AddAddress(repoRecord, address.IDAR);
            return repoRecord;
        }

        /// <summary>
        /// Builds a GEDCOM name with the surname in slashes; e.g. given "G" and surname "S" give "G
        /// /S/", and no given name gives "/S/". The slashes are always written, even with no
        /// surname.
        /// </summary>
        private static string FormatName(string prefix, string givenName, string surname, string suffix)
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(prefix))
                sb.Append(prefix);
            if (!String.IsNullOrEmpty(givenName))
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(givenName);
            }
            // A space separates the prefix or given name from the surname block only when
            // something precedes it.
            if (sb.Length > 0)
                sb.Append(" ");
            sb.Append("/");
            if (!String.IsNullOrEmpty(surname))
                sb.Append(surname);
            sb.Append("/");
            if (!String.IsNullOrEmpty(suffix))
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(suffix);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns a coded date string into GEDCOM-style text. The first character selects the kind,
        /// characters 2–9 hold the first date as ddmmyyyy, and characters 10–17 hold a second date
        /// for ranges. Returns "" for null, empty or unparsable input.
        /// </summary>
        public static string FormatDate(string date, bool yearOnly)
        {
            if (string.IsNullOrEmpty(date))
                return string.Empty;
            try
            {
                // Character 1 is never read; the kind code is character 0.
                var kind = date[0];
                // One-character values are whole codes with no date part; unknown single codes
                // return a single space.
                if (date.Length == 1)
                {
                    switch (kind)
                    {
                        case '?':
                            return "Unknown";
                        case 'o':
                            return "See Notes";
                        case 'p':
                            return "Pre-1970";
                        default:
                            // The returned space is not empty, so callers that test IsNullOrEmpty
                            // still write a DATE line.
                            return " ";
                    }
                }
                StringBuilder sb = new StringBuilder();
                switch (kind)
                {
                    // Colon-prefixed values are free text: everything after the first backslash is
                    // returned, or everything after the colon when there is no backslash.
                    case ':':
                        int ix = date.IndexOf("\\");
                        if (ix >= 0)
                            return date.Substring(ix + 1);
                        return date.Substring(1);
                    case '1':
                        sb.Append("Abt ");
                        break;
                    case '2':
                        sb.Append("Cir ");
                        break;
                    case '3':
                        sb.Append("Bef ");
                        break;
                    case '4':
                        sb.Append("After ");
                        break;
                    case '5':
                        sb.Append("Between ");
                        break;
                    case 'g':
                        sb.Append("Est ");
                        break;
                    case 'h':
                        sb.Append("Cal ");
                        break;
                    case 'F':
                        sb.Append("From ");
                        break;
                    case 'T':
                        sb.Append("To ");
                        break;
                    case '<':
                        sb.Append("<");
                        break;
                }
                // yearOnly takes characters 6–9, the yyyy part of the first date; kind 'b' uses
                // the quarter format, and every other kind uses the ddmmyyyy formatter.
                if (yearOnly)
                    sb.Append(date.Substring(6, 4));
                else
                    if (kind == 'b')
                    sb.Append(FormatDateQ(date.Substring(2, 8)));
                else
                    sb.Append(FormatDate(date.Substring(2, 8)));
                // Kinds with a second part append it; e.g. "5?0000190100001905" gives "Between " +
                // "1901" + " and " + "1905".
                switch (kind)
                {
                    case '<':
                        sb.Append(">");
                        break;
                    case '?':
                        sb.Append(" ?");
                        break;
                    case '5':
                        sb.Append(" and ");
                        sb.Append(FormatDate(date.Substring(10, 8)));
                        break;
                    case '|':
                        sb.Append(" or ");
                        sb.Append(FormatDate(date.Substring(10, 8)));
                        break;
                    case 'F':
                    case 'M':
                        // Kinds F, M and 0 add the second date only when it is not all zeros, so a
                        // range with no end prints only its start.
                        if (!date.Substring(10, 8).Equals("00000000"))
                        {
                            sb.Append(" to ");
                            sb.Append(FormatDate(date.Substring(10, 8)));
                        }
                        break;
                    // Kind 0 joins the two dates with a hyphen instead of " to ".
                    case '0':
                        if (!date.Substring(10, 8).Equals("00000000"))
                        {
                            sb.Append("-");
                            sb.Append(FormatDate(date.Substring(10, 8)));
                        }
                        break;
                }

                return sb.ToString();
            }
            catch (Exception)
            {
                // Any failure, such as a too-short string or non-digit text, makes the whole date
                // come out empty rather than throwing.
                return "";
            }
        }

        /// <summary>
        /// Formats an eight-character ddmmyyyy string, dropping parts that are zero; e.g.
        /// "00031901" gives "MAR 1901" and "15000000" gives "15". Month names use the current
        /// culture and are uppercased.
        /// </summary>
        private static string FormatDate(string ddmmyyyy)
        {
            if (string.IsNullOrEmpty(ddmmyyyy))
                return null;
            int dd = Int32.Parse(ddmmyyyy.Substring(0, 2));
            int mm = Int32.Parse(ddmmyyyy.Substring(2, 2));
            int yy = Int32.Parse(ddmmyyyy.Substring(4, 4));
            // A day with no month or year cannot be put into a DateTime, so the bare number is
            // returned.
            if (dd != 0 && mm == 0 && yy == 0)
                return dd.ToString();
            string fmt = "d MMM yyyy";
            // Each missing part is removed from the format and replaced by a placeholder value so
            // the DateTime can be built; the placeholder never appears in the output.
            if (dd == 0)
            {
                fmt = fmt.Replace("d ", "");
                fmt = fmt.Replace("d, ", "");
                fmt = fmt.Replace("d/", "");
                fmt = fmt.Replace("/dd", "");
                dd = 1;
            }
            // With no month the format keeps day and year, e.g. "15001901" gives "15 1901".
            if (mm == 0)
            {
                fmt = fmt.Replace("MMM ", "");
                fmt = fmt.Replace("MM/", "");
                fmt = fmt.Replace("/MM", "");
                mm = 1;
            }
            // With no year the format drops yyyy, and 1970 is used only to build a DateTime.
            if (yy == 0)
            {
                fmt = fmt.Replace(", yyyy", "");
                fmt = fmt.Replace(" yyyy", "");
                fmt = fmt.Replace("/yyyy", "");
                fmt = fmt.Replace("yyyy/", "");
                yy = 1970;
            }
            // Nonzero values outside the calendar make the constructor throw, which the public
            // FormatDate turns into an empty result.
            var dt = new DateTime(yy, mm, dd);
            return dt.ToString(fmt).ToUpper();
        }

        /// <summary>
        /// Quarter dates keep only the month and year, formatted as the month abbreviation, a
        /// literal " Q " and the year, e.g. "MAR Q 1901" in an English culture; the text is not
        /// uppercased.
        /// </summary>
        private static String FormatDateQ(string ddmmyyyy)
        {
            int mm = Int32.Parse(ddmmyyyy.Substring(2, 2));
            int yy = Int32.Parse(ddmmyyyy.Substring(4, 4));
            string fmt = "MMM' Q 'yyyy";
            var dt = new DateTime(yy, mm, 1);
            return dt.ToString(fmt);
        }

        /// <summary>
        /// Returns the place name for a location ID, or "" when the ID is 1 or less or no row
        /// matches; callers skip PLAC on "".
        /// </summary>
        private static string GetLocation(int id)
        {
            LocationInfo locationInfo = null;
            // IDs 0 and 1 are not queried.
            if (id > 1)
                locationInfo = db.Query<LocationInfo>("SELECT * FROM tblLR WHERE IDLR = ? LIMIT 1", id).FirstOrDefault();
            if (locationInfo == null)
                return "";
            return locationInfo.Location;
        }

        /// <summary>
        /// Adds OBJE links or records for every picture attached to one owner ID and type, and
        /// optionally copies each image into a Media folder beside the output file.
        /// </summary>
        private static void AddMedia(GedcomRecord parent, int id, Database.MediaIdType idType)
        {
            // Changes-only exports carry no media at all, so no files are copied and no OBJE lines
            // are written.
            if (changesOnly)
                return;
            // Rows with ImageId 0 are excluded; the preferred picture comes first and the rest
            // follow PicOrder.
            List<ImageInfo> list = db.Query<ImageInfo>("SELECT * FROM tblBR WHERE IDIR = ? AND IDType = ? AND ImageId <> 0 ORDER BY PicPref DESC, PicOrder", id, (int)idType).ToList();
            foreach (var imageInfo in list)
            {
                // Only rows with PicType 0 are exported, and all of them are labelled with FORM
                // jpeg.
                if (imageInfo.PicType == 0)
                {
                    string picType;
                    string fileName = imageInfo.PicName;
                    picType = "jpeg";
                    // The Media folder is created beside the output file on first use, even when
                    // pictures are not copied.
                    string localFile = Path.Combine(outputPath, "Media");
                    if (!Directory.Exists(localFile))
                        Directory.CreateDirectory(localFile);
                    string mediaFolder = localFile;
                    localFile = Path.Combine(localFile, fileName);
                    string file = Path.Combine("Media", fileName);
                    // Copying is optional, but the OBJE record below is written either way; a
                    // failed copy is counted and logged, and the record still points at the
                    // expected file.
                    if (form1.settings.CopyPictures)
                    {
                        try
                        {
                            // A PicName that resolves outside the Media folder is refused before
                            // any file is written.
                            if (!IsInsideFolder(mediaFolder, localFile))
                                throw new IOException($"{fileName} is not inside the Media folder");
                            // The image bytes are read from the Images table and decoded into a
                            // bitmap, which is saved under the picture's name.
                            using (MemoryStream ms = new MemoryStream(db.Query<ImageBlob>("SELECT Image FROM Images WHERE ImageId = ?", imageInfo.ImageId).FirstOrDefault().Image))
                            using (Bitmap bitmap = new Bitmap(ms))
                            {
                                bitmap.Save(localFile);
                            }
                            okPictures++;
                        }
                        catch (Exception ex)
                        {
                            // Copy failures are counted in errors, reported in the summary, and
                            // logged with the target path.
                            errors++;
                            form1.LogMessage($"Failed to copy picture to {localFile}: {ex.Message}");
                        }
                    }

                    string picCaption = imageInfo.PicCaption;
                    string picDesc = imageInfo.PicDesc;
                    string picDate = imageInfo.PicDate;
                    // PicPref 1 marks the preferred picture, which gets a _PRIM Y line below.
                    bool primary = imageInfo.PicPref == 1;

                    string _SCBK = imageInfo._SCBK;
                    string _KEYS = imageInfo._KEYS;
                    string _EXCL = imageInfo._EXCL;
                    string _CAPT = imageInfo._CAPT;
                    string _ASID = imageInfo._ASID;
                    string _AREA = imageInfo._AREA;

                    GedcomRecord mediaRecord;
                    // In this mode each distinct picture is written once at level 0, and every
                    // owner gets a level-1 OBJE pointer to it.
                    if (referencedMedia)
                    {
                        int idbr = 0;
                        string reference;
                        // Two pictures count as the same when name, caption, date and description
                        // all match; the first match's export ID is reused.
                        foreach (ImageInfo ii in addedImages)
                        {
                            if (ii.PicName == imageInfo.PicName &&
                                ii.PicCaption == imageInfo.PicCaption &&
                                ii.PicDate == imageInfo.PicDate &&
                                ii.PicDesc == imageInfo.PicDesc)
                            {
                                idbr = ii.IDBR;
                                break;
                            }
                        }

                        // A reused ID fetches the existing top-level record so per-owner details
                        // can still be added to it.
                        if (idbr != 0)
                        {
                            reference = $"@O{idbr}@";
                            mediaRecord = document.Records[reference];
                        }
                        else
                        {
                            // The export ID is stored on the row itself so later matches in
                            // addedImages can reuse it.
                            idbr = nextMediaId++;
                            imageInfo.IDBR = idbr;
                            addedImages.Add(imageInfo);
                            reference = $"@O{idbr}@";
                            // Level 0 with a cross-reference ID makes this a top-level record in
                            // the document.
                            mediaRecord = new GedcomRecord(0, reference, "", "OBJE", "");
                            mediaRecord.AddChild("FORM", picType);
                            if (!string.IsNullOrEmpty(picCaption))
                            {
                                mediaRecord.AddChild("TITL", picCaption);
                            }
                            // Under this GEDCOM_SOUR value the file and description use _FILE and
                            // _NOTE instead of FILE and NOTE.
                            string fileTag = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_FILE" : "FILE";
                            string noteTag = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_NOTE" : "NOTE";
                            if (!string.IsNullOrEmpty(picDesc))
                            {
                                mediaRecord.AddChild(noteTag, picDesc);
                            }
                            mediaRecord.AddChild(fileTag, file);
                            if (!string.IsNullOrEmpty(picDate))
                            {
                                mediaRecord.AddChild("_DATE", picDate);
                            }
                            if (!string.IsNullOrEmpty(_SCBK))
                            {
                                mediaRecord.AddChild("_SCBK", _SCBK);
                            }
                            if (!string.IsNullOrEmpty(_KEYS))
                            {
                                mediaRecord.AddChild("_KEYS", _KEYS);
                            }
                            document.AddRecord(mediaRecord);
                        }
                        // The pointer from the owner to the shared media record; its _ASID child
                        // names the owner-specific link.
                        var objRecord = new GedcomRecord(parent.Level + 1, "", reference, "OBJE", "");
                        if (!string.IsNullOrEmpty(_ASID))
                            objRecord.AddChild("_ASID", _ASID);
                        parent.ChildRecords.Add(objRecord);
                        // Each use with an _ASID adds another NOTE with _ASID, _AREA and the
                        // optional _EXCL and _CAPT lines to the shared media record, so a reused
                        // picture collects one such NOTE per use.
                        if (!string.IsNullOrEmpty(_ASID))
                        {
                            var noteRecord = new GedcomRecord(mediaRecord.Level + 1, "", "", "NOTE", "");
                            mediaRecord.ChildRecords.Add(noteRecord);
                            noteRecord.AddChild("_ASID", _ASID);
                            noteRecord.AddChild("_AREA", _AREA);
                            if (!string.IsNullOrEmpty(_EXCL))
                                noteRecord.AddChild("_EXCL", _EXCL);
                            if (!string.IsNullOrEmpty(_CAPT))
                                noteRecord.AddChild("_CAPT", _CAPT);
                        }
                    }
                    else
                    {
                        mediaRecord = new GedcomRecord(parent.Level + 1, "", "", "OBJE", "");
                        mediaRecord.AddChild("FORM", picType);
                        if (!string.IsNullOrEmpty(picCaption))
                        {
                            mediaRecord.AddChild("TITL", picCaption);
                        }
                        mediaRecord.AddChild("FILE", file);
                        if (!string.IsNullOrEmpty(picDesc))
                        {
                            mediaRecord.AddChild("NOTE", picDesc);
                        }
                        if (!string.IsNullOrEmpty(picDate))
                        {
                            mediaRecord.AddChild("_DATE", picDate);
                        }
                        if (!string.IsNullOrEmpty(_SCBK))
                        {
                            mediaRecord.AddChild("_SCBK", _SCBK);
                        }
                        parent.ChildRecords.Add(mediaRecord);
                    }
                    // _PRIM is added to the media record itself; in the shared mode that is the
                    // top-level record, not the owner's pointer.
                    if (primary)
                    {
                        mediaRecord.AddChild("_PRIM", "Y");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when path resolves inside folder. Both are made absolute first, and the
        /// root gets a trailing separator so a sibling such as "Media2" does not match "Media"; the
        /// match ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // Trimming existing separators first keeps the root from ending with two of them.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes one event or attribute structure per tblER row for the owner ID and type,
        /// filtered to changed events in changes-only mode.
        /// </summary>
        private static void AddEvents(GedcomRecord parent, int id, Database.IdType idType)
        {
            List<Event> events = db.Query<Event>("SELECT * FROM tblER WHERE IDIR = ? AND IDTYPE = ?", id, (int)idType).ToList();
            List<int> changedEvents = null;
            // The changed-event list is queried again on every call, once per person or family.
            if (changesOnly)
                changedEvents = db.GetChangedEvents(sinceDate);
            foreach (var evt in events)
            {
                if (!changesOnly || changedEvents.Contains(evt.IDER))
                {
                    // Every event's IDET must be present in tblET, or the dictionary lookup
                    // throws.
                    string eventTypeName = eventTypeDictionary[evt.IDET].EventType;
                    string eventDescription = "";

                    string type = "";
                    // Case-insensitive matches on three type names normalise their capitalisation;
                    // other names pass through unchanged.
                    if (eventTypeName.ToLower() == "occupation")
                    {
                        type = "Occupation";
                    }
                    else if (eventTypeName.ToLower() == "education")
                    {
                        type = "Education";
                    }
                    else if (eventTypeName.ToLower() == "residence")
                    {
                        type = "Residence";
                    }
                    else
                    {
                        type = eventTypeName;
                    }

                    eventDescription = evt.Description ?? "";

                    string date = FormatDate(evt.EventD, false);
                    String location = GetLocation(evt.IDLREvent);

                    // Types found in GedcomEventStructure.EventTagDictionary use their standard
                    // tag; otherwise "address" types and events with a description become _ATTR,
                    // and the rest become EVEN.
                    string tag = "";
                    if (GedcomEventStructure.EventTagDictionary.ContainsKey(type.ToLower()))
                        tag = GedcomEventStructure.EventTagDictionary[type.ToLower()];
                    else if (type.ToLower() == "address" || !string.IsNullOrEmpty(eventDescription))
                        tag = "_ATTR";
                    else
                        tag = "EVEN";

                    var eventRecord = new GedcomRecord(parent.Level + 1, "", "", tag, eventDescription);
                    // A TYPE line is added only for non-standard tags, to keep the original type
                    // name.
                    if (!GedcomEventStructure.EventTagDictionary.ContainsKey(type.ToLower()))
                        eventRecord.AddChild("TYPE", type);
                    if (!string.IsNullOrEmpty(date))
                        eventRecord.AddChild("DATE", date);
                    if (!string.IsNullOrEmpty(location))
                    {
                        eventRecord.ChildRecords.Add(new GedcomPlaceStructure(eventRecord.Level + 1, location));
                    }
                    // Desc becomes a NOTE, while Description, if any, is already the line value of
                    // the event.
                    if (!string.IsNullOrEmpty(evt.Desc))
                        eventRecord.ChildRecords.Add(new GedcomNoteStructure(eventRecord.Level + 1, "", "NOTE", evt.Desc));
                    AddAddress(eventRecord, evt.IDAR);
                    AddSources(eventRecord, db.GetDetailSources(evt.IDER, Database.IdType.IndividualEvent));
                    AddMedia(eventRecord, evt.IDER, Database.MediaIdType.Event);

                    parent.ChildRecords.Add(eventRecord);
                }
            }
        }

        /// <summary>
        /// Adds one source citation per detail source and records each cited source ID for the
        /// changes-only source filter.
        /// </summary>
        private static void AddSources(GedcomRecord parent, List<DetailSource> detailSources)
        {
            foreach (var detailSource in detailSources)
            {
                int idsr = detailSource.IDSR;
                // The 100000 offset is removed so citations match the IDs used by
                // CreateSourceRecord.
                if (idsr > 100000)
                    idsr -= 100000;
                // Each source ID is recorded once, however many citations use it.
                if (!idsrReferences.Contains(idsr))
                    idsrReferences.Add(idsr);
                // The citation carries the detail text, surety and detail text fields; any note
                // goes in a NOTE child.
                var citationRecord = new GedcomSourceCitationStructure(parent.Level + 1, idsr, detailSource.SrcDetail, detailSource.SrcSurety, detailSource.SrcDetText);
                if (!string.IsNullOrEmpty(detailSource.SrcDetNote))
                {
                    citationRecord.AddChild("NOTE", detailSource.SrcDetNote);
                }

                // Media for a citation is keyed by IDSX, the detail-source row, not by the master
                // source.
                AddMedia(citationRecord, detailSource.IDSX, Database.MediaIdType.DetailSource);
                parent.ChildRecords.Add(citationRecord);
            }
        }

        /// <summary>
        /// Writes the address for an IDAR under parent, plus phone, email, web and note lines on
        /// the parent itself; does nothing when no address row is found.
        /// </summary>
        private static void AddAddress(GedcomRecord parent, int idar)
        {
            Address address = db.GetAddress(idar);
            // A missing or zero IDAR produces no output.
            if (address == null)
                return;

            GedcomRecord addrStructure;
            // Outside this GEDCOM_SOUR value the ADDR line keeps the full address text and also
            // gets structured subtags, a map and the note; under it, only the ADDR text is
            // written.
            if (db.GetSetting("GEDCOM_SOUR") != "FAMILY_HISTORIAN")
            {
                addrStructure = new GedcomRecord(parent.Level + 1, "", "", "ADDR", address.ToString());
                if (!string.IsNullOrEmpty(address.AddrName))
                    addrStructure.AddChild("_NAME", address.AddrName);
                if (!string.IsNullOrEmpty(address.Address1))
                    addrStructure.AddChild("ADR1", address.Address1);
                if (!string.IsNullOrEmpty(address.Address2))
                    addrStructure.AddChild("ADR2", address.Address2);
                if (!string.IsNullOrEmpty(address.City))
                    addrStructure.AddChild("CITY", address.City);
                if (!string.IsNullOrEmpty(address.State))
                    addrStructure.AddChild("STAE", address.State);
                if (!string.IsNullOrEmpty(address.ZipCode))
                    addrStructure.AddChild("POST", address.ZipCode);
                if (!string.IsNullOrEmpty(address.Country))
                    addrStructure.AddChild("CTRY", address.Country);
                // A MAP is written only when both latitude and longitude are present; the strings
                // are parsed with the invariant culture, so a comma decimal separator is not read
                // as the decimal point.
                if (!string.IsNullOrEmpty(address.Latitude) && !string.IsNullOrEmpty(address.Longitude))
                {
                    double lat = Util.ConvertLatLong(Double.Parse(address.Latitude, NumberStyles.Any, CultureInfo.InvariantCulture), true);
                    // The sign picks the hemisphere letter and the absolute value follows it; e.g.
                    // a converted value of -12.5 gives "S12.5".
                    string northOrSouth = (lat >= 0 ? "N" : "S") + Math.Abs(lat);
                    double lon = Util.ConvertLatLong(Double.Parse(address.Longitude, NumberStyles.Any, CultureInfo.InvariantCulture), true);
                    string eastOrWest = (lon >= 0 ? "E" : "W") + Math.Abs(lon);
                    var map = new GedcomRecord(addrStructure.Level + 1, "", "", "MAP", "");
                    map.AddChild("LATI", northOrSouth);
                    map.AddChild("LONG", eastOrWest);
                    addrStructure.ChildRecords.Add(map);
                }
                if (!string.IsNullOrEmpty(address.AddrNotes))
                {
                    addrStructure.AddChild("NOTE", address.AddrNotes);
                }
            }
            else
            {
                // Under this GEDCOM_SOUR value the note is written on the parent below instead of
                // inside ADDR.
                addrStructure = new GedcomRecord(parent.Level + 1, "", "", "ADDR", address.ToString());
            }
            parent.ChildRecords.Add(addrStructure);
            // Phones, email and web address become siblings of ADDR on the parent, not children of
            // it.
            if (!string.IsNullOrEmpty(address.Phone1))
                parent.AddChild("PHON", address.Phone1);
            if (!string.IsNullOrEmpty(address.Phone2))
                parent.AddChild("PHON", address.Phone2);
            if (!string.IsNullOrEmpty(address.Email))
                parent.AddChild("_EMAIL", address.Email.Replace("@", "@@"));
            // Under this GEDCOM_SOUR value the web address uses _WEB; otherwise it uses webTag.
            if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            {
                if (!string.IsNullOrEmpty(address.HomePage))
                    parent.AddChild("_WEB", address.HomePage);
                if (!string.IsNullOrEmpty(address.AddrNotes))
                {
                    parent.AddChild("NOTE", address.AddrNotes);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(address.HomePage))
                    parent.AddChild(webTag, address.HomePage);
            }
        }

        /// <summary>
        /// Adds a NOTE for non-empty text, either inline or as a top-level record with a pointer,
        /// and attaches the citations for the given ID and IdType to the note.
        /// </summary>
        private static void AddNotes(GedcomRecord parent, string text, int id, Database.IdType idType)
        {
            if (!string.IsNullOrEmpty(text))
            {
                GedcomRecord noteRecord;
                // In referenced mode a pointer goes under the parent, and noteRecord is then
                // replaced by the level-0 record that holds the text.
                if (referencedNotes)
                {
                    string reference = $"@N{nextNoteId++}@";
                    noteRecord = new GedcomRecord(parent.Level + 1, "", reference, "NOTE", "");
                    parent.ChildRecords.Add(noteRecord);
                    noteRecord = new GedcomRecord(0, reference, "", "NOTE", text);
                }
                else
                    noteRecord = new GedcomRecord(parent.Level + 1, "", "", "NOTE", text);
                // The record that holds the text is stored once: in the document when referenced,
                // under the parent when inline.
                if (referencedNotes)
                    document.AddRecord(noteRecord);
                else
                    parent.ChildRecords.Add(noteRecord);
                // Citations go on the record that holds the text, so in referenced mode they sit
                // under the top-level note, not under the pointer.
                AddSources(noteRecord, db.GetDetailSources(id, idType));
            }
        }
    }
}
