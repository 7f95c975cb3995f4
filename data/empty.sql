-- empty.sqlite: the blank Families file that GedToSqlite copies and fills.
-- Tables and columns as the data layer (src/Families/Records.cs) and the converters name them;
-- keys the code assigns are plain INTEGER PRIMARY KEY, keys SQLite assigns are AUTOINCREMENT.

-- Settings: Item/Setting pairs (Version, GEDCOM_*, Compiler1..9, ...)
CREATE TABLE tblHR (Item text PRIMARY KEY, Setting text);

-- Individuals
CREATE TABLE tblIR (IDIR integer PRIMARY KEY, _ID text, Surname text, GivenName text, Prefix text, Title text,
    _USED text, Gender integer, UserRef text, IDAR integer, Living integer, _LIVING text, Private integer,
    BirthD text, BirthSD integer, IDLRBirth integer, IDARBirth integer, BirthNote text,
    ChrisD text, ChrisSD integer, IDLRChris integer, IDARChris integer, ChrisNote text,
    DeathD text, DeathSD integer, IDLRDeath integer, IDARDeath integer, DeathCause text, DeathNote text,
    BuriedD text, BuriedSD integer, IDLRBuried integer, IDARBuried integer, BuriedNote text,
    BaptismKind integer, BaptismD text, BaptismSD integer, IDTRBaptism integer,
    ConfirmationD text, ConfirmationSD integer, IDTRConfirmation integer,
    InitiatoryD text, InitiatorySD integer, IDTRInitiatory integer,
    EndowD text, EndowSD integer, IDTREndow integer,
    AncestralRef text, FSID text, IntelliShare text, Notes text, ReferencesX text, Medical text,
    Updated integer, UpdatedTime text, IDMRPref integer, IDMRParents integer);

-- Families; the row IDMR 0 keeps the next free IDMR in IDTRSeal
CREATE TABLE tblMR (IDMR integer PRIMARY KEY, _ID text,
    IDIRHusb integer, HusbGivenName text, HusbSurname text, HusbBirthSD integer, HusbPrefMar integer, HusbOrder integer,
    IDIRWife integer, WifeGivenName text, WifeSurname text, WifeBirthSD integer, WifePrefMar integer, WifeOrder integer,
    IDMS integer, Notes text, IDLRMar integer, IDAR integer, MarD text, MarSD integer,
    SealD text, SealSD integer, IDTRSeal integer, Updated integer, UpdatedTime text);
INSERT INTO tblMR (IDMR) VALUES (0);

-- Children of families
CREATE TABLE tblCR (IDCR integer PRIMARY KEY AUTOINCREMENT, IDIR integer, IDMR integer, IDCS integer,
    IDCPDad integer, IDCPMom integer, OrderX integer, PrefChild integer,
    ParSealD text, ParSealSD integer, IDTRParSeal integer);

-- Alternate names
CREATE TABLE tblNX (IDNX integer PRIMARY KEY AUTOINCREMENT, IDIR integer, Surname text, GivenName text,
    Prefix text, Title text, OrderX integer);

-- Event types and events (IDIR is the IDIR or IDMR of the owner)
CREATE TABLE tblET (IDET integer PRIMARY KEY AUTOINCREMENT, EventType text,
    ShowDate integer, ShowDescription integer, ShowPlace integer);
CREATE TABLE tblER (IDER integer PRIMARY KEY AUTOINCREMENT, IDET integer, IDIR integer, IDType integer,
    EventD text, EventSD integer, IDLREvent integer, IDAR integer, Description text, "Desc" text);

-- Places; IDLR 1 is the blank place
CREATE TABLE tblLR (IDLR integer PRIMARY KEY AUTOINCREMENT, Location text, Latitude text, Longitude text);
INSERT INTO tblLR (IDLR, Location) VALUES (1, '');

-- Addresses and repositories (Kind 2)
CREATE TABLE tblAR (IDAR integer PRIMARY KEY, Kind integer, AddrName text,
    Address1 text, Address2 text, City text, State text, ZipCode text, Country text,
    Latitude text, Longitude text, Phone1 text, Phone2 text, Email text, HomePage text, AddrNotes text);

-- Master sources, source types (1 = unspecified) and citations
CREATE TABLE tblSR (IDSR integer PRIMARY KEY, IDST integer, SrcName text, SrcTitle text, SrcAuthor text,
    SrcPubl text, SrcNote text, SrcText text, SrcCallNum text, IDAR integer, _ITALIC text, _PAREN text);
CREATE TABLE tblST (IDST integer PRIMARY KEY AUTOINCREMENT, SrcType text);
INSERT INTO tblST (IDST, SrcType) VALUES (1, '');
CREATE TABLE tblSX (IDSX integer PRIMARY KEY AUTOINCREMENT, IDSR integer, IDIME integer, Type integer,
    SrcDetail text, SrcSurety integer, SrcDetText text, SrcDetNote text);

-- Marriage statuses
CREATE TABLE tblMS (IDMS integer PRIMARY KEY AUTOINCREMENT, MarStatus text);

-- Child to parent relations; 1 = unspecified
CREATE TABLE tblCP (IDCP integer PRIMARY KEY AUTOINCREMENT, Relation text);
INSERT INTO tblCP (IDCP, Relation) VALUES (1, 'Unspecified'), (2, 'Biological'), (3, 'Adopted'), (4, 'Foster'),
    (5, 'Sealing'), (6, 'Step'), (7, 'De Facto'), (8, 'Illegitimate');

-- Temples as "CODE - Name"; 1 = unallocated
CREATE TABLE tblTR (IDTR integer PRIMARY KEY AUTOINCREMENT, Temple text);
INSERT INTO tblTR (IDTR, Temple) VALUES (1, ''), (2, 'SLAKE - Salt Lake City, Utah'), (3, 'LOGAN - Logan, Utah'),
    (4, 'MANTI - Manti, Utah'), (5, 'SGEOR - St. George, Utah'), (6, 'PROVO - Provo, Utah'),
    (7, 'OGDEN - Ogden, Utah'), (8, 'JRIVE - Jordan River, Utah'), (9, 'IFALL - Idaho Falls, Idaho'),
    (10, 'MESA - Mesa, Arizona'), (11, 'LANGE - Los Angeles, California'), (12, 'LONDO - London, England'),
    (13, 'SWISS - Bern, Switzerland');

-- Media links (IDIR is the owner's id) and media contents
CREATE TABLE tblBR (IDBR integer PRIMARY KEY AUTOINCREMENT, IDIR integer, IDType integer, ImageId integer,
    PicName text, PicSoundName text, PicCaption text, PicType integer, PicDesc text, PicPref integer,
    PicOrder integer, PicDate text, _FORM text, _SCBK text, _KEYS text, _ASID text, _AREA text, _EXCL text, _CAPT text);
CREATE TABLE Images (ImageId integer PRIMARY KEY, Image blob, Thumbnail blob, SubsetOf integer);

-- Tables that GedToSqlite sets change triggers on; only their keys are named
CREATE TABLE tblHB (IDHB integer PRIMARY KEY AUTOINCREMENT);
CREATE TABLE tblHL (IDHL integer PRIMARY KEY AUTOINCREMENT);
CREATE TABLE tblNR (IDNR integer PRIMARY KEY AUTOINCREMENT);
CREATE TABLE tblTD (IDTD integer PRIMARY KEY AUTOINCREMENT);

-- Written by those triggers: Operation 0 insert, 1 update, 2 delete; DateTime in UTC
CREATE TABLE UpdateLog (TableName text, Operation integer, KeyValue integer, DateTime text);
