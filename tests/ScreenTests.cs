/*
 * Opens the program's real forms and drives them through their controls, while a timer started in
 * the constructor answers every dialog that appears. Tests queue answers in the order the dialogs
 * will open. The timer matches the newest visible form other than main against the head of the
 * queue by type name, records its text in seen and posts the answer to it. Forms read and write a
 * SQLite file in the per-test folder, and outgoing mail goes to an SmtpPeer whose port is written
 * into Globale before anything sends. Each test then asserts on seen, on queries through Scalar,
 * on captured mails and on the grid left on screen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using VELMERIX.Finestre;
using Xunit;

// The screens of issue 8, created for real (xvfb) and driven by their controls. Modal dialogs
// (MessageBox, ShowDialog) are answered by a timer that runs inside their modal loop.
public class ScreenTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, SMTP peer,
    /// answer queue and timer.
    /// </summary>
    private readonly string dir = TestEnv.NewFolder();
    private readonly SmtpPeer smtp = new SmtpPeer();
    // Answers for the dialogs that open, in order: each gets the dialog and acts on it.
    private readonly Queue<Tuple<string, Action<Form>>> answers = new Queue<Tuple<string, Action<Form>>>();
    private readonly List<string> seen = new List<string>();
    private readonly Timer timer = new Timer { Interval = 50 };
    private Form main;
    /// <summary>
    /// openedAt is MinValue while no dialog is up; the first tick that sees one starts the clock
    /// and only a later tick acts, giving the dialog time to finish showing.
    /// </summary>
    private DateTime openedAt;

    public ScreenTests()
    {
        Globale.SMTP_Host = "127.0.0.1";
        // Set before any form sends, so every mail reaches this test's peer.
        Globale.SMTP_Port = smtp.Port.ToString();
        // The answers the mails carry, read at the program's start (SplashScreen.LoadData).
        PelvaVia.Classi.Parametri.VELMERIXAnswers.LeggiRisposte();
        timer.Tick += (s, e) =>
        {
            // LastOrDefault picks the most recently opened form, the one whose modal loop is
            // running.
            Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != main && f.Visible && !f.IsDisposed);
            if (dlg == null) { openedAt = DateTime.MinValue; return; }
            if (openedAt == DateTime.MinValue) { openedAt = DateTime.Now; return; }
            // Mono's MessageBox form keeps its text in a field; other dialogs are named by their type.
            string text = (dlg.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dlg) ?? dlg.GetType().Name).ToString();
            // Only a dialog of the kind at the head of the queue takes an answer; any other waits
            // and is cancelled once 5 s have passed.
            if (answers.Count > 0 && answers.Peek().Item1 == dlg.GetType().Name)
            {
                seen.Add(text); openedAt = DateTime.MinValue;
                Action<Form> act = answers.Dequeue().Item2;
                // BeginInvoke runs the answer after this tick returns, so an answer that opens a
                // further dialog doesn't block the timer, and a later tick finds the new one.
                dlg.BeginInvoke(act, dlg);
            }
            // Bounded: a dialog nobody expected is closed after 5 s and recorded.
            else if ((DateTime.Now - openedAt).TotalSeconds > 5) { seen.Add("UNEXPECTED " + text); dlg.DialogResult = DialogResult.Cancel; dlg.Close(); }
        };
        timer.Start();
    }

    public void Dispose()
    {
        timer.Dispose();
        // The timer is disposed first so no tick runs against a disposed form.
        if (main != null) main.Dispose();
        smtp.Dispose();
    }

    /// <summary>
    /// Find searches nested containers too; indexing [0] throws when the name is missing, which
    /// fails the test.
    /// </summary>
    private static T Ctl<T>(Control f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

    // An answer acts only on a dialog of its kind, after the timer's tick (it may open another).
    private static Tuple<string, Action<Form>> Answer(string kind, Action<Form> act) { return Tuple.Create(kind, act); }
    /// <summary>
    /// Setting DialogResult closes a modal message box with that answer.
    /// </summary>
    private static readonly Tuple<string, Action<Form>> Yes = Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
    private static readonly Tuple<string, Action<Form>> Ok = Answer("MessageBoxForm", f => f.DialogResult = DialogResult.OK);

    /// <summary>
    /// The form becomes main so the timer never takes it for a dialog; DoEvents lets it finish
    /// loading before its controls are used.
    /// </summary>
    private T Open<T>(T form) where T : Form
    {
        main = form;
        form.Show();
        Application.DoEvents();
        return form;
    }

    private object Scalar(string sql)
    {
        // The file named VELMERIX.accdb in the data folder is opened with the SQLite provider.
        using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(dir, "data", "VELMERIX.accdb")))
        {
            c.Open();
            // SQLite returns count(*) as a long, hence the 0L and 1L in the assertions.
            using (SqliteCommand cmd = new SqliteCommand(sql, c)) return cmd.ExecuteScalar();
        }
    }

    private int Request(string from, string to = "me@mine.test")
    {
        Cls_Sender s = new Cls_Sender();
        // The row is stored with status REQUEST, the kind the waiting-requests screen lists.
        s.sender_id = Funzioni.Contatore("mittenti");
        s.emailfrom = from; s.emailto = to; s.subject = "VELMERIX REQUEST - let me in"; s.body = "I am " + from; s.status = "REQUEST";
        Assert.Equal(1, s.InsertMittente());
        return s.sender_id;
    }

    private DataGridView Select(WaitingRequest frm, params string[] emails)
    {
        DataGridView grid = Ctl<DataGridView>(frm, "dgView");
        grid.ClearSelection();
        // Rows are selected by their EmailFrom cell; passing no addresses leaves nothing selected,
        // as the no-selection test needs.
        foreach (DataGridViewRow r in grid.Rows) r.Selected = emails.Contains(r.Cells["EmailFrom"].Value.ToString());
        Assert.Equal(emails.Length, grid.SelectedRows.Count);
        return grid;
    }

    [Fact]
    public void Wizard_SavesNewTrialAccountWithItsFields()
    {
        // The expected order is the wizard, the save confirmation, then the wizard again; this
        // first answer fills every field and saves.
        answers.Enqueue(Answer("ParametriFrm", f =>
        {
            Ctl<TextBox>(f, "txtEmail").Text = "anna@mine.test";
            Ctl<TextBox>(f, "txtPop3Server").Text = "pop.mine.test";
            Ctl<TextBox>(f, "txtPop3Port").Text = "995";
            Ctl<CheckBox>(f, "chkPop3SSL").Checked = true;
            Ctl<TextBox>(f, "txtPop3User").Text = "anna";
            Ctl<TextBox>(f, "txtSmtpServer").Text = "smtp.mine.test";
            Ctl<TextBox>(f, "txtSmtpPort").Text = "587";
            Ctl<CheckBox>(f, "chkSmtpSSL").Checked = true;
            Ctl<TextBox>(f, "txtSmtpUser").Text = "anna.s";
            Ctl<TextBox>(f, "txtSmtpPassword").Text = "secret";
            Ctl<ComboBox>(f, "cmbSecurity").SelectedItem = "Explicit";
            Ctl<ComboBox>(f, "cmbAuthentication").SelectedItem = "Login";
            Ctl<CheckBox>(f, "chkBackup").Checked = false;
            Ctl<Button>(f, "btnSave").PerformClick();
        }));
        answers.Enqueue(Ok);
        answers.Enqueue(Answer("ParametriFrm", f => Ctl<Button>(f, "btnClose").PerformClick()));
        // OpenWizard stays in the modal loop until the last answer closes the form; main is null
        // here, so every visible form counts as a dialog.
        new ParametriFrm().OpenWizard();

        // seen holds the type name for ParametriFrm and the message text for message boxes.
        Assert.Equal(new[] { "ParametriFrm", "Account saved", "ParametriFrm" }, seen);
        Cls_MyeMail acc = new Cls_MyeMail();
        Assert.True(acc.getEmail("anna@mine.test"));
        // Besides the entered fields, the account is stored as TRIAL and registered, with backup
        // off because it was unchecked.
        Assert.Equal(new object[] { "TRIAL", "pop.mine.test", 995, true, "anna", "smtp.mine.test", 587, true, "anna.s", "secret", "Explicit", "Login", false, true },
            new object[] { acc.contracttype, acc.pop3server, acc.port, acc.useSSL, acc.username, acc.smtpserver, acc.smtpport, acc.smtpssl, acc.smtpusername, acc.smtppassword, acc.smtpsecurity, acc.smtpauthentication, acc.backupdata, acc.registered });
    }

    [Fact]
    public void Wizard_RefusesEmptyAddress()
    {
        ParametriFrm frm = Open(new ParametriFrm());
        Ctl<TextBox>(frm, "txtSmtpServer").Text = "smtp.mine.test";
        answers.Enqueue(Ok);
        Ctl<Button>(frm, "btnSave").PerformClick();

        Assert.Equal(new[] { "Enter the e-mail address of the account" }, seen);
        // With an empty address the save only shows the message, and MyEmail stays empty.
        Assert.Equal(0L, Scalar("select count(*) from MyEmail"));
    }

    [Fact]
    public void Certify_SavesCertificateBindsSenderMailsItAndRemovesRequest()
    {
        Request("bob@far.test");
        WaitingRequest frm = Open(new WaitingRequest());
        DataGridView grid = Select(frm, "bob@far.test");
        answers.Enqueue(Yes);
        answers.Enqueue(Answer("Certified_Senders_InsMod", f => Ctl<Button>(f, "btnSave").PerformClick()));
        // Certify asks for confirmation and then opens the certificate dialog, whose Save stores
        // the certificate, binds the sender, mails the image and clears the request.
        Ctl<Button>(frm, "btnMain1").PerformClick();

        Assert.Equal(new[] { "Certify selected sender(s)?", "Certified_Senders_InsMod" }, seen);
        string file = (string)Scalar("select Filename from Certificate");
        string path = Path.Combine(dir, "CERTIFICATE", file + ".BMP");
        // The file carries its code as the server checks it (Funzioni.isCertificato, TSRServer).
        Assert.True(Funzioni.isCertificato(path, file + ".BMP"));
        Assert.Equal(Scalar("select Certificate_ID from Certificate"), Scalar("select Certificate_ID from CertifiedSenders where ExtendedAddress = 'bob@far.test' and Active"));
        SmtpPeer.Received mail = smtp.Mails.Single();
        Assert.Equal(new[] { "bob@far.test" }, mail.To);
        Assert.Equal("me@mine.test", mail.From);
        // MimeKit parses the captured data so the attachment can be decoded from its transfer
        // encoding and compared byte for byte with the saved file.
        MimeKit.MimePart att = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(mail.Data))).Attachments.OfType<MimeKit.MimePart>().Single(a => a.FileName == file + ".BMP");
        MemoryStream bytes = new MemoryStream();
        att.Content.DecodeTo(bytes);
        Assert.Equal(File.ReadAllBytes(path), bytes.ToArray());
        Assert.Equal(0L, Scalar("select count(*) from Senders"));
        // The grid is refreshed in place, so the certified request no longer shows.
        Assert.Empty(grid.Rows);
    }

    [Fact]
    public void Certify_CancelSavesNothing()
    {
        Request("bob@far.test");
        WaitingRequest frm = Open(new WaitingRequest());
        Select(frm, "bob@far.test");
        answers.Enqueue(Yes);
        answers.Enqueue(Answer("Certified_Senders_InsMod", f => Ctl<Button>(f, "btnCancel").PerformClick()));
        Ctl<Button>(frm, "btnMain1").PerformClick();

        // Both the confirmation and the dialog appeared, yet cancelling in the dialog leaves no
        // certificate, file or mail and no change to the request.
        Assert.Equal(2, seen.Count);
        Assert.Equal(0L, Scalar("select (select count(*) from Certificate) + (select count(*) from CertifiedSenders)"));
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "CERTIFICATE")));
        Assert.Empty(smtp.Mails);
        Assert.Equal("REQUEST", Scalar("select Status from Senders"));
    }

    [Fact]
    public void AddException_OneDomainForTwoRequests()
    {
        Request("ann@club.test");
        Request("ben@club.test");
        WaitingRequest frm = Open(new WaitingRequest());
        DataGridView grid = Select(frm, "ann@club.test", "ben@club.test");
        answers.Enqueue(Yes);
        // The second Yes answers the domain question, asked only once for both requests that share
        // club.test, which leaves one Exceptions row "*@club.test".
        answers.Enqueue(Yes);
        Ctl<Button>(frm, "btnMain2").PerformClick();

        Assert.Equal(new[] { "Add exception for selected sender(s)?", "Do you want to add this domain \"club.test\" as an exception ?" }, seen);
        Assert.Equal(1L, Scalar("select count(*) from Exceptions"));
        Assert.Equal("*@club.test", Scalar("select ExtendedAddress from Exceptions where Address = '*' and Domain = 'club.test' and Active"));
        Assert.Equal(new[] { "ann@club.test", "ben@club.test" }, smtp.Mails.SelectMany(m => m.To).OrderBy(t => t));
        // Each reply carries the subject stored in Answers for type ECCEZIONE, loaded by
        // LeggiRisposte in the constructor.
        Assert.All(smtp.Mails, m => Assert.Contains((string)Scalar("select Subject from Answers where Type = 'ECCEZIONE'"), m.Data));
        Assert.Equal(0L, Scalar("select count(*) from Senders"));
        Assert.Empty(grid.Rows);
    }

    [Fact]
    public void Block_SetsBlockedAndLeavesList()
    {
        Request("spam@junk.test");
        WaitingRequest frm = Open(new WaitingRequest());
        DataGridView grid = Select(frm, "spam@junk.test");
        answers.Enqueue(Yes);
        Ctl<Button>(frm, "btnMain3").PerformClick();

        Assert.Equal(new[] { "Block selected sender(s)?" }, seen);
        // Blocking keeps the Senders row with status BLOCKED, while the grid drops it.
        Assert.Equal("BLOCKED", Scalar("select Status from Senders where EMailFrom = 'spam@junk.test'"));
        Assert.Empty(grid.Rows);
    }

    [Fact]
    public void Ignore_DeletesRequests()
    {
        Request("who@where.test");
        WaitingRequest frm = Open(new WaitingRequest());
        DataGridView grid = Select(frm, "who@where.test");
        answers.Enqueue(Yes);
        Ctl<Button>(frm, "btnMain4").PerformClick();

        Assert.Equal(new[] { "Ignore selected sender(s)?" }, seen);
        // Ignoring deletes the Senders row outright.
        Assert.Equal(0L, Scalar("select count(*) from Senders"));
        Assert.Empty(grid.Rows);
    }

    [Fact]
    public void DoubleClick_OpensViewRequestWithItsFields()
    {
        Request("bob@far.test", "me@mine.test");
        WaitingRequest frm = Open(new WaitingRequest());
        DataGridView grid = Select(frm, "bob@far.test");
        string[] shown = null;
        answers.Enqueue(Answer("ViewRequest", f =>
        {
            shown = new[] { "txtFrom", "txtTo", "txtSubject", "txtBody" }.Select(n => Ctl<TextBox>(f, n).Text).ToArray();
            Ctl<Button>(f, "btnClose").PerformClick();
        }));
        // OnCellDoubleClick is protected, so it is called by reflection to raise CellDoubleClick
        // as a real double-click would; row 0 is the only request.
        typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(2, 0) });

        // ViewRequest shows the from, to, subject and body that Request stored.
        Assert.Equal(new[] { "bob@far.test", "me@mine.test", "VELMERIX REQUEST - let me in", "I am bob@far.test" }, shown);
    }

    [Fact]
    public void Buttons_DoNothingWithNoRowSelected()
    {
        Request("bob@far.test");
        WaitingRequest frm = Open(new WaitingRequest());
        Select(frm);
        // With nothing selected no button may open a dialog; one that did would be closed after 5
        // s and recorded as UNEXPECTED, failing Assert.Empty.
        foreach (string b in new[] { "btnMain1", "btnMain2", "btnMain3", "btnMain4" }) Ctl<Button>(frm, b).PerformClick();

        Assert.Empty(seen);
        Assert.Equal("REQUEST", Scalar("select Status from Senders"));
    }
}
