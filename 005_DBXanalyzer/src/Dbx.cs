using System;
using System.Text;

namespace DBXanalyzer
{
    /// <summary>
    /// Processes the DBX identified by the file name or by Index(specified Dbx Xml configuration).
    /// </summary>
    public class Dbx
    {
        /// <summary>
        /// Every import uses the ANSI character set, so file names and criteria are marshalled as
        /// single-byte strings and the text returned in the buffers is read back the same way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_Version();
        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_ErrorLookup(System.Text.StringBuilder sbOutput, int nMsgLen, int nErrCode);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_LastError(System.Text.StringBuilder sbErrMsg, int nMsgLen);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_Count(String fname);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_Size(String fname);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_GetSubject(System.Text.StringBuilder sbOutput, int nMsgLen, int index, String filename);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_GetTimeReceived(System.Text.StringBuilder sbOutput, int nMsgLen, int index, String filename);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_GetMessageId(System.Text.StringBuilder sbOutput, int nMsgLen, int index, String filename);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_GetMessage(System.Text.StringBuilder sbOutput, int nMsgLen, int index, String filename);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_MaxTimeReceived(System.Text.StringBuilder sbOutput, int nMsgLen, String filename);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_IndexMaxTimeReceived(String fname);

        [System.Runtime.InteropServices.DllImport("DBXazapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int DBX_Find(String criteria, int startindex, String fname);

        /// <summary>
        /// Version of the native DBX library
        /// </summary>
        /// <returns>Version # x.x.x.x formatted as 0x00000000</returns>
        public static int Version()
        {
            // The version comes back packed into one int, as described in the summary.
            return DBX_Version();
        }

        /// <summary>
        ///				ErrorLookup
        /// </summary>
        /// <param name="errCode">error code to look up</param>
        /// <returns>error text, or an empty string if none was found</returns>
        public static string ErrorLookup(int errCode)
        {
            // A fixed capacity of 128 is passed as the buffer length, so error text longer than
            // the buffer is cut by the native side rather than sized in advance.
            StringBuilder sb = new StringBuilder(128);
            int len = DBX_ErrorLookup(sb, sb.Capacity, errCode);
            // A return of zero or less means no text was found for the code; the buffer is not
            // read in that case.
            if (len > 0)
                return sb.ToString();
            return string.Empty;
        }

        /// <summary>
        ///					LastError
        /// </summary>
        /// <returns>text of the last error reported by the native library</returns>
        public static string LastError()
        {
            // Two-pass read: the first call passes a null buffer and zero length so the native
            // library returns the size it needs, and the second call fills a buffer of that
            // capacity.
            StringBuilder sb = new StringBuilder(0);
            int size = DBX_LastError(null, 0);
            sb = new StringBuilder(size);
            DBX_LastError(sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// Counts the number of records in a Dbx.
        /// </summary>
        /// <param name="filename">full filename, if "", returns count for default DBX identified in 
        /// Dbx Xml configuration</param>
        /// <returns>Number of DBX entries</returns>
        public static int Count(string filename)
        {
            // The file name goes through unchanged; an empty string selects the default DBX, as
            // the summary describes.
            return DBX_Count(filename);
        }

        /// <summary>
        /// returns the number of bytes (size of file) in the Dbx.
        /// </summary>
        /// <param name="filename">full filename, "" identifies file in Dbx Xml configuration</param>
        /// <returns>Number of Bytes</returns>
        public static int Size(string filename)
        {
            // The size is returned as an int, so it is limited to the int range.
            return DBX_Size(filename);
        }

        /// <summary>
        /// Mails.DBX_GetSubject
        /// </summary>
        /// <param name="index">idx of entry [0,count)</param>
        /// <param name="filename">full filename of DBX, if "", uses the default DBX identified in 
        /// Dbx Xml configuration</param>
        /// <returns>subject line of entry of DBX</returns>
        public static string GetSubject(int index, string filename)
        {
            StringBuilder sb = new StringBuilder(0);
            // Call with a null buffer and zero length to get the size the subject needs; the
            // buffer is then allocated at exactly that size so the second call can fill it.
            int size = DBX_GetSubject(null, 0, index, filename);
            sb = new StringBuilder(size);
            DBX_GetSubject(sb, sb.Capacity, index, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Mails.DBX_GetTimeReceived
        /// </summary>
        /// <param name="index">idx of entry [0,count)</param>
        /// <param name="filename">full filename of DBX</param>
        /// <returns>YYYYMMDDHHMMSSmmm format of entry of DBX</returns>
        public static string GetTimeReceived(int index, string filename)
        {
            StringBuilder sb = new StringBuilder(0);
            // Same two-pass pattern as the subject: the size comes from a null, zero-length call,
            // so the index and file must stay the same between both calls or the buffer may not
            // fit.
            int size = DBX_GetTimeReceived(null, 0, index, filename);
            sb = new StringBuilder(size);
            DBX_GetTimeReceived(sb, sb.Capacity, index, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Mails.DBX_GetMessageId
        /// </summary>
        /// <param name="index">idx of entry [0,count)</param>
        /// <param name="filename">full filename of DBX</param>
        /// <returns>message id character string</returns>
        public static string GetMessageId(int index, string filename)
        {
            StringBuilder sb = new StringBuilder(0);
            // Size query first, then the fill; both calls must pass the same index and file name.
            int size = DBX_GetMessageId(null, 0, index, filename);
            sb = new StringBuilder(size);
            DBX_GetMessageId(sb, sb.Capacity, index, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Mails.DBX_GetMessage
        /// </summary>
        /// <param name="index">idx of entry [0,count)</param>
        /// <param name="filename">full filename of DBX</param>
        /// <returns>character image of message associated with index</returns>
        public static string GetMessage(int index, string filename)
        {
            StringBuilder sb = new StringBuilder(0);
            // A whole message can be large, so the size comes from the native side first instead
            // of a fixed capacity.
            int size = DBX_GetMessage(null, 0, index, filename);
            sb = new StringBuilder(size);
            DBX_GetMessage(sb, sb.Capacity, index, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Mails.DBX_MaxTimeReceived
        /// </summary>
        /// <param name="filename">full filename of DBX, if "", uses the default DBX identified in 
        /// Dbx Xml configuration</param>
        /// <returns>DBX entries time received in YYYYMMDDHHMMSSmmm format</returns>
        public static string MaxTimeReceived(string filename)
        {
            StringBuilder sb = new StringBuilder(0);
            // The size query and the fill both name only the file, so the newest time is looked up
            // twice for one result.
            int size = DBX_MaxTimeReceived(null, 0, filename);
            sb = new StringBuilder(size);
            DBX_MaxTimeReceived(sb, sb.Capacity, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Mails.DBX_IndexMaxTimeReceived
        /// </summary>
        /// <param name="filename">full filename of DBX, if "", uses the default DBX identified in 
        /// Dbx Xml configuration</param>
        /// <returns>index value of DBX entry that has the larget time received</returns>
        public static int IndexMaxTimeReceived(string filename)
        {
            // The index returned can be passed to the other getters, which take indexes in
            // [0,count).
            return DBX_IndexMaxTimeReceived(filename);
        }

        /// <summary>
        /// DBX_Find read and search DBX. Search string is used to search DBX for entries.
        /// </summary>
        /// <param name="criteria">dbx xml configuration element Search</param>
        /// <param name="startindex">starting index to begin search (lowest value 0)</param>
        /// <param name="filename">full path filename of DBX, or "" for same file identified in 
        /// Dbx Xml configuration</param>
        /// <returns>index of next element, 0 has not wrap); -1 if not found (program 
        /// must reset start to 0);</returns>
        public static int Find(string criteria, int startindex, string filename)
        {
            // The native result goes back unchanged; on -1 the caller must start the next search
            // from 0 again.
            return DBX_Find(criteria, startindex, filename);
        }
    }
}
