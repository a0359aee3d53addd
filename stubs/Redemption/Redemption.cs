// Stand-in for the Outlook Redemption COM library (Outlook and Redemption are not to be had here):
// only the types and members FENLEVEL's ImportForm and FolderSelect call.
//
// The message stores are folders of .eml files. Where they are is the environment variable
// REDEMPTION_STORES: a folder whose sub-folders are the stores (RDOStore, named after the folder).
// Inside a store each sub-folder is an RDOFolder and each *.eml file an RDOMail, read with MimeKit.
// With the variable unset or pointing nowhere there are no stores.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Redemption
{
    public enum RecipientTypes { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }

    /// <summary>A 1-based, read-only collection, as Redemption's Count/Item(index) collections are.</summary>
    public class RDOCollection<T> : IEnumerable<T>
    {
        readonly List<T> _items;
        internal RDOCollection(IEnumerable<T> items) { _items = items.ToList(); }
        public int Count => _items.Count;
        public T this[int index] => _items[index - 1];
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RDOSession
    {
        RDOStores _stores;

        /// <summary>Opens the stores under REDEMPTION_STORES; the profile arguments are ignored.</summary>
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailbox)
        {
            string root = Environment.GetEnvironmentVariable("REDEMPTION_STORES");
            IEnumerable<string> dirs = Directory.Exists(root) ? Directory.GetDirectories(root).OrderBy(d => d) : Enumerable.Empty<string>();
            _stores = new RDOStores(dirs.Select(d => new RDOStore(d)));
        }

        public void Logoff() { _stores = null; }

        public RDOStores Stores => _stores;
    }

    public class RDOStores : RDOCollection<RDOStore>
    {
        internal RDOStores(IEnumerable<RDOStore> stores) : base(stores) { }
    }

    public class RDOStore
    {
        readonly string _dir;
        internal RDOStore(string dir) { _dir = dir; }
        public string Name => Path.GetFileName(_dir);
        public RDOFolder IPMRootFolder => new RDOFolder(_dir);
    }

    public class RDOFolder
    {
        readonly string _dir;
        RDOCollection<RDOMail> _items;
        internal RDOFolder(string dir) { _dir = dir; }
        public string Name => Path.GetFileName(_dir);
        public RDOCollection<RDOFolder> Folders => new RDOCollection<RDOFolder>(Directory.GetDirectories(_dir).OrderBy(d => d).Select(d => new RDOFolder(d)));
        /// <summary>Read once: the callers ask for Items again on every step of their loops.</summary>
        public RDOCollection<RDOMail> Items => _items ?? (_items = new RDOCollection<RDOMail>(Directory.GetFiles(_dir, "*.eml").OrderBy(f => f).Select(f => new RDOMail(f))));
    }
}
