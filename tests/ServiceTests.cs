/*
 * Tests the local SMTP service CSMSMTPServer, certificate images, service code images, the error
 * and status logs and the reading of an authorization file. Each test works in its own folder from
 * TestEnv.NewFolder. SendLocally starts the service on a free loopback port and plays a client's
 * SMTP dialogue. The service then forwards the queued mail to an SmtpPeer through the account's
 * SMTP settings; that forwarding happens later, so Until polls for the outcome. The other tests
 * call Funzioni, VELMERIXErrori and VELMERIXStatus directly and inspect files and tables.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Xunit;

// Issue 5: the local SMTP service, certificates, the logs and the authorization mail.
public class ServiceTests
{
    private static int FreePort()
    {
        // Port 0 lets the system choose a free port; the listener is stopped before returning so
        // the service can bind it, though another process could take it in between.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static void Until(Func<bool> done)
    {
        // Polls every 100 ms for up to 12 seconds.
        DateTime end = DateTime.Now.AddSeconds(12); // the service sends its queue every 5 s
        while (!done() && DateTime.Now < end) Thread.Sleep(100);
        // Checked once more after the loop, so a condition that turns true at the last moment
        // still passes.
        Assert.True(done());
    }

    // The account as the parameters window saves it: created as a TRIAL, then its SMTP settings.
    private static void Account(string address, int smtpPort)
    {
        Cls_MyeMail.CreateNewEmail(address);
        Cls_MyeMail myem = new Cls_MyeMail();
        Assert.True(myem.getEmail(address));
        myem.smtpserver = "127.0.0.1";
        myem.smtpport = smtpPort;
        myem.smtpsecurity = "Unsecure";
        myem.smtpauthentication = "Auto";
        // One updated row is expected, confirming the account created above was found and saved.
        Assert.Equal(1, myem.UpdateMyeMailData());
    }

    private static void Expect(StreamReader r, string code)
    {
        // A null line means the service closed the link; the assertion message shows what came
        // instead of the expected code.
        string line = r.ReadLine();
        Assert.True(line != null && line.StartsWith(code), "expected " + code + ", got " + line);
    }

    // A mail client handing a message to the local service, one RCPT per recipient; with quit
    // false it closes the link without QUIT.
    private static CSMSMTPServer SendLocally(bool quit, string to, params string[] rcpts)
    {
        // Set before construction; the client below connects to this port, so the service must
        // listen on it.
        Globale.SMTPSrv = FreePort();
        CSMSMTPServer server = new CSMSMTPServer();
        Assert.True(server.Start());
        using (TcpClient client = new TcpClient("127.0.0.1", Globale.SMTPSrv))
        {
            NetworkStream s = client.GetStream();
            // A missing reply fails the read after 5 seconds instead of hanging the test.
            s.ReadTimeout = 5000;
            StreamReader r = new StreamReader(s);
            // SMTP needs CRLF line ends; AutoFlush sends each command at once so the following
            // Expect sees its reply.
            StreamWriter w = new StreamWriter(s) { NewLine = "\r\n", AutoFlush = true };
            Expect(r, "220");
            w.WriteLine("HELO client");
            Expect(r, "250");
            w.WriteLine("MAIL FROM:<mario@example.com>");
            Expect(r, "250");
            foreach (string rcpt in rcpts)
            {
                w.WriteLine("RCPT TO:<" + rcpt + ">");
                Expect(r, "250");
            }
            w.WriteLine("DATA");
            Expect(r, "354");
            // "..NET inside." is dot-stuffed: the receiver strips one dot, giving ".NET inside."
            // as asserted later, and the lone "." ends the DATA section.
            foreach (string line in new[] { "From: Mario <mario@example.com>", "To: " + to, "Subject: Offer", "", "Here is the offer.", "..NET inside.", "." })
                w.WriteLine(line);
            // With quit false the using block closes the connection right after the message is
            // accepted, without QUIT.
            Expect(r, "250");
            if (quit)
            {
                w.WriteLine("QUIT");
                Expect(r, "221");
            }
        }
        // The service is returned still running; the caller must Stop it.
        return server;
    }

    [Fact]
    public void LocalServiceSendsThroughTheAccountWithBccCertificateAndFooter()
    {
        string dir = TestEnv.NewFolder();
        // Under this version the forwarded body is expected to carry the "Certified by VELMERIX"
        // footer with the website line.
        Globale.CurrentVersion = Funzioni.ProgramVersion.STANDARD;
        using (SmtpPeer provider = new SmtpPeer())
        {
            Account("mario@example.com", provider.Port);
            // A certificate received from anna, stored as the server stores one (RecuperaCertificato).
            Cls_Certificate cert = new Cls_Certificate();
            cert.certificate_id = Funzioni.Contatore("Rec_Certificate");
            cert.description = "Received certificate";
            cert.insertdate = DateTime.Now.ToOADate();
            cert.filename = "ANNA0CERTIFICATE.BMP";
            Assert.Equal(1, cert.InsertCertificato_Rec());
            Cls_CertifiedSender sender = new Cls_CertifiedSender();
            sender.certifiedsender_id = Funzioni.Contatore("Rec_CertifiedSenders");
            sender.certificate_id = cert.certificate_id;
            sender.address = "anna";
            sender.domain = "cert.example";
            sender.extendedaddress = "anna@cert.example";
            sender.insertdate = DateTime.Now.ToOADate();
            sender.active = true;
            Assert.Equal(1, sender.InsertMittenteAttendibile_Rec());
            new Bitmap(32, 32).Save(Path.Combine(dir, "Rec_Certificate", cert.filename), ImageFormat.Bmp);

            // The extra recipient's address ends with the To's: it is still one of its own.
            CSMSMTPServer server = SendLocally(true, "anna@cert.example", "anna@cert.example", "joanna@cert.example");
            try
            {
                // Done when the peer has one mail, no outgoing mail is counted and OUTSMTP is
                // empty again.
                Until(() => provider.Mails.Count == 1 && Cls_OutgoingMail.nOutgoingMail == 0 &&
                    Directory.GetFiles(Path.Combine(dir, "OUTSMTP")).Length == 0);
            }
            finally { server.Stop(); }

            SmtpPeer.Received got = provider.Mails[0];
            Assert.Equal("mario@example.com", got.From);
            // Both recipients are in the envelope, but joanna is missing from the data: she was
            // only a blind copy.
            Assert.Equal(new[] { "anna@cert.example", "joanna@cert.example" }, got.To.OrderBy(a => a));
            Assert.DoesNotContain("joanna", got.Data);
            MailMessage received = MailTests.Parse(got.Data);
            // Exactly one attachment, the received certificate's image.
            Assert.Equal(new[] { cert.filename }, received.Attachments.Select(a => a.FileName));
            Assert.Contains("\n.NET inside.", received.BodyText);
            Assert.Contains("Certified by VELMERIX", received.BodyText);
            Assert.Contains("please go to the website http://www.productinfo.example", received.BodyText);
            // The service's SMTPSRV folder is expected empty once the mail is forwarded.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "SMTPSRV")));
        }
    }

    [Fact]
    public void LocalServiceKeepsTheMailAndItsErrorWhenProviderIsDown()
    {
        string dir = TestEnv.NewFolder();
        Account("mario@example.com", 1); // nothing listens on port 1
        CSMSMTPServer server = SendLocally(true, "anna@example.org", "anna@example.org");
        // Nothing answers on port 1, so the wait is for the error row, not for delivery.
        try { Until(() => Cls_OutgoingMail.GetTableError().Rows.Count == 1); }
        finally { server.Stop(); }

        DataRow row = Cls_OutgoingMail.GetTableError().Rows[0];
        // The mail stays: a non-blank LastError, its file still in OUTSMTP and one unsent email
        // counted.
        Assert.NotEqual("", row["LastError"].ToString().Trim());
        Assert.True(File.Exists(Path.Combine(dir, "OUTSMTP", row["Filename"].ToString())));
        Assert.Equal(1, Cls_UnsentEmail.Count());

        // Tried again at the next start, once the provider is there.
        using (SmtpPeer provider = new SmtpPeer())
        {
            Cls_MyeMail myem = new Cls_MyeMail();
            myem.getEmail("mario@example.com");
            // The account now points at a live peer, and the same service object is started again;
            // the kept mail must be sent and both counters drop to zero.
            myem.smtpport = provider.Port;
            myem.UpdateMyeMailData();
            Assert.True(server.Start());
            try { Until(() => provider.Mails.Count == 1 && Cls_UnsentEmail.Count() == 0 && Cls_OutgoingMail.nOutgoingMail == 0); }
            finally { server.Stop(); }
        }
    }

    [Fact]
    public void LocalServiceSendsTheMailOfAClientThatLeavesWithoutQuit()
    {
        TestEnv.NewFolder();
        using (SmtpPeer provider = new SmtpPeer())
        {
            Account("mario@example.com", provider.Port);
            // The client leaves without QUIT; the mail it handed over must still be forwarded.
            CSMSMTPServer server = SendLocally(false, "anna@example.org", "anna@example.org");
            try { Until(() => provider.Mails.Count == 1); }
            finally { server.Stop(); }
        }
    }

    [Fact]
    public void CertificatesMadeOnOneDayGetTheirOwnNamesAndAreRecognised_AnotherFileIsNot()
    {
        string dir = TestEnv.NewFolder();
        string[] names = new string[2];
        for (int i = 0; i < 2; i++)
        {
            // Ten seconds apart the key (the stamp's parts summed, modulo 10) is the same: only
            // the time tells the two apart.
            if (i > 0) Thread.Sleep(10000);
            // As the certified senders window makes one: row, image, then the image's date.
            Cls_Certificate cert = new Cls_Certificate();
            cert.certificate_id = Funzioni.Contatore("Certificate");
            cert.insertdate = DateTime.Now.ToOADate();
            cert.description = "Customers";
            Assert.Equal(1, cert.InsertCertificato());
            // Returns 1 once the image is written under the CERTIFICATE folder.
            Assert.Equal(1, cert.GeneraCertificato(dir + "\\CERTIFICATE"));
            Assert.Equal(1, cert.UpdateCertificato());
            // The file name is the certificate's filename plus Globale.CertificateExtension.
            names[i] = cert.filename + "." + Globale.CertificateExtension;
        }

        // The two certificates of the same day must not share a name.
        Assert.NotEqual(names[0], names[1]);
        foreach (string name in names)
            Assert.True(Funzioni.isCertificato(Path.Combine(dir, "CERTIFICATE", name), name));
        string other = Path.Combine(dir, "TEMP", names[0]);
        // A plain bitmap saved under the first certificate's name must be refused, so the name
        // alone does not make a certificate.
        new Bitmap(32, 32).Save(other, ImageFormat.Bmp);
        Assert.False(Funzioni.isCertificato(other, names[0]));
    }

    [Fact]
    public void ServiceCodeIsReadBackAsItsTypeForItsMessageOnly()
    {
        string dir = TestEnv.NewFolder();
        MailMessage msg = new MailMessage();
        msg.From.Add("mario@example.com");
        msg.To.Add("anna@example.org");
        msg.MessageId = new MessageId("c1@example.com");
        string bmp = Path.Combine(dir, "TEMP", "001.BMP");
        VELMERIXSmtp.TipoMessaggio[] types = { VELMERIXSmtp.TipoMessaggio.isException, VELMERIXSmtp.TipoMessaggio.isCertify,
            VELMERIXSmtp.TipoMessaggio.isRequestWeb, VELMERIXSmtp.TipoMessaggio.isBlock, VELMERIXSmtp.TipoMessaggio.isMail };
        foreach (VELMERIXSmtp.TipoMessaggio type in types)
        {
            Assert.True(Funzioni.GenerateBMP(bmp, Funzioni.CodexAttachment(type, "c1@example.com", "mario@example.com")));
            // An isMail code is read back as isNothing; the other types come back as themselves.
            Assert.Equal(type == VELMERIXSmtp.TipoMessaggio.isMail ? VELMERIXSmtp.TipoMessaggio.isNothing : type, MailTests.ReadType(msg, bmp));
            Assert.True(Funzioni.GenerateBMP(bmp, Funzioni.CodexAttachment(type, "c2@example.com", "mario@example.com")));
            Assert.Equal(VELMERIXSmtp.TipoMessaggio.isNothing, MailTests.ReadType(msg, bmp));
        }
    }

    [Fact]
    public void ErrorsAndStatusGoToTheirLogFilesAndTheErrorsTable()
    {
        string dir = TestEnv.NewFolder();
        VELMERIXErrori.ClearList();
        VELMERIXStatus.ClearList();
        VELMERIXErrori.AddErrore("provider refused", 70, "Pop3");
        // An empty string from WriteErroreLog means the write succeeded.
        Assert.Equal("", VELMERIXErrori.WriteErroreLog());
        string log = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "ERRORS"), "Errore_*.log").Single());
        // Code 70 appears in hex with its source: 70 is 0x46, giving "(0x46 - Pop3)".
        Assert.Contains("(0x46 - Pop3) - provider refused.", log);
        // A second write in the same minute goes to the same file and keeps the first one's errors.
        VELMERIXErrori.AddErrore("provider gone", 71, "Pop3");
        Assert.Equal("", VELMERIXErrori.WriteErroreLog());
        // Every matching file is read, so the check holds even if the second write falls into a
        // new minute.
        log = string.Concat(Directory.GetFiles(Path.Combine(dir, "ERRORS"), "Errore_*.log").Select(File.ReadAllText));
        Assert.Contains("provider refused.", log);
        Assert.Contains("provider gone.", log);

        VELMERIXStatus.AddStatus("connected to provider", VELMERIXStatus.TypeTipoRiga.CONNESSO);
        Assert.Equal("", VELMERIXStatus.WriteStatusLog());
        // Status lines go to a Status_*.log in TEMP, not in ERRORS.
        log = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "TEMP"), "Status_*.log").Single());
        Assert.Contains(" - connected to provider.", log);

        VELMERIXErrori.AddErrore("disk full", 502);
        // SaveToDB writes the listed error into the Errors table and empties the list, so the
        // count drops to 0.
        VELMERIXErrori.SaveToDB();
        DataTable dt = new DataLayer.CommandSql("SELECT ErrorMessage, ErrorCode FROM Errors").ExecuteSelect();
        Assert.Equal("disk full", dt.Rows.Cast<DataRow>().Single()["ErrorMessage"]);
        Assert.Equal(502, dt.Rows[0]["ErrorCode"]);
        Assert.Equal(0, VELMERIXErrori.getCount());
    }

    [Fact]
    public void AuthorizationWithWrongChecksumIsRefused()
    {
        string dir = TestEnv.NewFolder();
        Cls_MyeMail.CreateNewEmail("mario@example.com");
        VELMERIXErrori.ClearList();
        // The account's own address and dates, so only the checksum (never negative) is wrong.
        DataRow row = Cls_MyeMail.GetTableNormal().Rows[0];
        string dat = Path.Combine(dir, "TEMP", "authorization.dat");
        using (BinaryWriter w = new BinaryWriter(File.Create(dat)))
        {
            // Layout: int key 7, the address passed through Crypt with that key, the account's
            // InsertDate and ExpireDate as strings, then the checksum.
            w.Write(7);
            w.Write(Funzioni.Crypt("mario@example.com", 7));
            w.Write(row["InsertDate"].ToString());
            w.Write(row["ExpireDate"].ToString());
            w.Write(-1L);
        }
        MailMessage msg = new MailMessage();
        msg.Attachments.Add(new Attachment(dat));

        // The refusal leaves the account a TRIAL.
        Assert.False(Funzioni.AutorizzaMail(msg.Attachments));
        Cls_MyeMail myem = new Cls_MyeMail();
        Assert.True(myem.getEmail("mario@example.com"));
        Assert.Equal("TRIAL", myem.contracttype);
        // Refused by the check, not by a failure on the way.
        Assert.Equal(new[] { 191919 }, Enumerable.Range(0, VELMERIXErrori.getCount()).Select(i => VELMERIXErrori.getErrore(i).codice));
    }
}
