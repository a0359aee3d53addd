/*
 * Runs one import end to end from a store on disk into the database and the main window's list.
 * Three folders of one .eml each are written under a temporary store whose parent directory is
 * published through REDEMPTION_STORES. An administrator is inserted, logged in, and the main
 * window's Import button is pressed. A Windows Forms timer, ticking inside the modal loops that
 * Import opens, presses the import dialog's button, checks two of the three folders and closes any
 * other dialog. The test then reads the window's list and the Emails table, and gunzips and parses
 * the first stored message to check its priority and attachment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FENLEVEL.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using Rebex.Mail;
using Xunit;

// FENLEVEL's import from an Outlook store (the Redemption stand-in's folder of .eml files) through
// ImportForm into the MariaDB backup and the main window's list.
public class FenlevelTests
{
    [Fact]
    public void ImportForm_ImportsTwoCheckedOutlookFoldersIntoBackup_ListedRightAfter()
    {
        string dir = TestEnv.NewFolder();
        string store = Path.Combine(dir, "Outlook", "Personal");
        // The GUID suffix makes subjects and the user name unique to this run, so the LIKE query
        // and the list checks match only rows this test created.
        string g = Guid.NewGuid().ToString("N");
        // Inbox's mail has everything AddMail reads; Drafts is left unchecked.
        Mail(store, "Inbox", "From: Anna <anna@example.org>\r\nTo: Bob <bob@example.com>\r\nCc: carl@example.net\r\nSubject: Inbox " + g +
            "\r\nImportance: high\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nciao\r\n" +
            "--b\r\nContent-Type: text/plain; name=\"note.txt\"\r\nContent-Disposition: attachment; filename=\"note.txt\"\r\n\r\nnota allegata\r\n--b--\r\n");
        Mail(store, "Sent", "From: user@example.com\r\nTo: anna@example.org\r\nSubject: Sent " + g + "\r\n\r\nciao\r\n");
        Mail(store, "Drafts", "From: user@example.com\r\nTo: anna@example.org\r\nSubject: Drafts " + g + "\r\n\r\nciao\r\n");
        // The variable names the parent of "Personal", and the folder dialog's items are matched
        // below as "Personal\Inbox", that is, store name then folder.
        Environment.SetEnvironmentVariable("REDEMPTION_STORES", Path.GetDirectoryName(store));

        // An administrator logged in on an empty backup imports from the main window.
        EngineTests.Sql("DELETE FROM Accounts");
        // Hash is given the same user name and password that LogIn receives below, so the stored
        // hash is the one the login computes.
        EngineTests.Sql("INSERT INTO Users (Username, Password, UserLevel) VALUES (?, ?, ?)", "admin" + g, FENLEVEL.Classi.Cls_User.Hash("admin" + g, "pw"), "ADMINISTRATOR");
        MainForm main = new MainForm(EngineTests.LogIn("admin" + g, "pw").Utente);
        main.Show();

        // The user's part in the dialogs: Import pressed, Inbox and Sent checked, the closing message box dismissed.
        bool pressed = false;
        // This is the Windows Forms timer, so Tick runs on the UI thread and keeps firing while
        // PerformClick below is blocked in a dialog's modal loop; without it the test would hang
        // on the first ShowDialog.
        Timer user = new Timer { Interval = 100 };
        user.Tick += (s, e) =>
        {
            // The open forms are copied to a list first because closing a form inside the loop
            // changes Application.OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is ImportForm)
                {
                    // The click is posted with BeginInvoke so this Tick returns before the import
                    // opens its own dialogs; pressed keeps later ticks from clicking again while
                    // the dialog stays open.
                    if (!pressed) f.BeginInvoke((Action)((Button)f.Controls["btnImport"]).PerformClick);
                    pressed = true;
                }
                else if (f is FolderSelect)
                {
                    CheckedListBox clb = (CheckedListBox)f.Controls["clbFolders"];
                    for (int i = 0; i < clb.Items.Count; i++)
                        clb.SetItemChecked(i, new[] { "Personal\\Inbox", "Personal\\Sent" }.Contains(clb.Items[i]));
                    // Setting DialogResult ends the modal FolderSelect loop and returns OK to its
                    // caller with the items checked above.
                    f.DialogResult = DialogResult.OK;
                }
                else if (!(f is MainForm)) f.Close();
            }
        };
        user.Start();
        ((Button)main.Controls["btnImport"]).PerformClick();
        user.Stop();
        // The list is read before Dispose because it comes from the window's controls.
        List<string> listed = EngineTests.Listed(main);
        main.Dispose();
        Assert.Contains("Inbox " + g, listed);
        Assert.Contains("Sent " + g, listed);

        // The pattern would also match the Drafts subject, so getting exactly two rows shows the
        // unchecked folder was not imported; ORDER BY Subject puts the Inbox row first, which the
        // row indexes below rely on.
        OdbcCommand cmd = new OdbcCommand("SELECT Subject, Sender, Recipients, CC, DataMessage FROM Emails WHERE Subject LIKE ? ORDER BY Subject", new MSCODBC().connessione);
        cmd.Parameters.Add(new OdbcParameter("Subject", "% " + g));
        DataTable dt = new MSCODBC().GetDataTable(cmd);
        Assert.Equal(new object[] { "Inbox " + g, "Sent " + g }, dt.Rows.Cast<DataRow>().Select(r => r["Subject"]));
        // Sender is the bare address while To and Cc each end with "; ", even for a single
        // address; the Sent mail has no Cc and stores an empty string.
        Assert.Equal(new object[] { "anna@example.org", "bob@example.com; ", "carl@example.net; " }, dt.Rows[0].ItemArray.Skip(1).Take(3));
        Assert.Equal(new object[] { "user@example.com", "anna@example.org; ", "" }, dt.Rows[1].ItemArray.Skip(1).Take(3));

        // DataMessage holds the gzip-compressed raw message; the decompressed stream is rewound
        // because Load reads from its current position.
        MemoryStream gz = new MemoryStream((byte[])dt.Rows[0]["DataMessage"]);
        MemoryStream eml = Funzioni.GunzipDecompress(ref gz);
        eml.Position = 0;
        MailMessage msg = new MailMessage();
        msg.Load(eml);
        // The "Importance: high" header of the Inbox mail comes back as MailPriority.High, showing
        // the stored bytes are the whole message with its headers.
        Assert.Equal(MailPriority.High, msg.Priority);
        Assert.Equal("note.txt", Assert.Single(msg.Attachments).FileName);
        Assert.Equal("nota allegata", new StreamReader(msg.Attachments[0].GetContentStream()).ReadToEnd().TrimEnd());
    }

    /// <summary>
    /// Each folder gets a single message named 1.eml, with the same Date header put in front of
    /// every message.
    /// </summary>
    static void Mail(string store, string folder, string eml)
    {
        Directory.CreateDirectory(Path.Combine(store, folder));
        File.WriteAllText(Path.Combine(store, folder, "1.eml"), "Date: Mon, 14 Dec 2026 10:00:00 +0100\r\n" + eml);
    }
}
