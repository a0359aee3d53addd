/*****************************************************************
 *** Classe Globale di PelvaViaBackup: le variabili comuni a
 *** VELMERIX e FENLEVEL per il backup
 * **************************************************************/

using System.IO;

namespace PelvaViaBackup
{
    public static class Globale
    {
        #region PROPRIETA PUBBLICHE

        /// <summary>
        /// FENLEVEL's folder: that of the FENLEVEL.exe PelvaVia.Globale points at (ReadSettings sets
        /// it), which sits beside VELMERIX.exe. Globale writes the path with "\\": on Windows the
        /// Replace changes nothing, elsewhere GetDirectoryName needs the folder separator.
        /// </summary>
        public static string PercorsoFENLEVEL =>
            Path.GetDirectoryName(PelvaVia.Globale.PercorsoFENLEVEL.Replace('\\', Path.DirectorySeparatorChar));

        #endregion
    }
}
