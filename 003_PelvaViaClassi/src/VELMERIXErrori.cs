/*******************************************************
 *** CLASSE GESTIONE DEGLI ERRORI
 *** contiene tutte le funzioni necessarie per la gestione degli errori
 *******************************************************/
using System;
using System.Collections.Generic;

using System.IO;


namespace PelvaVia.Classi
{
    /// <summary>
    /// Process-wide error queue. The AddErrore overloads append entries to tList, and
    /// WriteErroreLog or SaveToDB later drain it to a log file or the Errors table. Nothing is
    /// written until one of those two is called.
    /// </summary>
    public class VELMERIXErrori
    {
        public struct typeErrore
        {
            public DateTime dtTime;
            public int codice;
            public string tipo;
            public string dettaglio;
        }

        /// <summary>
        /// Shared by every caller in the process. WriteErroreLog empties it whether or not the
        /// write succeeds, and SaveToDB removes each entry as it is stored.
        /// </summary>
        private static List<typeErrore> tList = new List<typeErrore>();

        /// <summary>
        /// Private, so the class cannot be instantiated and is used only through its static
        /// members.
        /// </summary>
        private VELMERIXErrori()
        {
        }

        #region PROPRIETA' PUBBLICHE

        /// <summary>
        /// Both are passed unchanged to every DataLayer.CommandSql that SaveToDB builds.
        /// </summary>
        public static string pvName;
        public static string cString;

        public static string _filename;
        /// <summary>
        /// Holds a folder, not a file: WriteErroreLog adds the log file name under it.
        /// Globale.ReadSettings sets it to PercorsoVELMERIX plus \ERRORS.
        /// </summary>
        public static string filename
        {
            set
            {
                _filename = value;
            }
            get
            {
                return _filename;
            }
        }
        #endregion

		#region METODI PUBBLICI

        /// <summary>
        /// Writes only the message and code. Each entry leaves the list once written, so after an
        /// exception the next call writes only the entries not yet written.
        /// </summary>
        public static void SaveToDB()
        {
            while (tList.Count > 0)
            {
                string sql = "INSERT INTO [Errors] ([ErrorMessage], [ErrorCode]) VALUES (@ErrorMessage, @ErrorCode)";
                DataLayer.CommandSql cmd = new DataLayer.CommandSql(sql, pvName, cString);
                cmd.AddParameter("@ErrorMessage", System.Data.DbType.String, tList[0].dettaglio);
                cmd.AddParameter("@ErrorCode", System.Data.DbType.Int32, tList[0].codice);
                cmd.ExecuteNonQuery();
                tList.RemoveAt(0);
            }
            ClearList();
        }
		
		/// <summary>
		/// Queues the message with code -1 and type Generic. In the log, -1 prints as 0xFFFFFFFF.
		/// </summary>
		public static void AddErrore(string strErrore)
		{
            typeErrore TErr;

            TErr.codice = -1;
            TErr.tipo = "Generic";
            TErr.dettaglio = strErrore;
            TErr.dtTime = DateTime.Now;

            tList.Add(TErr);
		}

        public static void AddErrore(string strErrore, int codice)
        {
            typeErrore TErr;

            TErr.codice = codice;
            TErr.tipo = "Generic";
            TErr.dettaglio = strErrore;
            TErr.dtTime = DateTime.Now;

            tList.Add(TErr);
        }

        public static void AddErrore(string strErrore, int codice, string tipo)
        {
            typeErrore TErr;

            TErr.codice = codice;
            TErr.tipo = tipo;
            TErr.dettaglio = strErrore;
            TErr.dtTime = DateTime.Now;

            tList.Add(TErr);
        }

        /// <summary>
        /// Queues the struct as given, so dtTime is whatever the caller set, or DateTime.MinValue
        /// if the caller left it at its default.
        /// </summary>
        public static void AddErrore(typeErrore tpe)
        {
            tList.Add(tpe);
        }

        /// <summary>
        /// Writes a header, one line per queued entry and an END OF FILE marker, then empties the
        /// queue. Returns an empty string on success or the exception message on failure; in both
        /// cases the entries are removed from the list.
        /// </summary>
        public static string WriteErroreLog()
        {
            string rVal = "";
            TextWriter txtErrFile = null;

            try
            {
                // The name changes once a minute: a second call in the same minute adds its
                // block to the same file.
                txtErrFile = File.AppendText(_filename + "\\Errore_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm") + ".log");
                txtErrFile.WriteLine("*************************************************************");
                txtErrFile.WriteLine("*********************** File Errore Log *********************");
                txtErrFile.WriteLine("***************************** VELMERIX ***************************");
                txtErrFile.WriteLine("*************************************************************");
                txtErrFile.WriteLine("");
                txtErrFile.WriteLine("");

                txtErrFile.WriteLine("BEGIN");

                for (int i = 0; i < tList.Count; i++)
                {
                    // Example: code 70 and type Generic give "time - (0x46 - Generic) - message.",
                    // with the time in the current culture's format.
                    String rigaErr = tList[i].dtTime + " - (0x" + tList[i].codice.ToString("X") + " - " + tList[i].tipo + ") - " + tList[i].dettaglio + ".";
                    txtErrFile.WriteLine(rigaErr);
                }

                txtErrFile.WriteLine("");
                txtErrFile.WriteLine("END OF FILE");

                txtErrFile.Close();
                txtErrFile.Dispose();
            }
            catch (Exception Err)
            {
                rVal = Err.Message;
            }
            finally
            {
                // Closed also when a write fails, so the file is not left open.
                if (txtErrFile != null)
                {
                    txtErrFile.Dispose();
                }
                tList.Clear();
            }

            return rVal;
        }

        public static void ClearList()
        {
            tList.Clear();
        }

        public static int getCount()
		{
			return tList.Count;
		}
        
        /// <summary>
        /// Throws ArgumentOutOfRangeException when num is outside 0 to getCount() - 1.
        /// </summary>
        public static typeErrore getErrore(int num)
        {
            return tList[num];	
        }
		#endregion

	}
}
