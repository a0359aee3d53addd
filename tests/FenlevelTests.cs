using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FENLEVEL.Forms;
using PelvaVia.Classi.Data;
using Xunit;

// FENLEVEL's import from an Outlook store (the Redemption stand-in's folder of .eml files) through
// ImportForm into the MariaDB backup.
public class FenlevelTests
{
    [Fact]
    public void ImportForm_ImportsOutlookStoreIntoBackup()
    {
        string dir = TestEnv.NewFolder();
        string inbox = Path.Combine(dir, "Outlook", "Personal", "Inbox");
        Directory.CreateDirectory(inbox);
        string subject = "Backup " + Guid.NewGuid().ToString("N");
        File.WriteAllText(Path.Combine(inbox, "1.eml"), "From: Anna <anna@example.org>\r\nTo: user@example.com\r\nSubject: " + subject +
            "\r\nDate: Mon, 14 Dec 2026 10:00:00 +0100\r\nMessage-Id: <" + subject.Substring(7) + "@example.org>\r\n\r\nciao\r\n");
        Environment.SetEnvironmentVariable("REDEMPTION_STORES", Path.Combine(dir, "Outlook"));

        // The user's part in the dialogs: every folder chosen, the closing message box dismissed.
        Timer user = new Timer { Interval = 100 };
        user.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is FolderSelect)
                {
                    CheckedListBox clb = (CheckedListBox)f.Controls["clbFolders"];
                    for (int i = 0; i < clb.Items.Count; i++) clb.SetItemChecked(i, true);
                    f.DialogResult = DialogResult.OK;
                }
                else if (!(f is ImportForm)) f.Close();
            }
        };
        user.Start();
        ImportForm frm = new ImportForm();
        frm.Show();
        ((Button)frm.Controls["btnImport"]).PerformClick();
        user.Stop();

        OdbcCommand cmd = new OdbcCommand("SELECT Sender, Recipients FROM Emails WHERE Subject = ?", new MSCODBC().connessione);
        cmd.Parameters.Add(new OdbcParameter("Subject", subject));
        DataTable dt = new MSCODBC().GetDataTable(cmd);
        Assert.Single(dt.Rows);
        Assert.Equal("anna@example.org", dt.Rows[0]["Sender"]);
    }
}
