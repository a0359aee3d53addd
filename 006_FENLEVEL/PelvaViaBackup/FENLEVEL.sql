-- FENLEVEL's backup database (MariaDB, reached through ODBC by PelvaVia.Classi.Data.MSCODBC).
-- Load with: mysql < FENLEVEL.sql

CREATE DATABASE IF NOT EXISTS fenlevel CHARACTER SET utf8mb4;
USE fenlevel;

-- FENLEVEL's users (Cls_User); UserLevel is USER or ADMINISTRATOR.
CREATE TABLE IF NOT EXISTS Users (
    User_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Username VARCHAR(100) NOT NULL,
    Password VARCHAR(100) NOT NULL,
    UserLevel VARCHAR(20) NOT NULL DEFAULT 'USER',
    MyEmail VARCHAR(255) NULL
);

-- The mailboxes held in the backup (Cls_BackupEmailLocal adds each); an ADMINISTRATOR sees them all.
CREATE TABLE IF NOT EXISTS Accounts (
    Recipient VARCHAR(255) NOT NULL PRIMARY KEY
);

-- The mailboxes a USER sees.
CREATE TABLE IF NOT EXISTS Users_Account (
    User_ID INT NOT NULL,
    Recipient VARCHAR(255) NOT NULL,
    PRIMARY KEY (User_ID, Recipient)
);

-- Staging for one import (ImportForm), emptied with TRUNCATE TABLE after it.
CREATE TABLE IF NOT EXISTS Imports (
    Import_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DateMessage DATETIME NULL,
    DataMessage LONGBLOB NULL
);

-- The backed-up e-mails (Cls_BackupEmailLocal); DataMessage is the .eml, gzip-compressed.
-- Account is the mailbox the mail was backed up for; address columns hold "a@x; b@y; " lists as
-- Funzioni.MailMessage_ToStr writes them.
CREATE TABLE IF NOT EXISTS Emails (
    Email_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Account VARCHAR(255) NOT NULL DEFAULT '',
    MessageID VARCHAR(255) NULL,
    Sender VARCHAR(255) NULL,
    Recipients TEXT NULL,
    CC TEXT NULL,
    BCC TEXT NULL,
    Subject TEXT NULL,
    DateMessage DATETIME NULL,
    InsertDate DATETIME NULL,
    DataMessage LONGBLOB NOT NULL,
    INDEX (DateMessage),
    INDEX (Account)
);

-- E-mails to hand back to a mailbox at its next download (Cls_Retrieve).
CREATE TABLE IF NOT EXISTS Retrieves (
    Retrieve_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Email_ID INT NOT NULL,
    Recipient VARCHAR(255) NOT NULL,
    INDEX (Recipient)
);
