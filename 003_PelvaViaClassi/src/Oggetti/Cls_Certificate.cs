/*
 * Maps one row of the Certificate table to an object and moves it between memory and the database
 * through VELMERIXDb. The loaders fill the fields from a DataRow, which is either passed in or
 * fetched by ID or filename. The update, insert and delete methods write the fields back, and each
 * one opens and disposes its own VELMERIXDb. InsertCertificato first generates _filename from the
 * company code and the current time. GeneraCertificato then passes an encrypted form of that name
 * into a bitmap saved under the same name, and records the time in _filedata. Exceptions are
 * caught, logged through VELMERIXErrori with a numeric code, and returned as -1 or an empty result
 * instead of being rethrown.
 */
using PelvaVia.Classi.Data;
using System.Data;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_Certificate
    {
        int _certificate_id;
        double _insertdate;
        /// <summary>
        /// Holds an OLE Automation date: GeneraCertificato fills it with ToOADate, and it is read
        /// from and written to the FileDate column.
        /// </summary>
        double _filedata;
        string _description;
        string _filename;


        public int certificate_id
        {
            set { _certificate_id = value; }
            get { return _certificate_id; }
        }

        public double insertdate
        {
            set { _insertdate = value; }
            get { return _insertdate; }
        }

        public double filedata
        {
            set { _filedata = value; }
            get { return _filedata; }
        }

        public string description
        {
            set { _description = value; }
            get { return _description; }
        }

        public string filename
        {
            set { _filename = value; }
            get { return _filename; }
        }

        /// <summary>
        /// Every other field keeps its default, so description and filename are null and both dates
        /// are 0.
        /// </summary>
        public Cls_Certificate()
        {
            _certificate_id = 0;
        }

        public Cls_Certificate(System.Data.DataRow dtRow)
        {
            SelectCertificato(dtRow);
        }

        ~Cls_Certificate()
        {
        }

        /// <summary>
        /// Copies five columns into the fields and returns the loaded ID. The int and double
        /// unboxing casts need those exact column types, and a DBNull or differently typed value
        /// throws InvalidCastException. The DataRow constructor lets that exception propagate,
        /// while the database loaders catch it. Certificate_ID is assigned first, so a later
        /// failing cast leaves the ID already overwritten.
        /// </summary>
        public int SelectCertificato(System.Data.DataRow dtRow)
        {
            _certificate_id = (int)dtRow["Certificate_ID"];
            _insertdate = (double)dtRow["InsertDate"];
            _description = dtRow["Description"].ToString();
            _filename = dtRow["Filename"].ToString();
            _filedata = (double)dtRow["FileDate"];

            return _certificate_id;
        }

        /// <summary>
        /// Returns the loaded ID, or -1 when no row matches or the query fails; if no row matches,
        /// the fields are left untouched. When several rows match, only the first is used.
        /// </summary>
        public int SelectCertificato(int Cert_ID)
        {
            string mySql;
            PelvaVia.Classi.Data.VELMERIXDb VelmerixDb = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet MyDs = new System.Data.DataSet();

            // Cert_ID is an int, so it is concatenated into the statement without quoting.
            mySql = "select * from Certificate where Certificate_ID = " + Cert_ID.ToString();
            int MyResult = -1;

            try
            {
                MyDs = VelmerixDb.GetDataSet(mySql);
                if (MyDs.Tables[0].Rows.Count > 0)
                {
                    MyResult = this.SelectCertificato(MyDs.Tables[0].Rows[0]);
                }
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nCertificati"), 22);
                MyResult = -1;
            }

            // The catch above takes every exception, so this cleanup is reached on both the
            // success and the failure path.
            MyDs.Dispose();
            VelmerixDb.Dispose();

            return MyResult;
        }

        /// <summary>
        /// Writes every field except the ID to the row with that ID. Returns the affected row
        /// count, which is 0 when no row has the ID, or -1 on failure.
        /// </summary>
        public int UpdateCertificato()
        {
            VELMERIXDb VelmerixDb = new VELMERIXDb();

            int MyResult = -1;
            string MySql = "";

            try
            {
                MySql = "update Certificate set InsertDate = @InsertDate, Description = @Description, [Filename] = @Filename, [FileDate] = @FileDate where Certificate_ID = @Certificate_ID";
                VelmerixDb.connessione.Open();
                OleDbCommand MyCmd = new OleDbCommand(MySql, VelmerixDb.connessione);
                // OLE DB binds parameters by position rather than by name, so these Add calls must
                // follow the order of the placeholders in MySql.
                MyCmd.Parameters.Add(new OleDbParameter("@InsertDate", _insertdate));
                MyCmd.Parameters.Add(new OleDbParameter("@Description", _description));
                MyCmd.Parameters.Add(new OleDbParameter("@Filename", _filename));
                MyCmd.Parameters.Add(new OleDbParameter("@FileDate", _filedata));
                MyCmd.Parameters.Add(new OleDbParameter("@Certificate_ID", _certificate_id));

                MyResult = MyCmd.ExecuteNonQuery();

                MyCmd.Parameters.Clear();
                MyCmd.Dispose();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nCertificati\n" + MySql), 23);
                MyResult = -1;
            }
            finally
            {
                // Runs in finally so the connection is released even when the command throws;
                // Close on a connection that never opened does nothing.
                VelmerixDb.connessione.Close();
                VelmerixDb.Dispose();
            }
            return MyResult;
        }

        /// <summary>
        /// Replaces any existing _filename with a freshly generated one before inserting.
        /// Certificate_ID is supplied explicitly, so the caller must set it first. Returns the
        /// affected row count or -1.
        /// </summary>
        public int InsertCertificato()
        {
            VELMERIXDb VelmerixDb = new VELMERIXDb();
            CreateFileName();

            int MyResult = -1;
            string MySql = "";

            try
            {
                MySql = "insert into Certificate (InsertDate, Certificate_ID, Description, [Filename]) values (@InsertDate, @Certificate_ID, @Description, @Filename)";
                VelmerixDb.connessione.Open();
                OleDbCommand MyCmd = new OleDbCommand(MySql, VelmerixDb.connessione);

                // Positional binding again, so this order must match the column list: InsertDate,
                // Certificate_ID, Description, Filename.
                MyCmd.Parameters.Add(new OleDbParameter("@InsertDate", _insertdate));
                MyCmd.Parameters.Add(new OleDbParameter("@Certificate_ID", _certificate_id));
                MyCmd.Parameters.Add(new OleDbParameter("@Description", _description));
                MyCmd.Parameters.Add(new OleDbParameter("@Filename", _filename));

                MyResult = MyCmd.ExecuteNonQuery();

                MyCmd.Parameters.Clear();
                MyCmd.Dispose();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nCertificati" + MySql), 24);
                MyResult = -1;
            }
            finally
            {
                VelmerixDb.connessione.Close();
                VelmerixDb.Dispose();
            }
            return MyResult;
        }

        /// <summary>
        /// Writes the same four columns to Rec_Certificate. It does not regenerate _filename, so it
        /// stores the name already on the object, such as one just produced by InsertCertificato.
        /// </summary>
        public int InsertCertificato_Rec()
        {
            VELMERIXDb VelmerixDb = new VELMERIXDb();

            int MyResult = -1;
            string MySql = "";

            try
            {
                MySql = "insert into Rec_Certificate (InsertDate, Certificate_ID, Description, [Filename]) values (@InsertDate, @Certificate_ID, @Description, @Filename)";
                VelmerixDb.connessione.Open();
                OleDbCommand MyCmd = new OleDbCommand(MySql, VelmerixDb.connessione);

                MyCmd.Parameters.Add(new OleDbParameter("@InsertDate", _insertdate));
                MyCmd.Parameters.Add(new OleDbParameter("@Certificate_ID", _certificate_id));
                MyCmd.Parameters.Add(new OleDbParameter("@Description", _description));
                MyCmd.Parameters.Add(new OleDbParameter("@Filename", _filename));

                MyResult = MyCmd.ExecuteNonQuery();

                MyCmd.Parameters.Clear();
                MyCmd.Dispose();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nRec_Certificati" + MySql), 48);
                MyResult = -1;
            }
            finally
            {
                VelmerixDb.connessione.Close();
                VelmerixDb.Dispose();
            }
            return MyResult;
        }

        /// <summary>
        /// Builds a 20-character name: 5 characters of CodiceAzienda padded with '0', then the
        /// last 15 digits of the encoded timestamp.
        /// </summary>
        void CreateFileName()
        {
            // The format always gives 14 digits, which the offsets below rely on: year 0-4, month
            // 4-6, day 6-8, hour 8-10, minute 10-12, second 12-14.
            string stamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");

            int key = System.Convert.ToInt32(stamp.Substring(0, 4)) + System.Convert.ToInt32(stamp.Substring(4, 2)) + System.Convert.ToInt32(stamp.Substring(6, 2)) + System.Convert.ToInt32(stamp.Substring(8, 2)) + System.Convert.ToInt32(stamp.Substring(10, 2)) + System.Convert.ToInt32(stamp.Substring(12, 2));
            // Keeps the last digit of the sum of the six parts, and the check below turns 0 into
            // 10, so Crypt receives 1 to 10. For example, a sum of 2127 gives 7 and a sum of 2130
            // gives 10.
            key = key % 10;
            if (key == 0)
            {
                key = 10;
            }
            // Crypt writes two digits per character of the stamp: the first 15 encode only the
            // date, the last 15 the time.
            string cripta = Funzioni.Crypt(stamp, key);
            // Examples of the prefix: "AB" gives "AB000", "ABCDEFG" gives "ABCDE", and a null code
            // gives "00000". Crypt must return at least 15 characters, otherwise Substring throws.
            _filename = ((Globale.CodiceAzienda + "00000").Substring(0, 5) + cripta.Substring(cripta.Length - 15));
        }

        /// <summary>
        /// Metodo che crea a attraverso il filename,crea un certificato da aggiungere alla mail
        /// </summary>
        /// <param name="filedest">cartella di destinazione del certificato</param>
        /// <returns></returns>
        public int GeneraCertificato(string filedest)
        {
            int myresult;

            try
            {
                string myfile;
                // The same instant is used to derive the key and, further down, to set _filedata,
                // so the stored date matches the key this file was encrypted with.
                System.DateTime pvDate = System.DateTime.Now;

                string mykey = Funzioni.CryptKey(pvDate);
                // Encrypts the current _filename, so this needs a name already set by
                // InsertCertificato or one of the loaders.
                myfile = Funzioni.CryptFile(_filename, mykey);

                SteganografiaBMP.BMPCrypt mybmp = new SteganografiaBMP.BMPCrypt();

                // The Bmp_LogoMini resource is loaded, given the encrypted name through CryptCode,
                // and saved as filedest\filename.CertificateExtension.
                mybmp.LoadImage(global::PelvaVia.Properties.Resources.Bmp_LogoMini);
                mybmp.CryptCode(myfile);
                mybmp.SaveImage((filedest + "\\" + _filename + "." + Globale.CertificateExtension));
                // Set only after the save succeeds, and only in memory; of the methods here, only
                // UpdateCertificato writes it to FileDate.
                _filedata = pvDate.ToOADate();
                myresult = 1;
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nCertificati"), 25);
                myresult = -1;
            }

            return (myresult);
        }

        /// <summary>
        /// Deletes by the ID currently on the object. Returns ExecuteSql's result, or -1 when an
        /// exception is caught.
        /// </summary>
        public int DeleteCertificato()
        {
            string MySql;
            PelvaVia.Classi.Data.VELMERIXDb VelmerixDb = new PelvaVia.Classi.Data.VELMERIXDb();

            MySql = "delete from Certificate where Certificate_ID = " + _certificate_id.ToString();
            int MyResult = -1;

            try
            {
                MyResult = VelmerixDb.ExecuteSql(MySql);
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nCertificati"), 26);
                MyResult = -1;
            }

            VelmerixDb.Dispose();

            return MyResult;
        }

        /// <summary>
        /// Metodo che fornisce dll'elenco alla combobox
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _description;
        }

        /// <summary>
        /// Loads by ID but returns nothing. certificate_id is set to -1 first and replaced only
        /// when exactly one row matches. It therefore stays -1 when zero or several rows match or
        /// the query throws, and the other fields keep their old values in those cases.
        /// </summary>
        public void GetCertificato(int Cert_ID)
        {
            string MySql;
            Classi.Data.VELMERIXDb VelmerixDb = new Classi.Data.VELMERIXDb();

            MySql = "SELECT * FROM Certificate WHERE Certificate_ID = " + Cert_ID;
            certificate_id = -1;

            System.Data.DataSet MyDs = new System.Data.DataSet("result");

            try
            {
                MyDs = VelmerixDb.GetDataSet(MySql);
                if (MyDs.Tables[0].Rows.Count == 1)
                {
                    SelectCertificato(MyDs.Tables[0].Rows[0]);
                }
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 101, Err.GetType().ToString());
            }
            finally
            {
                MyDs.Dispose();
                VelmerixDb.Dispose();
            }
        }

        /// <summary>
        /// Returns all rows ordered by description. When there are none or the query fails it
        /// returns a new empty DataTable, so callers never get null.
        /// </summary>
        public static DataTable GetAllCertificate()
        {
            string MySql;
            VELMERIXDb VelmerixDb = new VELMERIXDb();

            MySql = "SELECT * FROM Certificate ORDER BY Description";

            DataSet MyDs = new DataSet("result");

            try
            {
                MyDs = VelmerixDb.GetDataSet(MySql);
                if (MyDs.Tables[0].Rows.Count > 0)
                {
                    // The finally block below still runs after this return and disposes MyDs.
                    return MyDs.Tables[0];
                }
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 101, Err.GetType().ToString());
            }
            finally
            {
                MyDs.Dispose();
                VelmerixDb.Dispose();
            }
            return (new DataTable());
        }

        /// <summary>
        /// Works like GetCertificato(int), matching on Filename instead, with certificate_id again
        /// -1 unless exactly one row matches.
        /// </summary>
        public void GetCertificato(string filename)
        {
            string MySql;
            VELMERIXDb VelmerixDb = new VELMERIXDb();

            // The filename is embedded as a quoted literal: null becomes an empty string and each
            // ' is doubled, so a'b is sent as 'a''b'.
            MySql = "SELECT * FROM Certificate WHERE [Filename] = '" + (filename ?? "").Replace("'", "''") + "'";
            certificate_id = -1;

            System.Data.DataSet MyDs = new System.Data.DataSet("result");

            try
            {
                MyDs = VelmerixDb.GetDataSet(MySql);
                if (MyDs.Tables[0].Rows.Count == 1)
                {
                    SelectCertificato(MyDs.Tables[0].Rows[0]);
                }
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 101, Err.GetType().ToString());
            }
            finally
            {
                MyDs.Dispose();
                VelmerixDb.Dispose();
            }
        }
    }
}
