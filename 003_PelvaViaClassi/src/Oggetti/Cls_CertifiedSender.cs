/*
 * Maps one row of the CertifiedSenders table onto an in-memory object and writes it back, and it
 * also has a separate write path into Rec_CertifiedSenders. The constructor that takes a DataRow
 * and the id-based loaders all pass through the DataRow overload of SelectMittenteAttendibile,
 * which fills every field. The insert, update and delete methods then write the current field
 * values, keyed on certifiedsender_id. Each method creates and disposes its own VELMERIXDb, so
 * calls share no connection. Failures are passed to VELMERIXErrori.AddErrore instead of being
 * thrown, and most methods then return -1.
 */
using System;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_CertifiedSender
    {
        /// <summary>
        /// Key of the row this object was loaded from or will write to; the update, the insert and
        /// both deletes use it, so it must be set or loaded before calling them.
        /// </summary>
        private int _certificate_id;
        private int _certifiedsender_id;
        /// <summary>
        /// The insert and expiry dates are kept as double, exactly as read from and written to the
        /// table, with no conversion in this class.
        /// </summary>
        private double _insertdate;
        private string _address;
        private string _domain;
        /// <summary>
        /// Compared by plain equality in both TrovaMittenteAttendibile overloads, and used by
        /// InsertMittenteAttendibile_Rec to pick which Rec_CertifiedSenders rows to deactivate.
        /// </summary>
        private string _extendedaddress;
        private double _expiredate;
        private bool _active;

        public int certifiedsender_id
        {
            get { return _certifiedsender_id; }
            set { _certifiedsender_id = value; }
        }
        public int certificate_id
        {
            get { return _certificate_id; }
            set { _certificate_id = value; }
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

        /// <summary>
        /// Both ids start at 0 and the string fields stay null until they are set or loaded.
        /// </summary>
        public Cls_CertifiedSender()
        {
            this._certifiedsender_id = 0;
            this._certificate_id = 0;
        }
        /// <summary>
        /// Builds the object from a row the caller already holds; if the row lacks any column
        /// SelectMittenteAttendibile reads, the constructor throws.
        /// </summary>
        public Cls_CertifiedSender(System.Data.DataRow dtRow)
        {
            this._certifiedsender_id = 0;
            this._certificate_id = 0;
            this.SelectMittenteAttendibile(dtRow);
        }
        ~Cls_CertifiedSender()
        {
        }

        /// <param name="dtRow">dataRow</param>
        /// <returns>certifiedsender_id</returns>
        public int SelectMittenteAttendibile(System.Data.DataRow dtRow)
        {
            // These are direct unboxing casts, so a DBNull in CertifiedSender_ID, Certificate_ID,
            // InsertDate, ExpireDate or Active throws InvalidCastException, and this overload does
            // not catch it.
            _certifiedsender_id = (int)dtRow["CertifiedSender_ID"];
            _certificate_id = (int)dtRow["Certificate_ID"];
            _insertdate = (double)dtRow["InsertDate"];
            // The text columns go through ToString, so a DBNull here becomes an empty string
            // instead of an error.
            _address = dtRow["Address"].ToString();
            _domain = dtRow["Domain"].ToString();
            _extendedaddress = dtRow["ExtendedAddress"].ToString();
            _expiredate = (double)dtRow["ExpireDate"];
            _active = (bool)dtRow["Active"];

            return _certifiedsender_id;
        }

        /// <param name="certsend_id">int</param>
        /// <returns>-1 => errore, altrimenti certifiedsender_id</returns>
        public int SelectMittenteAttendibile(int certsend_id)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet dsCert = new System.Data.DataSet();
            sql = "select * from CertifiedSenders where CertifiedSender_ID = " + certsend_id.ToString();
            // Stays -1 when the query finds no row as well as on error; in both cases the fields
            // keep their previous values.
            int retVal = -1;

            try
            {
                dsCert = cls_DB.GetDataSet(sql);
                // Only the first row is loaded, and the CertifiedSender_ID returned by the DataRow
                // overload becomes the result.
                if (dsCert.Tables[0].Rows.Count > 0)
                {
                    retVal = this.SelectMittenteAttendibile(dsCert.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                // Records the message with a tag naming this object, and the call returns -1
                // instead of rethrowing.
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile", 40);
                retVal = -1;
            }

            // This runs on both the success path and the error path, because the catch does not
            // rethrow.
            dsCert.Dispose();
            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// Writes every field except the key to the row whose CertifiedSender_ID equals
        /// certifiedsender_id, and returns the number of rows changed: 0 when no row has that id,
        /// -1 on error.
        /// </summary>
        public int UpdateMittenteAttendibile()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;

            try
            {
                sql = "update [CertifiedSenders] set [InsertDate] = @InsertDate, [Certificate_ID] = @Certificate_ID, [Address] = @Address, [Domain] = @Domain, [ExtendedAddress] = @ExtendedAddress, [ExpireDate] = @ExpireDate, [Active] = @Active where [CertifiedSender_ID] = @CertifiedSender_ID";

                cls_DB.connessione.Open();
                OleDbCommand cmdUpdate = new OleDbCommand(sql, cls_DB.connessione);

                // OleDb binds parameters by position, not by name, so these Add calls must follow
                // the order of the placeholders in the SQL text; the key comes last because its
                // placeholder is last.
                cmdUpdate.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Certificate_ID", this._certificate_id));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Address", this._address));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Domain", this._domain));
                cmdUpdate.Parameters.Add(new OleDbParameter("@ExtendedAddress", this._extendedaddress));
                cmdUpdate.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Active", this._active));
                cmdUpdate.Parameters.Add(new OleDbParameter("@CertifiedSender_ID", this._certifiedsender_id));

                retVal = cmdUpdate.ExecuteNonQuery();

                cmdUpdate.Parameters.Clear();
                cmdUpdate.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile", 41);
                retVal = -1;
            }
            finally
            {
                // The finally block closes the connection even when Open or ExecuteNonQuery threw,
                // so the call never leaves the connection open.
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Inserts the current fields as a new CertifiedSenders row and supplies CertifiedSender_ID
        /// explicitly, so the caller must set the id first; returns the affected-row count, or -1
        /// on error.
        /// </summary>
        public int InsertMittenteAttendibile()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;

            try
            {
                sql = "insert into CertifiedSenders ([InsertDate], [Certificate_ID], [CertifiedSender_ID], [Address], [Domain], [ExtendedAddress], [ExpireDate], [Active]) values (@InsertDate, @Certificate_ID, @CertifiedSender_ID, @Address, @Domain, @ExtendedAddress, @ExpireDate, @Active)";
                cls_DB.connessione.Open();
                OleDbCommand cmdInsert = new OleDbCommand(sql, cls_DB.connessione);

                cmdInsert.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                cmdInsert.Parameters.Add(new OleDbParameter("@Certificate_ID", this._certificate_id));
                // Here the key is third, matching its place in both the column list and the values
                // list, whereas in the update it comes last.
                cmdInsert.Parameters.Add(new OleDbParameter("@CertifiedSender_ID", this._certifiedsender_id));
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
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile", 42);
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
        /// Writes the current fields to Rec_CertifiedSenders inside one transaction. Earlier rows
        /// with the same ExtendedAddress are first set inactive, then the new row is inserted, and
        /// both statements commit together or roll back together. Returns the insert's affected-row
        /// count, or -1 on error.
        /// </summary>
        public int InsertMittenteAttendibile_Rec()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            // BeginTransaction needs an open connection, so Open comes first, and the catch below
            // relies on cls_trn existing when it calls Rollback.
            cls_DB.connessione.Open();
            OleDbTransaction cls_trn = cls_DB.connessione.BeginTransaction();
            int retVal = -1;

            try
            {
                sql = "update Rec_CertifiedSenders set Active = false where ExtendedAddress = @ExtendedAddress";
                // The command must be enlisted in the transaction, because OleDb refuses to run a
                // command on a connection with a pending local transaction unless the command is
                // given that transaction.
                OleDbCommand cmdInsert = new OleDbCommand(sql, cls_DB.connessione, cls_trn);
                cmdInsert.Parameters.Add(new OleDbParameter("@ExtendedAddress", this._extendedaddress));
                // This count of deactivated rows is overwritten by the insert below and is not
                // part of the result.
                retVal = cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.Dispose();

                // The new row takes its Active value from the object, so it is stored active only
                // when active is true.
                sql = "insert into Rec_CertifiedSenders ([InsertDate], [Certificate_ID], [CertifiedSender_ID], [Address], [Domain], [ExtendedAddress], [ExpireDate], [Active]) values (@InsertDate, @Certificate_ID, @CertifiedSender_ID, @Address, @Domain, @ExtendedAddress, @ExpireDate, @Active)";
                cmdInsert = new OleDbCommand(sql, cls_DB.connessione, cls_trn);

                cmdInsert.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                cmdInsert.Parameters.Add(new OleDbParameter("@Certificate_ID", this._certificate_id));
                cmdInsert.Parameters.Add(new OleDbParameter("@CertifiedSender_ID", this._certifiedsender_id));
                cmdInsert.Parameters.Add(new OleDbParameter("@Address", this._address));
                cmdInsert.Parameters.Add(new OleDbParameter("@Domain", this._domain));
                cmdInsert.Parameters.Add(new OleDbParameter("@ExtendedAddress", this._extendedaddress));
                cmdInsert.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));
                cmdInsert.Parameters.Add(new OleDbParameter("@Active", this._active));

                retVal = cmdInsert.ExecuteNonQuery();

                // Commit runs only after both statements have succeeded; if either throws, control
                // goes to the catch and nothing is kept.
                cls_trn.Commit();

                cmdInsert.Parameters.Clear();
                cmdInsert.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile_Rec", 49);
                // The rollback also undoes the deactivation, so a failed insert leaves the earlier
                // Rec_CertifiedSenders rows as they were.
                cls_trn.Rollback();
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
        /// Deletes the CertifiedSenders row keyed by certifiedsender_id through
        /// VELMERIXDb.ExecuteSql, and returns that call's result, or -1 if it throws; the object's
        /// fields are not cleared.
        /// </summary>
        public int DeleteMittenteAttendibile()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            sql = "delete from CertifiedSenders where CertifiedSender_ID = " + this._certifiedsender_id.ToString();
            int retVal = -1;

            try
            {
                retVal = cls_DB.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile", 43);
                retVal = -1;
            }

            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// Works like DeleteMittenteAttendibile but on Rec_CertifiedSenders, where every row
        /// carrying this CertifiedSender_ID is removed.
        /// </summary>
        public int DeleteMittenteAttendibile_Rec()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            sql = "delete from Rec_CertifiedSenders where CertifiedSender_ID = " + this._certifiedsender_id.ToString();
            int retVal = -1;

            try
            {
                retVal = cls_DB.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittenteAttendibile_Rec", 55);
                retVal = -1;
            }

            cls_DB.Dispose();

            return retVal;
        }

        /// <param name="MittenteAtt_ID">int - IdMittenteAtt</param>
        public void GetMittenteAttendibile(int MittenteAtt_ID)
        {
            // Unlike SelectMittenteAttendibile(int), this loads only when exactly one row matches
            // and returns nothing; zero or several rows, or a failure, leave the fields unchanged,
            // and failures are logged with the exception type.
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT * FROM CertifiedSenders WHERE CertifiedSender_ID = " + MittenteAtt_ID.ToString();

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                tmpDataSet = cls_DB.GetDataSet(sql);
                if (tmpDataSet.Tables[0].Rows.Count == 1)
                {
                    SelectMittenteAttendibile(tmpDataSet.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 105, e.GetType().ToString());
            }
            finally
            {
                tmpDataSet.Dispose();
            }

            cls_DB.Dispose();
        }


        public static int TrovaMittenteAttendibile(string address, string domain, string extendedaddress)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT TOP 1 CertifiedSender_ID FROM CertifiedSenders WHERE ExtendedAddress = @ExtendedAddress or ExtendedAddress = @DomainAddress";

            int retVal = -1;

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                // There is no explicit Open, because the data adapter's Fill opens a closed
                // connection itself and closes it again afterwards.
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                // A null address is sent as an empty string, so it matches only rows whose
                // ExtendedAddress is empty; a null domain gives the entry *@.
                cmdSelect.Parameters.Add(new OleDbParameter("@ExtendedAddress", extendedaddress ?? ""));
                cmdSelect.Parameters.Add(new OleDbParameter("@DomainAddress", "*@" + domain));
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(tmpDataSet);
                daSelect.Dispose();
                cmdSelect.Dispose();
                if (tmpDataSet.Tables[0].Rows.Count > 0)
                {
                    // With TOP 1 and no ORDER BY, the query does not fix which row's id is
                    // returned when both an exact-address row and a domain row match.
                    retVal = (int)tmpDataSet.Tables[0].Rows[0]["CertifiedSender_ID"];
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 105, e.GetType().ToString());
            }
            finally
            {
                tmpDataSet.Dispose();
            }

            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// This variant matches the exact address only, so a sender listed only under its *@ domain
        /// entry returns -1 here.
        /// </summary>
        public static int TrovaMittenteAttendibile(string extendedaddress)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            sql = "SELECT TOP 1 CertifiedSender_ID FROM CertifiedSenders WHERE ExtendedAddress = @ExtendedAddress";

            int retVal = -1;

            System.Data.DataSet tmpDataSet = new System.Data.DataSet("result");
            try
            {
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                cmdSelect.Parameters.Add(new OleDbParameter("@ExtendedAddress", extendedaddress ?? ""));
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(tmpDataSet);
                daSelect.Dispose();
                cmdSelect.Dispose();
                if (tmpDataSet.Tables[0].Rows.Count > 0)
                {
                    retVal = (int)tmpDataSet.Tables[0].Rows[0]["CertifiedSender_ID"];
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message, 105, e.GetType().ToString());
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
