/*
 * Converts a GEDCOM genealogy file into a new SQLite database, which starts as a copy of an empty
 * template, and fills its person, family, event, source, address, note and media tables. Convert
 * drives the whole run. It finds the character set, loads the document, maps GEDCOM identifiers to
 * integer keys, then converts individuals, families and sources in that order inside one
 * transaction. It reports progress and checks for cancellation through a delegate. All state lives
 * in static fields that Convert resets, so only one conversion can run at a time. Helpers such as
 * GetDate return results through the stringDate and intDate fields, and media files are read,
 * resized and de-duplicated by path before being stored as blobs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using SQLite;

using Gedcom;
using Gedcom.Common;
using Gedcom.Records;
using Gedcom.Structures;

namespace FamiliesSync
{
    public class GedToSqlite
    {
		/// <summary>
		/// Set from the progress delegate's return value at each step of the individual, family and
		/// source loops. True only breaks out of the loop that is running; the next phase calls the
		/// delegate again and carries on.
		/// </summary>
		private static bool cancelled = false;
		/// <summary>
		/// Opened by Convert and disposed in its finally block. Every helper below writes through
		/// it, so the helpers can only be used while a conversion is in progress.
		/// </summary>
		private static Database db = null;
		
		/// <summary>
		/// Supplies the user's copy settings, the status label and the error log for the whole run.
		/// </summary>
		private static Form1 form1;
		
		/// <summary>
		/// Kept so GetMedia can resolve relative media paths against the folder that holds the
		/// GEDCOM file.
		/// </summary>
		private static string gedFile;
		/// <summary>
		/// Incremented once per individual actually added; it is reported in the summary string
		/// that Convert returns.
		/// </summary>
		private static int individuals;
		/// <summary>
		/// Incremented once per family row inserted; it is also used in the progress label.
		/// </summary>
		private static int families;
		/// <summary>
		/// Incremented in AddMedia only when a new picture blob is stored, so a picture referenced
		/// many times counts once.
		/// </summary>
		private static int okPictures;
		/// <summary>
		/// Counted like okPictures, but for document blobs.
		/// </summary>
		private static int okDocuments;
		/// <summary>
		/// Counted like okPictures, but for audio blobs.
		/// </summary>
		private static int okAudio;
  		/// <summary>
  		/// Snapshot of the picture, document and audio total taken at the start of a phase. The
  		/// progress labels subtract it so that each phase shows only the media it added.
  		/// </summary>
  		private static int mediaItems;
  		/// <summary>
  		/// Counted like okPictures, but for video blobs; it is not part of the mediaItems snapshot.
  		/// </summary>
  		private static int okVideo;
		/// <summary>
		/// Counts media items that could not be read, classified or stored; each one is also
		/// written to the form's log.
		/// </summary>
		private static int errors;
		
		/// <summary>
		/// Filled by ValidateDate through ParseDate. Unknown day or month parts are "00" and an
		/// unknown year is "0000"; it stays null when the first date cannot be parsed.
		/// </summary>
		private static string date1Parsed = null;	// Template DDMMYYYY
		/// <summary>
		/// Second half of a range or alternative date; it stays null when the date has only one
		/// part.
		/// </summary>
		private static string date2Parsed = null;	// Template DDMMYYYY
		/// <summary>
		/// Normalised prefix word such as "Abt" or "Between", or empty when there is none. GetDate
		/// looks it up in datePrefixCodes to choose the first character of the encoded date.
		/// </summary>
		private static string displayPrefix = "";
		
		/// <summary>
		/// ImageId handed out by AddMedia for each new blob; it is only advanced after the file was
		/// read successfully.
		/// </summary>
		private static int nextMediaId = 1;
		/// <summary>
		/// Next free key for address rows made by GetAddress. AddRepositories moves it past the
		/// last repository address so the two never clash.
		/// </summary>
		private static int nextIDAR = 1;
		/// <summary>
		/// After the family loop this is one above the highest family ID seen; it supplies the ID
		/// of the couple created for the root person.
		/// </summary>
		private static int nextIDMR = 1;    		// IDMR for default family
		/// <summary>
		/// IDIR of the first individual converted. It is used as the root person when the header
		/// has no _ROOT line.
		/// </summary>
		private static int initialIDIR = 0;
		/// <summary>
		/// Master source IDs already taken: 1 plus the numeric part of every source record.
		/// AddDetailSources picks the first free number from 2 upward for inline sources.
		/// </summary>
		private static List<int> usedIDSRs = new List<int>();
		
		/// <summary>
		/// Encoded date produced by the last GetDate call. Callers must copy it right after the
		/// call, because the next GetDate overwrites it.
		/// </summary>
		private static string stringDate;
		/// <summary>
		/// Sortable YYYYMMDD value produced by the last GetDate call; it is -99999999 when there is
		/// no usable date.
		/// </summary>
		private static int intDate;
		/// <summary>
		/// Largest allowed width or height, in pixels, of the main stored copy of each picture.
		/// </summary>
		private static int resolution;
		
		// Dictionary to keep track of what media items have already been added
        private static Dictionary<string,int> mediaDictionary;
        
        // Dictionary to keep track of what event types have been added
        private static Dictionary<string,EvtType> eventTypeDictionary;
        
        // Dictionary to keep track of what temples have been added
        private static Dictionary<string,TempleName> templeDictionary;
        
        // Dictionary to maintain mapping from GEDCOM identifiers (xxx) to integers
        private static Dictionary<string,int> tagDictionary;
        
        // GEDCOM document
        private static GedcomDocument document;
        
        /// <summary>
        /// Maps the lower-cased first word of a date to its display prefix. ValidateDate only
        /// consults it when that word is followed by a space and more text, so "abt 1850" gives
        /// "Abt" but a lone "abt" is not treated as a prefix.
        /// </summary>
        private static Dictionary<string,string> datePrefixes = new Dictionary<string,string>
        {	{ "about",	"Abt" },
        	{ "abt",	"Abt" },
        	{ "a",		"Abt" },
        	{ "after",	"After" },
        	{ "aft",	"After" },
        	{ "before",	"Bef" },
        	{ "bef",	"Bef" },
        	{ "b",		"Bef" },
        	{ "between","Between" },
        	{ "bet",	"Between" },
        	{ "calculated","Cal" },
        	{ "cal",	"Cal" },
        	{ "circa",	"Cir" },
        	{ "cir",	"Cir" },
        	{ "c",		"Cir" },
        	{ "bc",		"B.C." },
        	{ "estimated",	"Est" },
        	{ "est",	"Est" },
        	{ "from",	"From" },
        	{ "to",		"To" }
        };
        
        /// <summary>
        /// Maps a display prefix to the single character that starts the encoded date in GetDate.
        /// For example "bef 1850" becomes "3", then "0", then "00001850", then "00000000".
        /// </summary>
        private static Dictionary<string,string> datePrefixCodes = new Dictionary<string,string>
        {	{ "Abt",		"1" },
        	{ "Cir",		"2" },
        	{ "Bef",		"3" },
        	{ "After",		"4" },
        	{ "Between",	"5" },
        	{ "Est",		"g" },
        	{ "Cal",		"h" },
        	{ "From",		"F" },
        	{ "To",			"T" },
        	{ "<",			"<" }
        };
		
		/// <summary>
		/// Convert GEDCOM file to SQLite database
		/// </summary>
		/// <param name="inputFile"></param>
		/// <param name="outputFile"></param>
		/// <returns></returns>
        public static String Convert(Form1 f1, int res, string inputFile, string outputFile, bool readOnly, UpdateProgressDelegate updateProgress)
        {
        	// New dictionaries on every call, so media, event types, temples and ID mappings from
        	// an earlier conversion cannot leak into this database.
        	mediaDictionary = new Dictionary<string,int>();
        	eventTypeDictionary = new Dictionary<string,EvtType>();
        	templeDictionary = new Dictionary<string,TempleName>();
        	tagDictionary = new Dictionary<string,int>();
        	
            // Every counter and ID generator is static and outlives a call, so each one is reset
            // here before use.
            form1 = f1;
            individuals = 0;
            families = 0;
            okPictures = 0;
            okDocuments = 0;
            okAudio = 0;
            mediaItems = 0;
            okVideo = 0;
            errors = 0;
            nextMediaId = 1;
            nextIDAR = 1;
            nextIDMR = 1;
            initialIDIR = 0;
            usedIDSRs = new List<int>();

            // Later used only to find the folder that relative media paths are resolved against.
            gedFile = inputFile;
        	
            // Obtain the encoding character from [0 HEAD 1 CHAR xxx].

            string encodingCharacter = null;

            // Scans the raw text before the real load, because the encoding has to be known before
            // GedcomDocument can decode the file.
            try
            {
                using (StreamReader streamReader = new StreamReader(inputFile))
                {
                    while (!streamReader.EndOfStream)
                    {
                        // Lines are upper-cased and split on single spaces or tabs, so a match
                        // needs the level, the tag and the value as consecutive tokens, as in "1
                        // CHAR UTF-8".
                        string[] array = streamReader.ReadLine().Trim().ToUpper().Split(new char[] { ' ', '\t' });
                        // The first level-1 CHAR line anywhere in the file wins, and the scan
                        // stops there.
                        if (array.Length >= 3 && array[0].Trim() == "1" && array[1].Trim() == "CHAR")
                        {
                            encodingCharacter = array[2];
                            break;
                        }
                    }
                }
            }
            catch ( Exception x )
            {
                // Any I/O failure during the scan is rethrown with the file name. The missing-CHAR
                // case below is reported separately.
                throw new Exception(string.Format("Error reading {0}: {1}", inputFile, x.Message));
            }

            // A file with no CHAR line is rejected before any database file is created.
            if (encodingCharacter == null)
            {
                throw new Exception(string.Format("No CHAR record in {0}", inputFile));
            }
			
            // Set the document's encoding.
            // The HEAD/CHAR value can be ANSI, ANSEL, GEDCOM, UTF-8, and UNICODE.

            Encoding encoding = Util.GetEncodingFromChar(encodingCharacter);
            // A null result from the encoding lookup means the character set is not supported, and
            // the conversion stops before the output file is touched.
            if (encoding == null)
            {
                throw new Exception(string.Format("{0} encoding is not supported", encodingCharacter));
            }
			
            // Load the GEDCOM file using current encoding and updating the progress bar elsewhere

            document = new GedcomDocument();
            form1.SetLabelAction(String.Format("Reading GEDCOM file {0}", Path.GetFileName(inputFile)));
            // Loads the whole document, reporting progress through the same delegate the
            // conversion loops use later.
            document.Load(inputFile, encoding, updateProgress);
            
            // Resolution for media files
            resolution = res;
            
            // The output name is rebuilt from its folder and file name, so newFile names the same
            // file as outputFile.
            string destinationDirectory = Path.GetDirectoryName(outputFile);
			
            // Copy SQLite empty database into destination directory with new name            
            string emptyFile = Path.Combine(Application.StartupPath, "empty.sqlite");
            string newFile = Path.Combine(destinationDirectory, Path.GetFileName(outputFile));
            // Overwrites any existing output with the empty template, so each run starts from a
            // blank schema.
            File.Copy(emptyFile, newFile, true);
            // Removes a journal file left next to an earlier output, so SQLite does not treat it
            // as a hot journal and roll it back into the fresh copy. Deleting a file that does not
            // exist does nothing.
            File.Delete(newFile+"-journal");
            
            // Connect to newly created database
            try
            {
            	// Everything from here to the COMMIT runs in one transaction. If an exception
            	// escapes, the commit is never reached and the finally block only disposes the
            	// connection.
            	db = new Database(newFile, true);
            
            	// Read event types, temples etc
            	foreach (EvtType eventType in db.Query<EvtType>("SELECT * FROM tblET"))
            		eventTypeDictionary[eventType.EventType.ToLower()] = eventType;
            	// Event types were cached above by lower-cased name so later lookups ignore case.
            	// Temples are keyed by the upper-cased text before the first '-', the same key
            	// GetTempleName builds, so "abc - Some Temple" is stored under "ABC".
            	foreach (TempleName temple in db.Query<TempleName>("SELECT * FROM tblTR"))
            	{
            		string[] items = temple.Temple.Split('-');
            		templeDictionary[items[0].Trim().ToUpper()] = temple;
            	}
            
       			//	Used in AddMasterSources
            	usedIDSRs.Add(1);
            	// Records every master source's numeric ID so that inline sources created later
            	// never reuse one of them.
            	foreach (GedcomRecord source in document.SourceRecords)
            		usedIDSRs.Add(source.GetId());
            
            	// Begin a transaction
            	db.Execute("BEGIN TRANSACTION");
            
            	// SET CHAR in tblTX
            	db.SetSetting("GEDCOM_CHAR", encodingCharacter);
            
            	// Repositories come first, so their address rows take the repository numbers as
            	// IDAR and nextIDAR moves past them before any person or event address is added.
            	// AddMasterSources later links a source to its repository through that same
            	// number.
            	AddRepositories(document.RepositoryRecords);

            	// Header processing
            	GedcomHeaderRecord header = document.SelectHeader();
            	// Stored first, because the individual and media code later compares GEDCOM_SOUR
            	// with one exporter's name to switch on its extension tags.
            	db.SetSetting("GEDCOM_SOUR", header.Source.Data);	// app which created GEDCOM
            	// The individual loop tests whether this value starts with "PAF" to decide how
            	// alternate names are read.
            	db.SetSetting("GEDCOM_DEST", header.Destination);	// Target of the GEDCOM transmission
            	GedcomRecord note = header.ChildRecords.GetLineByTag("NOTE");
            	if (note != null && !string.IsNullOrEmpty(note.Data))
            		db.SetSetting("GEDCOM_HEADERNOTE", note.Data);
            	GedcomRecord uid = header.ChildRecords.GetLineByTag("_UID");	// GEDCOM UID
                if (uid != null && !string.IsNullOrEmpty(uid.Data))
            		db.SetSetting("GEDCOM_HEADERUID", uid.Data);
            	
            	// Set "Read-Only" mode for FP control
            	db.SetSetting("FAMILIES_READONLY", readOnly ? "1" : "0");
            	
            	// 	Compiler settings
            	if (document.SubmitterRecords.Count > 0)
            	{
                    // Only the first submitter record is used; any others are ignored.
                    GedcomSubmitterRecord submitter = (GedcomSubmitterRecord)document.SubmitterRecords[0];
                    if (!string.IsNullOrEmpty(submitter.Name))
                    	db.SetSetting("Compiler1", submitter.Name);	// Name of the compiler
            	    GedcomRecord address = submitter.ChildRecords.GetLineByTag(GedcomTag.ADDR);
            	    if (address != null && !string.IsNullOrEmpty(address.Data))
            	    {
            	    	//	Some data exporters use embedded linefeeds for the address, others use <CONT> structure.
            	    	//	RootsMagic uses linefeeds.
            	    	
            	        List<string> lines = new List<string>(address.Data.Split('\n'));
            	        // Folds surplus lines into the third one so the address fits three
            	        // settings. For example, lines a, b, c, d, e become a, b, "c d e".
            	        while (lines.Count > 3)
            	        {
            	            lines[lines.Count-2] += " "+lines[lines.Count-1];
            	            lines.RemoveAt(lines.Count-1);
            	        }
            	        if (lines.Count > 0 && !string.IsNullOrEmpty(lines[0]))
                    		db.SetSetting("Compiler2", lines[0]);	// Address of the compiler
                    	if (lines.Count > 1 && !string.IsNullOrEmpty(lines[1]))
                    		db.SetSetting("Compiler3", lines[1]);	// Address2 of the compiler
                    	if (lines.Count > 2 && !string.IsNullOrEmpty(lines[2]))
                    		db.SetSetting("Compiler4", lines[2]);	// Address3 of the compiler
            	    }
                    // Only the first two PHON lines are kept, as Compiler5 and Compiler6.
                    GedcomRecordList phoneNumberList = submitter.ChildRecords.GetLinesByTag(GedcomTag.PHON);	// Phone numbers are tblCX.Kind = 5
                    if (phoneNumberList.Count > 0)
                    	db.SetSetting("Compiler5", phoneNumberList[0].Data);	// Phone1 of the compiler
                    if (phoneNumberList.Count > 1)
                    	db.SetSetting("Compiler6", phoneNumberList[1].Data);	// Phone2 of the compiler
                    GedcomRecord email = submitter.ChildRecords.GetLineByTag("_EMAIL");
                    if (email != null && !string.IsNullOrEmpty(email.Data))
                    	db.SetSetting("Compiler8", email.Data.Replace("@@", "@"));	// Escape @@ to @ - see https://www.compuphase.com/software_unicode_01.htm
                    // _URL is preferred, and _WEB is used only when _URL is missing or empty.
                    GedcomRecord url = submitter.ChildRecords.GetLineByTag("_URL");
                    if (url != null && !string.IsNullOrEmpty(url.Data))
                       	db.SetSetting("Compiler9", url.Data);	// WWW
                    else
                    {
	                    GedcomRecord www = submitter.ChildRecords.GetLineByTag("_WEB");
	                    if (www != null && !string.IsNullOrEmpty(www.Data))
	                       	db.SetSetting("Compiler9", www.Data);	// WWW
                    }
            	}
            	
            	// Version number in Settings
            	string fampccVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            	// Records which build of this converter produced the database.
            	db.SetSetting("Version", string.Format("GEDCOM {0}", fampccVersion));
            	
            	// Create integer dictionary (to store the original, "XXXX", of every IndividualRecord) - used to
            	// detect duplicates and set the IDs of anyone who hasn't got them.  Records without a usable
            	// ID get a new one above the highest ID found.
            	int topIDIR = 0;
            	// First pass: maps each individual's identifier to its numeric part. A number of
            	// zero or less, or a key already in the dictionary, is stored as 0, and a repeated
            	// key also loses the number stored for it earlier. Valid numbers raise topIDIR.
            	foreach (Gedcom.Records.GedcomRecord record in document.IndividualRecords)
            	{
            		Gedcom.Records.GedcomIndividualRecord person = (Gedcom.Records.GedcomIndividualRecord)record;
            		string id = person.Id;		// This is the "XXXX" without any embedded non-digits
            		int tag = person.GetId();
                	if (tag <= 0 || tagDictionary.ContainsKey(id))
            		{
                    	tag = 0;
            		}
                	else
                	{
                	    if (tag > topIDIR)
                    		topIDIR = tag;
                	}
                	tagDictionary[id] = tag;
            	}
        		// Gives every zero entry a new number above the highest valid one. For example,
        		// identifiers numbered 3 and 7 plus one with no usable number map to 3, 7 and 8.
        		for (int i = 0; i < tagDictionary.Keys.Count; i++)
        		{
        			string key = tagDictionary.Keys.ElementAt(i);
        			if (tagDictionary[key] == 0)
        				tagDictionary[key] = ++topIDIR;
        		}
        		
        		//	Do the same for families, FAMIDs
            	int topIDMR = 0;
            	// Families share tagDictionary with individuals, so a family key equal to a person
            	// key counts as a duplicate. Family numbers are tracked separately in topIDMR
            	// because they go into a different table.
            	for (int i = 0; i < document.FamilyRecords.Count; i++)
            	{
            		GedcomFamilyRecord fam = (GedcomFamilyRecord)document.FamilyRecords[i];
            		string id = fam.Id;		// This is the "XXXX" without any embedded non-digits
            		int tag = fam.GetId();
                	if (tag <= 0 || tagDictionary.ContainsKey(id))
            		{
                    	tag = 0;
            		}
                	else
                	{
                	    if (tag > topIDMR)
                    		topIDMR = tag;
                	}
                	tagDictionary[id] = tag;
            	}
            	//	Give unassigned families a new ID.
            	for (int i = 0; i < tagDictionary.Keys.Count; i++)
            	{
                	// Only families can still hold zeros at this point, because the individuals'
                	// zeros were replaced in the loop above.
                	string key = tagDictionary.Keys.ElementAt(i);
            		if (tagDictionary[key] == 0)
            			tagDictionary[key] = ++topIDMR;
            	}
            	
            	// Loop through Individuals           	
            	form1.SetLabelAction("Converting individuals");
            	// Individuals must all be inserted before families, because the family loop reads
            	// spouses' names and birth sort dates back from tblIR.
            	for (int ni = 0; ni < document.IndividualRecords.Count; ni++)
            	{
            		// Percentage passed as an integer, so 50 of 200 records reports 25. A true
            		// return value stops converting any further individuals.
            		cancelled = updateProgress(ni*100/document.IndividualRecords.Count);
            		if (cancelled)
            			break;
            			
            		GedcomIndividualRecord indiv = (GedcomIndividualRecord)document.IndividualRecords[ni];

            		// The new row is built in memory and inserted only at the end of this
            		// iteration, so every helper below only sets fields on it.
            		Person person = new Person();
            		
            		// The original GEDCOM ID
            		person._ID = indiv.Id;
					 
            		//	Converted record tag if the ID was converted to numeric.
            		person.IDIR = tagDictionary[person._ID];
                	// Remembers the first converted person as the fallback root person.
                	if (initialIDIR == 0)
                		initialIDIR = person.IDIR;
            		
            		// Starts at 0; SetVitalEventData sets it to 1 when a death event is present.
            		person.Living = 0;
            		
            		// The GEDCOM name suffix is stored in the Title column.
            		if (indiv.Name != null)
            		{
                		person.Surname = indiv.Name.LastName;
                		person.GivenName = indiv.Name.GivenName;
                		person.Prefix = indiv.Name.Prefix;
                		person.Title = indiv.Name.Suffix;
                	}
            		else
            		{
                		// A placeholder surname, so that a person without a NAME line still shows
                		// up in name lists.
                		person.Surname = "[unnamed person]";
                	}            				

            		// Look for Family Historian extensions
            		if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            		{
                	    // This extension is read only when the header source is the exporter
                	    // tested just above.
                	    GedcomRecord nameRecord = indiv.ChildRecords.GetLineByTag("NAME");
                	    if (nameRecord != null)
                	    {
                	    	//	FH is the only exporter we've found that puts a _USED tag in the NAME record.
                			GedcomRecord usedRecord = nameRecord.ChildRecords.GetLineByTag("_USED");
                			// An empty _USED value is ignored.
                			if (usedRecord != null && !string.IsNullOrEmpty(usedRecord.Data))
                				person._USED = usedRecord.Data;
                	    }
            		}

            		// When the destination starts with "PAF", alternate names come from one _AKA
            		// line. The multiple-NAME branch below is then skipped, even when several NAME
            		// lines exist.
            		if (db.GetSetting("GEDCOM_DEST").ToUpper().StartsWith("PAF"))
            		{
            			//	Handle custom records from PAF 5.2 GEDCOM files that use "," and "or" as well as "_AKA"

                	    GedcomRecord nameRecord = indiv.ChildRecords.GetLineByTag("NAME");
                	    if (nameRecord != null)
                	    {
	            			GedcomRecord akaRecord = nameRecord.ChildRecords.GetLineByTag("_AKA");
	            			if (akaRecord != null)
	            			{
	                			string[] nameItems;
	                			
	                			//	Replace " or " and "," with "/".
	                			if (akaRecord.Data.Contains(","))
	                    			nameItems = akaRecord.Data.Split(',');
	                			else if (akaRecord.Data.Contains(" or "))
	                				nameItems = akaRecord.Data.Split(new string[] {" or "}, StringSplitOptions.RemoveEmptyEntries);
	                			else
	                				nameItems = new string[] { akaRecord.Data };
	                			
	                			// Each piece is "Given /Surname/". For example, "John /Smith/,
	                			// Jack" yields given name "John" with surname "Smith", then given
	                			// name "Jack" with an empty surname.
	                			for (int n = 0; n < nameItems.Length; n++)
	                			{
	                				// Splits at the first '/' only, so the second part keeps the
	                				// trailing slash that is trimmed below.
	                				string[] subItems = nameItems[n].Trim().Split(new char[] { '/' }, 2);
	                				
		                			NameRecord nr = new NameRecord();
		                			nr.IDIR = person.IDIR;
		                			nr.GivenName = subItems[0].Trim();
		                			nr.Surname = "";
		                			// A surname part of one character or less, such as a lone "/",
		                			// is dropped and the surname stays empty.
		                			if (subItems.Length > 1 && subItems[1].Length > 1)
		                			{
		                				//	The last name might be ended by the delimiter "/" and preceded by a space.
		                				string name = subItems[1].Trim();
		                				if (name.EndsWith("/"))
		                					name = name.Substring(0, name.Length - 1);
		                    			nr.Surname = name;
                					}
		                			nr.Prefix = "";
		                			nr.Title = "";
		                			// Order 0 is left for the primary name held on the person row
		                			// itself.
		                			nr.OrderX = n + 1;	// Start these from order 1 to distinguish them from order 0
		                			db.Insert(nr);
	                			}
	                    	}
                	    }
                	}

            		// Look for Family Tree Builder extensions
            		else if (indiv.ChildRecords.GetLinesByTag(GedcomTag.NAME).Count > 1)
            		{
            			//	The others appear to use multiple name records.
            			GedcomRecordList nameRecords = indiv.ChildRecords.GetLinesByTag(GedcomTag.NAME);
            			// Starts at 1 because the first NAME line is the primary name already
            			// copied into the person row, so alternate names get orders 1, 2 and so
            			// on.
            			for (int n = 1; n < nameRecords.Count; n++)
            			{
            				GedcomNameStructure ns = (GedcomNameStructure)nameRecords[n];
            				
                			NameRecord nr = new NameRecord();
                			nr.IDIR = person.IDIR;
                			nr.Surname = ns.LastName;
                			nr.GivenName = ns.GivenName;
                			nr.Prefix = ns.Prefix;
                			nr.Title = ns.Suffix;
                			nr.OrderX = n;
                			
                			// The new row's ID is needed so that the sources cited under this
                			// alternate name attach to it rather than to the person.
                			int recordID = db.Insert(nr);
                			AddDetailSources(ns.ChildRecords.GetLinesByTag(GedcomTag.SOUR), recordID, Database.IdType.AltName);
            			}
            		}
            		
            		//	Name sources
            		if (indiv.Name != null)
            			AddDetailSources(indiv.Name.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Name);
            			
                	// Stored codes are 0 for male, 1 for female and 2 for anything else.
                	// Root-couple creation later puts gender 0 in the husband slot.
                	if (indiv.Sex == Sex.Male)
                	    person.Gender = 0;
                	else if (indiv.Sex == Sex.Female)
                        person.Gender = 1;
                	else 
                        person.Gender = 2;

                	// Only the first user-defined reference number is kept.
                	if (indiv.UserDefinedIDs.Count > 0)
                    	person.UserRef = indiv.UserDefinedIDs[0].Data;
        
                	// Returns 0 when the individual has no address; identical address names share
                	// one row.
                	person.IDAR = GetAddress(indiv);

            		// Look for Family Historian extensions
               		if (db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN")
            		{
                		// Only children of the _FLGS line are examined; other tags under it are
                		// ignored.
                		GedcomRecord flags = indiv.ChildRecords.GetLineByTag("_FLGS");
                		if (flags != null)
                		{
                			// __LIVING copies its value into _LIVING and sets Living to 0;
                			// __PRIVATE sets Private to 1.
                			foreach (GedcomRecord rec in flags.ChildRecords)
                			{
                				if (rec.Tag == "__LIVING")
                				{
                    				person.Living = 0;
                					person._LIVING = rec.Data;
                				}
                				else if (rec.Tag == "__PRIVATE")
                					person.Private = 1;
                			}
                		}
            		}
                	
                	// Look for FTM AutoSave _PHOTO record - this works with other programs too
                	GedcomRecord autosave = indiv.ChildRecords.GetLineByTag("_PHOTO");
                	// The _PHOTO pointer's XRefId is passed on, so the media object it names is
                	// marked as the preferred picture even without a _PRIM tag.
                	string _photoId = null;
                	if (autosave != null)
                		_photoId = autosave.XRefId;
                	// Media linked directly to the person is attached by IDIR with the Person link
                	// type.
                	GetMedia(indiv.Multimedia, person.IDIR, Database.MediaIdType.Person, _photoId);
                	
                	// Only the first event of each of the four vital types is used;
                	// GetEventsAndAttributes skips those types entirely, so later duplicates are
                	// not stored.
                	List<GedcomEventStructure> events = indiv.Events;
					GedcomEventStructure vitalEvent;

        		    // Each SetVitalEventData call reads and overwrites the shared date fields, so
        		    // the four calls must not be interleaved with other GetDate calls.
        		    vitalEvent = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Birth);
            		if (vitalEvent != null)
                    	SetVitalEventData(vitalEvent, person);

                	vitalEvent = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Christening);
                	if (vitalEvent != null)
                    	SetVitalEventData(vitalEvent, person);

                	vitalEvent = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Death);
                	if (vitalEvent != null)
                    	SetVitalEventData(vitalEvent, person);

                	vitalEvent = events.FirstOrDefault(s => s.IndividualEventType == IndividualEventType.Burial);
                	if (vitalEvent != null)
                    	SetVitalEventData(vitalEvent, person);

                	// The four ordinance blocks below share one pattern: the DATE goes through
                	// GetDate and the TEMP text is matched against the temple key. An unknown
                	// temple leaves the temple field unset, and only BAPL also sets a kind flag.
                	GedcomRecord item = indiv.ChildRecords.GetLineByTag("BAPL");
                	if (item != null)
                	{
                		person.BaptismKind = 1;
                    	GedcomRecord date = item.ChildRecords.GetLineByTag("DATE");
                    	if (date != null)
                    	{
                    	    GetDate(date.Data);
                        	person.BaptismD = stringDate;
                        	person.BaptismSD = intDate;
                    	}
                    	// GetTempleName runs twice, once for the lookup and once for the index,
                    	// and both runs give the same key.
                    	GedcomRecord temple = item.ChildRecords.GetLineByTag("TEMP");
                    	if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        	person.IDTRBaptism = templeDictionary[GetTempleName(temple.Data)].IDTR;
                	}

                	// Same pattern as BAPL, but without a kind field.
                	item = indiv.ChildRecords.GetLineByTag("CONL");
                	if (item != null)
                	{
                    	GedcomRecord date = item.ChildRecords.GetLineByTag("DATE");
                    	if (date != null)
                    	{
                    	    GetDate(date.Data);
                        	person.ConfirmationD = stringDate;
                        	person.ConfirmationSD = intDate;
                    	}
                    	GedcomRecord temple = item.ChildRecords.GetLineByTag("TEMP");
                    	if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        	person.IDTRConfirmation = templeDictionary[GetTempleName(temple.Data)].IDTR;
                	}

                	// Same pattern, for the Initiatory fields.
                	item = indiv.ChildRecords.GetLineByTag("WAC");
                	if (item != null)
                	{
                    	GedcomRecord date = item.ChildRecords.GetLineByTag("DATE");
                    	if (date != null)
                    	{
                    	    GetDate(date.Data);
                        	person.InitiatoryD = stringDate;
                        	person.InitiatorySD = intDate;
                    	}
                    	GedcomRecord temple = item.ChildRecords.GetLineByTag("TEMP");
                    	if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        	person.IDTRInitiatory = templeDictionary[GetTempleName(temple.Data)].IDTR;
                	}
                	
                	// Same pattern, for the Endow fields.
                	item = indiv.ChildRecords.GetLineByTag("ENDL");
                	if (item != null)
                	{
                    	GedcomRecord date = item.ChildRecords.GetLineByTag("DATE");
                    	if (date != null)
                    	{
                    	    GetDate(date.Data);
                        	person.EndowD = stringDate;
                        	person.EndowSD = intDate;
                    	}
                    	GedcomRecord temple = item.ChildRecords.GetLineByTag("TEMP");
                    	if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        	person.IDTREndow = templeDictionary[GetTempleName(temple.Data)].IDTR;
                	}

                    //	Individual sources
                    AddDetailSources(indiv.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Person);

                	// AFN is copied without checking its value.
                	item = indiv.ChildRecords.GetLineByTag("AFN");
                	if (item != null)
                    	person.AncestralRef = item.Data;

                	item = indiv.ChildRecords.GetLineByTag("_FSFTID");
                	if (item != null)
                    	person.FSID = item.Data;

                	// Adds every non-vital event and attribute as tblER rows owned by this
                	// person's IDIR.
                	GetEventsAndAttributes(indiv.EventsAndAttributes, Database.IdType.Person, person.IDIR);

                	//	Intellisharetype
                	item = indiv.ChildRecords.GetLineByTag("_UID");
                	// Any individual with a _UID switches the GEDCOM_INDIVIDUALUID setting on for
                	// the whole database.
                	if (item != null)
                	{
                		person.IntelliShare = item.Data;
                		db.SetSetting("GEDCOM_INDIVIDUALUID", "1");
                	}

                	// The same note list is read three times. Notes starting "(Research)" go to
                	// ReferencesX, notes starting "(Medical)" go to Medical, and the rest go to
                	// Notes, so each note lands in exactly one field.
                	person.Notes = GetNotes(indiv.Notes, document.NoteRecords, person.IDIR, Database.IdType.GeneralNotes);
                	person.ReferencesX = GetNotes(indiv.Notes, document.NoteRecords, person.IDIR, Database.IdType.ResearchNotes);
                	person.Medical = GetNotes(indiv.Notes, document.NoteRecords, person.IDIR, Database.IdType.MedicalNotes);

                	// A missing change date, or DateTime.MinValue, leaves Updated and UpdatedTime
                	// at their defaults.
                	if (indiv.ChangeDate != null)
                	{
                	    DateTime dt = indiv.ChangeDate.ChangeDate;
	                    if (dt != DateTime.MinValue)
	                    {
	                        // year*10000 + month*100 + day gives an integer that sorts in date
	                        // order.
	                        person.Updated = dt.Year * 10000 + dt.Month * 100 + dt.Day;
	                        person.UpdatedTime = dt.ToString("HH:mm:ss");
	                    }
                	}
                	
                    // Finally! Add the person to the tblIR
                    person = db.AddPerson(person);
                    // Counted after the insert, so a person is counted only once written.
                    individuals++;
                    form1.SetLabelAction(String.Format("Converting: {0} individuals, {1} media items", individuals, okPictures + okDocuments + okAudio));
            	}
            	updateProgress(100);
            	
            	// Snapshot so the family label below shows only media added while converting
            	// families.
            	mediaItems = okPictures + okDocuments + okAudio;

            	form1.SetLabelAction("Converting families");
            	// Families run after all individuals, and after the spouses' rows and
            	// tagDictionary entries exist.
            	for ( int nf = 0; nf < document.FamilyRecords.Count; nf++)
            	{
                	GedcomFamilyRecord fr = (GedcomFamilyRecord)document.FamilyRecords[nf];
            		cancelled = updateProgress(nf*100/document.FamilyRecords.Count);
            		if (cancelled)
            			break;
            			
            		Couple marriage = new Couple();
            		
            		// The original GEDCOM ID
            		marriage._ID = fr.Id;

            		//	Converted record tag if the ID was converted to numeric.
            		marriage.IDMR = tagDictionary[marriage._ID];	//	Numeric ID
                	// Tracks one above the highest family ID for the root couple created later.
                	if (marriage.IDMR+1 > nextIDMR)
                		nextIDMR = marriage.IDMR+1;

                	// Pointers are collected so that unusual spouse layouts can still fill both
                	// slots.
                	GedcomRecordList husbList = fr.ChildRecords.GetLinesByTag(GedcomTag.HUSB);
                	GedcomRecordList spouseList = fr.ChildRecords.GetLinesByTag(GedcomTag.WIFE);
					GedcomRecord husbLine = null;
					GedcomRecord wifeLine = null;
            		// The first HUSB line fills the husband slot when present.
            		if (husbList.Count > 0) {
						husbLine = husbList[0];
					}
            	    // A second HUSB line goes into the wife slot; otherwise a single WIFE line
            	    // does. With two or more WIFE lines and no second HUSB, the first two WIFE
            	    // lines fill both slots, replacing any HUSB line.
            	    if (husbList.Count > 1) {
						wifeLine = husbList[1];
            	    } else if (spouseList.Count == 1) {
						wifeLine = spouseList[0];
					} else if (spouseList.Count > 1) {
						husbLine = spouseList[0];
						wifeLine = spouseList[1];
					}

					// A pointer to an unknown identifier leaves that side of the couple empty.
					// GetPerson relies on the individual loop having inserted this spouse.
					if (husbLine != null && tagDictionary.ContainsKey(husbLine.XRefId))
                	{
						marriage.IDIRHusb = tagDictionary[husbLine.XRefId];
                		Person person = db.GetPerson(marriage.IDIRHusb);
                		marriage.HusbGivenName = person.GivenName;
                		marriage.HusbSurname = person.Surname;
                		marriage.HusbBirthSD = person.BirthSD;
						// _PREF "Y" under the husband's pointer makes this family the wife's
						// preferred marriage.
						GedcomRecord pref = husbLine.ChildRecords.GetLineByTag("_PREF");
                    	if (pref != null && pref.Data == "Y" && wifeLine != null && tagDictionary.ContainsKey(wifeLine.XRefId))
                    	{
                    		Person wife;
                    		wife = db.GetPerson(tagDictionary[wifeLine.XRefId]);
                        	if (wife != null)
                        	{
                        		wife.IDMRPref = marriage.IDMR;
                        		db.Update(wife);
                        	}
                    	}
                	}
            	    if (wifeLine != null && tagDictionary.ContainsKey(wifeLine.XRefId))
                	{
						marriage.IDIRWife = tagDictionary[wifeLine.XRefId];
                		Person person = db.GetPerson(marriage.IDIRWife);
                		marriage.WifeGivenName = person.GivenName;
                		marriage.WifeSurname = person.Surname;
                		marriage.WifeBirthSD = person.BirthSD;
						// _PREF "Y" under the wife's pointer makes this family the husband's
						// preferred marriage, which needs a husband to be present.
						GedcomRecord pref = wifeLine.ChildRecords.GetLineByTag("_PREF");
                    	if (pref != null && pref.Data == "Y" && marriage.IDIRHusb != 0)
                    	{
                    		Person husb;
                    		husb = db.GetPerson(marriage.IDIRHusb);
                        	if (husb != null)
                        	{
                        		husb.IDMRPref = marriage.IDMR;
                        		db.Update(husb);
                        	}
                    	}
                	}
            		
            		// The family status text is turned into a tblMS key by the database layer.
            		GedcomRecord status = fr.ChildRecords.GetLineByTag("_STAT");	// Family status
            		if (status != null && !string.IsNullOrEmpty(status.Data))
                    	marriage.IDMS = db.GetMarriageStatusId(status.Data);
                    
                	// Family-level notes come first; a marriage event's notes are added in front
                	// of them below.
                	marriage.Notes = GetNotes(fr.Notes, document.NoteRecords, marriage.IDMR, Database.IdType.MarriageNote);

                	// Media on the family record itself is linked under the family ID.
                	GetMedia(fr.Multimedia, marriage.IDMR, Database.MediaIdType.Marriage, null);

            		// Look for marriage event
                	foreach (GedcomEventStructure eventStructure in fr.Events)
                	{
        	        	// Each MARR event overwrites the place, address and date, so the last one
        	        	// in the file wins. Sources and media from every MARR event are still
        	        	// attached.
        	        	if (eventStructure.FamilyEventType == FamilyEventType.Marriage)
						{
            				marriage.IDLRMar = GetLocation(eventStructure.Place);
            				marriage.IDAR = GetAddress(eventStructure);
                            GetDate(eventStructure.Date);
                            marriage.MarD = stringDate;
                            marriage.MarSD = intDate;
                            AddDetailSources(eventStructure.ChildRecords.GetLinesByTag(GedcomTag.SOUR), marriage.IDMR, Database.IdType.Marriage);
                            GetMedia(eventStructure.Multimedia, marriage.IDMR, Database.MediaIdType.Marriage, null);
							
							//	Some GEDCOMS may have an event type of "MARR" that has a NOTE record, not a normal event "Y".
							//	Add the note to the couple's notes.
                            if (eventStructure.Notes.Count > 0)
                            {
                            	// Event notes are placed before any family notes, separated by a
                            	// newline.
                            	string notes = GetNotes(eventStructure.Notes, document.NoteRecords, marriage.IDMR, Database.IdType.MarriageNote);
                            	if (!string.IsNullOrEmpty(marriage.Notes))
                            		notes = notes + '\n' + marriage.Notes;
								marriage.Notes = notes;
                            }
						}
                    	else	//	All family events other than marriage
                    	{
                			GetFamilyEvent(eventStructure, Database.IdType.MarriageEvent, marriage.IDMR);
						}
                	}
                	
                	// Unlike the individual ordinances, a sealing whose temple is missing or
                	// unknown still gets temple 1.
                	GedcomRecord sealing = fr.ChildRecords.GetLineByTag("SLGS");
                	if (sealing != null)
                	{
                    	GedcomRecord date = sealing.ChildRecords.GetLineByTag("DATE");
                    	if (date != null)
                    	{
                    	    GetDate(date.Data);
                        	marriage.SealD = stringDate;
                        	marriage.SealSD = intDate;
                    	}
                    	GedcomRecord temple = sealing.ChildRecords.GetLineByTag("TEMP");
                    	if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        	marriage.IDTRSeal = templeDictionary[GetTempleName(temple.Data)].IDTR;
                    	else
                        	marriage.IDTRSeal = 1;	// Unallocated
                	}
                    
                	if (fr.ChangeDate != null)
                	{
                	    DateTime dt = fr.ChangeDate.ChangeDate;
	                    if (dt != DateTime.MinValue)
	                    {
	                        marriage.Updated = dt.Year * 10000 + dt.Month * 100 + dt.Day;
	                        marriage.UpdatedTime = dt.ToString("HH:mm:ss");
	                    }
                	}						
                    										
                    // Add the couple to the tblMR
                    db.Insert(marriage);
                    // Counted after the insert so the label reflects stored families.
                    families++;
                    form1.SetLabelAction(String.Format("Converting: {0} families, {1} media items", families, okPictures + okDocuments + okAudio - mediaItems));
            	
                    // Indexed by the same position as fr.Children, so the two lists must line up
                    // one-to-one and in the same order.
                    GedcomRecordList childList = fr.ChildRecords.GetLinesByTag(GedcomTag.CHIL);
                    //	The "Children" property holds the children's XREFs
                    for (int ky = 0; ky < fr.Children.Count; ky++)
                	{
                		// Children whose pointer maps to no known individual are skipped, and that
                		// position in the order is not reused.
                		string key = fr.Children[ky];
                		if (tagDictionary.ContainsKey(key))
                		{
                    		// IDMRParents is overwritten by every family that lists this child, so
                    		// the last such family in the file ends up on the person.
                    		Person person = db.GetPerson(tagDictionary[key]);
                    	    person.IDMRParents = marriage.IDMR;
                    	    db.Update(person);
                    	    
                    	    // Add the corresponding Child record
                    		Child child = new Child();
                			// A Child row links the person to this family. The status and the
                			// parent relationships start at 1 and may be replaced below.
                			child.IDIR = person.IDIR;
                			child.IDMR = marriage.IDMR;
                			child.IDCS = 1;
                			child.IDCPDad = 1;	// Unspecified relationship
                			child.IDCPMom = 1;	// Unspecified relationship
                			// A zero-based position that follows the order of the CHIL lines.
                			child.OrderX = ky;
                			
                			// _PREF "Y" on the CHIL line marks this family as the child's
                			// preferred parents.
                			GedcomRecord pc = childList[ky].ChildRecords.GetLineByTag("_PREF");
                			if (pc != null && pc.Data == "Y") {
                				child.PrefChild = 1;
                			}
                			// Looks the child's GEDCOM record up again by its original identifier,
                			// to read its SLGC and FAMC lines.
                			GedcomIndividualRecord gedPerson = (GedcomIndividualRecord)document.IndividualRecords[person._ID];	// XREF
                			GedcomRecord childSealing = gedPerson.ChildRecords.GetLineByTag("SLGC");
                			if (childSealing != null)
                			{
                    			GedcomRecord date = childSealing.ChildRecords.GetLineByTag("DATE");
                    			if (date != null)
                    			{
                    		    	GetDate(date.Data);
                        			child.ParSealD = stringDate;
                        			child.ParSealSD = intDate;
                    			}
                    			GedcomRecord temple = childSealing.ChildRecords.GetLineByTag("TEMP");
                    			if (temple != null && templeDictionary.ContainsKey(GetTempleName(temple.Data)))
                        			child.IDTRParSeal = templeDictionary[GetTempleName(temple.Data)].IDTR;
                			}
                			// Only the first FAMC line is examined, whichever family it points to.
                			GedcomRecord famc = gedPerson.ChildRecords.GetLineByTag("FAMC");
                			if (famc != null)
                			{
                				foreach (GedcomRecord famcRecord in famc.ChildRecords)
                				{
                					// Both the standard PEDI tag and the _PEDI extension are
                					// accepted.
                					if (famcRecord.Tag == "PEDI" || famcRecord.Tag == "_PEDI")
                					{
                						if (!string.IsNullOrEmpty(famcRecord.Data))
                						{
                							// The phrase is matched case-sensitively: "father" or
                							// "mother" limits the result to one parent, otherwise
                							// both are set. For example, "Adopted by father" sets
                							// only IDCPDad to the Adopted key.
                							string relPhrase = famcRecord.Data;
                							bool bForDad = false, bForMom = false;
                							// Only the first matching word is used, so a phrase
                							// containing both "Foster" and "Step" counts as
                							// Foster.
                							if (relPhrase.Contains("father")) {
                								bForDad = true;
                							} else if (relPhrase.Contains("mother")) {
                								bForMom = true;
                							} else {
                								bForDad = bForMom = true;
                							}
                							// Stays 0 when no known word is found, and then both
                							// parents keep the unspecified value.
                							int cpID = 0;
                							if (relPhrase.Contains("Adopted")) {
	                							cpID = db.GetCPRelationshipId("Adopted");
                							} else if (relPhrase.Contains("Birt")) {
	                							cpID = db.GetCPRelationshipId("Biological");
                							} else if (relPhrase.Contains("Foster")) {
	                							cpID = db.GetCPRelationshipId("Foster");
                							} else if (relPhrase.Contains("Sealing")) {
	                							cpID = db.GetCPRelationshipId("Sealing");
                								bForDad = true;
                								bForMom = true;
                							} else if (relPhrase.Contains("Step")) {	// includes "Step/Adopted"
	                							cpID = db.GetCPRelationshipId("Step");
                							} else if (relPhrase.Contains("De Facto")) {
	                							cpID = db.GetCPRelationshipId("De Facto");
                							} else if (relPhrase.Contains("Illegitimate")) {
	                							cpID = db.GetCPRelationshipId("Illegitimate");
                								bForDad = true;
                								bForMom = true;
											}
                							//	else Other
                							if (cpID > 1)	//	Unspecified = 1
                							{
	                							// Only a key above 1 replaces the default, so a
	                							// lookup that returns 1 or less changes nothing.
	                							if (bForDad)
	                								child.IDCPDad = cpID;
	                							if (bForMom)
	                								child.IDCPMom = cpID;
                							}
                						}
                					}
                				}
                			}
                			db.Insert(child);
                		}
                	}
            	}
            	
				// Closes the family phase of the progress display before the post-processing
				// passes.
				updateProgress(100);

            	//	Set the default marriage id for the Default Parents
            	Couple coupleDefaultParents = db.GetDefaultMarriage();
            	// Stores nextIDMR in the default couple's IDTRSeal field and saves it.
            	coupleDefaultParents.IDTRSeal = nextIDMR;
            	db.Update(coupleDefaultParents);
            	
            	// Now loop through every individual in tblIR
            	List<Person> newPersons = db.GetPersons();
            	// A second pass runs over all stored people, after every family exists, to fill in
            	// marriage preferences and ordering.
            	foreach (Person person in newPersons)
            	{
            	    // People with no marriages are left untouched.
            	    List<Couple> unions = db.GetMarriagesByDate(person);
            	    if (unions.Count == 0)
            	        continue;
            	
            	    // Set the spouse preferences
            		if (person.IDMRPref == 0)
            		{
                   	   	// A person without a _PREF-chosen family gets the first couple returned
                   	   	// for them.
                   	   	person.IDMRPref = unions[0].IDMR;
                   	    db.Update(person);
                   	}
                   	
                    // Each couple records this person's position in their list of marriages,
                    // zero-based, on the husband or wife side.
                    for (int ip = 0; ip < unions.Count; ip++)
                    {
                   	 	Couple c = unions[ip];
                   	 	if (c.IDIRHusb == person.IDIR)
                   	 	{
                   	 		c.HusbPrefMar = 1;
                   	 		c.HusbOrder = ip;
                   	 	}
                   	 	else if (c.IDIRWife == person.IDIR)
                   	 	{
                   	 		c.WifePrefMar = 1;
                   	 		c.WifeOrder = ip;
                   	 	}
                   	 	db.Update(c);
                    }
                }
                        
                // Snapshot so the source label shows only media added while converting sources.
                mediaItems = okPictures + okDocuments + okAudio;
                                
                // Add source records
                AddMasterSources(document.SourceRecords, document.RepositoryRecords, updateProgress);

                // Now look for "root" individual.
                GedcomRecord rootRecord = header.ChildRecords.GetLineByTag("_ROOT");
                // The _ROOT pointer is resolved by its first run of digits, not through
                // tagDictionary. Without it, the first converted person is used.
                int rootID;
                if (rootRecord != null && !string.IsNullOrEmpty(rootRecord.XRefId))
                   	rootID = GetId(rootRecord.XRefId);
                else
                	rootID = initialIDIR;
                // If no such person exists, no IDMRHead setting is written.
                Person defaultPerson = db.GetPerson(rootID);
                if (defaultPerson != null && defaultPerson.IDIR != 0)
                {
                    int idmr = defaultPerson.IDMRPref;
                    // A root person who is in no family gets a new couple row holding only that
                    // person, so that IDMRHead can point at a family.
                    if (idmr == 0)
                    {
                		//	Create couple for root individual and update tblIR
                		Couple couple = new Couple();
                		// Takes the next free family ID and advances the counter so it is not
                		// reused.
                		idmr = nextIDMR;
                		couple.IDMR = nextIDMR++;
                        
                		// Gender 0 goes in the husband slot; every other gender, including
                		// unknown, goes in the wife slot.
                		if (defaultPerson.Gender == 0)
                		{
                    		couple.IDIRHusb = defaultPerson.IDIR;
                    		couple.HusbGivenName = defaultPerson.GivenName;
                    		couple.HusbSurname = defaultPerson.Surname;
                    		couple.HusbBirthSD = defaultPerson.BirthSD;
                		}
                		else
                		{
                    		couple.IDIRWife = defaultPerson.IDIR;
                    		couple.WifeGivenName = defaultPerson.GivenName;
                    		couple.WifeSurname = defaultPerson.Surname;
                    		couple.WifeBirthSD = defaultPerson.BirthSD;
                		}
                		
                		db.Insert(couple);
                	}
                	// Records the root family, whether it already existed or was just created.
                	db.SetSetting("IDMRHead", idmr.ToString());
            	}
                    
            	// Triggers are created only after all data is loaded, so the conversion's own
            	// inserts are not written to UpdateLog.
            	SetTrigger("tblAR", "IDAR");
            	SetTrigger("tblBR", "IDBR");
            	SetTrigger("tblCR", "IDCR");
            	SetTrigger("tblCP", "IDCP");
            	SetTrigger("tblER", "IDER");
            	SetTrigger("tblHB", "IDHB");
            	SetTrigger("tblHL", "IDHL");
            	SetTrigger("tblHR", "Item");
            	SetTrigger("tblIR", "IDIR");
            	SetTrigger("tblLR", "IDLR");
            	SetTrigger("tblMR", "IDMR");
            	SetTrigger("tblNR", "IDNR");
            	SetTrigger("tblNX", "IDNX");
            	SetTrigger("tblSR", "IDSR");
            	SetTrigger("tblSX", "IDSX");
            	SetTrigger("tblTD", "IDTD");
            	
                // Only reached when every step above succeeded; the whole conversion becomes
                // visible at once.
                db.Execute("COMMIT TRANSACTION");
            }
            catch (SQLiteException x)
            {
                // Only SQLite errors are wrapped here. Other exceptions propagate unchanged, also
                // without a commit.
                throw new Exception(string.Format("SQLite error: {0}: {1}", x.Result, x.ToString()));
            }
            finally
            {
            	// Runs on success and on failure alike; the connection is closed before the
            	// summary is built.
            	if (db != null)
            		db.Dispose();
            }

            // Counts are listed only for the media types the user chose to copy.
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("{0} errors, {1} individuals, {2} families", errors, individuals, families));
            // Picture, document, audio and video counts are each gated by their own copy setting.
            if (form1.settings.CopyPictures)
            	sb.Append(String.Format(", {0} pictures", okPictures));
            if (form1.settings.CopyDocuments)
            	sb.Append(String.Format(", {0} documents", okDocuments));
            if (form1.settings.CopyAudio)
            	sb.Append(String.Format(", {0} sound files", okAudio));
            if (form1.settings.CopyVideo)
            	sb.Append(String.Format(", {0} video files", okVideo));
            return sb.ToString();
        }
		
		/// <summary>
		/// Attempt to set a trigger unless it already exists
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="keyName"></param>
		private static void SetTrigger(string tableName, string keyName)
		{
		    try
		    {
		        // Each of the three triggers logs the table name, an operation code (0 insert, 1
		        // update, 2 delete), the row's key and the current time. A failure, such as an
		        // existing trigger name, skips the remaining triggers for that table silently.
		        db.Execute(String.Format("CREATE TRIGGER insert_{0} AFTER INSERT ON {0}\n" +
				    "BEGIN\n" +
				    "INSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 0, new.{1}, datetime('now'));\n" +
				    "END;", tableName, keyName));
		        // Update logs the new key value.
		        db.Execute(String.Format("CREATE TRIGGER update_{0} AFTER UPDATE ON {0}\n" +
			        "BEGIN\n" +
			        "INSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 1, new.{1}, datetime('now'));\n" +
			        "END;", tableName, keyName));
		        db.Execute(String.Format("CREATE TRIGGER delete_{0} AFTER DELETE ON {0}\n" +
			        "BEGIN\n" +
			        "INSERT INTO UpdateLog(TableName, Operation, KeyValue, DateTime) VALUES('{0}', 2, old.{1}, datetime('now'));\n" +
			        "END;", tableName, keyName));
		    }
		    catch (Exception)
		    {
		    }
		}
		
		/// <summary>
		/// Set vital event (person birth, death, etc) data in a person
		/// </summary>
		/// <param name="vitalEvent"></param>
		/// <param name="person"></param>
		private static void SetVitalEventData(GedcomEventStructure vitalEvent, Person person)
		{
            // Location, address and date are worked out once for whichever vital type this is.
            // GetDate fills stringDate and intDate, which the switch reads immediately.
            string date = vitalEvent.Date;
        	int idlr = GetLocation(vitalEvent.Place);
        	int idar = GetAddress(vitalEvent);
        	GetDate(date);
            // Each case writes its own column set and passes its own media and source link type.
            // Other event types do nothing here.
            switch (vitalEvent.IndividualEventType)
            {
        	    case IndividualEventType.Birth:
            		person.BirthD = stringDate;
            		person.BirthSD = intDate;
            		person.IDLRBirth = idlr;
            		person.IDARBirth = idar;
            		// Media for the event is linked to the person, using the link type that names
            		// the event.
            		GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Birth, null);
            		if (vitalEvent.Notes.Count > 0)
            			person.BirthNote = vitalEvent.Notes[0].Text;
					AddDetailSources(vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Birth);
					// The first-note value set just above is replaced by the combined text from
					// GetNotes, which also attaches any sources cited under the notes.
					person.BirthNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Birth);
                    break;
        	    case IndividualEventType.Christening:
            		person.ChrisD = stringDate;
            		person.ChrisSD = intDate;
            		person.IDLRChris = idlr;
            		person.IDARChris = idar;
            		GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Baptism, null);
            		if (vitalEvent.Notes.Count > 0)
            			person.ChrisNote = vitalEvent.Notes[0].Text;
					AddDetailSources(vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Baptism);
					person.ChrisNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Baptism);
            	    break;
        	    case IndividualEventType.Death:
            		person.DeathD = stringDate;
            		person.DeathSD = intDate;
            		person.IDLRDeath = idlr;
            		person.IDARDeath = idar;
            		person.DeathCause = vitalEvent.Cause;
            		// Any death event sets Living to 1, whether or not it has a date.
            		person.Living = 1;
            		GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Death, null);
            		if (vitalEvent.Notes.Count > 0)
            			person.DeathNote = vitalEvent.Notes[0].Text;
					//	Some applications (e.g., FTM Pedigree) use the "CAUS" record and sources for the death event.
					GedcomRecord cause = vitalEvent.ChildRecords.GetLineByTag("CAUS");
					// A CAUS line replaces the Cause property's value, and sources cited under it
					// are stored with the DeathCause link type.
					if (cause != null)
					{
						person.DeathCause = cause.Data;
            			AddDetailSources(cause.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.DeathCause);
					}
					AddDetailSources(vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Death);
					person.DeathNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Death);
            	    break;
        	    case IndividualEventType.Burial:
            		person.BuriedD = stringDate;
            		person.BuriedSD = intDate;
            		person.IDLRBuried = idlr;
            		person.IDARBuried = idar;
            		GetMedia(vitalEvent.Multimedia, person.IDIR, Database.MediaIdType.Burial, null);
            		if (vitalEvent.Notes.Count > 0)
            			person.BuriedNote = vitalEvent.Notes[0].Text;
					AddDetailSources(vitalEvent.ChildRecords.GetLinesByTag(GedcomTag.SOUR), person.IDIR, Database.IdType.Burial);
					person.BuriedNote = GetNotes(vitalEvent.Notes, document.NoteRecords, person.IDIR, Database.IdType.Burial);
            	    break;
            }
		}
		
		/// <summary>
		/// Set all events and attributes in a person
		/// </summary>
		/// <param name="events"></param>
		/// <param name="idType"></param>
		/// <param name="id"></param>
		private static void GetEventsAndAttributes(List<GedcomEventStructure> events, Database.IdType idType, int id)
		{
            // The four vital types are skipped because SetVitalEventData stores them on the person
            // row.
            foreach (GedcomEventStructure eventStructure in events)
            {
            	if (eventStructure.IndividualEventType == IndividualEventType.Birth)
                	continue;
            	if (eventStructure.IndividualEventType == IndividualEventType.Christening)
                	continue;
            	if (eventStructure.IndividualEventType == IndividualEventType.Death)
                	continue;
            	if (eventStructure.IndividualEventType == IndividualEventType.Burial)
                	continue;

            	// The title is chosen in steps: the attribute type name, or the event type name
            	// when the attribute is unknown, or the free-text TYPE detail when either is
            	// "other" or "unknown". For example, an EVEN with TYPE "Graduation" gets the title
            	// "Graduation".
            	string title = eventStructure.IndividualAttributeType.ToString();
            	if (title.ToLower() == "unknown")
                	title = eventStructure.IndividualEventType.ToString();
            	if (title.ToLower() == "other" || title.ToLower() == "unknown")
                	title = eventStructure.TypeDetail;

            	// Add a new eventType to tblET if this event type is new
            	if (!eventTypeDictionary.ContainsKey(title.ToLower()))
            	{
                	// An unseen title gets a new tblET row with date, description and place shown.
                	// It is cached by lower-cased title, so later events share it whatever their
                	// case.
                	EvtType eventType = new EvtType();
                	eventType.EventType = title;
                	eventType.ShowDate = 1;
                	eventType.ShowDescription = 1;
                	eventType.ShowPlace = 1;
                	eventType.IDET = db.Insert(eventType);
                	eventTypeDictionary[title.ToLower()] = eventType;
            	}

                // Add an Event
            	Event evt = new Event();
            	// Owner ID and link type say whose event this is; here the owner is a person's
            	// IDIR.
            	evt.IDET = eventTypeDictionary[title.ToLower()].IDET;
            	evt.IDIR = id;
            	evt.IDType = (int)idType;
            	GetDate(eventStructure.Date);
            	evt.EventD = stringDate;
                evt.EventSD = intDate;
            	evt.IDLREvent = GetLocation(eventStructure.Place);
            	evt.IDAR = GetAddress(eventStructure);
            	// The event line's own value becomes the description, and the first note's text,
            	// or an empty string, goes into Desc.
            	evt.Description = eventStructure.Data ?? "";
            	if (eventStructure.Notes.Count > 0)
            	   evt.Desc = eventStructure.Notes[0].Text;
            	else
            	   evt.Desc = "";
            	// The event row is inserted before its media and sources, because both are linked
            	// by the new row's ID.
            	int idevt = db.Insert(evt);
            	GetMedia(eventStructure.Multimedia, idevt, Database.MediaIdType.Event, null);
				AddDetailSources(eventStructure.ChildRecords.GetLinesByTag(GedcomTag.SOUR), idevt, Database.IdType.IndividualEvent);
			}
		}
		
		private static void GetFamilyEvent(GedcomEventStructure eventStructure, Database.IdType idType, int id)
		{
            // Same title rules as individual events, but starting from the family event type.
            string title = eventStructure.FamilyEventType.ToString();
            if (title.ToLower() == "other" || title.ToLower() == "unknown")
                title = eventStructure.TypeDetail;

            // Add a new eventType to tblET if this event type is new
            if (!eventTypeDictionary.ContainsKey(title.ToLower()))
            {
                EvtType eventType = new EvtType();
                eventType.EventType = title;
                eventType.ShowDate = 1;
                eventType.ShowDescription = 1;
                eventType.ShowPlace = 1;
                eventType.IDET = db.Insert(eventType);
                eventTypeDictionary[title.ToLower()] = eventType;
            }

            // Add an Event
            Event evt = new Event();
            evt.IDET = eventTypeDictionary[title.ToLower()].IDET;
            evt.IDIR = id;
            // Family events are always stored with the MarriageEvent link type and the family's
            // IDMR as owner.
            evt.IDType = (int)Database.IdType.MarriageEvent;
			GetDate(eventStructure.Date);
            evt.EventD = stringDate;
            evt.EventSD = intDate;
            evt.IDLREvent = GetLocation(eventStructure.Place);
            evt.IDAR = GetAddress(eventStructure);
            evt.Description = eventStructure.Data ?? "";
            if (eventStructure.Notes.Count > 0)
               evt.Desc = eventStructure.Notes[0].Text;
            else
               evt.Desc = "";
            int idevt = db.Insert(evt);
            GetMedia(eventStructure.Multimedia, idevt, Database.MediaIdType.Event, null);
			AddDetailSources(eventStructure.ChildRecords.GetLinesByTag(GedcomTag.SOUR), idevt, Database.IdType.MarriageEvent);
		}

		/// <summary>
		/// Set location and return index to tblLR (creating a new location if needed)
		/// </summary>
		/// <param name="placeStructure"></param>
		/// <returns></returns>
		private static int GetLocation(GedcomPlaceStructure placeStructure)
		{
			// Returns 0 when there is no place structure, which leaves the event without a
			// location.
			int idlr = 0;
			if (placeStructure != null)
			{
            	string location = placeStructure.Place;
            	// Places are matched by exact text, so spelling or case differences create
            	// separate location rows.
            	LocationInfo loc = db.Query<LocationInfo>("SELECT * FROM tblLR WHERE Location = ? LIMIT 1", location).FirstOrDefault();
            	if (loc == null)
            	{
                	// A new place gets "0" for both coordinates.
                	loc = new LocationInfo();
                	loc.Location = location;
                	loc.Latitude = "0";
            	    loc.Longitude = "0";
                	idlr = db.Insert(loc);
            	}
            	else
                	idlr = loc.IDLR;
            }
            return idlr;
		}

		private static int GetAddress(GedcomRecord parentRecord)
		{
			GedcomAddressStructure addressStructure = null;
		    // Only individuals, events and repositories carry an address here; any other record
		    // returns 0.
		    if (parentRecord is GedcomIndividualRecord)
		        addressStructure = ((GedcomIndividualRecord)parentRecord).Address;
		    else if (parentRecord is GedcomEventStructure)
		        addressStructure = ((GedcomEventStructure)parentRecord).Address;
		    else if (parentRecord is GedcomRepositoryRecord)
		        addressStructure = ((GedcomRepositoryRecord)parentRecord).Address;
		    int ida = 0;
		    if (addressStructure != null)
		    {
		    	string ln;
		        // A _NAME child, when present, names the address. Otherwise the full address text
		        // is used, and that name is the key for de-duplication.
		        GedcomRecord _name = addressStructure.ChildRecords.GetLineByTag("_NAME");
		        if (_name != null)
		        	ln = _name.Data;
		        else
			        ln = addressStructure.Address;

                // An existing row with the same name is reused, even when its details differ.
                Address ad = db.Query<Address>("SELECT * FROM tblAR WHERE AddrName = ? LIMIT 1", ln).FirstOrDefault();
                if (ad == null)
                {
		        	ad = new Address();
                	// The key comes from the static counter, which AddRepositories has already
                	// moved past the repository rows.
                	ad.IDAR = nextIDAR++;
                	ad.Kind = 1;	// Person
                	ad.AddrName = ln;
                	SetAddress(ad, addressStructure, parentRecord);
                	ida = db.Insert(ad);
                }
		        else
            	    ida = ad.IDAR;
            }
            return ida;
        }
        
        private static void SetAddress(Address address, GedcomAddressStructure addressStructure, GedcomRecord parentRecord)
        {
        	// Copies the structured address parts one-for-one.
        	address.Address1 = addressStructure.AddressLine1;
        	address.Address2 = addressStructure.AddressLine2;
        	address.City = addressStructure.City;
        	address.State = addressStructure.State;		//	Often "Province"
        	address.Country = addressStructure.Country;
        	address.ZipCode = addressStructure.PostCode;
			GedcomRecord map =  addressStructure.ChildRecords.GetLineByTag("MAP");
			if (map != null)
			{
				GedcomRecord lati = map.ChildRecords.GetLineByTag("LATI");
				// The first character of the coordinate is the hemisphere letter and the rest is
				// the number. For example, "N51.5" gives +51.5 and "W0.1" gives -0.1; any letter
				// other than N or E makes the value negative.
				string ns = lati.Data.Substring(0, 1).ToUpper();
				double d = 0.0;
				double.TryParse(lati.Data.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
				// An unparsable number leaves d at 0, because TryParse sets its out value to zero
				// on failure.
				address.Latitude = (Util.ConvertLatLong(d, false)*(ns == "N" ? 1 : -1)).ToString();
				GedcomRecord lon = map.ChildRecords.GetLineByTag("LONG");
				string ew = lon.Data.Substring(0, 1).ToUpper();
				double.TryParse(lon.Data.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
				address.Longitude = (Util.ConvertLatLong(d, false)*(ew == "E" ? 1 : -1)).ToString();
			}
			else
			{
				address.Latitude = "";
				address.Longitude = "";
			}
        	if (addressStructure.Notes.Count > 0)
            	address.AddrNotes = addressStructure.Notes[0].Text;

        	// Phones, e-mail and web page are read from the record that owns the address, not from
        	// the address itself, and only the first two phones are kept.
        	GedcomRecordList phones = parentRecord.ChildRecords.GetLinesByTag(GedcomTag.PHON);
        	if (phones != null)
        	{
            	for (int i = 0; i < phones.Count; i++)
            	{
                	GedcomRecord phone = phones[i];
                	if (i== 0)
                    	address.Phone1 = phone.Data;
                	else if (i == 1)
                    	address.Phone2 = phone.Data;
                	else
                    	break;
            	}
        	}
			GedcomRecord email = parentRecord.ChildRecords.GetLineByTag("EMAIL");
			if (email != null)
				address.Email = email.Data.Replace("@@", "@");	// Escape @@ to @ - see https://www.compuphase.com/software_unicode_01.htm
			// _EMAIL is read after EMAIL, so it replaces it when both exist.
			email = parentRecord.ChildRecords.GetLineByTag("_EMAIL");
			if (email != null)
				address.Email = email.Data.Replace("@@", "@");
			GedcomRecord www = parentRecord.ChildRecords.GetLineByTag("WWW");
			if (www != null)
				address.HomePage = www.Data;
			www = parentRecord.ChildRecords.GetLineByTag("_URL");
			if (www != null)
				address.HomePage = www.Data;
        }

        private static void GetDate(string date)
        {
            // No date gives an empty string and -99999999, so undated items sort first.
            if (string.IsNullOrEmpty(date))
            {
                stringDate = "";
                intDate = -99999999;
                return;
            }
            
            // ValidateDate fills date1Parsed, date2Parsed and displayPrefix as side effects, which
            // the rest of this method reads.
            string validatedDate = ValidateDate(date);

            //	"Unknown" is "?"
            if (validatedDate == null)
            {
                // A null result with no first date keeps only the raw text behind ':'. If the
                // first date parsed but a later check failed, the raw text follows a
                // normal-looking code, so "MAR 2020 to xyz" gives ":000003202000000000\MAR 2020 to
                // xyz" and intDate 20200300.
                if (date1Parsed == null)
                {
                    // Old Date is invalid and cannot be made legible
                    stringDate = ":"+date;
                    intDate = -99999999;
                    return;
                }
                
                // Old style date - we can handle it - add BC info
                stringDate = string.Format(":00{0}00000000\\{1}", date1Parsed, date);
                intDate = GetDateSD(date1Parsed);
                return;
            }

			// The three fixed words get one-character codes and no sort value.
			if (validatedDate.ToLower().Equals("unknown"))
			{
            	stringDate = "?";
            	intDate = -99999999;
            	return;
            }

			if (validatedDate.ToLower().Equals("see notes"))
			{
            	stringDate = "o";
            	intDate = -99999999;
            	return;
            }

			if (validatedDate.ToLower().Equals("pre-1970"))
			{
            	stringDate = "p";
            	intDate = -99999999;
            	return;
            }

            // The encoding is one marker character, then "0", the first date as DDMMYYYY, and the
            // second date or eight zeros. For example, "bet 1850 and 1860" gives
            // "500000185000001860" with intDate 18500000.
            StringBuilder sb = new StringBuilder();
            if (datePrefixCodes.ContainsKey(displayPrefix))
            	sb.Append(datePrefixCodes[displayPrefix]);
            else if (validatedDate.StartsWith("<"))
            	sb.Append("<");
            else if (validatedDate.EndsWith(" ?"))
            	sb.Append("?");
            else if (validatedDate.ToLower().Contains(" or "))
            	sb.Append("|");
            else if (validatedDate.ToLower().Contains(" to "))
				sb.Append("M");
            else if (validatedDate.ToLower().Contains(" q "))
            	sb.Append("b");
            else
            	sb.Append("0");
            // This zero always sits between the marker and the first date, so the dates start at a
            // fixed offset.
            sb.Append("0");
			sb.Append(date1Parsed);
			if (date2Parsed == null)
            	sb.Append("00000000");
			else
				sb.Append(date2Parsed);
            
            stringDate = sb.ToString();
            // Sorting uses only the first date of a range.
            intDate = GetDateSD(date1Parsed);
        }

        // Format YYYYMMDD integer from ddmmyyyy date string
        private static int GetDateSD(string ddmmyyyy)
        {
            // Zero day or month parts stay zero. For example, "00032020" gives 20200300, which
            // sorts before any dated day in March.
            int d = int.Parse(ddmmyyyy.Substring(0, 2));
            int m = int.Parse(ddmmyyyy.Substring(2, 2));
            int y = int.Parse(ddmmyyyy.Substring(4, 4));
            return (y * 10000 + m * 100 + d);
        }

		private static string ValidateDate(string date)
		{
			// Resets the shared results first, so that a failed parse never leaves values from an
			// earlier date behind.
			date1Parsed = null;
			date2Parsed = null;
			displayPrefix = "";
			
			// These fixed words are compared whole and ignore case.
			if (date.ToLower().Equals("unknown"))
				return "Unknown";
			
			if (date.ToLower().Equals("see notes"))
				return "See Notes";
			
			if (date.ToLower().Equals("pre-1970"))
				return "Pre-1970";
			
			if (date.Length == 0)
				return date;

			// Splits at the first space only. The leading word counts as a prefix only if
			// datePrefixes knows it; otherwise the whole text is parsed.
			string[] items = date.Split(new char[] {' '} , 2);
			string prefix = "";
			
			//	Start with given string
			string displayDate = date;
			string subjectDate = date;
			string secondDate = "";
			
			// The display text keeps everything after the prefix word as written, including
			// markers such as " ?" that GetDate checks later.
			if (items.Length > 1)
			{
				prefix = items[0].ToLower();
				if (datePrefixes.ContainsKey(prefix))
				{
					displayPrefix = datePrefixes[prefix];
					displayDate = items[1];
					subjectDate = items[1];
				}
			}

	    	// " and " separates two dates only after a Between prefix; " to " separates them with
	    	// any prefix. For example, "from 1850 to 1860" gives From with 1850 and 1860.
	    	if (displayPrefix.Equals("Between") && subjectDate.ToLower().Contains(" and "))
			{
	        	int andIndex = subjectDate.ToLower().IndexOf(" and ");
		   		secondDate = subjectDate.Substring(andIndex + 5);
		    	subjectDate = subjectDate.Substring(0, andIndex);
	    	}
	    	else if (subjectDate.ToLower().Contains(" to "))
			{
	        	int toIndex = subjectDate.ToLower().IndexOf(" to ");
		   		secondDate = subjectDate.Substring(toIndex + 4);
		    	subjectDate = subjectDate.Substring(0, toIndex);
	    	}
	    	else if (displayPrefix.Length == 0 && subjectDate.ToLower().Contains(" or "))
			{
	        	int orIndex = subjectDate.ToLower().IndexOf(" or ");
		   		secondDate = subjectDate.Substring(orIndex + 4);
		    	subjectDate = subjectDate.Substring(0, orIndex);
	    	}
	    	
	    	// A trailing " ?" is removed only for parsing; GetDate still sees it in the display
	    	// text.
	    	if (subjectDate.EndsWith(" ?"))
	    		subjectDate = subjectDate.Substring(0, subjectDate.Length-2);
      	
	    	// A date wrapped in angle brackets is parsed without them.
	    	if (subjectDate.StartsWith("<") && subjectDate.EndsWith(">"))
	    		subjectDate = subjectDate.Substring(1, subjectDate.Length-2);
	    		
	    	bool quarter = false;
	    	// " q " marks a quarter date. For example, "MAR q 2020" becomes "MAR 2020", and the
	    	// month must then be 03, 06, 09 or 12.
	    	if (subjectDate.ToLower().Contains(" q "))
	    	{
	    		quarter = true;
	    		int qIndex = subjectDate.ToLower().IndexOf(" q ");
	    		subjectDate = subjectDate.Substring(0, qIndex)+subjectDate.Substring(qIndex+2);
	    	}
	    	
			// If parsing fails, a hyphen is tried as a range separator, so "1850-1860" splits into
			// 1850 and 1860.
			date1Parsed = ParseDate(subjectDate);
			if (date1Parsed == null)
			{
				//	See if we can tease apart an A-B date
				if (subjectDate.Contains("-"))
				{
					int dashIndex = subjectDate.IndexOf("-");
					secondDate = subjectDate.Substring(dashIndex + 1);
					subjectDate = subjectDate.Substring(0, dashIndex);
					date1Parsed = ParseDate(subjectDate);
				}
				if (date1Parsed == null)
					return null;
			}
			
			//	If the "q" flag is true, check the month for validity.
			if (quarter && (date1Parsed.Substring(2,2) != "03" && date1Parsed.Substring(2,2) != "06" && date1Parsed.Substring(2,2) != "09" && date1Parsed.Substring(2,2) != "12"))
				return null;
			
			//	Now process the second date, if necessary
			if (secondDate.Length > 0)
			{
				// When the second date cannot be parsed, the whole value fails, but date1Parsed
				// keeps its value for GetDate's fallback.
				date2Parsed = ParseDate(secondDate);
				if (date2Parsed == null)
					return null;
				
				//	"Promote" the second date for incomplete ranges
				if (date1Parsed.Substring(4,4).Equals("0000"))
				{
					// Missing parts of the first date are borrowed from the second. For example,
					// "bet 13 MAR and 20 APR 2020" turns "13030000" into "13032020".
					date1Parsed = date1Parsed.Substring(0, 4)+date2Parsed.Substring(4, 4);
				}
				// A missing month is borrowed too, so "bet 13 and 20 MAR 2020" turns "13000000"
				// into "13032020".
				if (date1Parsed.Substring(2,2).Equals("00"))
				{
					date1Parsed = date1Parsed.Substring(0, 2)+date2Parsed.Substring(2, 2)+date1Parsed.Substring(4, 4);
				}
			}
			
			//	Rebuild the displayable date, eliminating any C, cir., etc.
			StringBuilder sb = new StringBuilder();
			// The result is the display prefix plus the text after the prefix word, so an input
			// like "c 1850" comes back as "Cir 1850".
			if (displayPrefix.Length > 0)
				sb.Append(displayPrefix+" ");
			sb.Append(displayDate);
			
			return sb.ToString();
		}
		
		//	This method is given example dates of the form: "13 MAR 2020", "MAR 2020", "2020" and "31 MAR"
        private static string ParseDate(string date)
        {
			int day = 0;
			int month = 0;
			int year = -1;
			
			// A four-character text is taken as a year only if it is a number from 0 to 2100.
			if (date.Length == 4)
			{
				int yr;
				if (int.TryParse(date, out yr) && yr >= 0 && yr <= 2100)
					year = yr;
			}
			else if (date.Length <= 2)
			{
				//	Day only
				day = 0;
				// One or two characters are read as a day-only date, valid from 1 to 31. For
				// example, "5" gives "05000000".
				int.TryParse(date, out day);
				if (day > 0 && day <= 31)
					year = 0;
			}
			
			// Everything else goes through exact formats. Month abbreviations are matched using
			// the current culture, because the format provider is null.
			if (year < 0)
			{
				//	We have some other type of date.
				
	   			DateTime dt;
				// The full form is tried first: "13 MAR 2020" gives "13032020".
				string format = "d MMM yyyy";
				if (DateTime.TryParseExact(date, format, null, DateTimeStyles.AllowWhiteSpaces, out dt))
				{
					day = dt.Day;
					month = dt.Month;
					year = dt.Year;
				}
				
				// The second try is "MMM yyyy", so "MAR 2020" gives "00032020".
				string alternateFormat = "";
				if (year < 0)
				{
					//	Try format without day, or day following month
					alternateFormat = format.Replace("d ", "");
					alternateFormat = alternateFormat.Replace("dd, ", "");
					alternateFormat = alternateFormat.Replace("dd/", "");
					alternateFormat = alternateFormat.Replace("/dd", "");
					if (DateTime.TryParseExact(date, alternateFormat, null, DateTimeStyles.AllowWhiteSpaces, out dt))
					{
						day = 0;
						month = dt.Month;
						year = dt.Year;
					}
				}
				// The third try is "d MMM" with no year, so "31 MAR" gives "31030000".
				if (year < 0)
				{
					//	Try format without year or preceding slash
					alternateFormat = format.Replace(", yyyy", "");
					alternateFormat = alternateFormat.Replace(" yyyy", "");
					alternateFormat = alternateFormat.Replace("/yyyy", "");
					alternateFormat = alternateFormat.Replace("yyyy/", "");
					if (DateTime.TryParseExact(date, alternateFormat, null, DateTimeStyles.AllowWhiteSpaces, out dt))
					{
						day = dt.Day;
						month = dt.Month;
						year = 0;
					}
				}
				// The replacements leave the format from the third try unchanged, so this attempt
				// repeats it.
				if (year < 0)
				{
					//	Try format with month and year only
					alternateFormat = alternateFormat.Replace("dd ", "");
					alternateFormat = alternateFormat.Replace("dd, ", "");
					alternateFormat = alternateFormat.Replace("dd/", "");
					alternateFormat = alternateFormat.Replace("/dd", "");
					if (DateTime.TryParseExact(date, alternateFormat, null, DateTimeStyles.AllowWhiteSpaces, out dt))
					{
						day = 0;
						month = dt.Month;
						year = 0;
					}
				}

				//	Unrecognized date.
				if (year < 0)
				{
					return null;
				}
			}

        	// Pads each part to DDMMYYYY, writing zeros for unknown parts.
        	return String.Format("{0:d2}{1:d2}{2:d4}", day, month, year);
        }
        
        private static int GetId(string idString)
        {
        	// A null or empty identifier gives -1.
        	if (string.IsNullOrEmpty(idString))
        		return -1;
            // Only the first run of digits counts: "I123" gives 123, "F12X3" gives 12, and text
            // without digits gives -1.
            Regex regexObj = new Regex(@"\d+");	// Find each digit sequence
            Match matchResults = regexObj.Match(idString);
            if (matchResults.Captures.Count > 0)
            {
            	return int.Parse(matchResults.Captures[0].Value);
            }
            return -1;
        }
        
        private static string GetTempleName(string text)
        {
        	// An empty temple text gives an empty key, which matches only a temple stored under an
        	// empty code.
        	if (string.IsNullOrEmpty(text)) return "";
        	string[] items = text.Split('-');	// Text might have a TR name key
            return items[0].Trim().ToUpper();
        }

        private static void GetMedia(List<GedcomMultimediaStructure> mediaList, int id, Database.MediaIdType idType, string _photoId)
        {
            // Each item is handled in its own try block, so one bad file is logged and counted
            // without stopping the others.
            for (int i = 0; i < mediaList.Count; i++)
            {
                // Any exception while classifying or linking this item ends up in the catch at the
                // bottom.
                try
                {
                    GedcomMultimediaStructure gmmr = mediaList[i];
					//	A media structure with an XREF points to a master multimedia record.
					string asid = "";
					Rectangle area = new Rectangle();
					string excl = "";
					string capt = "";
					bool cropped = false;
					// A pointer's own _ASID is read before the structure is swapped for the master
					// multimedia record it points to.
					if (!string.IsNullOrEmpty(gmmr.XRefId))
					{
    					//	Pointer to an object elsewhere
    					GedcomRecord rec = gmmr.ChildRecords.GetLineByTag("_ASID");
    					if (rec != null)
                			asid = rec.Data;
                		
                		// From here on, gmmr is the master record, so the file, format and tags
                		// below come from it.
                		gmmr = new GedcomMultimediaStructure(document.MultimediaRecords[gmmr.XRefId]);
						if (!string.IsNullOrEmpty(asid))
						{
							// Looks through the master record's OBJE children for one carrying the
							// same _ASID, to get its crop area, exclusion flag and caption.
							foreach (GedcomRecord child in gmmr.ChildRecords.GetLinesByTag(GedcomTag.OBJE))
							{
								rec = child.ChildRecords.GetLineByTag("_ASID");
								if (rec != null && rec.Data == asid)
								{
									//	We have the right master object.
									GedcomRecord _area = child.ChildRecords.GetLineByTag("_AREA");
									if (_area != null)
									{
										// The crop area is "{top,left,bottom,right}" with
										// inclusive edges. For example, "{10,20,109,219}" becomes
										// a rectangle at x 20, y 10, 200 wide and 100 high.
										string cropInfo = _area.Data;
										if (cropInfo.StartsWith("{"))
											cropInfo = cropInfo.Substring(1);
										if (cropInfo.EndsWith("}"))
											cropInfo = cropInfo.Substring(0, cropInfo.Length - 1);
										string[] cropData = cropInfo.Split(',');
										// A malformed area skips this OBJE child, including its
										// _EXCL and _CAPT, and the search goes on to the next one.
										if (cropData.Length != 4)
											continue;	//	Ignore this crop area
											
										try
										{
											int top = int.Parse(cropData[0].Trim());
											int left = int.Parse(cropData[1].Trim());
											int bottom = int.Parse(cropData[2].Trim());
											int right = int.Parse(cropData[3].Trim());
											
											// Adding 1 turns the inclusive bottom and right edges
											// into a width and height.
											area = new Rectangle(left, top, right - left + 1, bottom - top + 1);
											cropped = true;
										}
										catch (Exception)
										{
											continue;	//	Ignore this crop area
										}
									}
									GedcomRecord _excl = child.ChildRecords.GetLineByTag("_EXCL");
									if (_excl != null && !string.IsNullOrEmpty(_excl.Data))
										excl = _excl.Data;
									GedcomRecord _capt = child.ChildRecords.GetLineByTag("_CAPT");
									if (_capt != null && !string.IsNullOrEmpty(_capt.Data))
										capt = _capt.Data;
									break;
									
								}
							}
						}
					}
                    // The file comes from FILE, or from _FILE when FILE is empty. An item with
                    // neither is skipped without counting an error.
                    string path = gmmr.FileReference;
                    if (string.IsNullOrEmpty(path))
                    {
                        GedcomRecord _file = gmmr.ChildRecords.GetLineByTag("_FILE");
                        if (_file != null)
                            path = _file.Data;
                    }

                    // Add the picture
                    if (string.IsNullOrEmpty(path))
                    	continue;

                    string fullPath = path;
                    // Relative paths are taken to be relative to the GEDCOM file's folder.
                    if (!Path.IsPathRooted(path))
                    	fullPath = Path.Combine(Path.GetDirectoryName(gedFile), path);	// Fully qualify path
                    
                    // A doubled "@" in the path is turned back into a single one.
                    fullPath = fullPath.Replace("@@", "@");
                    
                    // A missing, "mm" or "ole" format falls back to the file extension. A path
                    // with no extension then throws, and the outer catch logs it as an error.
                    string format = gmmr.Format.ToLower();
                    if (string.IsNullOrEmpty(format) || format == "mm" || format == "ole")
                    	format = Path.GetExtension(path).Substring(1).ToLower();

                    string name = gmmr.Title;
                    Database.MediaType mediaType;
                    // The format decides the media type; any format not listed throws and is
                    // counted as an error.
                    if (format == "jpg" || format == "jpeg" || format == "png" || format == "tiff" || format == "tif" || format == "gif" || format == "bmp")
                    {
                    	mediaType = Database.MediaType.Picture;
                    }
                    else if (format == "pdf" || format == "txt" || format == "doc" || format == "docx" || format == "xls" || format == "xlsx" || format == "csv" || format == "rtf" || format == "w8bn" || format == "text" || format == "htm" || format == "html")
                    {
                    	mediaType = Database.MediaType.Document;
                    }
                    else if (format == "wav" || format == "mp3" || format == "aiff")
                    {
                       	mediaType = Database.MediaType.Audio;
                    }
                    else if (format == "m4v" || format == "mp4" || format == "mov" || format == "avi" || format == "3gp")
                    {
                        mediaType = Database.MediaType.Video;
                    }
                    else if (format == "url")
                    {
                    	// A "url" format whose path ends in ".url" is stored as a shortcut file;
                    	// otherwise it is treated as a plain web address.
                    	mediaType = fullPath.ToLower().EndsWith(".url") ? Database.MediaType.InternetShortcut : Database.MediaType.Url;
                    }
                    else
                    	throw new Exception(String.Format("Unsupported media format: {0}", path));
                    
                    GedcomRecord _prim = gmmr.ChildRecords.GetLineByTag("_PRIM");
                    // A picture is preferred if it is marked _PRIM "Y" or is the object named by
                    // the person's _PHOTO pointer.
                    byte picPref = _prim != null && _prim.Data == "Y" ? (byte)1 : (byte)0;
                    if (picPref == 0 && gmmr.Id == _photoId)
                    {
                    	picPref = 1;	//	This is the FTM AutoSave photo object for an individual.
                    }

					//	Ignore this media item if we're not going to copy this type of media.
					if (!CheckMediaCopy(mediaType, (byte)idType, picPref))
						continue;

					// If reading fails, picId stays 0 and the link row below is still created,
					// with ImageId 0.
					int picId = 0;
                    try
                    {
                    	// The whole file is stored first, keyed by its path. A crop then stores a
                    	// second blob keyed by path and _ASID, tied to the first by SubsetOf, and
                    	// picId becomes the crop's ID.
                    	picId = AddMedia(fullPath, mediaType, 0, asid, area);
                        if (cropped)
	                        picId = AddMedia(fullPath, mediaType, picId, asid, area);

                    }
                    catch (Exception x)
                    {
                        errors++;
                        form1.LogMessage(x.Message);
                    }

                    // A default row is inserted first and completed by the Update at the end of
                    // this block.
                    ImageInfo media = db.InsertDefault<ImageInfo>();
                    if (mediaType == Database.MediaType.Url)
                    {
                    	// Web addresses have no blob: ImageId is -1 and the original path text is
                    	// kept as the name.
                    	media.ImageId = -1;
                    	media.PicSoundName = path;
                    }
                    else
                    {
                    	media.ImageId = picId;
                    	// Only the file name is stored, cut after the last backslash or, failing
                    	// that, the last slash.
                    	int pos = path.LastIndexOf('\\');	// Strip off the path
                    	if (pos < 0)
                        	pos = path.LastIndexOf('/');
                    	string fileName;
                    	if (pos >= 0)
                        	fileName = path.Substring(pos + 1);
                    	else
                        	fileName = path;
                    	if (mediaType == Database.MediaType.Picture)
                        	media.PicName = fileName;
                    	else 
                        	media.PicSoundName = fileName;
                   	}

                    // Add link
                    media.IDIR = id;
                    media.IDType = (int)idType;
                    
                    // Preexisting tblIM record fields
                    media.PicCaption = name;
                    media.PicType = (byte)mediaType;

                    media._FORM = gmmr.Format;
					// The note tag read here depends on which exporter wrote the file, as recorded
					// in GEDCOM_SOUR.
					string note = db.GetSetting("GEDCOM_SOUR") == "FAMILY_HISTORIAN" ? "_NOTE" : "NOTE";
                    GedcomRecord noteRecord = gmmr.ChildRecords.GetLineByTag(note);
	 				if (noteRecord != null)
	 					media.PicDesc = noteRecord.Data;

                    if (picPref == 1)
                        media.PicPref = 1;
					GedcomRecord picDate = gmmr.ChildRecords.GetLineByTag("_DATE");
					if (picDate != null)
						media.PicDate = picDate.Data;

					GedcomRecord scrapbook = gmmr.ChildRecords.GetLineByTag("_SCBK");
					if (scrapbook != null)
						media._SCBK = scrapbook.Data;
					GedcomRecord keywords = gmmr.ChildRecords.GetLineByTag("_KEYS");
					if (keywords != null)
						media._KEYS = keywords.Data;

					// The area is written back in the same inclusive top, left, bottom, right form
					// it was read in.
					if (cropped)
					{
       					media._ASID = asid;
       					//	Bottom and right are 1-based and inclusive.
       					media._AREA = string.Format("{{{0},{1},{2},{3}}}", area.Y, area.X, area.Bottom - 1, area.Right - 1);
					}
					if (!string.IsNullOrEmpty(excl))
						media._EXCL = excl;
					if (!string.IsNullOrEmpty(capt))
						media._CAPT = capt;	// mediaData.PicDesc also exists
					
	                db.Update(media);
                }
                catch (Exception x)
                {
                    errors++;
                    form1.LogMessage(x.Message);
                }
            }
        }

        /// <summary>
        /// Add the media item to tblImageDB
		/// Note format conversions are basically just for pictures, not other media types (different levels of compression)
		/// Only pictures are resized
        /// </summary>
        /// <param name="path"></param>
        /// <param name="mediaType"></param>
        /// <param name="subsetOf"></param>
        /// <param name="asid"></param>
        /// <param name="cropArea"></param>
        /// <returns></returns>
        private static int AddMedia(string path, Database.MediaType mediaType, int subsetOf, string asid, Rectangle cropArea)
        {
            // Returns the blob's ImageId and stores each distinct key only once per conversion.
            int mediaId = 0;
            bool recordExists = false;
            byte[] buffer=null, thumbBuffer=null;
			
            // A crop is keyed by path plus _ASID, so different crops of one picture get separate
            // blobs while the whole picture keeps the plain path key.
            string key = path;
            if (subsetOf > 0)
            	key = key + "|" + asid;

            // A key seen before returns its existing ID, with no new row and no change to the
            // counters.
            if (mediaDictionary.ContainsKey(key))
            {
                mediaId = mediaDictionary[key];
                recordExists = true;
            }
            else
            {
                // Pictures are re-encoded as JPEG and get a scaled thumbnail. Other types are
                // stored as raw bytes, with the system icon as a thumbnail.
                if (mediaType == Database.MediaType.Picture)
                {
                    Image picture;
                    Image croppedImg = null;
                    try
                    {
                        picture = Image.FromFile(path);
                        //	Crop the image if necessary/possible
                        if (subsetOf > 0 && cropArea.Width > 0)
                        {
							// The crop is drawn into a new bitmap of the crop's size and is used
							// only for the thumbnail below.
							Bitmap bmp = new Bitmap(cropArea.Width, cropArea.Height);
							Graphics graphics = Graphics.FromImage(bmp);
							Rectangle dstRect = new Rectangle(0, 0, cropArea.Width, cropArea.Height);
							graphics.DrawImage(picture, dstRect, cropArea, GraphicsUnit.Pixel);
							graphics.Dispose();
							
							croppedImg = bmp;
						}
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new Exception(String.Format("Picture file not found: {0}", ex.Message));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(String.Format("Error reading picture file {0}: {1}", path, ex.Message));
                    }

                    // Fits the picture within resolution on both sides. For example, with
                    // resolution 800, a 1600x1200 picture becomes 800x600, and a 1000x2000 picture
                    // becomes 400x800.
                    int x = resolution;
                    if (picture.Width <= x) x = picture.Width;
                    int y = picture.Height * x / picture.Width;
                    if (y > resolution)
                    {
                        x = picture.Width * resolution / picture.Height;
                        y = resolution;
                    }
                    
                    //	Two-step resampling to avoid "jaggies"
                    try
                    {
                        Image resized;
                        // Only shrinks when the target height is below the original height.
                        // Smaller pictures are re-encoded at their own size.
                        if (y < picture.Height)	// check original height not cropped height
                        {
                            Bitmap bm = new Bitmap(x, y);
                            Graphics g = Graphics.FromImage(bm);
                            g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(picture, 0, 0, x, y);
							g.Dispose();
                            resized = bm;
                        }
                        else
                        {
                            resized = picture;
                        }
                        
                        // The main blob is the whole picture, resized, even for a crop entry.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            ms.Seek(0, 0);
                            using (BinaryReader br = new BinaryReader(ms))
                                buffer = br.ReadBytes((int)ms.Length);
                        }
                        if (resized != picture)
                            resized.Dispose();
						
						//	Resize to make height and width >= 64x64 (minimum thumbnail size) - do it here so we can use crop info
						if (croppedImg != null)
						{
							// From here on, the thumbnail is made from the cropped bitmap when one
							// exists.
							picture.Dispose();
							picture = croppedImg;
						}
						// Scales so the shorter side becomes 64 pixels. For example, 200x100 uses
						// factor 0.64 and gives 128x64.
						float fx = 64f/picture.Width;
						float fy = 64f/picture.Height;
						float f = Math.Max(fx, fy);
						x = (int)(picture.Width*f);
						y = (int)(picture.Height*f);
						using (Image thumb = picture.GetThumbnailImage(x, y, null, IntPtr.Zero))
                        using (MemoryStream ms = new MemoryStream())
                        {
                            thumb.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            ms.Seek(0, 0);
                            using (BinaryReader br = new BinaryReader(ms))
                                thumbBuffer = br.ReadBytes((int)ms.Length);
                        }
                    }
                    catch (Exception x1)
                    {
                        throw new Exception(String.Format("Error reformatting picture {0}: {1}", path, x1.Message));
                    }
                    finally
                    {
                        picture.Dispose();
                    }
                }
                else if (mediaType != Database.MediaType.Unknown)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(path);
                        // Size limits are set in millions of bytes; a file over its limit throws
                        // and is logged by the caller.
                        if (mediaType == Database.MediaType.Document && fi.Length > form1.settings.MaxDocumentSize*1000000)
                            throw new Exception(String.Format("Document file {0} exceeds maximum length", path));
                        if (mediaType == Database.MediaType.Audio && fi.Length > form1.settings.MaxAudioSize*1000000)
                            throw new Exception(String.Format("Audio file {0} exceeds maximum length", path));
                        if (mediaType == Database.MediaType.Video && fi.Length > form1.settings.MaxVideoSize*1000000)
                            throw new Exception(String.Format("Video file {0} exceeds maximum length", path));

						// Web addresses store no file bytes.
						if (mediaType != Database.MediaType.Url)
	                        buffer = File.ReadAllBytes(path);
                        try
                        {
                      		// The icon thumbnail is optional, and any failure here leaves the
                      		// thumbnail null.
                      		using (Bitmap bmp = Util.GetSystemIcon(path))
                        	thumbBuffer = (byte[])TypeDescriptor.GetConverter(bmp).ConvertTo(bmp, typeof(byte[]));
                        }
                        catch
                        {
                        	// No icon is available
                        }
                    }
                    catch (FileNotFoundException x)
                    {
                        throw new Exception(String.Format("Media file not found: {0}", x.Message));
                    }
                    catch (Exception x)
                    {
                        throw new Exception(String.Format("Error reading media file {0}: {1}", path, x.Message));
                    }
                }

                // An ID is taken and cached only after the file was read successfully, so a failed
                // file is tried again if it is referenced later.
                mediaId = nextMediaId++;
                mediaDictionary[key] = mediaId;
            }

            // Store the picture in the database
            if (!recordExists)
            {
                // The media counters change only here, once per new blob.
                ImageRecord media = new ImageRecord();
                media.ImageId = mediaId;
                media.Image = buffer;
                media.Thumbnail = thumbBuffer;
				media.SubsetOf = subsetOf;
                db.Insert(media);
            	if (mediaType == Database.MediaType.Picture)
            	    okPictures++;
            	else if (mediaType == Database.MediaType.Document)
            		okDocuments++;
            	else if (mediaType == Database.MediaType.Audio)
            		okAudio++;
            	else if (mediaType == Database.MediaType.Video)
            		okVideo++;
            }
            return mediaId;
        }
        
        private static void AddDetailSources(GedcomRecordList sourceList, int id, Database.IdType idType)
        {
            // Citations that point to a source record link to that master; inline sources first
            // create their own master row.
            foreach (GedcomStructure gcr in sourceList)
            {
            	int recordID;
                if (gcr is GedcomSourceCitationStructure)
                {
                    GedcomSourceCitationStructure s = (GedcomSourceCitationStructure)gcr;
                	DetailSource ds = new DetailSource();
                    // Adds the same 100000 that AddMasterSources adds, so "@S12@" links to master
                    // 100012.
                    ds.IDSR = GetId(s.XRefId) + 100000;	// Temp bias to avoid using every record id up to wherever master sources begin
                    ds.IDIME = id;
                    ds.Type = (byte)idType;
                    ds.SrcDetail = s.Page;
                    // Only quality values 1 to 4 are kept; 0 or any other value is stored as 3.
                    if (s.Quality > 0 && s.Quality < 5)
	                    ds.SrcSurety = (byte)s.Quality;
    	                else
	                    ds.SrcSurety = 3;	// Almost Certain

                    GedcomRecord data = s.ChildRecords.GetLineByTag("DATA");
                    if (data != null)
                    {
                        GedcomRecord text = data.ChildRecords.GetLineByTag("TEXT");
                        if (text != null)
                            ds.SrcDetText = text.Data;
                    }
                    // Notes may be found here as well
                    ds.SrcDetNote = GetNotes(s.Notes, document.NoteRecords, 0, Database.IdType.Person);
                    recordID = db.Insert(ds);
                }
                else
                {
                	// Add master source from here and create a detail source from it
                	MasterSource ms = new MasterSource();
                	// Inline sources get the smallest ID from 2 upward that is not in usedIDSRs,
                	// and that ID is then recorded as used.
                	ms.IDSR = 2;	// First non-built-in source id
                	while (usedIDSRs.Contains(ms.IDSR))
                		ms.IDSR++;
                	usedIDSRs.Add(ms.IDSR);
                	ms.IDST = 1;	// Unspecified Source Type
                	ms.SrcName = gcr.Data;
                	
                	// The detail row links to the key returned by this insert.
                	int sourceID = db.Insert(ms);
                	
                    DetailSource ds = new DetailSource();
                    ds.IDSR = sourceID;
                    ds.IDIME = id;
                    ds.Type = (byte)idType;
                    ds.SrcSurety = 3;	// Almost certain

                    GedcomRecord text = gcr.ChildRecords.GetLineByTag("TEXT");
                    if (text != null)
                        ds.SrcDetail = text.Data;

					// Passing 0 as the ID keeps GetNotes from attaching sources cited under these
					// notes.
					ds.SrcDetNote = GetNotes(gcr.Notes, document.NoteRecords, 0, Database.IdType.Person);
					
                    recordID = db.Insert(ds);
                }
                // Media under the citation is linked to the new detail row.
                GetMedia(gcr.Multimedia, recordID, Database.MediaIdType.DetailSource, null);
            }
        }
        
        private static void AddMasterSources(GedcomRecordList sourceRecords, GedcomRecordList repositories, UpdateProgressDelegate updateProgress)
        {
        	form1.SetLabelAction("Converting sources");
            // Runs after people and families, so the detail sources created earlier already hold
            // the biased IDs these masters take.
            for (int i = 0; i < sourceRecords.Count; i++)
            {
                cancelled = updateProgress(i*100/sourceRecords.Count);
            	if (cancelled)
            		break;
            		
                // Entries that are not source records are skipped, even though they still advance
                // the progress display.
                if (sourceRecords[i].GetType() != typeof(GedcomSourceRecord))
                    continue;

                GedcomSourceRecord source = (GedcomSourceRecord)sourceRecords[i];

                MasterSource ms = new MasterSource();
                // The 100000 bias keeps these IDs above the small ones used for inline masters.
                ms.IDSR = source.GetId() + 100000;	// Add 100,000 to all masters
                ms.IDST = 1;	// Unspecified type
                
                //	Master kind is in tblST
                
                GedcomRecord sourceType = source.ChildRecords.GetLineByTag("_TYPE");
                // A _TYPE text is turned into a tblST key by the database layer; without it the
                // type stays 1.
                if (sourceType != null && !string.IsNullOrEmpty(sourceType.Data))
                	ms.IDST = db.GetSourceTypeId(sourceType.Data);
                
                ms.SrcName = source.Title;
                // The abbreviated title, when present, is used as the short name; the full title
                // still goes to SrcTitle.
                if (!string.IsNullOrEmpty(source.AbbreviatedTitle))
                	ms.SrcName = source.AbbreviatedTitle;
                ms.SrcTitle = source.Title;
                ms.SrcPubl = source.PublisherInfo;
                ms.SrcAuthor = source.Author;
                if (source.Notes.Count > 0)
                    ms.SrcNote = source.Notes[0].Text;

                GedcomRecord text = source.ChildRecords.GetLineByTag("TEXT");
                if (text != null)
                    ms.SrcText = text.Data;

                if (source.UserDefinedIDs.Count > 0)
                    ms.SrcCallNum = source.UserDefinedIDs[0].Data;

                if (source.SourceRepositories.Count > 0)
                {
                    // The repository number matches the IDAR that AddRepositories gave that
                    // repository's address row.
                    string repositoryId = source.SourceRepositories[0].XRefId;	// Must have this populated to get the tag
                    ms.IDAR = GetId(repositoryId);
                }
                GedcomRecord _italic = source.ChildRecords.GetLineByTag("_ITALIC");
                if (_italic != null)
                	ms._ITALIC = _italic.Data;
                GedcomRecord _paren = source.ChildRecords.GetLineByTag("_PAREN");
                if (_paren != null)
                	ms._PAREN = _paren.Data;
                	
                // Media is linked by the biased ID before the master row itself is inserted.
                GetMedia(source.Multimedia, ms.IDSR, Database.MediaIdType.MasterSource, null);
                db.Insert(ms);

                form1.SetLabelAction(String.Format("Converting: {0} sources, {1} media items", i+1, okPictures + okDocuments + okAudio - mediaItems));
            }
			updateProgress(100);
        }

        /// <summary>
        /// Create corresponding Address records for each RepositoryRecord
        /// </summary>
        private static void AddRepositories(GedcomRecordList repositories)
        {
        	// Every repository becomes a Repository-kind address row whose key is the repository's
        	// own number.
        	foreach (GedcomRepositoryRecord repository in repositories)
        	{
                Address ad = new Address();
                // Repository numbers become the IDAR directly, so two repositories with the same
                // number would clash.
                ad.IDAR = repository.GetId();
                
                // Convert to new tblAR format
                ad.Kind = (int)Address.AddressKind.Repository;
				GedcomRecord temp = repository.ChildRecords.GetLineByTag("NAME");
				if (temp != null)
					ad.AddrName = temp.Data;
				temp = repository.ChildRecords.GetLineByTag("ADDR");
				if (temp != null)
					ad.Address1 = temp.Data;	// Raw address field
				
            	// Only the first two phone numbers are kept.
            	GedcomRecordList phones = repository.ChildRecords.GetLinesByTag(GedcomTag.PHON);
            	if (phones != null)
            	{
                	for (int i = 0; i < phones.Count; i++)
                	{
                    	GedcomRecord phone = phones[i];
                    	if (i== 0)
                        	ad.Phone1 = phone.Data;
                    	else if (i == 1)
                        	ad.Phone2 = phone.Data;
                   		else
                        	break;
                	}
            	}
				temp = repository.ChildRecords.GetLineByTag("EMAIL");
				if (temp != null)
					ad.Email = temp.Data.Replace("@@", "@");	// Escape @@ to @ - see https://www.compuphase.com/software_unicode_01.htm
				// Tags read later overwrite earlier ones, so _EMAIL wins over EMAIL.
				temp = repository.ChildRecords.GetLineByTag("_EMAIL");
				if (temp != null)
					ad.Email = temp.Data.Replace("@@", "@");
				temp = repository.ChildRecords.GetLineByTag("WWW");
				if (temp != null)
					ad.HomePage = temp.Data;
				temp = repository.ChildRecords.GetLineByTag("_URL");
				if (temp != null)
					ad.HomePage = temp.Data;
				temp = repository.ChildRecords.GetLineByTag("_WEB");
				if (temp != null)
					ad.HomePage = temp.Data;
				temp = repository.ChildRecords.GetLineByTag("NOTE");
				if (temp != null)
					ad.AddrNotes = temp.Data;
					
                // Leaves nextIDAR one above the last repository key inserted, so person addresses
                // start after it.
                nextIDAR = db.Insert(ad) + 1;
        	}
        }

        private static string GetNotes(List<GedcomNoteStructure> noteStructures, GedcomRecordList noteRecords, int id, Database.IdType idType)
        {
        	//	Assemble notes here.  If they start with "(Research)" use them for the research_notes field.
        	//	Similarly, if they start with "(Medical)" use the medical_notes field
        	//  Some notes are entirely within the NoteStructure, others are in a note record pointed to by
        	//	the note structure
        	StringBuilder sb = new StringBuilder();
			// Each note structure is read, filtered by its prefix, and appended on a new line.
			foreach (GedcomNoteStructure ns in noteStructures)
			{
				string notes;
				// Inline text is used first; otherwise the referenced NOTE record's data is used.
				// A failed lookup gives an empty note.
				if (!string.IsNullOrEmpty(ns.Text))
				{
					notes = ns.Text;
				}
				else
				{                	
					if (!string.IsNullOrEmpty(ns.XRefId))
					{
						try
						{
							// An xref that is missing from the note records falls through to the
							// catch and gives an empty string.
							notes = noteRecords[ns.XRefId].Data;
						}
						catch (Exception)
						{
							notes = "";
						}
					}
					else
						notes = "";
				}

				// A research call keeps only "(Research)" notes, a medical call keeps only
				// "(Medical)" notes, and every other call drops both kinds.
				if (idType == Database.IdType.ResearchNotes && !notes.StartsWith("(Research)"))
					continue;
				if (idType != Database.IdType.ResearchNotes && notes.StartsWith("(Research)"))
					continue;
				if (idType == Database.IdType.MedicalNotes && !notes.StartsWith("(Medical)"))
					continue;
				if (idType != Database.IdType.MedicalNotes && notes.StartsWith("(Medical)"))
					continue;
				
				//	Remove (Research) or (Medical) prefix
				if (idType == Database.IdType.ResearchNotes || idType == Database.IdType.MedicalNotes)
				{
					// The prefix is removed by splitting at the first colon. For example,
					// "(Research): check census" becomes "check census"; without a colon, the
					// whole text is kept.
					string[] items = notes.Split(new char[] { ':' }, 2);
					if (items.Length == 2)
						notes = items[1].Trim();
				}
				
				// A newline is placed between notes, but not before the first one.
				if (sb.Length > 0)
					sb.AppendLine();
				sb.Append(notes);
				
				// With a non-zero owner ID, sources cited under each kept note are attached to
				// that owner with the same link type.
				if (id != 0)
            		AddDetailSources(ns.ChildRecords.GetLinesByTag(GedcomTag.SOUR), id, idType);
			}

			return sb.ToString();
		}
		
		private static bool CheckMediaCopy(Database.MediaType mediaType, byte idType, byte picPref)
		{
			// These lists hold the link type values that fall under the event, source and place
			// copy settings.
			List<int> eventIDs = new List<int> { 1, 2, 3, 4, 20, 30, 50, 72 };
			List<int> sourceIDs = new List<int> { 40, 41 };
			List<int> placeIDs = new List<int> { 70, 71 };
			
			// Pictures need the picture setting and, when only preferred pictures are copied, a
			// preferred flag. Documents, audio and video also need the separate media table
			// setting.
			if (mediaType == Database.MediaType.Picture)
			{
				if (!form1.settings.CopyPictures)
					return false;
				if (form1.settings.CopyPreferredPicturesOnly && picPref == 0)
					return false;
			}
			else if (mediaType == Database.MediaType.Document && (!form1.settings.CopyDocuments || !form1.settings.SeparateMediaTable))
				return false;
			else if (mediaType == Database.MediaType.Audio && (!form1.settings.CopyAudio || !form1.settings.SeparateMediaTable))
				return false;
			else if (mediaType == Database.MediaType.Video && (!form1.settings.CopyVideo || !form1.settings.SeparateMediaTable))
				return false;
				
			// Link type 0 is governed by the individual pictures setting, and the listed groups by
			// their own settings. Any other link type passes this check.
			if (idType == 0 && !form1.settings.CopyIndividualPictures)
				return false;
			
			if (eventIDs.Contains(idType) && !form1.settings.CopyEventPictures)
				return false;
				
			if (sourceIDs.Contains(idType) && !form1.settings.CopySourcePictures)
				return false;
				
			if (placeIDs.Contains(idType) && !form1.settings.CopyPlacePictures)
				return false;
				
			return true;
		}

    }
}
