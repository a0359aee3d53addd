/*****************************************************************
 *** Classe Globale per salvare tutte le variabili pubbliche per
 *** tutto il programma
 * **************************************************************/

using System;
using Microsoft.Win32;

namespace PelvaVia
{
    /// <summary>
    /// Process-wide settings; they hold defaults until ReadSettings runs and change again on each
    /// later call.
    /// </summary>
    public static class Globale
    {
        #region PROPRIETA PUBBLICHE

        // crea una variabile per la versione del programma
        public static Classi.Funzioni.ProgramVersion CurrentVersion;

        // sigla azienda
        public static string CodiceAzienda;

        // percosro file velmerix
        public static string PercorsoVELMERIX;

        // percorso fenlevel
        public static string PercorsoFENLEVEL;

        // email dello spam
        public static string SpamEmail;

        // email del programma
        public static string MailVELMERIX;

        // host SMTP
        public static string SMTP_Host;

        // password SMTP
        public static string SMTP_Password;

        // porta SMTP
        public static string SMTP_Port;

        // username SMTP
        public static string SMTP_Username;

        // tempo di attesa in millisecondi per riandare sui server pop3
        public static int TempoAttesaMilli;

        // tentativi massimi di connessione a POP3 e SMTP
        public static int MaxTentativi;

        // cancella il file temporaneo dopo che lo ha usato
        public static bool CancellaFileTemp;

        // autolancio fenlevel all'avvio dell'applicazione
        public static bool AutoLaunch;

        // aspetta tot giioni prima di leggere l'email
        public static int WaitDays;

        // aspetta lo spam
        public static bool WaitSpam;

        // pop3 port server
        public static int Pop3Srv;

        // smtp port server
        public static int SMTPSrv;

        // smtp security type
        public static string SMTPSecurity;

        // smtp authentication
        public static string SMTPAuthentication;

        // current language
        public static string CurrentLanguage;

        // variabile che conta il totale Caratteri presenti su Chiavi.txt
        public static int TotaleCaratteriCert;

        // formato del certificato
        public static string CertificateExtension;

        // email per ricevere i rapporti giornalieri
        public static string ReportMail;

        // Ragione Sociale aziendale dell'utilizzatore
        public static string RagioneSociale;

        // se false VELMERIXBackup non e' installato
        public static bool VELMERIXBackupInstalled;

        // current backup server
        public static string CurrentBackupServer;

        // current backup username
        public static string CurrentBackupUser;

        // current backup password
        public static string CurrentBackupPassword;

        public static bool BackupAttivo;

        #endregion

        #region METODI PUBBLICI

        /// <summary>
        /// Sets every value to its default first, then overrides each one from
        /// HKLM\Software\Certified Security Email sl\VELMERIX if that value exists, so a missing key or
        /// value keeps the default.
        /// </summary>
        public static void ReadSettings(string execPath, Classi.Funzioni.ProgramVersion prgVer)
        {
            RegistryKey regkey;

            regkey = Registry.LocalMachine.OpenSubKey("Software");

            CurrentVersion = prgVer;

            // inizializza tutte le varibili a blank
            CodiceAzienda = "TMP";
            // Default paths are relative to the executable's folder, for example C:\App\velmerix.exe
            // gives C:\App and C:\App\FENLEVEL.exe.
            PercorsoVELMERIX = System.IO.Path.GetDirectoryName(execPath);
            PercorsoFENLEVEL = System.IO.Path.GetDirectoryName(execPath) + "\\FENLEVEL.exe";
            SpamEmail = "";
            ReportMail = "";
            MailVELMERIX = "";
            SMTP_Host = "";
            SMTP_Password = "";
            SMTP_Port = "25";
            SMTP_Username = "";
            TempoAttesaMilli = 100;
            MaxTentativi = 10;
            CancellaFileTemp = true;
            AutoLaunch = false;
            WaitDays = 1;
            WaitSpam = false;
            Pop3Srv = 110;
            SMTPSrv = 25;
            SMTPSecurity = "Unsecure";
            CurrentLanguage = "ENGLISH";
            TotaleCaratteriCert = 20;
            CertificateExtension = "BMP";
            RagioneSociale = "";
            VELMERIXBackupInstalled = false; // inizializza sempre il backup su false, poi lo riporta su true se lo trova
            CurrentBackupServer = "localhost";
            CurrentBackupUser = "root";
            CurrentBackupPassword = "";

            // Each step runs only if the parent key opened, so a missing level leaves regkey null
            // and the whole registry block is skipped; each parent is closed once its child is open.
            if (regkey != null)
                using (RegistryKey parent = regkey) regkey = parent.OpenSubKey("Certified Security Email sl");
            if (regkey != null)
                using (RegistryKey parent = regkey) regkey = parent.OpenSubKey("VELMERIX");

            if (regkey != null)
            {
                if (regkey.GetValue("Sigla") != null)
                    CodiceAzienda = regkey.GetValue("Sigla").ToString();
                if (regkey.GetValue("RagioneSociale") != null)
                    RagioneSociale = regkey.GetValue("RagioneSociale").ToString();
                if (regkey.GetValue("PercorsoVELMERIX") != null)
                    PercorsoVELMERIX = regkey.GetValue("PercorsoVELMERIX").ToString();
                if (regkey.GetValue("PercorsoFENLEVEL") != null)
                    PercorsoFENLEVEL = regkey.GetValue("PercorsoFENLEVEL").ToString();

                if (regkey.GetValue("SpamEmail") != null)
                    SpamEmail = regkey.GetValue("SpamEmail").ToString();
                if (regkey.GetValue("ReportEmail") != null)
                    ReportMail = regkey.GetValue("ReportEmail").ToString();
                if (regkey.GetValue("MailVELMERIX") != null)
                    MailVELMERIX = regkey.GetValue("MailVELMERIX").ToString();

                if (regkey.GetValue("SMTP_Host") != null)
                    SMTP_Host = regkey.GetValue("SMTP_Host").ToString();
                if (regkey.GetValue("SMTP_Password") != null)
                    SMTP_Password = regkey.GetValue("SMTP_Password").ToString();
                if (regkey.GetValue("SMTP_Port") != null)
                    SMTP_Port = regkey.GetValue("SMTP_Port").ToString();
                if (regkey.GetValue("SMTP_Username") != null)
                    SMTP_Username = regkey.GetValue("SMTP_Username").ToString();

                // A value that is present but not parseable throws out of ReadSettings, and the
                // error file paths below are then not set.
                if (regkey.GetValue("TempoAttesaMilli") != null)
                    TempoAttesaMilli = System.Convert.ToInt32(regkey.GetValue("TempoAttesaMilli").ToString());
                if (regkey.GetValue("MaxTentativi") != null)
                    MaxTentativi = System.Convert.ToInt32(regkey.GetValue("MaxTentativi").ToString());
                if (regkey.GetValue("CancellaFileTemp") != null)
                    CancellaFileTemp = System.Convert.ToBoolean(regkey.GetValue("CancellaFileTemp").ToString());
                if (regkey.GetValue("AutoLaunch") != null)
                    AutoLaunch = System.Convert.ToBoolean(regkey.GetValue("AutoLaunch").ToString());
                if (regkey.GetValue("WaitDays") != null)
                    WaitDays = System.Convert.ToInt32(regkey.GetValue("WaitDays").ToString());
                if (regkey.GetValue("WaitSpam") != null)
                    WaitSpam = System.Convert.ToBoolean(regkey.GetValue("WaitSpam").ToString());

                if (regkey.GetValue("Pop3Server") != null)
                    Pop3Srv = System.Convert.ToInt32(regkey.GetValue("Pop3Server").ToString());
                if (regkey.GetValue("SMTPServer") != null)
                    SMTPSrv = System.Convert.ToInt32(regkey.GetValue("SMTPServer").ToString());

                if (regkey.GetValue("CurrentLanguage") != null)
                    CurrentLanguage = regkey.GetValue("CurrentLanguage").ToString();
                // Parsed with bool.Parse, so only "True" or "False" are accepted, ignoring case
                // and surrounding spaces; VELMERIXBackupInstalled stays false unless this value is
                // present.
                if (regkey.GetValue("BackupProgram") != null)
                    VELMERIXBackupInstalled = bool.Parse(regkey.GetValue("BackupProgram").ToString());

                if (regkey.GetValue("SMTPSecurity") != null)
                    SMTPSecurity = regkey.GetValue("SMTPSecurity").ToString();
                // SMTPAuthentication gets no default above, so it stays null when the value is
                // absent.
                if (regkey.GetValue("SMTPAuthentication") != null)
                    SMTPAuthentication = regkey.GetValue("SMTPAuthentication").ToString();

                if (regkey.GetValue("CurrentBackupServer") != null)
                    CurrentBackupServer = regkey.GetValue("CurrentBackupServer").ToString();
                if (regkey.GetValue("CurrentBackupUser") != null)
                    CurrentBackupUser = regkey.GetValue("CurrentBackupUser").ToString();
                if (regkey.GetValue("CurrentBackupPassword") != null)
                    CurrentBackupPassword = regkey.GetValue("CurrentBackupPassword").ToString();

                regkey.Close();
            }

            // Done last so the folders follow any PercorsoVELMERIX override read from the registry;
            // VELMERIXErrori writes its log files into this folder.
            Classi.VELMERIXErrori.filename = PercorsoVELMERIX + "\\ERRORS";
            Classi.VELMERIXStatus.filename = PercorsoVELMERIX + "\\TEMP";


        }
        #endregion
    }
}
