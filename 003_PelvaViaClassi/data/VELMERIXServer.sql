-- VELMERIXServer.accdb: the database VELMERIX and VELMERIX_Server share through DataLayer
-- (Cls_CurrentState, Cls_PopDownload, Cls_DownloadMail, Cls_MailContainer, VELMERIXErrori.SaveToDB).
-- SQLite text standing in for the Access file: the build runs it through sqlite3 into
-- bin/data/VELMERIXServer.accdb, which stubs/AccessDb opens. Types as the code's casts expect:
-- INT -> Int32, BIT -> bool, DATETIME -> DateTime, BLOB -> byte[]; INTEGER PRIMARY KEY
-- AUTOINCREMENT is an AutoNumber. Text compares without case, as in Access.

-- One row while VELMERIX runs: "NO-SPAM" or another state; TSRServer reads column 0.
CREATE TABLE CurrentState (
    CurrState TEXT COLLATE NOCASE
);

-- Accounts VELMERIX asks the server to download; Download_ID and DateCreate are the database's.
CREATE TABLE PopDownload (
    Download_ID  INTEGER PRIMARY KEY AUTOINCREMENT,
    MyEmail_ID   INT NOT NULL DEFAULT 0,
    PopServer    TEXT COLLATE NOCASE,
    UserID       TEXT COLLATE NOCASE,
    Password     TEXT,
    ErrorMessage TEXT,
    Recipient    TEXT COLLATE NOCASE,
    DateCreate   DATETIME NOT NULL DEFAULT (datetime('now', 'localtime'))
);

-- Downloaded messages kept for the local POP3 server.
CREATE TABLE MailContainer (
    MailContainer_ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EmailData        BLOB,
    UserID           TEXT COLLATE NOCASE,
    PopServer        TEXT COLLATE NOCASE,
    IsRead           BIT NOT NULL DEFAULT 0,
    IsBackup         BIT NOT NULL DEFAULT 0,
    PopMessageID     TEXT,
    EncryptionType   TEXT,
    FileLength       INT NOT NULL DEFAULT 0,
    NoBackup         BIT NOT NULL DEFAULT 0
);

-- The numbered list of one mailbox's messages for a POP3 session.
CREATE TABLE DownloadMail (
    DownloadMail_ID  INTEGER PRIMARY KEY AUTOINCREMENT,
    Position         INT NOT NULL DEFAULT 0,
    MailContainer_ID INT NOT NULL DEFAULT 0,
    PopServer        TEXT COLLATE NOCASE,
    UserID           TEXT COLLATE NOCASE
);

CREATE TABLE Errors (
    Error_ID     INTEGER PRIMARY KEY AUTOINCREMENT,
    ErrorMessage TEXT,
    ErrorCode    INT,
    ErrorDate    DATETIME NOT NULL DEFAULT (datetime('now', 'localtime'))
);
