/*
 * Keeps one process-wide, in-memory list of timestamped status entries and writes them out as a
 * log file. Callers add entries through the static AddStatus overloads, may read them back by
 * index, and call WriteStatusLog to append every held entry to a file in the directory named by
 * filename. The list is emptied after each write attempt, whether it succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelvaVia.Classi
{
    public class VELMERIXStatus
    {
        public enum TypeTipoRiga
        {
            CONNESSIONE,
            AUTORIZZAZIONE,
            DISCONESSIONE,
            LETTURA_INFO,
            SCARICAMENTO_MESSAGGI,
            CANCELLAZIONE,
            ABILITA_VELMERIX,
            DISABILITA_VELMERIX,
            // Names the engine and the server use, joined to the kind of line they log.
            CONNESSO = CONNESSIONE,
            FLAG_NAME = DISCONESSIONE,
            INFO = LETTURA_INFO,
            ELIMINA = CANCELLAZIONE,
            IMPORTANTE = ABILITA_VELMERIX,
            OK = DISABILITA_VELMERIX,
            // A blocked message: no kind above means it.
            WN,
        }
        
        public struct typeStatus
        {
            public DateTime dtTime;
            public string dettaglio;
            public TypeTipoRiga codice;
        }

        /// <summary>
        /// Shared by every static member; holds entries in the order they were added.
        /// </summary>
        private static List<typeStatus> tList = new List<typeStatus>();

        public static string _filename;
        public static string filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        private VELMERIXStatus() { }

        public static void AddStatus(string strStatus, TypeTipoRiga codice)
        {
            typeStatus status;
            status.dettaglio = strStatus;
            status.dtTime = DateTime.Now;
            status.codice=codice;

            tList.Add(status);
            // Adding the 5001st entry drops the oldest one, so this overload keeps the list at no
            // more than 5000 entries.
            if (tList.Count > 5000)
            {
                tList.RemoveAt(0);
            }
        }
        /// <summary>
        /// This overload adds without the 5000-entry check, so the list can grow past it.
        /// </summary>
        public static void AddStatus(typeStatus tpS)
        {
            tList.Add(tpS);
        }
        public static string WriteStatusLog()
        {
            string strError="";
            TextWriter tw = null;
            try
            {
                
                // The filename value is used as a directory. The name has minute resolution, so a
                // second write in the same minute adds its entries to the same file.
                tw = File.AppendText(_filename+"\\Status_" + System.DateTime.Now.ToString("yyyy_MM_dd_HHmm") + ".log");
                
                tw.WriteLine("*************************************************************");
                tw.WriteLine("*********************** File Status Log *********************");
                tw.WriteLine("***************************** VELMERIX ***************************");
                tw.WriteLine("*************************************************************");
                tw.WriteLine("");
                tw.WriteLine("");
                tw.WriteLine("BEGIN");
                for (int i = 0; i < tList.Count; i++)
                {
                    DateTime temp = tList[i].dtTime;
                    // Only the time, in the current culture's format, and the detail are written;
                    // codice does not appear in the file.
                    string line = temp.ToString()+ " - " + tList[i].dettaglio+".";
                    tw.WriteLine(line);
                }
                tw.WriteLine("");
                tw.WriteLine("END OF FILE");
                tw.Close();
                tw.Dispose();
            }
            catch(Exception er)
            {
                // An empty return means the write succeeded; otherwise the exception message is
                // returned instead of thrown.
                strError = er.Message;
            }
            finally
            {
                // Entries are discarded even when the write failed, so a failed write loses them.
                tList.Clear();
                if (tw != null)
                    tw.Dispose();
            }
            return strError;
        }
        public static void ClearList() { tList.Clear(); }
        public static int getCount() { return tList.Count; }
        /// <summary>
        /// An index outside 0 to getCount() - 1 throws from the list indexer.
        /// </summary>
        public static typeStatus getStatus(int num) { return tList[num]; }
    }
}
