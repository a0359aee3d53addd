using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Redemption;

namespace FENLEVEL.Forms
{
    public partial class FolderSelect : Form
    {
        // The folders in the order of the list's items.
        private List<RDOFolder> cartelle = new List<RDOFolder>();

        /// <summary>
        /// Elenca le cartelle di tutti gli archivi di Outlook, each store's root first.
        /// </summary>
        public FolderSelect(RDOStores stores)
        {
            InitializeComponent();
            for (int i = 1; i <= stores.Count; i++)
                AddFolder(stores[i].IPMRootFolder, stores[i].Name);
        }

        private void AddFolder(RDOFolder fld, string percorso)
        {
            cartelle.Add(fld);
            clbFolders.Items.Add(percorso);
            for (int i = 1; i <= fld.Folders.Count; i++)
                AddFolder(fld.Folders[i], percorso + "\\" + fld.Folders[i].Name);
        }

        /// <summary>
        /// Shows the list and returns the folders checked; none when the user cancels.
        /// </summary>
        public List<RDOFolder> SelectFolder()
        {
            List<RDOFolder> scelte = new List<RDOFolder>();
            if (ShowDialog() == DialogResult.OK)
            {
                foreach (int i in clbFolders.CheckedIndices)
                    scelte.Add(cartelle[i]);
            }
            return scelte;
        }
    }
}
