using System;
using System.IO;
using Mono.Data.Sqlite;
using PelvaVia;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using Xunit;

// The programs keep their settings in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh VELMERIX folder for each test: both databases made from the schemas, the working
// folders, and the settings and connections pointing at it as the programs' starts set them.
public static class TestEnv
{
    public const string Provider = "PelvaVia.AccessDb";

    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "velmerix-" + Path.GetRandomFileName());
        foreach (string sub in new[] { "data", "TEMP", "ERRORS", "OUTSMTP", "SMTPSRV", "CERTIFICATE", "Rec_Certificate", "Import" })
            Directory.CreateDirectory(Path.Combine(dir, sub));
        foreach (string schema in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), "*.sql"))
        {
            string db = Path.Combine(dir, "data", Path.GetFileNameWithoutExtension(schema) + ".accdb");
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + db))
            {
                conn.Open();
                using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(schema), conn)) cmd.ExecuteNonQuery();
            }
        }
        Globale.ReadSettings(Path.Combine(dir, "VELMERIX.exe"), Funzioni.ProgramVersion.Version2);
        Globale.PercorsoVELMERIX = dir;
        VELMERIXErrori.filename = dir + "\\ERRORS";
        VELMERIXStatus.filename = dir + "\\TEMP";
        string cString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dir + "\\data\\VELMERIXServer.accdb";
        Cls_PopDownload.cString = Cls_DownloadMail.cString = Cls_MailContainer.cString = Cls_CurrentState.cString = VELMERIXErrori.cString = cString;
        Cls_PopDownload.pvName = Cls_DownloadMail.pvName = Cls_MailContainer.pvName = Cls_CurrentState.pvName = VELMERIXErrori.pvName = Provider;
        DataLayer.GlobalVariables.SetConnection(Provider, cString);
        return dir;
    }
}
