/*
 * Exercises the GEDCOM reader and writer through a temporary folder made for each test instance.
 * Each test writes text or bytes to a file, loads it into a GedcomDocument, and checks the typed
 * records, continuation folding and pointer links the load produces. The save tests build records
 * in code, write them, inspect the raw text and load it back. Load takes an encoding and a
 * progress callback; when the callback returns true, reading stops, and one test uses this to stop
 * partway.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Gedcom;
using Gedcom.Common;
using Gedcom.Records;
using Gedcom.Structures;
using Xunit;

namespace FamiliesSync.Tests
{
    public class GedcomTests : IDisposable
    {
        /// <summary>
        /// Sample that covers what the first test checks: a pointer citation with PAGE and QUAY
        /// beside a plain-text SOUR, an event note folded from CONC and CONT, typed EVEN and _ATTR
        /// lines, a change date with TIME, a family pointing back at I12, and a NOTE record whose
        /// text continues. Lines end in a bare \n.
        /// </summary>
        private const string Ged =
            "0 HEAD\n1 SOUR TEST\n1 CHAR UTF-8\n" +
            "0 @I12@ INDI\n1 NAME John /Smith/\n2 SOUR @S3@\n3 PAGE p. 4\n3 QUAY 2\n2 SOUR Family bible\n1 SEX M\n" +
            "1 BIRT\n2 DATE 1 JAN 1900\n2 PLAC Springfield\n2 NOTE Born at ho\n3 CONC me\n3 CONT at night\n" +
            "1 OCCU Farmer\n1 EVEN\n2 TYPE Hobby\n1 _ATTR blue\n2 TYPE Eyes\n1 NOTE @N1@\n" +
            "1 CHAN\n2 DATE 5 MAR 2020\n3 TIME 10:11:12\n" +
            "0 @F1@ FAM\n1 HUSB @I12@\n1 CHIL @I12@\n1 MARR\n2 DATE 1924\n" +
            "0 @N1@ NOTE First\n1 CONT second\n1 CONC , same line\n" +
            "0 @S3@ SOUR\n1 TITL Register\n0 TRLR\n";

        /// <summary>
        /// A new GUID-named folder for each instance; xUnit builds one instance per test, so tests
        /// never share files, and Dispose deletes the folder with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public GedcomTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private GedcomDocument Load(string file, Encoding encoding)
        {
            GedcomDocument document = new GedcomDocument();
            // The progress callback always returns false, so this load never stops early.
            document.Load(Path.Combine(dir, file), encoding, p => false);
            return document;
        }

        private GedcomDocument LoadText(string text)
        {
            // WriteAllText writes UTF-8 by default, which matches the encoding passed to Load.
            File.WriteAllText(Path.Combine(dir, "in.ged"), text);
            return Load("in.ged", Encoding.UTF8);
        }

        [Fact]
        public void LoadFoldsContinuationsAndLinksPointersToTypedRecords()
        {
            GedcomDocument document = LoadText(Ged);
            GedcomIndividualRecord john = (GedcomIndividualRecord)document.IndividualRecords[0];
            GedcomFamilyRecord family = (GedcomFamilyRecord)document.FamilyRecords[0];

            Assert.Equal("TEST", document.SelectHeader().Source.Data);
            // IndividualRecords is indexed both by position and by the @..@ pointer; Assert.Same
            // checks that the HUSB pointer gives back the very object found at position 0.
            Assert.Same(john, document.IndividualRecords[family.ChildRecords.GetLinesByTag(GedcomTag.HUSB)[0].XRefId]);
            Assert.Equal(new List<string> { "@I12@" }, family.Children);
            // The number comes from the pointer @I12@.
            Assert.Equal(12, john.GetId());
            // CONT starts a new line and CONC joins directly, so "First", "second" and ", same
            // line" give "First\nsecond, same line".
            Assert.Equal("First\nsecond, same line", document.NoteRecords[john.Notes[0].XRefId].Data);

            GedcomRecordList sources = john.Name.ChildRecords.GetLinesByTag(GedcomTag.SOUR);
            GedcomSourceCitationStructure citation = (GedcomSourceCitationStructure)sources[0];
            Assert.Equal(document.SourceRecords[0].Id, citation.XRefId);
            Assert.Equal(typeof(GedcomSourceRecord), document.SourceRecords[0].GetType());
            Assert.Equal(("p. 4", 2), (citation.Page, citation.Quality));
            // The second SOUR holds text rather than a pointer, so it stays a plain record instead
            // of becoming a citation.
            Assert.False(sources[1] is GedcomSourceCitationStructure);
            Assert.Equal("Family bible", sources[1].Data);

            GedcomEventStructure birth = john.Events.Single(e => e.IndividualEventType == IndividualEventType.Birth);
            Assert.Equal(("1 JAN 1900", "Springfield"), (birth.Date, birth.Place.Place));
            // "Born at ho" joined with CONC "me" gives "Born at home", and CONT then adds "\nat
            // night".
            Assert.Equal("Born at home\nat night", birth.Notes[0].Text);
            // Each entry is event/attribute/TYPE, in file order. BIRT is an event with no
            // attribute, OCCU an attribute with no event, EVEN becomes event Other with TYPE
            // Hobby, and the custom _ATTR becomes attribute Other with TYPE Eyes.
            Assert.Equal(new[] { "Birth/Unknown/", "Unknown/Occupation/", "Other/Unknown/Hobby", "Unknown/Other/Eyes" },
                john.EventsAndAttributes.Select(e => $"{e.IndividualEventType}/{e.IndividualAttributeType}/{e.TypeDetail}"));
            Assert.Equal(FamilyEventType.Marriage, family.Events.Single().FamilyEventType);
            // DATE 5 MAR 2020 and its child TIME 10:11:12 combine into one DateTime.
            Assert.Equal(new DateTime(2020, 3, 5, 10, 11, 12), john.ChangeDate.ChangeDate);
        }

        [Fact]
        public void EveryEventNameHasATagThatReadsBackAsThatName()
        {
            // One line per distinct tag, so a tag shared by several names appears once. The same
            // lines go under both an individual and a family.
            string lines = string.Concat(GedcomEventStructure.EventTagDictionary.Values.Distinct().Select(tag => $"1 {tag}\n"));
            GedcomDocument document = LoadText("0 @I1@ INDI\n" + lines + "0 @F1@ FAM\n" + lines);
            // Each parsed line becomes "tag name", using the attribute type when it is known and
            // otherwise the event type. Family events use their family event type. Both sides are
            // lowercased, so the comparison ignores case.
            IEnumerable<string> names = ((GedcomIndividualRecord)document.IndividualRecords[0]).EventsAndAttributes
                .Select(e => $"{e.Tag} {(e.IndividualAttributeType != IndividualAttributeType.Unknown ? e.IndividualAttributeType.ToString() : e.IndividualEventType.ToString())}")
                .Concat(((GedcomFamilyRecord)document.FamilyRecords[0]).Events.Select(e => $"{e.Tag} {e.FamilyEventType}"))
                .Select(s => s.ToLower()).ToList();

            // Every name-to-tag pair must be found, so each name is read back from its own tag.
            foreach (KeyValuePair<string, string> pair in GedcomEventStructure.EventTagDictionary)
                Assert.Contains($"{pair.Value} {pair.Key}".ToLower(), names);
        }

        [Fact]
        public void SaveWritesEveryRecordWithItsOwnLevelAndReadsBack()
        {
            GedcomDocument document = new GedcomDocument();
            GedcomHeaderRecord header = new GedcomHeaderRecord();
            GedcomHeaderSourceStructure source = new GedcomHeaderSourceStructure("Families");
            source.Company = "SyleVio";
            // The source is at level 1, so the address at Level + 2 is written as "3 ADDR" under
            // "2 CORP".
            source.Address = new GedcomAddressStructure(source.Level + 2, "Exampletown");
            header.Source = source;
            header.Submitter = "@U0@";
            header.GEDCOMVersion = "5.5";
            header.GEDCOMForm = "LINEAGE-LINKED";
            document.AddRecord(header);
            GedcomSubmitterRecord submitter = new GedcomSubmitterRecord();
            // The CRLF inside the data is written as a CONT line and reads back as \n, as checked
            // below.
            submitter.AddChild("ADDR", "1 Main St\r\nSpringfield");
            document.AddRecord(submitter);
            document.AddRecord(new GedcomRecord(0, "@O1@", "", "OBJE", ""));
            GedcomIndividualRecord person = new GedcomIndividualRecord(7);
            GedcomNameStructure name = new GedcomNameStructure("Ann /Lee/", person.Level + 1);
            name.GivenName = "Ann";
            person.Name = name;
            // Stored at level 2 beside NAME, so it is read back under NAME.
            person.ChildRecords.Add(new GedcomRecord(name.Level + 1, "", "", "_USED", "Annie"));
            person.ChildRecords.Add(new GedcomSourceCitationStructure(person.Level + 1, 3, "p. 9", 3, "Quote"));
            // 301 characters, long enough for the writer to split it with CONC lines (the "\r\n2
            // CONC" assertion checks this). The round trip must still give back exactly this
            // string.
            string longNote = new string('a', 150) + " " + new string('b', 150);
            person.AddChild("NOTE", longNote);
            person.ChildRecords.Add(new GedcomRecord(person.Level + 1, "", "@O1@", "OBJE", ""));
            document.AddRecord(person);
            // Records is indexed by pointer, so this _PRIM line goes under the OBJE record added
            // above.
            document.Records["@O1@"].AddChild("_PRIM", "Y");
            document.Save(Path.Combine(dir, "out.ged"), null);

            string text = File.ReadAllText(Path.Combine(dir, "out.ged"));
            // The header comes out in a fixed order: SOUR with CORP and ADDR, then SUBM, then GEDC
            // with VERS and FORM, and every line ends in \r\n.
            Assert.StartsWith("0 HEAD\r\n1 SOUR Families\r\n2 CORP SyleVio\r\n3 ADDR Exampletown\r\n1 SUBM @U0@\r\n1 GEDC\r\n2 VERS 5.5\r\n2 FORM LINEAGE-LINKED\r\n", text);
            Assert.Contains("1 ADDR 1 Main St\r\n2 CONT Springfield\r\n", text);
            Assert.Contains("2 _USED Annie\r\n", text);
            Assert.EndsWith("0 TRLR\r\n", text);
            Assert.Contains("\r\n2 CONC ", text);

            GedcomDocument back = Load("out.ged", Encoding.UTF8);
            GedcomIndividualRecord ann = (GedcomIndividualRecord)back.IndividualRecords["@I7@"];
            Assert.Equal("Annie", ann.Name.ChildRecords.GetLineByTag("_USED").Data);
            Assert.Equal(("Ann", "Lee"), (ann.Name.GivenName, ann.Name.LastName));
            Assert.Equal(longNote, ann.Notes[0].Text);
            GedcomSourceCitationStructure citation = (GedcomSourceCitationStructure)ann.ChildRecords.GetLinesByTag(GedcomTag.SOUR)[0];
            Assert.Equal(("@S3@", "p. 9", 3), (citation.XRefId, citation.Page, citation.Quality));
            Assert.Equal("Quote", citation.ChildRecords.GetLineByTag("DATA").ChildRecords.GetLineByTag("TEXT").Data);
            Assert.Equal("1 Main St\nSpringfield", back.SubmitterRecords[0].ChildRecords.GetLineByTag(GedcomTag.ADDR).Data);
            // The individual's OBJE pointer resolves through MultimediaRecords, and wrapping that
            // record in GedcomMultimediaStructure reaches the _PRIM child added before saving.
            Assert.Equal("Y", new GedcomMultimediaStructure(back.MultimediaRecords[ann.Multimedia[0].XRefId]).ChildRecords.GetLineByTag("_PRIM").Data);
        }

        [Fact]
        public void AnselAccentsSurviveLoadAndSave()
        {
            // ANSEL puts the acute (E2) and the diaeresis (E8) before their letters.
            Func<string, byte[]> ascii = Encoding.ASCII.GetBytes;
            // Built byte by byte because the accents exist only as prefix bytes; everything else
            // is plain ASCII.
            byte[] bytes = ascii("0 HEAD\r\n1 CHAR ANSEL\r\n0 @I1@ INDI\r\n1 NAME Ren").Concat(new byte[] { 0xE2, (byte)'e' })
                .Concat(ascii(" /M")).Concat(new byte[] { 0xE8, (byte)'u' }).Concat(ascii("ller/\r\n0 TRLR\r\n")).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "in.ged"), bytes);

            GedcomDocument document = Load("in.ged", new AnselEncoding());
            Assert.Equal("René /Müller/", ((GedcomIndividualRecord)document.IndividualRecords[0]).Name.Data);
            document.Save(Path.Combine(dir, "out.ged"), new AnselEncoding());
            // Saving with ANSEL must give back the identical bytes, including the CRLF line ends
            // and the prefix order.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "out.ged")));
            Assert.Equal("René /Müller/", ((GedcomIndividualRecord)Load("out.ged", new AnselEncoding()).IndividualRecords[0]).Name.Data);
        }

        [Fact]
        public void LoadStopsWhenProgressReportsCancel()
        {
            File.WriteAllText(Path.Combine(dir, "in.ged"), Ged);
            List<int> reported = new List<int>();
            GedcomDocument document = new GedcomDocument();
            // Every reported value is kept, and the callback asks to stop once a value reaches 50.
            document.Load(Path.Combine(dir, "in.ged"), Encoding.UTF8, p => { reported.Add(p); return p >= 50; });

            // The last value reported is the one that stopped the load, so it is at least 50 and
            // below 100.
            Assert.True(reported.Last() >= 50 && reported.Last() < 100);
            // Having fewer records than a full load of the same file shows that reading stopped
            // partway but kept what it had already read.
            Assert.True(document.Records.Count > 0 && document.Records.Count < Load("in.ged", Encoding.UTF8).Records.Count);
        }
    }
}
