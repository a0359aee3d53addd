/*
 * Builds Outlook Express .dbx files byte by byte in the temp folder, then checks the Dbx reader's
 * counts, fields, search and error reporting, and ImportForm's import of a folder of such files
 * into the backup's Emails table. WriteDbx lays out the data chunks and info records first. It
 * fills the reserved tree node and the header last, once their offsets are known. ImportOE plays
 * the user with a timer that answers the folder dialog and closes message boxes while the import's
 * click runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DBXanalyzer;
using FENLEVEL.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using Xunit;

// Outlook Express .dbx files read through DBXanalyzer (the DBXazapi stand-in) and imported by FENLEVEL.
public class DbxTests
{
    // A message .dbx as Outlook Express writes it: header, one tree node, an info record and data
    // chunks per mail {subject, message id, message[, time received as yyyyMMddHHmmssfff UTC]}.
    private static string WriteDbx(params string[][] mails)
    {
        MemoryStream f = new MemoryStream();
        BinaryWriter w = new BinaryWriter(f);
        w.Write(new byte[0x24C4]);
        long node = f.Length;
        // Space reserved for the node: 0x18 bytes of its own fields plus 12 per mail, filled in
        // once the info records' offsets are known.
        w.Write(new byte[0x18 + 12 * mails.Length]);
        List<long> infos = new List<long>();
        foreach (string[] m in mails)
        {
            byte[] data = Encoding.UTF8.GetBytes(m[2]);
            long first = f.Length;
            // Each chunk is 0x210 bytes: four ints (its own offset, 0x200, the bytes used, and the
            // next chunk's offset or 0), then 0x200 bytes of data padded with zeros. The 718-byte
            // second mail in the first test takes two chunks of 512 and 206 bytes, and the first
            // points at the second.
            for (int p = 0; p < data.Length; p += 0x200)
            {
                int n = Math.Min(0x200, data.Length - p);
                long self = f.Length;
                w.Write((int)self); w.Write(0x200); w.Write(n); w.Write(p + n < data.Length ? (int)self + 0x210 : 0);
                w.Write(data, p, n); w.Write(new byte[0x200 - n]);
            }
            MemoryStream vals = new MemoryStream();
            // Each field word holds an id in its low byte and its value's offset in the values
            // block above that. The data offset sits at 0 and the message id at 4. The subject
            // follows the id and its terminating zero, at 5 plus the id's length.
            List<int> fields = new List<int> { 0x04, 0x07 | 4 << 8, 0x08 | (5 + m[1].Length) << 8 };
            vals.Write(BitConverter.GetBytes((int)first), 0, 4);
            foreach (string s in new[] { m[1], m[0] }) { byte[] b = Encoding.ASCII.GetBytes(s + "\0"); vals.Write(b, 0, b.Length); }
            if (m.Length > 3)
            {
                fields.Add(0x12 | (int)vals.Length << 8);
                // The time is read as UTC and stored as an 8-byte FILETIME, so "20261214100000123"
                // keeps its 123 ms.
                DateTime t = DateTime.ParseExact(m[3], "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                vals.Write(BitConverter.GetBytes(t.ToFileTimeUtc()), 0, 8);
            }
            infos.Add(f.Length);
            w.Write((int)f.Length); w.Write(4 * fields.Count + (int)vals.Length); w.Write((short)0); w.Write((byte)fields.Count); w.Write((byte)0);
            foreach (int x in fields) w.Write(x);
            w.Write(vals.ToArray());
        }
        f.Position = node;
        // Fills the reserved node: its own offset, zeros and the mail count, then one 12-byte
        // entry per mail (the info offset and 8 zero bytes).
        w.Write((int)node); w.Write(0L); w.Write(0); w.Write((byte)0); w.Write((byte)mails.Length); w.Write((short)0); w.Write(0);
        foreach (long i in infos) { w.Write((int)i); w.Write(0L); }
        f.Position = 0; w.Write(0xFE12ADCF); w.Write(0x6F74FDC5);
        // The mail count also goes at 0xC4 and the node's offset at 0xE4, after the two fixed
        // words at offset 0.
        f.Position = 0xC4; w.Write(mails.Length);
        f.Position = 0xE4; w.Write((int)node);
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dbx");
        File.WriteAllBytes(path, f.ToArray());
        return path;
    }

    // A header that still counts its mails, the index and data after it cut off.
    private static string Damage(string file)
    {
        // Cutting the file at 0x24C4, the header length WriteDbx writes, keeps the mail count
        // stored at 0xC4.
        using (FileStream s = File.OpenWrite(file)) s.SetLength(0x24C4);
        return file;
    }

    private static string[] Mail(string subject, string date)
    {
        string id = "<" + Guid.NewGuid().ToString("N") + "@example.org>";
        return new[] { subject, id, "From: anna@example.org\r\nTo: user@example.com\r\nSubject: " + subject + "\r\nDate: " + date + "\r\nMessage-Id: " + id + "\r\n\r\nciao\r\n" };
    }

    // ImportForm's Outlook Express import of the folder's .dbx files, with the user's part: the folder
    // chosen in the dialog, the closing message box dismissed.
    private static void ImportOE(string folder)
    {
        // A Windows Forms timer ticks on the UI thread only while a message loop runs, and the
        // modal dialog and boxes opened by the click provide that loop.
        Timer user = new Timer { Interval = 100 };
        user.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                // A form whose type is nested in CommonDialog is taken as the folder dialog's
                // window. Reflection reaches its owning FolderBrowserDialog and sets the private
                // selected path, then the window returns OK.
                if (f.GetType().DeclaringType == typeof(CommonDialog))
                {
                    FolderBrowserDialog dlg = (FolderBrowserDialog)f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dlg, folder);
                    f.DialogResult = DialogResult.OK;
                }
                else if (!(f is ImportForm)) f.Close();
            }
        };
        user.Start();
        ImportForm frm = new ImportForm();
        frm.Show();
        ((RadioButton)frm.Controls["rbtnOE"]).Checked = true;
        ((Button)frm.Controls["btnImport"]).PerformClick();
        user.Stop();
    }

    private static DataTable Backup(string tag)
    {
        // The Guid-based tag in every subject keeps rows from other runs out of the result.
        // Ordering by subject lines the rows up with the indices the tests gave them.
        OdbcCommand cmd = new OdbcCommand("SELECT Subject, DateMessage FROM Emails WHERE Subject LIKE ? ORDER BY Subject", new MSCODBC().connessione);
        cmd.Parameters.Add(new OdbcParameter("Subject", tag + "%"));
        return new MSCODBC().GetDataTable(cmd);
    }

    [Fact]
    public void Dbx_ReadsFindsAndDatesMessages()
    {
        TestEnv.NewFolder();
        string lungo = "Subject: Due\r\n\r\n" + new string('x', 700) + "\r\n";
        string file = WriteDbx(new[] { "Uno", "<1@example.com>", "Subject: Uno\r\n\r\nciao\r\n", "20261214100000123" },
            new[] { "Due", "<2@example.com>", lungo, "20270101083000000" }, new[] { "Tre", "<3@example.com>", "Subject: Tre\r\n\r\nbuongiorno\r\n", "20261001000000000" });
        Assert.Equal(3, Dbx.Count(file));
        Assert.Equal(new FileInfo(file).Length, Dbx.Size(file));
        Assert.Equal("Tre", Dbx.GetSubject(2, file));
        Assert.Equal("<2@example.com>", Dbx.GetMessageId(1, file));
        Assert.Equal("20261214100000123", Dbx.GetTimeReceived(0, file));
        Assert.Equal(lungo, Dbx.GetMessage(1, file));
        // The latest time belongs to the second mail, so its index is 1.
        Assert.Equal("20270101083000000", Dbx.MaxTimeReceived(file));
        Assert.Equal(1, Dbx.IndexMaxTimeReceived(file));
        // The search starts at index 1 and ignores case: "BUONGIORNO" is found in mail 2, while
        // "uno" is only in mail 0, which lies before the start.
        Assert.Equal(2, Dbx.Find("BUONGIORNO", 1, file));
        Assert.Equal(-1, Dbx.Find("uno", 1, file));
        Assert.Equal("", Dbx.LastError());
    }

    [Fact]
    public void Dbx_ReportsMissingAndDamagedFiles()
    {
        TestEnv.NewFolder();
        Assert.Equal(0, Dbx.Count(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dbx")));
        Assert.NotEqual("", Dbx.LastError());
        string file = Damage(WriteDbx(new[] { "Uno", "<1@example.com>", "Subject: Uno\r\n\r\nciao\r\n" }));
        Assert.Equal("", Dbx.GetMessage(0, file));
        Assert.NotEqual("", Dbx.LastError());
    }

    [Fact]
    public void ImportForm_ImportsDbxIntoBackup()
    {
        string dir = TestEnv.NewFolder();
        string tag = "Dbx " + Guid.NewGuid().ToString("N");
        string[] dates = { "Mon, 14 Dec 2026 10:00:00 +0000", "Tue, 15 Dec 2026 11:30:00 +0100", "Fri, 01 Jan 2027 08:00:00 -0500" };
        // The subjects carry a non-ASCII letter and the three dates use different UTC offsets. The
        // file is moved into the Import subfolder that ImportOE gives the dialog.
        File.Move(WriteDbx(dates.Select((d, i) => Mail(tag + " " + i + " perché", d)).ToArray()), Path.Combine(dir, "Import", "Inbox.dbx"));
        ImportOE(Path.Combine(dir, "Import"));

        DataTable dt = Backup(tag);
        Assert.Equal(3, dt.Rows.Count);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(tag + " " + i + " perché", dt.Rows[i]["Subject"]);
            // The Date header without its weekday, shifted to local time. For example, 11:30 +0100
            // is 10:30 UTC before the local shift.
            Assert.Equal(DateTimeOffset.Parse(dates[i].Substring(5), CultureInfo.InvariantCulture).LocalDateTime, dt.Rows[i]["DateMessage"]);
        }
        Assert.Equal(0L, Convert.ToInt64(new MSCODBC().GetDataTable("SELECT COUNT(*) FROM Imports").Rows[0][0]));
    }

    [Fact]
    public void ImportForm_LogsDamagedDbxAndImportsTheOthers()
    {
        string dir = TestEnv.NewFolder();
        string tag = "Dbx " + Guid.NewGuid().ToString("N");
        string bad = Path.Combine(dir, "Import", "Bad.dbx");
        File.Move(Damage(WriteDbx(Mail(tag + " bad", "Mon, 14 Dec 2026 10:00:00 +0000"))), bad);
        File.Move(WriteDbx(Mail(tag + " good", "Mon, 14 Dec 2026 10:00:00 +0000")), Path.Combine(dir, "Import", "Good.dbx"));
        // The list is cleared first, so the logged error can only come from this import.
        VELMERIXErrori.ClearList();
        ImportOE(Path.Combine(dir, "Import"));

        Assert.Equal(tag + " good", Backup(tag).Rows.Cast<DataRow>().Single()["Subject"]);
        Assert.Contains(Enumerable.Range(0, VELMERIXErrori.getCount()), i => VELMERIXErrori.getErrore(i).dettaglio.Contains(bad));
    }
}
