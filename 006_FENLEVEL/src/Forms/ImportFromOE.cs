using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FENLEVEL.Forms
{
    /// <summary>
    /// Sceglie la cartella dell'archivio di Outlook Express (its folder of .dbx files).
    /// </summary>
    public class ImportFromOE
    {
        /// <summary>
        /// The .dbx files of the folder the user chooses; none when the user cancels.
        /// </summary>
        public List<string> ImportOE()
        {
            List<string> files = new List<string>();
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Select the Outlook Express store folder";
            if (dlg.ShowDialog() == DialogResult.OK)
                files.AddRange(Directory.GetFiles(dlg.SelectedPath, "*.dbx"));
            dlg.Dispose();
            return files;
        }
    }
}
