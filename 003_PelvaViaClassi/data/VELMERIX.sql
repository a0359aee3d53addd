-- VELMERIX.accdb: the client's database, used through VELMERIXDb / OleDb by the Cls_ classes,
-- VELMERIXAnswers and Funzioni.Contatore.
-- SQLite text standing in for the Access file: the build runs it through sqlite3 into
-- bin/data/VELMERIX.accdb, which stubs/AccessDb opens. Types as the code's casts expect:
-- INT -> Int32, BIT -> bool, DOUBLE -> double (dates kept as OLE automation dates),
-- TEXT -> string; INTEGER PRIMARY KEY AUTOINCREMENT is an AutoNumber, INT PRIMARY KEY an id the
-- code takes from Funzioni.Contatore. Text compares without case, as in Access.
-- OLE automation date of now: julianday('now', 'localtime') - 2415018.5.

-- Funzioni.Contatore: one row per counter, created on first use.
CREATE TABLE Identities (
    [Table]   TEXT COLLATE NOCASE PRIMARY KEY,
    [Counter] INT NOT NULL
);

-- The user's accounts (Cls_MyeMail). InsertDate and ExpireDate hold the encoded date text.
CREATE TABLE MyEmail (
    MyEmail_ID         INT PRIMARY KEY NOT NULL,
    Recipient          TEXT COLLATE NOCASE,
    ContractType       TEXT,
    InsertDate         TEXT,
    ExpireDate         TEXT,
    BackupData         BIT NOT NULL DEFAULT 0,
    UseSSL             BIT NOT NULL DEFAULT 0,
    Pop3Server         TEXT COLLATE NOCASE,
    Username           TEXT COLLATE NOCASE,
    Port               INT NOT NULL DEFAULT 110,
    Registered         BIT NOT NULL DEFAULT 0,
    SMTPAuthentication TEXT,
    SMTPPassword       TEXT,
    SMTPPort           INT NOT NULL DEFAULT 25,
    SMTPSecurity       TEXT,
    SMTPServer         TEXT COLLATE NOCASE,
    SMTPSSL            BIT NOT NULL DEFAULT 0,
    SMTPUsername       TEXT COLLATE NOCASE
);

-- Unknown senders (Cls_Sender): PENDING, REQUEST, BLOCKED ...; LastAttempt is an OLE date.
CREATE TABLE Senders (
    Sender_ID   INT PRIMARY KEY NOT NULL,
    EMailFrom   TEXT COLLATE NOCASE,
    EmailTo     TEXT COLLATE NOCASE,
    Subject     TEXT,
    Body        TEXT,
    Status      TEXT COLLATE NOCASE,
    Attempts    INT NOT NULL DEFAULT 0,
    LastAttempt DOUBLE NOT NULL DEFAULT (julianday('now', 'localtime') - 2415018.5)
);

-- The requests grid of WaitingRequest: user and domain split from the address.
CREATE VIEW QrySenders AS
SELECT Sender_ID,
       datetime(LastAttempt + 2415018.5) AS DateAttempt,
       substr(EMailFrom, 1, instr(EMailFrom, '@') - 1) AS Utente,
       substr(EMailFrom, instr(EMailFrom, '@') + 1) AS Dominio,
       EMailFrom,
       Status,
       Subject,
       Body
FROM Senders;

-- Senders let through (Cls_Exception); ExtendedAddress is the address or "*@domain".
CREATE TABLE Exceptions (
    Exception_ID    INT PRIMARY KEY NOT NULL,
    InsertDate      DOUBLE NOT NULL DEFAULT 0,
    Address         TEXT COLLATE NOCASE,
    Domain          TEXT COLLATE NOCASE,
    ExtendedAddress TEXT COLLATE NOCASE,
    ExpireDate      DOUBLE NOT NULL DEFAULT 0,
    Active          BIT NOT NULL DEFAULT 0
);

-- Certified senders (Cls_CertifiedSender) and those whose certificate was received (Rec_).
CREATE TABLE CertifiedSenders (
    CertifiedSender_ID INT PRIMARY KEY NOT NULL,
    Certificate_ID     INT NOT NULL DEFAULT 0,
    InsertDate         DOUBLE NOT NULL DEFAULT 0,
    Address            TEXT COLLATE NOCASE,
    Domain             TEXT COLLATE NOCASE,
    ExtendedAddress    TEXT COLLATE NOCASE,
    ExpireDate         DOUBLE NOT NULL DEFAULT 0,
    Active             BIT NOT NULL DEFAULT 0
);

CREATE TABLE Rec_CertifiedSenders (
    CertifiedSender_ID INT PRIMARY KEY NOT NULL,
    Certificate_ID     INT NOT NULL DEFAULT 0,
    InsertDate         DOUBLE NOT NULL DEFAULT 0,
    Address            TEXT COLLATE NOCASE,
    Domain             TEXT COLLATE NOCASE,
    ExtendedAddress    TEXT COLLATE NOCASE,
    ExpireDate         DOUBLE NOT NULL DEFAULT 0,
    Active             BIT NOT NULL DEFAULT 0
);

-- Certificates made here (Cls_Certificate) and received (Rec_); FileDate is an OLE date.
CREATE TABLE Certificate (
    Certificate_ID INT PRIMARY KEY NOT NULL,
    InsertDate     DOUBLE NOT NULL DEFAULT 0,
    Description    TEXT COLLATE NOCASE,
    [Filename]     TEXT COLLATE NOCASE,
    FileDate       DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE Rec_Certificate (
    Certificate_ID INT PRIMARY KEY NOT NULL,
    InsertDate     DOUBLE NOT NULL DEFAULT 0,
    Description    TEXT COLLATE NOCASE,
    [Filename]     TEXT COLLATE NOCASE,
    FileDate       DOUBLE NOT NULL DEFAULT 0
);

-- The OUTSMTP queue (Cls_OutgoingMail); EmailType is Funzioni.TypeEmail, Date an OLE date.
CREATE TABLE OutgoingEmail (
    OutgoingMail_ID INT PRIMARY KEY NOT NULL,
    Mail_ID         TEXT COLLATE NOCASE,
    [Filename]      TEXT COLLATE NOCASE,
    [From]          TEXT COLLATE NOCASE,
    [To]            TEXT COLLATE NOCASE,
    [Date]          DOUBLE NOT NULL DEFAULT (julianday('now', 'localtime') - 2415018.5),
    LastError       TEXT DEFAULT '',
    EmailType       INT NOT NULL DEFAULT 0
);

-- Mail held for unknown senders (Cls_WaitingMail); Action is Cls_WaitingMail.ActionType.
CREATE TABLE WaitingEmail (
    WaitingMail_ID INT PRIMARY KEY NOT NULL,
    Mail_ID        TEXT COLLATE NOCASE,
    [Filename]     TEXT COLLATE NOCASE,
    [From]         TEXT COLLATE NOCASE,
    [To]           TEXT COLLATE NOCASE,
    Subject        TEXT,
    [Date]         DOUBLE NOT NULL DEFAULT (julianday('now', 'localtime') - 2415018.5),
    [Action]       INT NOT NULL DEFAULT 0
);

-- Daily counts (Cls_EmailStats), one row per day; Date is the OLE date of the day.
CREATE TABLE EmailStats (
    [Date]       DOUBLE NOT NULL,
    AnalizedMail INT NOT NULL DEFAULT 0,
    BlockedMail  INT NOT NULL DEFAULT 0,
    UnknownMail  INT NOT NULL DEFAULT 0,
    AcceptedMail INT NOT NULL DEFAULT 0,
    SentMail     INT NOT NULL DEFAULT 0
);

-- Reports mailed to the user (Cls_Report, VELMERIXReportMessage) and reminders (Cls_Remind).
CREATE TABLE ReportMessage (
    Report_ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EmailTo   TEXT COLLATE NOCASE NOT NULL DEFAULT '',
    Title     TEXT NOT NULL DEFAULT '',
    Body      TEXT NOT NULL DEFAULT '',
    SentDate  DOUBLE NOT NULL DEFAULT 0,
    isSent    INT NOT NULL DEFAULT 0
);

CREATE TABLE RemindMessage (
    Remind_ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EmailTo   TEXT COLLATE NOCASE NOT NULL DEFAULT '',
    SentDate  DOUBLE NOT NULL DEFAULT 0,
    isSent    INT NOT NULL DEFAULT 0
);

-- Automatic replies (VELMERIXAnswers): [%COMPANY%] becomes Globale.RagioneSociale. For RISERVA
-- and NONACCETTATO, TSRServer appends a new line, WebSite and "T=...&F=...&D=...", so WebSite
-- is the address of the request page up to its query string.
CREATE TABLE Answers (
    Answer_ID INTEGER PRIMARY KEY AUTOINCREMENT,
    [Type]    TEXT COLLATE NOCASE NOT NULL,
    Subject   TEXT,
    Body      TEXT,
    WebSite   TEXT,
    Active    BIT NOT NULL DEFAULT 1
);

INSERT INTO Answers ([Type], Subject, Body, WebSite, Active) VALUES
('BLOCCATO', 'Your message was not delivered',
 'Your message to [%COMPANY%] has been blocked and was not delivered.',
 '', 1),
('NONACCETTATO', 'Your message was not accepted',
 'Your message to [%COMPANY%] was not accepted: at the moment only messages from known senders are delivered. To ask to be added to the senders [%COMPANY%] accepts, open this address:',
 'http://www.productinfo.example/request?', 1),
('RISERVA', 'Your message is waiting for approval',
 'Your message to [%COMPANY%] is being held until you are recognised as a sender. To ask for it to be delivered, open this address:',
 'http://www.productinfo.example/request?', 1),
('ECCEZIONE', 'Your address has been accepted',
 'Your address has been added to the senders [%COMPANY%] accepts. Your messages will now be delivered.',
 '', 1);
