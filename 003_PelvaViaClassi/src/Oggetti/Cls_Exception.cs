/*
 * Keeps one row of the Exceptions table in memory and writes it back, following the same pattern
 * as the certified-sender object. A DataRow overload of SelectEccezione fills every field, and
 * both the constructor that takes a row and the id-based loaders pass through it. The insert,
 * update and delete methods act on the row keyed by exception_id, and each creates and disposes
 * its own VELMERIXDb. Errors are logged through VELMERIXErrori.AddErrore instead of being thrown.
 * The static TrovaEccezione overloads look up an Exception_ID by extended address or domain entry,
 * returning -1 when there is none.
 */
using System;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_Exception
    {
        /// <summary>
        /// Key used by the update, insert and delete; it is 0 after the parameterless constructor,
        /// so it must be set or loaded before writing.
        /// </summary>
        private int _exception_id;
        private double _insertdate;
        private string _address;
        private string _domain;
        private string _extendedaddress;
        private double _expiredate;
        private bool _active;

        public int exception_id
        {
            get { return _exception_id; }
            set { _exception_id = value; }
        }
        public double insertdate
        {
            get { return _insertdate; }
            set { _insertdate = value; }
        }
        public string address
        {
            get { return _address; }
            set { _address = value; }
        }
        public string domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        public string extendedaddress
        {
            get { return _extendedaddress; }
            set { _extendedaddress = value; }
        }
        public double expiredate
        {
            get { return _expiredate; }
            set { _expiredate = value; }
        }
        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        public Cls_Exception()
        {
            this._exception_id = 0;
        }
        /// <summary>
        /// Loads from a row the caller already holds; a missing column, or a DBNull in a column
        /// read by cast, makes the constructor throw.
        /// </summary>
        public Cls_Exception(System.Data.DataRow dtRow)
        {
            this._exception_id = 0;
            this.SelectEccezione(dtRow);
        }
        ~Cls_Exception()
        {
        }

        public int SelectEccezione(System.Data.DataRow dtRow)
        {
            // Exception_ID, InsertDate, ExpireDate and Active are unboxed directly, so they must
            // be non-null and of exactly these types; the text columns accept DBNull because its
            // ToString gives an empty string.
            _exception_id = (int)dtRow["Exception_ID"];
            _insertdate = (double)dtRow["InsertDate"];
            _address = dtRow["Address"].ToString();
            _domain = dtRow["Domain"].ToString();
            _extendedaddress = dtRow["ExtendedAddress"].ToString();
            _expiredate = (double)dtRow["ExpireDate"];
            _active = (bool)dtRow["Active"];

            return _exception_id;
        }

        /// <summary>
        /// Returns the loaded Exception_ID, or -1 both when no row matches and when the query
        /// fails; in either case the fields keep their previous values.
        /// </summary>
        public int SelectEccezione(int Ecc_ID)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet dsEcc = new System.Data.DataSet();
            sql = "select * from [Exceptions] where [Exception_ID] = " + Ecc_ID.ToString();
            int retVal = -1;

            try
            {
                dsEcc = cls_DB.GetDataSet(sql);
                if (dsEcc.Tables[0].Rows.Count > 0)
                {
                    retVal = this.SelectEccezione(dsEcc.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nEccezione", 27);
                retVal = -1;
            }

            dsEcc.Dispose();
            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// Rewrites every column except the key for the row whose Exception_ID equals exception_id,
        /// and returns the affected-row count: 0 means no such row, -1 means an error.
        /// </summary>
        public int UpdateEccezione()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;
            try
            {
                sql = "update [Exceptions] set [InsertDate] = @InsertDate, [Address] = @Address, [Domain] = @Domain, [ExtendedAddress] = @ExtendedAddress, [ExpireDate] = @ExpireDate, [Active] = @Active where [Exception_ID] = @Exception_ID";

                cls_DB.connessione.Open();
                OleDbCommand cmdUpdate = new OleDbCommand(sql, cls_DB.connessione);

                // OleDb binds parameters by position, so this order must follow the placeholders
                // in the SQL text, with the key last.
                cmdUpdate.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Address", this._address));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Domain", this._domain));
                cmdUpdate.Parameters.Add(new OleDbParameter("@ExtendedAddress", this._extendedaddress));
                cmdUpdate.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Active", this._active));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Exception_ID", this._exception_id));

                retVal = cmdUpdate.ExecuteNonQuery();

                cmdUpdate.Parameters.Clear();
                cmdUpdate.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nEccezione", 28);
                retVal = -1;
            }
            finally
            {
                // This runs whether or not Open or the update threw, so this method never leaves
                // the connection open.
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Inserts the fields as a new row with the key supplied explicitly, so exception_id must
        /// be set first; returns the affected-row count, or -1 on error.
        /// </summary>
        public int InsertEccezione()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;

            try
            {
                sql = "insert into [Exceptions] ([InsertDate], [Exception_ID], [Address], [Domain], [ExtendedAddress], [ExpireDate], [Active]) values (@InsertDate, @Exception_ID, @Address, @Domain, @ExtendedAddress, @ExpireDate, @Active)";
                cls_DB.connessione.Open();
                OleDbCommand cmdInsert = new OleDbCommand(sql, cls_DB.connessione);

                cmdInsert.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                // The key is second here, matching its position in both the column list and the
                // values list.
                cmdInsert.Parameters.Add(new OleDbParameter("@Exception_ID", this._exception_id));
                cmdInsert.Parameters.Add(new OleDbParameter("@Address", this._address));
                cmdInsert.Parameters.Add(new OleDbParameter("@Domain", this._domain));
                cmdInsert.Parameters.Add(new OleDbParameter("@ExtendedAddress", this._extendedaddress));
                cmdInsert.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));
                cmdInsert.Parameters.Add(new OleDbParameter("@Active", this._active));

                retVal = cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nEccezione", 29);
                retVal = -1;
            }
            finally
            {
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Removes the row keyed by exception_id through ExecuteSql and returns that call's result,
        /// or -1 if it throws; the in-memory fields are not cleared.
        /// </summary>
        public int DeleteEccezione()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            sql = "delete from [Exceptions] where [Exception_ID] = " + this._exception_id.ToString();
            int retVal = -1;

            try
            {
                retVal = cls_DB.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nEccezione", 30);
                retVal = -1;
            }
            cls_DB.Dispose();

            return retVal;
        }

        public void GetEccezione(int Ecc_ID)
        {
            // Loads only when exactly one row matches and returns nothing; zero or several rows,
            // or a failure, leave the fields as they were, and failures are logged with the
            // exception type.
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT * FROM [Exceptions] WHERE [Exception_ID] = " + Ecc_ID.ToString();

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                tmpDataSet = cls_DB.GetDataSet(sql);
                if (tmpDataSet.Tables[0].Rows.Count == 1)
                {
                    SelectEccezione(tmpDataSet.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 102, e.GetType().ToString());
            }
            finally
            {
                tmpDataSet.Dispose();
            }

            cls_DB.Dispose();
        }

        public static int TrovaEccezione(string indirizzo, string dominio, string indirizzoesteso)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT TOP 1 [Exception_ID] FROM [Exceptions] WHERE ExtendedAddress = @ExtendedAddress or ExtendedAddress = @DomainAddress";

            int retVal = -1;

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                // Fill opens the closed connection itself and closes it again, so no explicit Open
                // or Close is needed.
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                // A null indirizzoesteso becomes an empty string, and a null dominio yields the
                // bare entry *@.
                cmdSelect.Parameters.Add(new OleDbParameter("@ExtendedAddress", indirizzoesteso ?? ""));
                cmdSelect.Parameters.Add(new OleDbParameter("@DomainAddress", "*@" + dominio));
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(tmpDataSet);
                daSelect.Dispose();
                cmdSelect.Dispose();
                if (tmpDataSet.Tables[0].Rows.Count > 0)
                {
                    retVal = (int)tmpDataSet.Tables[0].Rows[0]["Exception_ID"];
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 102, e.GetType().ToString());
            }
            finally
            {
                tmpDataSet.Dispose();
            }

            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// Runs the same query and returns the same result as the three-argument overload, taking
        /// only the domain and the extended address.
        /// </summary>
        public static int TrovaEccezione(string dominio, string indirizzoesteso)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT TOP 1 [Exception_ID] FROM [Exceptions] WHERE ExtendedAddress = @ExtendedAddress or ExtendedAddress = @DomainAddress";

            int retVal = -1;

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                cmdSelect.Parameters.Add(new OleDbParameter("@ExtendedAddress", indirizzoesteso ?? ""));
                cmdSelect.Parameters.Add(new OleDbParameter("@DomainAddress", "*@" + dominio));
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(tmpDataSet);
                daSelect.Dispose();
                cmdSelect.Dispose();
                if (tmpDataSet.Tables[0].Rows.Count > 0)
                {
                    // Without an ORDER BY, the query does not fix which of several matching rows
                    // supplies the id.
                    retVal = (int)tmpDataSet.Tables[0].Rows[0]["Exception_ID"];
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 102, e.GetType().ToString());
            }
            finally
            {
                tmpDataSet.Dispose();
            }

            cls_DB.Dispose();

            return retVal;
        }
    }
}
