/*
 * Drives the PelvaViaClassi data classes the way the programs call them: accounts, the counter,
 * stored POP3 mail, current state, waiting mail and outgoing mail. Each test starts on a fresh
 * folder from TestEnv. Helpers build the objects and insert them, expecting 1 affected row. The
 * tests then read the rows back through the classes' finders and static tables, checking misses,
 * matching without case, error filtering, and that a refused command leaves the connection closed.
 */
using System;
using System.Data;
using System.Data.Common;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using PelvaVia.Classi.Oggetti;
using Rebex.Mail;
using Xunit;

// The data classes of PelvaViaClassi over the Access stand-in, as the programs call them.
public class DataTests
{
    private static Cls_MyeMail SaveAccount(string address)
    {
        // The account goes in with id 0 and is found afterwards as id 1, the first account of a
        // fresh folder. Both dates are OLE Automation doubles, today and NEWEMAILDAYS ahead, and
        // the finder must return them unchanged.
        Cls_MyeMail account = new Cls_MyeMail(0, address, "TRIAL", DateTime.Today.ToOADate(),
            DateTime.Today.AddDays(Cls_MyeMail.NEWEMAILDAYS).ToOADate(), "", false, address);
        Assert.Equal(1, account.InsertMyeMail());
        return account;
    }

    private static MailMessage Message(string from, string subject)
    {
        MailMessage msg = new MailMessage();
        msg.From.Add(from);
        msg.To.Add("user@example.com");
        msg.Subject = subject;
        msg.BodyText = "body of " + subject;
        return msg;
    }

    private static void StoreMail(string popServer, string user, string popMessageId)
    {
        Cls_MailContainer mc = new Cls_MailContainer();
        // The POP message id doubles as the subject, so each stored mail is told apart by both.
        mc.emaildata = Message("sender@example.org", popMessageId);
        mc.popserver = popServer;
        mc.userid = user;
        mc.popmessageid = popMessageId;
        Assert.Equal(1, mc.InsertMailContainer());
    }

    private static Cls_OutgoingMail Outgoing(string lastError)
    {
        int id = Funzioni.Contatore("Mail_Uscita");
        Cls_OutgoingMail mail = new Cls_OutgoingMail(id, "<" + id + "@example.com>", "CSM_" + id + ".eml",
            "user@example.com", "friend@example.org", Funzioni.TypeEmail.CSMREPLY);
        mail.lasterror = lastError;
        Assert.Equal(1, mail.InsertMailUscita());
        return mail;
    }

    [Fact]
    public void AccountSavedIsFoundByAddressWithItsDates()
    {
        TestEnv.NewFolder();
        SaveAccount("user@example.com");

        Cls_MyeMail found = new Cls_MyeMail();
        Assert.True(found.getEmail("user@example.com"));
        Assert.Equal(1, found.myEmail_id);
        Assert.Equal("TRIAL", found.contracttype);
        Assert.Equal(DateTime.Today.ToOADate(), found.insertdate);
        Assert.Equal(DateTime.Today.AddDays(Cls_MyeMail.NEWEMAILDAYS).ToOADate(), found.expiredate);
        Assert.Equal(110, found.port);
    }

    [Fact]
    public void CounterRisesByOnePerCall()
    {
        TestEnv.NewFolder();
        // In a fresh folder the first call returns 1, and each later call returns one more.
        Assert.Equal(1, Funzioni.Contatore("Mail_Uscita"));
        Assert.Equal(2, Funzioni.Contatore("Mail_Uscita"));
        Assert.Equal(3, Funzioni.Contatore("Mail_Uscita"));
    }

    [Fact]
    public void StoredMailIsListedForItsMailboxOnly()
    {
        TestEnv.NewFolder();
        StoreMail("pop.example.com", "user", "uid-1");
        // Same server, different user: SelectAllHead has to filter on both server and user, which
        // leaves only uid-1.
        StoreMail("pop.example.com", "other", "uid-2");

        DataTable head = Cls_MailContainer.SelectAllHead("pop.example.com", "user");
        Assert.Single(head.Rows);
        Assert.Equal("uid-1", head.Rows[0]["PopMessageID"]);
        Assert.True((int)head.Rows[0]["FileLength"] > 0);
    }

    [Fact]
    public void CurrentStateIsWrittenAndReadThroughDataLayer()
    {
        TestEnv.NewFolder();
        Cls_CurrentState state = new Cls_CurrentState();
        state.currstate = "NO-SPAM";
        Assert.Equal(1, state.InsertCurrentState());
        state.currstate = "SPAM";
        // The update changes the existing row rather than adding one, so SelectAll still holds a
        // single row.
        Assert.Equal(1, state.UpdateCurrentState());

        DataTable dt = Cls_CurrentState.SelectAll();
        Assert.Single(dt.Rows);
        Assert.Equal("SPAM", new Cls_CurrentState(dt.Rows[0]).currstate);
    }

    [Fact]
    public void WaitingMailIsFoundByItsMailId()
    {
        TestEnv.NewFolder();
        int id = Funzioni.Contatore("WaitingEmail");
        Cls_WaitingMail wm = new Cls_WaitingMail(id, "<abc@example.org>", "CSM_1.eml", "stranger@example.org",
            "user@example.com", Cls_WaitingMail.ActionType.Waiting, "hello");
        Assert.Equal(1, wm.InsertWaitingMail());

        // The lookup by message id returns the counter value the row was inserted with.
        Assert.Equal(id, Cls_WaitingMail.TrovaWaitingMail("<abc@example.org>"));
    }

    // A miss is -1 wherever the programs take it as "not there": an unknown account, an unknown
    // sender (neither let through nor certified), no waiting mail, no stored mail or download of
    // that id.
    [Fact]
    public void MissingRowGivesMinusOne()
    {
        TestEnv.NewFolder();
        SaveAccount("user@example.com");

        Cls_MyeMail account = new Cls_MyeMail();
        Assert.True(account.getEmail("user@example.com"));
        // A miss after a hit also resets myEmail_id, from 1 one line earlier to -1 now.
        Assert.False(account.getEmail("nobody@example.com"));
        Assert.Equal(-1, account.myEmail_id);
        Assert.Equal(-1, new Cls_MyeMail().SelectMyeMail(99));
        Assert.Equal(-1, Cls_Exception.TrovaEccezione("stranger", "example.org", "stranger@example.org"));
        Assert.Equal(-1, Cls_CertifiedSender.TrovaMittenteAttendibile("stranger@example.org"));
        Assert.Equal(-1, Cls_WaitingMail.TrovaWaitingMail("<none@example.org>"));
        Assert.Equal(-1, new Cls_MailContainer().SelectMailContainer(99));
        Assert.Equal(-1, new Cls_PopDownload().SelectPopDownload(99));
    }

    // A command the database refuses leaves the shared connection closed, as one that succeeds.
    [Fact]
    public void RefusedCommandClosesTheConnection()
    {
        TestEnv.NewFolder();
        SaveAccount("user@example.com");

        VELMERIXDb db = new VELMERIXDb();
        DbCommand cmd = db.CreateCommand();
        cmd.CommandText = "INSERT INTO MyEmail (MyEmail_ID) VALUES (1)";
        // MyEmail_ID 1 already belongs to the account saved above, so this insert is refused.
        Assert.ThrowsAny<Exception>(() => db.ExecuteCommand(cmd));
        Assert.Equal(ConnectionState.Closed, db.connessione.State);
    }

    // The report lists as failed only the mails whose LastError holds text; an empty or NULL
    // LastError is a mail still waiting to be sent, which the notice of unsent mail lists.
    [Fact]
    public void OnlyTextInLastErrorMakesAnErrorRow()
    {
        string dir = TestEnv.NewFolder();
        Cls_OutgoingMail empty = Outgoing("");
        // Both mails start with an empty LastError; the raw UPDATE below turns this one's into
        // NULL.
        Cls_OutgoingMail nulled = Outgoing("");
        Cls_OutgoingMail failed = Outgoing("550 mailbox unavailable");

        VELMERIXDb db = new VELMERIXDb();
        DbCommand cmd = db.CreateCommand();
        // The two parameters are added without names, in the same order as @LastError and @Id
        // appear in the text.
        cmd.CommandText = "UPDATE OutgoingEmail SET LastError = @LastError WHERE OutgoingMail_ID = @Id";
        DbParameter value = cmd.CreateParameter();
        value.Value = DBNull.Value;
        cmd.Parameters.Add(value);
        DbParameter id = cmd.CreateParameter();
        id.Value = nulled.outgoingmail_id;
        cmd.Parameters.Add(id);
        db.ExecuteCommand(cmd);

        DataTable errors = Cls_OutgoingMail.GetTableError();
        Assert.Single(errors.Rows);
        Cls_OutgoingMail row = new Cls_OutgoingMail();
        // SelectMailUscita maps the single error row back to an object and returns its id, which
        // must be the failed mail's.
        Assert.Equal(failed.outgoingmail_id, row.SelectMailUscita(errors.Rows[0]));

        foreach (Cls_OutgoingMail m in new[] { empty, nulled, failed })
            Message("user@example.com", m.filename).Save(dir + "\\OUTSMTP\\" + m.filename);
        var unsent = Cls_UnsentEmail.GetUnsentEmailWithoutError("user@example.com");
        // Both mails without error text come back, in the order their counter values were taken,
        // and the failed one is left out.
        Assert.Equal(new[] { empty.outgoingmail_id, nulled.outgoingmail_id },
            unsent.ConvertAll(u => u.outgoingmail.outgoingmail_id).ToArray());
    }

    // Access compares text without case: the address a mail client logs in with, or a mailbox
    // named by the POP3 session, finds its rows whatever the case.
    [Fact]
    public void AddressesMatchWithoutCase()
    {
        TestEnv.NewFolder();
        SaveAccount("User@Example.com");
        StoreMail("pop.example.com", "user@example.com", "uid-1");

        Assert.True(new Cls_MyeMail().getEmail("USER@EXAMPLE.COM"));
        // Server and user were stored in lower case and are asked for in mixed case, and the one
        // row must still match.
        Assert.Single(Cls_MailContainer.SelectAllHead("POP.Example.COM", "User@Example.com").Rows);
    }
}
