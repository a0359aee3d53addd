/*
 * Runs the VELMERIX_Server worker against a POP3 peer and checks what each downloaded mail leaves
 * behind: rows in the client database, messages in MailContainer, queued outgoing replies, and
 * whatever is still on the provider. The constructor gives each test a fresh folder. It also
 * points the server's settings at the test database, creates one account bound to the peer's port,
 * writes a current state and starts a long-sleeping process named VELMERIX. Each test fills the
 * mailbox with Deliver, Service or raw text, then runs Check once or more. Afterwards it reads
 * results through Client, Container, Outgoing and OutFile.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DataLayer;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using PelvaVia.Classi.Oggetti;
using Rebex.Mail;
using Rebex.Mime.Headers;
using VELMERIX_Server;
using Xunit;

// VELMERIX_Server's worker as MyAppContext runs it: one account whose provider mailbox is a
// Pop3Peer, VELMERIX "running" (a process of that name and a CurrentState row), one check.
public class ServerTests : IDisposable
{
    /// <summary>
    /// The single account every mail built by Mail is addressed to; the X-VELMERIX-Account header
    /// and the authorization data are checked against it.
    /// </summary>
    const string Account = "anna@provider.test";
    readonly string dir;
    /// <summary>
    /// The peer accepts user "anna" with password "secret"; its Messages list is the mailbox the
    /// worker downloads from and deletes from, so an empty list after a check means every message
    /// was removed.
    /// </summary>
    readonly Pop3Peer provider = new Pop3Peer("anna", "secret");
    readonly Cls_MyeMail account;
    /// <summary>
    /// Kept so Dispose can end it, and so one test can kill it early to show the worker stopping on
    /// its own.
    /// </summary>
    readonly Process velmerix;

    public ServerTests()
    {
        dir = TestEnv.NewFolder();
        // The server's settings object is reached by reflection on its assembly, and
        // ServerDataSource and ProviderName are overwritten so the worker opens the same database
        // the helpers below query.
        object settings = typeof(TSRServer).Assembly.GetType("VELMERIX_Server.Properties.Settings").GetProperty("Default").GetValue(null);
        settings.GetType().GetProperty("ServerDataSource").SetValue(settings, Cls_PopDownload.cString);
        settings.GetType().GetProperty("ProviderName").SetValue(settings, TestEnv.Provider);
        // The error list is shared and static, so it is emptied here; otherwise errors from an
        // earlier test could satisfy or disturb the search in
        // FailedRunIsLoggedAndTheNextCheckRunsAgain.
        VELMERIXErrori.ClearList();
        account = Cls_MyeMail.CreateNewEmail(Account);
        // Loopback plus the peer's port makes the worker's download go to the in-process mailbox.
        account.pop3server = "127.0.0.1";
        account.port = provider.Port;
        account.username = "anna";
        account.UpdateMyeMailData();
        // A row must exist for the worker to keep going; ServerEndsWhenCurrentStateIsEmpty removes
        // it and expects the server to end.
        State("NO-SPAM");
        string exe = Path.Combine(dir, "TEMP", "VELMERIX");
        // /bin/sleep copied into TEMP under the name VELMERIX gives a process of that name; 120
        // seconds outlasts any single test.
        File.Copy("/bin/sleep", exe);
        velmerix = Process.Start(exe, "120");
    }

    public void Dispose()
    {
        provider.Dispose();
        // One test has already killed the process, so Kill is only called while it still runs.
        if (!velmerix.HasExited) velmerix.Kill();
    }

    /// <summary>
    /// Every CurrentState row is deleted first, so at most one remains; passing null leaves the
    /// table empty.
    /// </summary>
    static void State(string state)
    {
        Cls_CurrentState.DeleteCurrentState();
        if (state != null) new Cls_CurrentState { currstate = state }.InsertCurrentState();
    }

    bool Check() { return Check(new TSRServer()); }

    // What VELMERIXMotore stores at the client's login, then one check of the worker.
    bool Check(TSRServer server)
    {
        // A new PopDownload row is inserted on every call, so a test calling Check twice leaves
        // two login records.
        Cls_PopDownload pop = new Cls_PopDownload { myemail_id = account.myEmail_id, popserver = account.pop3server, password = "secret", recipient = Account, userid = "anna", errormessage = "" };
        pop.InsertPopDownload();
        bool ended = false;
        // Each call adds another handler, so a reused server collects one per check; only the
        // handler of this call sets this call's flag.
        server.OnDispose += (s, e) => ended = true;
        // One synchronous check run; the tests expect false while the worker keeps going and true
        // when it ends itself (empty state).
        server.CheckStatus(null);
        // Stop is non-public and is invoked by reflection after the run, so the server can be
        // checked again or dropped.
        typeof(TSRServer).GetMethod("Stop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(server, null);
        return ended;
    }

    static MailMessage Mail(string from, string subject)
    {
        MailMessage m = new MailMessage();
        m.From.Add(from);
        m.To.Add(Account);
        m.Subject = subject;
        m.BodyText = "Hello Anna";
        // The Message-ID gets the sender's domain after the '@'; a from without '@' would make
        // Split(...)[1] throw.
        m.MessageId = new MessageId(Guid.NewGuid().ToString("N") + "@" + from.Split('@')[1]);
        return m;
    }

    static string Raw(MailMessage m)
    {
        MemoryStream s = new MemoryStream();
        // The message is serialised to memory and decoded as UTF-8, the text the peer then serves
        // as the raw mail.
        m.Save(s);
        return Encoding.UTF8.GetString(s.ToArray());
    }

    void Deliver(params MailMessage[] mails) { foreach (MailMessage m in mails) provider.Messages.Add(Raw(m)); }

    // The code image the VELMERIX services attach, made as VELMERIXSmtp.Spedisci makes it.
    MailMessage Service(MailMessage m, VELMERIXSmtp.TipoMessaggio type, string key, string address)
    {
        // The same file name is reused for every service mail; the image is written, attached,
        // then removed from disk.
        string bmp = Path.Combine(dir, "OUTSMTP", "001.BMP");
        // GenerateBMP must report success, or the service mail would reach the worker without its
        // code image.
        Assert.True(Funzioni.GenerateBMP(bmp, Funzioni.CodexAttachment(type, key, address)));
        m.Attachments.Add(new Attachment(bmp));
        File.Delete(bmp);
        return m;
    }

    static DataTable Client(string sql) { return new VELMERIXDb().GetDataSet(sql).Tables[0]; }

    // The mail left for VELMERIX; the licence reminder every new (trial) account gets is left out
    // unless asked for.
    static string[] Container(bool reminder = false)
    {
        // Each EmailData blob is decoded as UTF-8 so tests can search the raw headers and body as
        // text.
        return new CommandSql("SELECT EmailData FROM MailContainer").ExecuteSelect().Rows.Cast<DataRow>()
            .Select(r => Encoding.UTF8.GetString((byte[])r[0])).Where(m => reminder || !m.Contains("REMIND MESSAGE")).ToArray();
    }

    static DataTable Outgoing(Funzioni.TypeEmail type)
    {
        // The enum's numeric value is put straight into the WHERE clause.
        return Client("SELECT * FROM OutgoingEmail WHERE EmailType = " + (int)type);
    }

    static string OutFile(DataRow r)
    {
        MailMessage m = new MailMessage();
        m.Load(Path.Combine(Globale.PercorsoVELMERIX, "OUTSMTP", r["Filename"].ToString()));
        // Subject, a newline, body text and every attachment's text are joined into one string, so
        // a single Contains or Matches looks at all of them.
        return m.Subject + "\n" + m.BodyText + string.Concat(m.Attachments.Select(a => new StreamReader(a.GetContentStream()).ReadToEnd()));
    }

    [Fact]
    public void ExceptionSenderMailIsAcceptedWithHeadersAndDeletedFromProvider()
    {
        // Address "*" with domain friends.test and extended address "*@friends.test" makes an
        // exception covering any sender of that domain.
        new Cls_Exception { exception_id = 1, address = "*", domain = "friends.test", extendedaddress = "*@friends.test", active = true }.InsertEccezione();
        Deliver(Mail("luca@friends.test", "Dinner"));

        // False: the worker handled the mail and did not end itself.
        Assert.False(Check());

        string mail = Assert.Single(Container());
        Assert.Contains("Subject: Dinner", mail);
        Assert.Contains("X-VELMERIX-Account: " + Account, mail);
        Assert.Contains("X-VELMERIX-MessageType: exception", mail);
        Assert.Empty(provider.Messages);
    }

    [Fact]
    public void UnknownSenderIsRecordedRepliedCopiedToSpamAndBlockedAfterMaxAttempts()
    {
        Globale.SpamEmail = "spam@provider.test";
        // Three mails from one unknown sender with MaxTentativi 1. The expected outcome is one
        // Senders row still PENDING at Attempts 2, and replies and spam copies for two of the
        // three mails only. Nothing reaches the container.
        Globale.MaxTentativi = 1;
        Deliver(Mail("x@unknown.test", "Offer 1"), Mail("x@unknown.test", "Offer 2"), Mail("x@unknown.test", "Offer 3"));

        Check();

        Assert.Empty(Container());
        Assert.Empty(provider.Messages);
        DataRow sender = Assert.Single(Client("SELECT * FROM Senders").Rows.Cast<DataRow>());
        Assert.Equal("PENDING", sender["Status"]);
        Assert.Equal(2, sender["Attempts"]);
        DataRow[] replies = Outgoing(Funzioni.TypeEmail.RISERVATO).Rows.Cast<DataRow>().ToArray();
        Assert.Equal(2, replies.Length);
        Assert.Equal("x@unknown.test", replies[0]["To"]);
        // The reply text must hold a T=, F= and D= sequence, with D exactly fourteen digits.
        Assert.Matches("T=.+&F=.+&D=[0-9]{14}", OutFile(replies[0]));
        DataRow[] copies = Outgoing(Funzioni.TypeEmail.SPAM).Rows.Cast<DataRow>().ToArray();
        Assert.Equal(2, copies.Length);
        Assert.Equal("spam@provider.test", copies[0]["To"]);
        Assert.Contains("Offer 1", OutFile(copies[0]));
    }

    [Fact]
    public void OnlyTheProvidersPostmasterSkipsTheSenderChecks()
    {
        // Only the postmaster of provider.test, the account's own domain, is expected to bypass
        // the checks; the one from offers.test is treated as an unknown sender and gets a reply.
        Deliver(Mail("postmaster@provider.test", "Undelivered Mail Returned to Sender"), Mail("postmaster@offers.test", "Cheap pills"));

        Check();

        string mail = Assert.Single(Container());
        Assert.Contains("Subject: Undelivered Mail Returned to Sender", mail);
        Assert.Contains("X-VELMERIX-MessageType: postmaster", mail);
        Assert.Equal("postmaster@offers.test", Assert.Single(Outgoing(Funzioni.TypeEmail.RISERVATO).Rows.Cast<DataRow>())["To"]);
    }

    [Fact]
    public void MailWithoutSenderIsBlockedAndTheNextMailStillArrives()
    {
        new Cls_Exception { exception_id = 1, extendedaddress = "luca@friends.test", active = true }.InsertEccezione();
        // Added as raw text with no From header, since Mail always sets a sender.
        provider.Messages.Add("To: " + Account + "\r\nSubject: Nobody\r\n\r\nHello\r\n");
        Deliver(Mail("luca@friends.test", "Dinner"));

        // The blocked sender-less mail must not stop the run: the Dinner mail after it is still
        // accepted and both leave the provider.
        Assert.False(Check());

        Assert.Contains("Subject: Dinner", Assert.Single(Container()));
        Assert.Empty(provider.Messages);
    }

    [Fact]
    public void FailedRunIsLoggedAndTheNextCheckRunsAgain()
    {
        new Cls_Exception { exception_id = 1, extendedaddress = "luca@friends.test", active = true }.InsertEccezione();
        Deliver(Mail("luca@friends.test", "Dinner"));
        // The peer refuses DELE, so the first check fails to remove message 1 and logs that error.
        provider.RefuseDelete = true;
        TSRServer server = new TSRServer();

        // The same server is checked again after the refusal ends, to show a failed run does not
        // stop later ones from clearing the mailbox.
        Assert.False(Check(server));
        Assert.Contains(Enumerable.Range(0, VELMERIXErrori.getCount()), i => VELMERIXErrori.getErrore(i).dettaglio.Contains("Cannot delete message num 1"));
        provider.RefuseDelete = false;
        Check(server);

        Assert.Empty(provider.Messages);
    }

    [Fact]
    public void BlockedSenderMailIsDroppedWithoutReply()
    {
        // A Senders row with status BLOCKED for this sender and account.
        new Cls_Sender { sender_id = 5, emailfrom = "pest@unknown.test", emailto = Account, status = "BLOCKED" }.InsertMittente();
        Deliver(Mail("pest@unknown.test", "Again"));

        Check();

        Assert.Empty(Container());
        Assert.Empty(provider.Messages);
        // Neither a blocked notice nor a reserved reply is queued, besides the mail being dropped.
        Assert.Empty(Outgoing(Funzioni.TypeEmail.BLOCCATO).Rows);
        Assert.Empty(Outgoing(Funzioni.TypeEmail.RISERVATO).Rows);
    }

    [Fact]
    public void CertifiedSenderMailIsAcceptedOnlyWithItsCertificate()
    {
        // Built as the certified senders window builds one: row inserted, image generated in
        // CERTIFICATE, then the row updated with the image's name.
        Cls_Certificate cert = new Cls_Certificate { certificate_id = Funzioni.Contatore("Certificate"), insertdate = DateTime.Now.ToOADate(), description = "Luca" };
        cert.InsertCertificato();
        cert.GeneraCertificato(Path.Combine(dir, "CERTIFICATE"));
        cert.UpdateCertificato();
        new Cls_CertifiedSender { certifiedsender_id = 7, certificate_id = cert.certificate_id, address = "luca", domain = "partner.test", extendedaddress = "luca@partner.test", active = true }.InsertMittenteAttendibile();
        MailMessage with = Mail("luca@partner.test", "Signed");
        // Only the first mail carries the certificate image; the unsigned one from the same
        // certified sender is expected to stay out of the container.
        with.Attachments.Add(new Attachment(Path.Combine(dir, "CERTIFICATE", cert.filename + ".BMP")));
        Deliver(with, Mail("luca@partner.test", "Unsigned"));

        Check();

        string mail = Assert.Single(Container());
        Assert.Contains("Subject: Signed", mail);
        Assert.Contains("X-VELMERIX-MessageType: certified", mail);
        Assert.Empty(provider.Messages);
    }

    [Fact]
    public void ServiceMailsCarryingTheCodeImageAreRecognised()
    {
        MailMessage request = Mail("maria@site.test", "Please let me write");
        MailMessage receipt = Mail("paolo@partner.test", "Certificate");
        // The sender's certificate image is prepared in Import under the name the test later
        // expects in Rec_Certificate.
        string senderCert = Path.Combine(dir, "Import", "PAOLO00000000000001.BMP");
        Assert.True(Funzioni.GenerateBMP(senderCert, "paolo's certificate"));
        receipt.Attachments.Add(new Attachment(senderCert));
        MailMessage auth = Mail("admin@velmerix.test", "Your licence");
        MemoryStream dat = new MemoryStream();
        BinaryWriter w = new BinaryWriter(dat);
        // Written as an int, the account string, two date strings and a long; unlike the layout in
        // ServiceTests the address is not passed through Funzioni.Crypt, and the expected subject
        // is INCORRECT FORMAT with the contract still TRIAL.
        w.Write(7); w.Write(Account); w.Write("01/01/2020"); w.Write("01/01/2030"); w.Write(12345L);
        w.Flush();
        File.WriteAllBytes(Path.Combine(dir, "Import", "authorization.dat"), dat.ToArray());
        auth.Attachments.Add(new Attachment(Path.Combine(dir, "Import", "authorization.dat")));
        // The key puts the mail's UTC date, formatted MMyydd, between two fixed strings.
        string authKey = "t%r3rle3" + auth.Date.UniversalTime.ToString("MMyydd") + "j,r%4p";
        MailMessage block = Mail("b@site.test", "b"), web = Mail("w@site.test", "w"), exc = Mail("e@site.test", "e");
        // Each service mail gets its code image for its own type, key and address; most use the
        // mail's own Message-ID as key.
        Deliver(Service(request, VELMERIXSmtp.TipoMessaggio.REQUEST, "al5489dg32:$T£3k'543", "maria@site.test"),
                Service(receipt, VELMERIXSmtp.TipoMessaggio.RECEIPT, receipt.MessageId.Id, "paolo@partner.test"),
                Service(auth, VELMERIXSmtp.TipoMessaggio.AUTHORIZATION, authKey, Account),
                Service(block, VELMERIXSmtp.TipoMessaggio.BLOCK, block.MessageId.Id, "b@site.test"),
                Service(web, VELMERIXSmtp.TipoMessaggio.WEBREQUEST, web.MessageId.Id, "w@site.test"),
                Service(exc, VELMERIXSmtp.TipoMessaggio.EXCEPTION, exc.MessageId.Id, "e@site.test"));

        Check();

        string[] mails = Container();
        // The container keeps delivery order, so each index is checked against the mail delivered
        // in that position.
        Assert.Equal(6, mails.Length);
        Assert.Contains("Subject: VELMERIX REQUEST - Please let me write", mails[0]);
        DataRow sender = Assert.Single(Client("SELECT * FROM QrySenders").Rows.Cast<DataRow>());
        Assert.Equal("REQUEST", sender["Status"]);
        Assert.Equal("maria@site.test", sender["EMailFrom"]);
        Assert.Contains("Subject: VELMERIX Certificate - SAVED", mails[1]);
        Assert.Equal("PAOLO00000000000001.BMP", Assert.Single(Client("SELECT * FROM Rec_Certificate").Rows.Cast<DataRow>())["Filename"]);
        Assert.True(File.Exists(Path.Combine(dir, "Rec_Certificate", "PAOLO00000000000001.BMP")));
        Assert.Contains("Subject: VELMERIX AUTHORIZATION - INCORRECT FORMAT", mails[2]);
        // The authorization in the wrong format leaves the account a TRIAL.
        Assert.Equal("TRIAL", Client("SELECT ContractType FROM MyEmail").Rows[0][0]);
        Assert.Contains("Subject: VELMERIX BLOCK", mails[3]);
        Assert.Contains("Subject: VELMERIX WEB REQUEST", mails[4]);
        Assert.Contains("Subject: VELMERIX EXCEPTION", mails[5]);
    }

    [Fact]
    public void ReportReachesReportMailboxOnceReportDaysHavePassed()
    {
        // The report is sent to the account itself, so it lands in the container where Container
        // can find it.
        Globale.ReportMail = Account;
        Funzioni.Local_SendMail(Account, "bob@elsewhere.test", "Minutes", "text", Funzioni.TypeEmail.CSMNORMAL);
        Cls_OutgoingMail unsent = new Cls_OutgoingMail();
        // The one queued mail is read back and given a last error, which the report is expected to
        // list along with its recipient.
        unsent.SelectMailUscita(Client("SELECT * FROM OutgoingEmail").Rows[0]);
        unsent.lasterror = "relay refused";
        unsent.UpdateMailUscita();
        // Error code 77 is expected in the report as "(77) disk full".
        VELMERIXErrori.AddErrore("disk full", 77);

        // Two checks, yet a single REPORT MESSAGE is expected.
        Check();
        Check();

        string report = Assert.Single(Container(), m => m.Contains("REPORT MESSAGE"));
        Assert.Contains("(77) disk full", report);
        Assert.Contains("relay refused", report);
        Assert.Contains("bob@elsewhere.test", report);
    }

    [Fact]
    public void LicenceReminderComesOncePerWindowWhenExpiryIsNear()
    {
        // A new account is a trial; two checks must yield exactly one reminder, saying 30 days
        // remain.
        Check();
        Check();

        string remind = Assert.Single(Container(true));
        Assert.Contains("VELMERIX ADMIN - REMIND MESSAGE", remind);
        Assert.Contains("Your license is expiring in 30 day(s).", remind);
    }

    [Fact]
    public void MailHeldWithWaitSpamComesBackAfterWaitDays()
    {
        // With WaitSpam and WaitDays 2 the unknown sender's mail is held in WaitingEmail instead
        // of being replied to.
        Globale.WaitSpam = true;
        Globale.WaitDays = 2;
        Deliver(Mail("new@unknown.test", "Held"));

        Check();
        Assert.Single(Client("SELECT * FROM WaitingEmail").Rows);
        // The exception added after the first check does not release the mail early; the second
        // check keeps it held.
        new Cls_Exception { exception_id = 1, extendedaddress = "new@unknown.test", active = true }.InsertEccezione();
        Check();
        Assert.DoesNotContain(Container(), m => m.Contains("Held"));
        // Every held mail's Date is moved back by 2, matching WaitDays, so the third check
        // releases it as exception mail and empties the table.
        new VELMERIXDb().ExecuteSql("UPDATE WaitingEmail SET [Date] = [Date] - 2");
        Check();

        string mail = Assert.Single(Container(), m => m.Contains("Subject: Held"));
        Assert.Contains("X-VELMERIX-MessageType: exception", mail);
        Assert.Empty(Client("SELECT * FROM WaitingEmail").Rows);
        Assert.Empty(Outgoing(Funzioni.TypeEmail.RISERVATO).Rows);
    }

    [Fact]
    public void DayStatisticsRowIsUpdated()
    {
        new Cls_Exception { exception_id = 1, extendedaddress = "luca@friends.test", active = true }.InsertEccezione();
        Deliver(Mail("luca@friends.test", "a"), Mail("x@unknown.test", "b"));

        Check();

        // The day's row is keyed by today's date as an OLE Automation number: two mails analysed,
        // one accepted by the exception, one from an unknown sender.
        DataRow day = Assert.Single(Client("SELECT * FROM EmailStats WHERE [Date] = " + DateTime.Today.ToOADate()).Rows.Cast<DataRow>());
        Assert.Equal(2, day["AnalizedMail"]);
        Assert.Equal(1, day["AcceptedMail"]);
        Assert.Equal(1, day["UnknownMail"]);
    }

    [Fact]
    public void ServerEndsByItselfWhenVelmerixIsGone()
    {
        // With no VELMERIX process the server must end within 15 seconds without Check being
        // called, leaving the delivered mail on the provider.
        velmerix.Kill();
        velmerix.WaitForExit();
        Deliver(Mail("luca@friends.test", "a"));
        TSRServer server = new TSRServer();
        ManualResetEvent ended = new ManualResetEvent(false);
        server.OnDispose += (s, e) => ended.Set();

        Assert.True(ended.WaitOne(15000));
        Assert.Single(provider.Messages);
    }

    [Fact]
    public void ServerEndsWhenCurrentStateIsEmpty()
    {
        // No CurrentState row: the check ends the server and OnDispose fires.
        State(null);
        Assert.True(Check());
    }
}
