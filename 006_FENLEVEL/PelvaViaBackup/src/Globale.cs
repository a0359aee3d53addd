/*****************************************************************
 *** Classe Globale di PelvaViaBackup: le variabili comuni a
 *** VELMERIX e FENLEVEL per il backup
 * **************************************************************/

using System;
using System.IO;

namespace PelvaViaBackup
{
    public static class Globale
    {
        #region PROPRIETA PUBBLICHE

        private static string _percorsoFENLEVEL;

        /// <summary>
        /// FENLEVEL's folder. Until it is set, the folder of the FENLEVEL.exe that PelvaVia.Globale
        /// points at (after ReadSettings), otherwise the running program's own folder, since
        /// FENLEVEL.exe sits beside VELMERIX.exe.
        /// </summary>
        public static string PercorsoFENLEVEL
        {
            get
            {
                if (String.IsNullOrEmpty(_percorsoFENLEVEL))
                {
                    // Globale writes the path with "\\": on Windows the Replace changes nothing,
                    // elsewhere GetDirectoryName needs the folder separator.
                    if (!String.IsNullOrEmpty(PelvaVia.Globale.PercorsoFENLEVEL))
                        return Path.GetDirectoryName(PelvaVia.Globale.PercorsoFENLEVEL.Replace('\\', Path.DirectorySeparatorChar));
                    return Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                }
                return _percorsoFENLEVEL;
            }
            set { _percorsoFENLEVEL = value; }
        }

        #endregion
    }
}
