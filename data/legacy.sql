-- An empty Legacy family file (.fdb) in the format of the Jet stand-in (stubs/OleDb), which
-- reads the Access types from the declared type names: LONG (Long Integer), SHORT (Integer),
-- BYTE, DOUBLE, TEXT and LONGTEXT (Memo). INTEGER PRIMARY KEY is an AutoNumber: SQLite gives a
-- row without it the highest key plus 1, as Jet does. The build makes every newN-N.fdb from it.
-- Only the tables and columns that FamiliesSync names are here. tblIR has defaults (0 and ''):
-- SqliteToFdb leaves out of its inserts the values equal to them.

CREATE TABLE tblAR (IDAR INTEGER PRIMARY KEY, Kind BYTE, AddrName TEXT, Address1 TEXT, Address2 TEXT,
    City TEXT, State TEXT, ZipCode TEXT, Country TEXT, Latitude TEXT, Longitude TEXT, Phone1 TEXT,
    Phone2 TEXT, Email TEXT, HomePage TEXT, AddrNotes LONGTEXT);
CREATE TABLE tblBP (IDBP INTEGER PRIMARY KEY, PicPath TEXT);
CREATE TABLE tblBR (IDBR INTEGER PRIMARY KEY, IDIR LONG, IDType BYTE, PicType BYTE, PicOrder SHORT,
    PicName TEXT, IDBPPic LONG, PicSoundName TEXT, IDBPSound LONG, PicSoundNameURL TEXT,
    PicCaption TEXT, PicDate TEXT, PicDesc LONGTEXT, PicPref BYTE);
CREATE TABLE tblCP (IDCP INTEGER PRIMARY KEY, Relation TEXT);
CREATE TABLE tblCR (IDCR INTEGER PRIMARY KEY, IDMR LONG, IDIR LONG, "Order" SHORT, PrefChild BYTE,
    IDCS LONG, IDCPDad LONG, IDCPMom LONG, CPDadPrivate BYTE, CPMomPrivate BYTE, ParSealD TEXT,
    ParSealSD LONG, IDTRParSeal LONG);
CREATE TABLE tblER (IDER INTEGER PRIMARY KEY, IDET LONG, IDType BYTE, IDIR LONG, EventD TEXT,
    EventSD LONG, IDLREvent LONG, IDAR LONG, Description TEXT, "Desc" LONGTEXT);
CREATE TABLE tblET (IDET INTEGER PRIMARY KEY, EventType TEXT, ShowDate BYTE, ShowPlace BYTE,
    ShowDescription BYTE);
CREATE TABLE tblHB (IDHB INTEGER PRIMARY KEY);
CREATE TABLE tblHL (IDHL INTEGER PRIMARY KEY);
CREATE TABLE tblHR (Item TEXT, Setting TEXT);
CREATE TABLE tblIR (ID INTEGER PRIMARY KEY, IDIR LONG UNIQUE DEFAULT 0, Surname TEXT DEFAULT '',
    GivenName TEXT DEFAULT '', Prefix TEXT DEFAULT '', Title TEXT DEFAULT '', Gender BYTE DEFAULT 0,
    UserRef TEXT DEFAULT '', IDAR LONG DEFAULT 0, Living BYTE DEFAULT 0, Private BYTE DEFAULT 0,
    BirthD TEXT DEFAULT '', BirthSD LONG DEFAULT 0, IDLRBirth LONG DEFAULT 0, IDARBirth LONG DEFAULT 0,
    BirthNote LONGTEXT DEFAULT '', ChrisD TEXT DEFAULT '', ChrisSD LONG DEFAULT 0,
    IDLRChris LONG DEFAULT 0, IDARChris LONG DEFAULT 0, ChrisNote LONGTEXT DEFAULT '',
    DeathD TEXT DEFAULT '', DeathSD LONG DEFAULT 0, IDLRDeath LONG DEFAULT 0, IDARDeath LONG DEFAULT 0,
    DeathCause TEXT DEFAULT '', DeathNote LONGTEXT DEFAULT '', BuriedD TEXT DEFAULT '',
    BuriedSD LONG DEFAULT 0, IDLRBuried LONG DEFAULT 0, IDARBuried LONG DEFAULT 0,
    BuriedNote LONGTEXT DEFAULT '', BaptismKind BYTE DEFAULT 0, BaptismD TEXT DEFAULT '',
    BaptismSD LONG DEFAULT 0, IDTRBaptism LONG DEFAULT 0, ConfirmationD TEXT DEFAULT '',
    ConfirmationSD LONG DEFAULT 0, IDTRConfirmation LONG DEFAULT 0, InitiatoryD TEXT DEFAULT '',
    InitiatorySD LONG DEFAULT 0, IDTRInitiatory LONG DEFAULT 0, EndowD TEXT DEFAULT '',
    EndowSD LONG DEFAULT 0, IDTREndow LONG DEFAULT 0, AncestralRef TEXT DEFAULT '',
    FSID TEXT DEFAULT '', IntelliShare TEXT DEFAULT '', Notes LONGTEXT DEFAULT '',
    "References" LONGTEXT DEFAULT '', Medical LONGTEXT DEFAULT '', Updated LONG DEFAULT 0,
    UpdatedTime TEXT DEFAULT '', IDMRPref LONG DEFAULT 0, IDMRParents LONG DEFAULT 0);
CREATE TABLE tblLR (IDLR INTEGER PRIMARY KEY, Location TEXT, Latitude DOUBLE, Longitude DOUBLE);
CREATE TABLE tblMR (ID INTEGER PRIMARY KEY, IDMR LONG UNIQUE, IDIRHusb LONG, HusbOrder SHORT,
    HusbPrefMar BYTE, HusbSurname TEXT, HusbGivenName TEXT, HusbBirthSD LONG, IDIRWife LONG,
    WifeOrder SHORT, WifePrefMar BYTE, WifeSurname TEXT, WifeGivenName TEXT, WifeBirthSD LONG,
    IDMS LONG, MarD TEXT, MarSD LONG, IDLRMar LONG, SealD TEXT, SealSD LONG, IDTRSeal LONG,
    Notes LONGTEXT, IDAR LONG, Private BYTE, Updated LONG, UpdatedTime TEXT);
CREATE TABLE tblMS (IDMS INTEGER PRIMARY KEY, MarStatus TEXT);
CREATE TABLE tblNR (IDNR INTEGER PRIMARY KEY);
CREATE TABLE tblNX (IDNX INTEGER PRIMARY KEY, IDIR LONG, "Order" SHORT, GivenName TEXT, Surname TEXT,
    Prefix TEXT, Title TEXT);
CREATE TABLE tblSR (IDSR INTEGER PRIMARY KEY, SrcName TEXT, SrcTitle LONGTEXT, SrcAuthor TEXT,
    SrcPubl LONGTEXT, SrcText LONGTEXT, SrcNote LONGTEXT, IDST LONG, IDAR LONG, SrcCallNum TEXT);
CREATE TABLE tblST (IDST INTEGER PRIMARY KEY, SrcType TEXT);
CREATE TABLE tblSX (IDSX INTEGER PRIMARY KEY, IDSR LONG, IDIME LONG, Type BYTE, SrcDetail LONGTEXT,
    SrcSurety BYTE, SrcDetText LONGTEXT, SrcDetNote LONGTEXT);
CREATE TABLE tblTD (IDTD INTEGER PRIMARY KEY);
CREATE TABLE tblTR (IDTR INTEGER PRIMARY KEY, Temple TEXT);
