using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Gedcom.Records;
using Gedcom.Structures;

namespace Gedcom
{
    /// <summary>
    /// A GEDCOM file: its level-0 records, read with Load and written with Save.
    /// </summary>
    public class GedcomDocument
    {
        // level, optional own id, tag and, after one space, the value
        private static readonly Regex lineFormat = new Regex(@"^\s*([0-9]{1,5})\s+(?:(@[^@\s]+@)\s+)?(\S+)(?: (.*))?$");
        // A value that is one pointer such as @I12@ (not @@ nor an escape such as @#DJULIAN@)
        private static readonly Regex pointer = new Regex(@"^@[^@#\s][^@]*@$");
        private static readonly char[] lineEnds = { '\r', '\n' };
        // GEDCOM lines hold at most 255 characters; longer values go on CONC lines
        private const int MaxValueLength = 200;

        private readonly Dictionary<string, GedcomRecordList> listsByTag;

        public GedcomDocument()
        {
            listsByTag = new Dictionary<string, GedcomRecordList>
            {
                { "INDI", IndividualRecords },
                { "FAM", FamilyRecords },
                { "SOUR", SourceRecords },
                { "REPO", RepositoryRecords },
                { "SUBM", SubmitterRecords },
                { "NOTE", NoteRecords },
                { "OBJE", MultimediaRecords }
            };
        }

        // All level-0 records, and those of each kind
        public GedcomRecordList Records { get; } = new GedcomRecordList();
        public GedcomRecordList IndividualRecords { get; } = new GedcomRecordList();
        public GedcomRecordList FamilyRecords { get; } = new GedcomRecordList();
        public GedcomRecordList SourceRecords { get; } = new GedcomRecordList();
        public GedcomRecordList RepositoryRecords { get; } = new GedcomRecordList();
        public GedcomRecordList SubmitterRecords { get; } = new GedcomRecordList();
        public GedcomRecordList NoteRecords { get; } = new GedcomRecordList();
        public GedcomRecordList MultimediaRecords { get; } = new GedcomRecordList();

        public void AddRecord(GedcomRecord record)
        {
            Records.Add(record);
            GedcomRecordList list;
            if (listsByTag.TryGetValue(record.Tag, out list))
                list.Add(record);
        }

        public GedcomHeaderRecord SelectHeader()
        {
            return Records.GetLineByTag("HEAD") as GedcomHeaderRecord;
        }

        /// <summary>
        /// Reads the file in the given encoding. CONT lines are added to the value above them
        /// after a "\n", CONC lines directly. updateProgress gets the percentage read and stops
        /// the reading when it returns true.
        /// </summary>
        public void Load(string path, Encoding encoding, FamiliesSync.UpdateProgressDelegate updateProgress)
        {
            string text = encoding.GetString(File.ReadAllBytes(path));
            if (text.Length > 0 && text[0] == '\uFEFF')
                text = text.Substring(1);   // byte order mark
            // The open line of each level above the current one
            List<GedcomRecord> parents = new List<GedcomRecord>();
            // The line whose value the last line set
            GedcomRecord last = null;
            int percent = -1;
            int start = 0;
            while (start < text.Length)
            {
                int end = text.IndexOfAny(lineEnds, start);
                if (end < 0)
                    end = text.Length;
                string line = text.Substring(start, end - start);
                start = end + (end + 1 < text.Length && text[end] == '\r' && text[end + 1] == '\n' ? 2 : 1);
                int done = (int)(Math.Min((long)start, text.Length) * 100 / text.Length);
                if (done != percent)
                {
                    percent = done;
                    if (updateProgress(percent))
                        return;
                }

                Match match = lineFormat.Match(line);
                if (!match.Success)
                {
                    // Some programs write line breaks inside a value, so the rest of the value
                    // comes on a line without a level.
                    if (last != null && line.Trim() != "")
                        last.Data += "\n" + line;
                    continue;
                }
                int level = int.Parse(match.Groups[1].Value);
                string tag = match.Groups[3].Value;
                string value = match.Groups[4].Value;
                while (parents.Count > 0 && parents[parents.Count - 1].Level >= level)
                    parents.RemoveAt(parents.Count - 1);
                GedcomRecord parent = parents.Count > 0 ? parents[parents.Count - 1] : null;
                if (parent != null && (tag == "CONT" || tag == "CONC"))
                {
                    parent.Data += (tag == "CONT" ? "\n" : "") + value;
                    last = parent;
                    continue;
                }
                string xRefId = pointer.IsMatch(value.TrimEnd()) ? value.TrimEnd() : "";
                GedcomRecord record = CreateRecord(parent, level, match.Groups[2].Value, xRefId, tag, xRefId == "" ? value : "");
                if (parent != null)
                    parent.ChildRecords.Add(record);
                else if (tag != "TRLR")
                    AddRecord(record);
                parents.Add(record);
                last = record;
            }
        }

        /// <summary>
        /// Writes HEAD, every other level-0 record and TRLR, each line with the record's own
        /// level. Values with line breaks go on CONT lines and long values on CONC lines.
        /// encoding null writes UTF-8.
        /// </summary>
        public void Save(string path, Encoding encoding)
        {
            StringBuilder text = new StringBuilder();
            GedcomHeaderRecord header = SelectHeader();
            if (header != null)
                Write(text, header);
            foreach (GedcomRecord record in Records)
            {
                if (record != header)
                    Write(text, record);
            }
            text.Append("0 TRLR\r\n");

            if (encoding == null)
                encoding = Encoding.UTF8;
            byte[] preamble = encoding.GetPreamble();
            byte[] bytes = encoding.GetBytes(text.ToString());
            using (FileStream file = File.Create(path))
            {
                file.Write(preamble, 0, preamble.Length);
                file.Write(bytes, 0, bytes.Length);
            }
        }

        private static void Write(StringBuilder text, GedcomRecord record)
        {
            string value = record.XRefId != "" ? record.XRefId : record.Data;
            string[] lines = value.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            string prefix = record.Level + (record.Id != "" ? " " + record.Id : "") + " " + record.Tag;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (i > 0)
                    prefix = (record.Level + 1) + " CONT";
                do
                {
                    int length = SplitPoint(line);
                    text.Append(prefix);
                    if (length > 0)
                        text.Append(' ').Append(line, 0, length);
                    text.Append("\r\n");
                    line = line.Substring(length);
                    prefix = (record.Level + 1) + " CONC";
                }
                while (line.Length > 0);
            }
            foreach (GedcomRecord child in record.ChildRecords)
                Write(text, child);
        }

        // Where to cut a long value: not next to a space, which readers may trim, nor inside a
        // surrogate pair.
        private static int SplitPoint(string value)
        {
            if (value.Length <= MaxValueLength)
                return value.Length;
            int length = MaxValueLength;
            while (length > 1 && (value[length - 1] == ' ' || value[length] == ' ' || char.IsHighSurrogate(value[length - 1])))
                length--;
            return length > 1 ? length : MaxValueLength;
        }

        // The record type for a line, from its tag and the line it belongs to
        private static GedcomRecord CreateRecord(GedcomRecord parent, int level, string id, string xRefId, string tag, string data)
        {
            if (parent == null)
            {
                switch (tag)
                {
                    case "HEAD":
                        return new GedcomHeaderRecord(level, id, xRefId, tag, data);
                    case "INDI":
                        return new GedcomIndividualRecord(level, id, xRefId, tag, data);
                    case "FAM":
                        return new GedcomFamilyRecord(level, id, xRefId, tag, data);
                    case "SOUR":
                        return new GedcomSourceRecord(level, id, xRefId, tag, data);
                    case "REPO":
                        return new GedcomRepositoryRecord(level, id, xRefId, tag, data);
                    case "SUBM":
                        return new GedcomSubmitterRecord(level, id, xRefId, tag, data);
                    default:
                        return new GedcomRecord(level, id, xRefId, tag, data);
                }
            }
            switch (tag)
            {
                case "SOUR":
                    if (parent is GedcomHeaderRecord)
                        return new GedcomHeaderSourceStructure(level, id, xRefId, tag, data);
                    if (xRefId != "")
                        return new GedcomSourceCitationStructure(level, id, xRefId, tag, data);
                    // A source described in place
                    return new GedcomStructure(level, id, xRefId, tag, data);
                case "NAME":
                    return new GedcomNameStructure(level, id, xRefId, tag, data);
                case "NOTE":
                    return new GedcomNoteStructure(level, id, xRefId, tag, data);
                case "OBJE":
                    return new GedcomMultimediaStructure(level, id, xRefId, tag, data);
                case "PLAC":
                    return new GedcomPlaceStructure(level, id, xRefId, tag, data);
                case "ADDR":
                    return new GedcomAddressStructure(level, id, xRefId, tag, data);
                case "CHAN":
                    return new GedcomChangeDateStructure(level, id, xRefId, tag, data);
            }
            if (parent is GedcomIndividualRecord && GedcomEventStructure.IsIndividualTag(tag) ||
                parent is GedcomFamilyRecord && GedcomEventStructure.IsFamilyTag(tag))
                return new GedcomEventStructure(level, id, xRefId, tag, data);
            return new GedcomRecord(level, id, xRefId, tag, data);
        }
    }
}
