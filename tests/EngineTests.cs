/*
 * Runs VELMERIX end to end in a fresh test folder per test. It covers a mail client over TCP
 * against the local POP3 service, a raw SMTP session relayed to a local SmtpPeer as provider, the
 * engine's Connect and Disconnect, and FENLEVEL's windows for backup, headers, restore and login.
 * Setup helpers put rows where VELMERIX_Server and the settings window would put them: accounts,
 * container mail, backed-up mail and users. They start the whole program, or just the engine,
 * after copying the server build into the test folder, and queue undo steps that Dispose runs.
 * Ports come from FreePort, and the registry values the start reads are put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FENLEVEL.Forms;
using Microsoft.Win32;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using PelvaVia.Classi.Oggetti;
using VELMERIX;
using VELMERIX.Engine;
using Xunit;
using MailMessage = Rebex.Mail.MailMessage;

// VELMERIX as the mail client and the user meet it: the start, the local POP3 service over the
// container VELMERIX_Server fills, the local SMTP service, the engine's start and stop, and the
// backup in FENLEVEL with its restore.
public class EngineTests : IDisposable
{
    /// <summary>
    /// The mailbox and password used by the non-backup tests; the Pop3Peer provider is built with
    /// the same pair.
    /// </summary>
    const string User = "anna@example.test", Pass = "secret";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string dir = TestEnv.NewFolder();
    /// <summary>
    /// Undo steps queued by the helpers and the tests, run in order by Dispose.
    /// </summary>
    readonly List<Action> cleanup = new List<Action>();

    public EngineTests()
    {
        // A free port for the local POP3 service is set before anything starts it. The error list
        // is emptied so that reports carry only this test's errors.
        Globale.Pop3Srv = FreePort();
        VELMERIXErrori.ClearList();
    }

    public void Dispose()
    {
        // Each step runs on its own, so one that throws does not stop the rest.
        foreach (Action a in cleanup) try { a(); } catch (Exception) { }
        // Connect starts VELMERIX_Server.exe from the test folder: end the copies started here.
        foreach (Process p in Process.GetProcesses())
            try { if (File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(dir)) p.Kill(); } catch (Exception) { }
    }

    // ---- the jobs ----

    [Fact]
    public void Start_WithStartupArgument_StaysInTrayWithEngineListening()
    {
        // The SMTP service gets a port of its own through the registry, so the test can watch it
        // listen and then stop.
        int smtp = FreePort();
        MyAppContext app = Start(new Dictionary<string, string> { { "SMTPServer", smtp.ToString() } });
        Assert.True(app.trayIcon.Visible);
        Assert.False(app.mdiMain.Visible);
        Assert.True(app.velmerixEngine.p3Active);
        Assert.StartsWith("+OK", new Pop3Client().Greeting);
        Assert.Equal("NO-SPAM", CurrentState());
        Assert.True(Connects(smtp));

        // Closing the main window ends VELMERIX: services stopped, state removed, status log written.
        app.mdiMain.Show();
        app.mdiMain.Close();
        Assert.False(app.velmerixEngine.p3Active);
        Assert.False(Connects(smtp));
        Assert.Equal("0 rows", CurrentState());
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "TEMP"), "Status_*.log"));
    }

    [Fact]
    public void Pop3_ClientReadsAndDeletesTheContainerMail_AndGetsLaterDownloadsAtNextLogin()
    {
        Account(User, new Pop3Peer(User, Pass), true);
        byte[] first = Downloaded(User, "first");
        Engine();

        Pop3Client c = new Pop3Client().Login(User, Pass);
        // STAT's size is the byte count of the saved message, account header included, as
        // Downloaded returned it.
        Assert.Equal("+OK 1 " + first.Length, c.Cmd("STAT"));
        Assert.Equal(new[] { "1 " + first.Length }, c.Lines("LIST"));
        Assert.Equal(first, c.Retr(1));
        Assert.StartsWith("+OK", c.Cmd("DELE 1"));
        Assert.StartsWith("+OK", c.Cmd("QUIT"));
        // DELE followed by QUIT removes the mail from the container for that server and mailbox.
        Assert.Equal(0, Cls_MailContainer.SelectAll("127.0.0.1", User).Rows.Count);

        // 8-bit text, as a provider may deliver it, is served byte for byte.
        MailMessage eight = new MailMessage();
        eight.Load(new MemoryStream(Encoding.UTF8.GetBytes("Subject: second\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\nCaff\u00e8 alle tre.\r\n")));
        byte[] second = Downloaded(User, "second", eight);
        // A new session counts only the second mail, because the first was deleted.
        c = new Pop3Client().Login(User, Pass);
        Assert.Equal("+OK 1 " + second.Length, c.Cmd("STAT"));
        Assert.Equal(second, c.Retr(1));
    }

    [Fact]
    public void Smtp_MailSentThroughVELMERIXReachesTheProvider()
    {
        var provider = new SmtpPeer();
        cleanup.Add(provider.Dispose);
        // VELMERIX's SMTP service listens on its own free port and relays to the SmtpPeer set as
        // the outgoing host.
        Globale.SMTPSrv = FreePort();
        Globale.SMTP_Host = "127.0.0.1";
        Globale.SMTP_Port = provider.Port.ToString();
        var smtp = new CSMSMTPServer();
        Assert.True(smtp.Start());
        cleanup.Add(smtp.Stop);

        using (var tcp = new TcpClient("127.0.0.1", Globale.SMTPSrv) { ReceiveTimeout = 10000 })
        {
            var r = new StreamReader(tcp.GetStream(), Encoding.ASCII);
            var w = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            Assert.StartsWith("220", r.ReadLine());
            // Each command must get a 2xx or 3xx reply; DATA's 354 is the 3xx.
            foreach (string line in new[] { "HELO client", "MAIL FROM:<" + User + ">", "RCPT TO:<bob@example.test>", "DATA" })
            { w.WriteLine(line); Assert.Matches("^[23]", r.ReadLine()); }
            // The text ends in "\r\n." and WriteLine adds the last CRLF, which gives the
            // end-of-data line.
            w.WriteLine("From: " + User + "\r\nTo: bob@example.test\r\nSubject: hello bob\r\n\r\nsee you\r\n.");
            Assert.StartsWith("250", r.ReadLine());
            w.WriteLine("QUIT");
            r.ReadLine();
        }

        SmtpPeer.Received got = null;
        // Waits for the relay for up to 300 rounds of 100 ms, about 30 s, reading the received
        // list under its lock.
        for (int i = 0; i < 300 && got == null; i++) { lock (provider.Mails) got = provider.Mails.FirstOrDefault(); Thread.Sleep(100); }
        Assert.NotNull(got);
        Assert.Equal(User, got.From);
        Assert.Equal(new[] { "bob@example.test" }, got.To);
        Assert.Contains("Subject: hello bob", got.Data);
        Assert.Contains("see you", got.Data);
    }

    [Fact]
    public void StartAndStop_ChangeTheCurrentStateAndThePop3Listener()
    {
        VELMERIXMotore engine = Engine();
        Assert.Equal("NO-SPAM", CurrentState());
        Assert.True(Connects(Globale.Pop3Srv));

        // Connect returns an empty string on success; without spam control the state becomes SPAM.
        Assert.Equal("", engine.Connect(false));
        Assert.Equal("SPAM", CurrentState());
        Assert.False(engine.noSpamActive);

        Assert.Equal("", engine.Disconnect());
        Assert.False(engine.p3Active);
        Assert.False(Connects(Globale.Pop3Srv));

        // Restarting reopens the POP3 listener on the same port.
        Assert.Equal("", engine.Connect(true));
        Assert.True(Connects(Globale.Pop3Srv));
        // The downloader started at the first start goes on: a second one is not started.
        Assert.Single(Directory.GetDirectories("/proc").Where(p => { try { return File.ReadAllText(p + "/cmdline").Contains(Path.Combine(dir, "VELMERIX_Server.exe")); } catch { return false; } }));
    }

    // ---- the backup (FENLEVEL) ----

    [Fact]
    public void Backup_MailReadThroughPop3IsListedInFENLEVELForItsAccount()
    {
        string box = Box(), subject = "backup " + Guid.NewGuid();
        Account(box, new Pop3Peer(box, Pass), true, true);
        byte[] mail = Downloaded(box, subject);
        Start(Backup);
        // A start with BackupProgram on switches backup on; the database-down test below sees it
        // stay off.
        Assert.True(Globale.BackupAttivo);

        Pop3Client c = new Pop3Client().Login(box, Pass);
        // The mail is read without DELE, so it stays on the server.
        Assert.Equal(mail, c.Retr(1));
        c.Cmd("QUIT");
        // A client that leaves its mail on the server checks again: the mail is backed up once.
        Assert.StartsWith("+OK 1 ", new Pop3Client().Login(box, Pass).Cmd("STAT"));
        Assert.Equal(new[] { subject }, Listed(Fenlevel(box, "USER")));
    }

    [Fact]
    public void Headers_ShowsTheHeaderBlockOfTheChosenMail()
    {
        string box = Box(), subject = "headers " + Guid.NewGuid();
        Backed(box, subject);
        MainForm f = Fenlevel(box, "USER");
        string shown = null;
        // The Headers window opens while the click is still running, so a timer reads its text box
        // and closes it.
        var user = new System.Windows.Forms.Timer { Interval = 100 };
        user.Tick += (s, e) =>
        {
            Form h = Application.OpenForms.OfType<Headers>().FirstOrDefault();
            if (h != null) { shown = h.Controls["txtHeader"].Text; h.Close(); }
        };
        user.Start();
        Choose(f, subject, "btnHeaders");
        user.Dispose();
        Assert.Contains("Subject: " + subject + "\r\n", shown);
        // The X-VELMERIX-Account header that Backed added is shown as well.
        Assert.Contains("X-VELMERIX-Account: " + box, shown);
    }

    [Fact]
    public void Restore_HandsTheMailToTheMailboxAgainAtItsNextLogin()
    {
        string box = Box(), subject = "restore " + Guid.NewGuid();
        Account(box, new Pop3Peer(box, Pass), true, true);
        Backed(box, subject);
        // The restore is chosen before the program starts, so the started program finds the
        // request waiting.
        Choose(Fenlevel(box, "USER"), subject, "btnRestore");
        Start(Backup);

        Pop3Client c = new Pop3Client().Login(box, Pass);
        Assert.StartsWith("+OK 1 ", c.Cmd("STAT"));
        Assert.Contains("Subject: " + subject, Encoding.ASCII.GetString(c.Retr(1)));
        // Handed back once: the request is gone, and the restored copy is not backed up again.
        c.Cmd("DELE 1"); c.Cmd("QUIT");
        Assert.StartsWith("+OK 0 ", new Pop3Client().Login(box, Pass).Cmd("STAT"));
        Assert.Single(Listed(Fenlevel(box, "USER")));
    }

    [Fact]
    public void FENLEVEL_ListsTheMailToItsAccountsUsersAndTheAdministratorOnly()
    {
        string box = Box(), subject = "account " + Guid.NewGuid();
        Backed(box, subject);
        // Box() gives a different mailbox, so this user is not linked to the mail's mailbox; the
        // administrator sees the mail anyway.
        Assert.DoesNotContain(subject, Listed(Fenlevel(Box(), "USER")));
        Assert.Contains(subject, Listed(Fenlevel(Box(), "ADMINISTRATOR")));
    }

    [Fact]
    public void Login_FirstLoginCreatesTheAdministrator_AWrongPasswordIsRefused()
    {
        // With no users left, the first login takes the administrator path.
        Sql("DELETE FROM Users");
        Login first = LogIn("admin", "pw");
        Assert.Equal(DialogResult.OK, first.DialogResult);
        Assert.Equal("ADMINISTRATOR", first.Utente.level);
        // The table keeps no password in plain text, and the password still logs in.
        Assert.NotEqual("pw", new MSCODBC().GetDataTable("SELECT Password FROM Users").Rows[0][0]);
        Assert.Equal(DialogResult.OK, LogIn("admin", "pw").DialogResult);

        var user = new System.Windows.Forms.Timer { Interval = 100 };
        // Message boxes are found by the name of their form type and closed, so the refused
        // login's notice does not block.
        user.Tick += (s, e) => { foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => m.GetType().Name == "MessageBoxForm").ToList()) m.Close(); };
        user.Start();
        Login wrong = LogIn("admin", "wrong");
        user.Dispose();
        Assert.NotEqual(DialogResult.OK, wrong.DialogResult);
        Assert.Null(wrong.Utente);
    }

    [Fact]
    public void Backup_WithTheDatabaseDown_MailIsServedWithoutIt()
    {
        string box = Box(), subject = "down " + Guid.NewGuid();
        Account(box, new Pop3Peer(box, Pass), true, true);
        byte[] mail = Downloaded(box, subject);
        // CurrentBackupUser "nobody" leaves backup off while the rest of the program runs.
        Start(new Dictionary<string, string>(Backup) { { "CurrentBackupUser", "nobody" } });
        Assert.False(Globale.BackupAttivo);

        Assert.Equal(mail, new Pop3Client().Login(box, Pass).Retr(1));
        // Set back to root so FENLEVEL's list can be read, and the mail must not be in it.
        Globale.CurrentBackupUser = "root";
        Assert.DoesNotContain(subject, Listed(Fenlevel(box, "USER")));
    }

    // ---- the branches they rest on ----

    [Fact]
    public void Pop3_WrongPasswordIsRefusedAndNotStored_TheRightOneIs()
    {
        Account(User, new Pop3Peer(User, Pass), true);
        Engine();
        var c = new Pop3Client();
        c.Cmd("USER " + User);
        // USER is accepted; the refusal comes with PASS, and no PopDownload row is written.
        Assert.StartsWith("-ERR", c.Cmd("PASS wrong"));
        Assert.Empty(Cls_PopDownload.SelectAll().Rows);
        new Pop3Client().Login(User, Pass);
        // The successful login records its password in the single PopDownload row.
        Assert.Equal(Pass, Cls_PopDownload.SelectAll().Rows.Cast<DataRow>().Single()["Password"]);
    }

    [Fact]
    public void Pop3_AddressWithoutPop3ServerGetsTheConfigurationNotice()
    {
        Engine();
        // No account was made for this address, yet the login passes and the mailbox holds only
        // the notice.
        Pop3Client c = new Pop3Client().Login("new@example.test", "any");
        Assert.StartsWith("+OK 1 ", c.Cmd("STAT"));
        string notice = Encoding.ASCII.GetString(c.Retr(1));
        Assert.Contains("Subject: VELMERIX ADMIN - POP3 MESSAGE", notice);
        Assert.Contains("not configured or is not registered", notice);
    }

    [Fact]
    public void Pop3_ReportMailboxGetsTheReport_ListedOnceBesideTheContainerMail()
    {
        Account(User, new Pop3Peer(User, Pass), true);
        Globale.ReportMail = User;
        // Code 13 and the text appear in the report as "(13) Cant send the queued mail".
        VELMERIXErrori.AddErrore("Cant send the queued mail", 13);
        byte[] mail = Downloaded(User, "Dave third");
        Engine();
        Pop3Client c = new Pop3Client().Login(User, Pass);
        List<string> list = c.Lines("LIST");
        byte[][] got = { c.Retr(1), c.Retr(2) };
        // The report comes after the container mail as number 2, and both sizes are listed.
        Assert.Equal(new[] { "1 " + got[0].Length, "2 " + got[1].Length }, list);
        Assert.Equal(mail, got[0]);
        string report = Encoding.ASCII.GetString(got[1]);
        Assert.Contains("Subject: VELMERIX ADMIN - REPORT MESSAGE", report);
        Assert.Contains("(13) Cant send the queued mail", report);

        // DELE 2 removes the report, the mail numbered 1 stays.
        c.Cmd("DELE 2"); c.Cmd("QUIT");
        Assert.Equal("Dave third", new Cls_MailContainer(Cls_MailContainer.SelectAll("127.0.0.1", User).Rows.Cast<DataRow>().Single()).emaildata.Subject);
    }

    [Fact]
    public void Pop3_ReportThatCannotBeBuilt_LeavesTheMailboxReadable()
    {
        Account(User, new Pop3Peer(User, Pass), true);
        Globale.ReportMail = User;
        // Two mails wait in OUTSMTP; the one whose sending failed has lost its file, so the report cannot attach it.
        Funzioni.Local_SendMail(Message("carl@example.test", "bob@example.test", "waiting"), Funzioni.TypeEmail.CSMNORMAL);
        Funzioni.Local_SendMail(Message("carl@example.test", "bob@example.test", "failed"), Funzioni.TypeEmail.CSMNORMAL);
        var failed = new Cls_OutgoingMail();
        // GetTable(-1) returns both queued rows. The second one, "failed", gets an error text and
        // then loses its file.
        failed.SelectMailUscita(Cls_OutgoingMail.GetTable(-1).Rows[1]);
        failed.lasterror = "550 mailbox unavailable";
        failed.UpdateMailUscita();
        File.Delete(Path.Combine(dir, "OUTSMTP", failed.filename));
        byte[] mail = Downloaded(User, "fourth");
        Engine();
        // Mail number 1 still comes back whole even though the report cannot be built.
        Assert.Equal(mail, new Pop3Client().Login(User, Pass).Retr(1));
    }

    [Fact]
    public void Pop3_MailboxWithUnsentMailGetsTheUnsentNotice()
    {
        Account(User, new Pop3Peer(User, Pass), true);
        // Queued as the SMTP service queues a client's mail: a file in OUTSMTP and its OutgoingEmail row.
        MailMessage queued = Message(User, "bob@example.test", "still here");
        Funzioni.Local_SendMail(queued, Funzioni.TypeEmail.CSMNORMAL);
        Engine();
        Pop3Client c = new Pop3Client().Login(User, Pass);
        string notice = Encoding.ASCII.GetString(c.Retr(1));
        Assert.Contains("Subject: VELMERIX ADMIN - UNSENT E-MAIL MESSAGE", notice);
        // The notice names the queued mail by its subject, followed by a period.
        Assert.Contains("Subject: still here.", notice);
    }

    [Fact]
    public void Backup_LeavesOutAccountsWithBackupOffAndExpiredAccounts()
    {
        MailMessage m = Message("carl@example.test", User, "backup rule");
        // Only the backup flag and the contract vary. The expiry is 30 days away, so EXPD is
        // refused on its contract alone.
        Func<bool, string, bool> backedUp = (on, contract) =>
            Funzioni.CheckBackup(new Cls_MyeMail { backupdata = on, contracttype = contract, expiredate = DateTime.Now.AddDays(30).ToOADate() }, m);
        Assert.True(backedUp(true, "CERT"));
        Assert.False(backedUp(false, "CERT"));
        Assert.False(backedUp(true, "EXPD"));
    }

    [Fact]
    public void Connect_WithoutVELMERIXServerBesideIt_ReturnsTheErrorAndDoesNotListen()
    {
        // CopyServer is not called here, so the test folder holds no VELMERIX_Server.exe.
        var engine = new VELMERIXMotore(null);
        cleanup.Add(() => engine.Disconnect());
        Assert.NotEqual("", engine.Connect(true));
        Assert.False(engine.p3Active);
    }

    // ---- setup ----

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back and released for the service
        // to take.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static bool Connects(int port)
    {
        // A refused connection throws SocketException and reads as false.
        try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
    }

    static string CurrentState()
    {
        DataTable t = Cls_CurrentState.SelectAll();
        // One row gives its state text; otherwise the row count is returned, so a removed state
        // reads "0 rows".
        return t.Rows.Count == 1 ? t.Rows[0][0].ToString() : t.Rows.Count + " rows";
    }

    // Connect starts VELMERIX_Server.exe from the program's folder: the test folder gets a copy of the build.
    void CopyServer()
    {
        // The build's bin folder, two levels above the test's base folder. Its DLLs and every
        // VELMERIX_Server.exe* file are copied.
        string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin");
        foreach (string f in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "VELMERIX_Server.exe*")))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
    }

    // VELMERIX as the user starts it ("startup"). SplashScreen reads the settings from the registry,
    // the folder from the executable's path unless PercorsoVELMERIX is set there: the program's own
    // values are set there for the time of the start.
    MyAppContext Start(Dictionary<string, string> values)
    {
        CopyServer();
        // PercorsoVELMERIX points the program at the test folder and Pop3Server at the port chosen
        // in the constructor. SMTPServer gets a free port unless the test gave one.
        values = new Dictionary<string, string>(values) { { "PercorsoVELMERIX", dir }, { "Pop3Server", Globale.Pop3Srv.ToString() } };
        if (!values.ContainsKey("SMTPServer")) values["SMTPServer"] = FreePort().ToString();
        MyAppContext app;
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Certified Security Email sl\\VELMERIX"))
        {
            // The previous values are kept, null for those that were absent. The finally block
            // puts them back, deleting the absent ones, even if the start throws.
            var old = values.Keys.ToDictionary(n => n, n => key.GetValue(n));
            foreach (var kv in values) key.SetValue(kv.Key, kv.Value);
            try { app = new MyAppContext(new[] { "startup" }); }
            finally { foreach (var kv in old) if (kv.Value == null) key.DeleteValue(kv.Key, false); else key.SetValue(kv.Key, kv.Value); }
        }
        // Undoes the start: backup flag off, engine and SMTP service stopped, tray icon and main
        // window disposed.
        cleanup.Add(() => { Globale.BackupAttivo = false; app.velmerixEngine.Disconnect(); app.SMTPServer.Stop(); app.trayIcon.Dispose(); app.mdiMain.Dispose(); });
        return app;
    }

    static readonly Dictionary<string, string> Backup = new Dictionary<string, string> { { "BackupProgram", "True" } };

    // A mailbox of its own for each backup test: the backup database outlives the tests.
    static string Box() { return "box" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.test"; }

    // A mail VELMERIX backed up for the mailbox, as VELMERIX_Server marks it.
    static void Backed(string box, string subject)
    {
        MailMessage m = Message("carl@example.test", box, subject);
        Funzioni.AddVELMERIXHeader(ref m, "X-VELMERIX-Account", box);
        Assert.True(new PelvaViaBackup.FENLEVEL().AddMail(m));
    }

    internal static void Sql(string sql, params object[] values)
    {
        var cmd = new OdbcCommand(sql, new MSCODBC().connessione);
        // ODBC placeholders are positional "?", so each value is added in order under the same
        // name.
        foreach (object v in values) cmd.Parameters.Add(new OdbcParameter("p", v));
        cmd.Connection.Open();
        cmd.ExecuteNonQuery();
        cmd.Connection.Close();
    }

    internal static Login LogIn(string name, string password)
    {
        var login = new Login();
        // The window is shown so its controls are live, filled in, confirmed by clicking OK, then
        // hidden. The caller reads DialogResult and Utente from it.
        login.Show();
        login.Controls["txtUsername"].Text = name;
        login.Controls["txtPassword"].Text = password;
        ((Button)login.Controls["btnOk"]).PerformClick();
        login.Hide();
        return login;
    }

    // FENLEVEL's main window for a new user of the mailbox, logged in through the login window.
    MainForm Fenlevel(string box, string level)
    {
        string name = "user" + Guid.NewGuid().ToString("N");
        // The password is stored as Cls_User.Hash(name, "pw"). The user is then linked to the
        // mailbox by looking up its new User_ID by name.
        Sql("INSERT INTO Users (Username, Password, UserLevel) VALUES (?, ?, ?)", name, FENLEVEL.Classi.Cls_User.Hash(name, "pw"), level);
        Sql("INSERT INTO Users_Account (User_ID, Recipient) SELECT User_ID, ? FROM Users WHERE Username = ?", box, name);
        var f = new MainForm(LogIn(name, "pw").Utente);
        f.Show();
        cleanup.Add(f.Dispose);
        return f;
    }

    internal static List<string> Listed(MainForm f)
    {
        // The Subject cell of each grid row, in grid order.
        return ((DataGridView)f.Controls["dgvEmails"]).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Subject"].Value.ToString()).ToList();
    }

    // The user selects the mail's row and presses the button.
    static void Choose(MainForm f, string subject, string button)
    {
        var grid = (DataGridView)f.Controls["dgvEmails"];
        // Single throws unless exactly one row has the subject.
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["Subject"].Value.ToString() == subject).Cells["Subject"];
        ((Button)f.Controls[button]).PerformClick();
    }

    // The engine as SplashScreen starts it, with spam control.
    VELMERIXMotore Engine()
    {
        CopyServer();
        var engine = new VELMERIXMotore(null);
        cleanup.Add(() => engine.Disconnect());
        // Connect(true) starts with spam control and must return an empty string.
        Assert.Equal("", engine.Connect(true));
        return engine;
    }

    // An account as the settings window saves it, its POP3 server the provider.
    void Account(string address, Pop3Peer provider, bool registered, bool backup = false)
    {
        cleanup.Add(provider.Dispose);
        // The account is created with defaults, then read back and filled in: the provider's
        // address and port, the address as user name, and the backup flag.
        Cls_MyeMail.CreateNewEmail(address);
        var myem = new Cls_MyeMail();
        Assert.True(myem.getEmail(address));
        myem.pop3server = "127.0.0.1";
        myem.port = provider.Port;
        myem.username = address;
        myem.backupdata = backup;
        Assert.Equal(1, myem.UpdateMyeMailData());
        if (registered) myem.UpdateMyeMailRegister(true);
    }

    static MailMessage Message(string from, string to, string subject)
    {
        var m = new MailMessage();
        m.From.Add(new Rebex.Mime.Headers.MailAddress(from));
        m.To.Add(new Rebex.Mime.Headers.MailAddress(to));
        m.Subject = subject;
        // The ".leading dot" line has to be dot-stuffed on the wire, so byte-exact reads also
        // check the stuffing and its undoing.
        m.BodyText = "Hello.\r\n.leading dot\r\nBye.";
        return m;
    }

    // A mail VELMERIX_Server downloaded for the mailbox, put in the container as it does; returns its bytes.
    static byte[] Downloaded(string mailbox, string subject, MailMessage m = null)
    {
        var mc = new Cls_MailContainer();
        m = m ?? Message("carl@example.test", mailbox, subject);
        Funzioni.AddVELMERIXHeader(ref m, "X-VELMERIX-Account", mailbox);
        mc.emaildata = m;
        mc.isbackup = true;
        mc.popmessageid = "<" + Guid.NewGuid() + ">";
        mc.popserver = "127.0.0.1";
        mc.userid = mailbox;
        Assert.Equal(1, mc.InsertMailContainer());
        var ms = new MemoryStream();
        // Saved after the account header was added, so the returned bytes are what RETR must give
        // back.
        mc.emaildata.Save(ms);
        return ms.ToArray();
    }

    // The mail client: POP3 over TCP on 127.0.0.1:Globale.Pop3Srv, every read bounded.
    class Pop3Client
    {
        readonly NetworkStream s;
        public readonly string Greeting;

        public Pop3Client()
        {
            // Reads give up after 20 s instead of hanging, and the greeting is read first.
            var tcp = new TcpClient("127.0.0.1", Globale.Pop3Srv) { ReceiveTimeout = 20000 };
            s = tcp.GetStream();
            Greeting = Line();
        }

        public Pop3Client Login(string user, string pass)
        {
            Assert.StartsWith("+OK", Cmd("USER " + user));
            Assert.StartsWith("+OK", Cmd("PASS " + pass));
            return this;
        }

        byte[] RawLine()
        {
            var b = new List<byte>();
            int c;
            // Reads byte by byte up to and including LF. At end of stream it returns what was
            // read, which is empty if nothing was.
            while ((c = s.ReadByte()) >= 0) { b.Add((byte)c); if (c == '\n') break; }
            return b.ToArray();
        }

        string Line() { return Encoding.ASCII.GetString(RawLine()).TrimEnd('\r', '\n'); }

        public string Cmd(string line)
        {
            // Sends one command line and returns the single reply line; multi-line replies go
            // through Lines or Retr.
            byte[] b = Encoding.ASCII.GetBytes(line + "\r\n");
            s.Write(b, 0, b.Length);
            return Line();
        }

        public List<string> Lines(string cmd)
        {
            Assert.StartsWith("+OK", Cmd(cmd));
            var lines = new List<string>();
            // Reads the lines after the +OK until the lone ".".
            for (string l = Line(); l != "."; l = Line()) lines.Add(l);
            return lines;
        }

        // The message as sent, dot-stuffing undone: the bytes between the +OK line and ".".
        public byte[] Retr(int n)
        {
            Assert.StartsWith("+OK", Cmd("RETR " + n));
            var msg = new List<byte>();
            // Raw lines keep their CRLF so the message bytes match exactly, and "." followed by
            // CRLF ends the message.
            for (byte[] l = RawLine(); Encoding.ASCII.GetString(l) != ".\r\n"; l = RawLine())
            {
                // An empty read means the connection ended before the end line, which fails here
                // instead of looping.
                Assert.NotEmpty(l);
                // A leading dot on a longer line is removed, so "..leading dot\r\n" gives
                // ".leading dot\r\n".
                msg.AddRange(l.Length > 1 && l[0] == '.' ? l.Skip(1) : l);
            }
            return msg.ToArray();
        }
    }
}
