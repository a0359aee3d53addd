/*
 * Maps one row of the Senders table to an object and reads, updates, inserts and deletes it
 * through VELMERIXDb's OLE DB connection. Each database method creates its own VELMERIXDb, runs
 * one parameterised command and disposes it, so an instance holds no connection between calls.
 * Reads go through the private SelectMittente(sql, parameter), which fills a DataSet and copies
 * the first row into the fields through SelectMittente(DataRow). Writes send every field as it
 * currently stands. Failures are logged through VELMERIXErrori with one code per operation (35
 * select, 36 update, 37 insert, 38 delete) and returned as -1.
 */
using System;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Unknown sender stored in Senders, keyed by Sender_ID and found by EMailFrom. Status is
    /// PENDING, REQUEST or BLOCKED. A new instance has id 0, which callers read as "not found"
    /// after SelectMittente.
    /// </summary>
    public class Cls_Sender
    {
        /// <summary>
        /// Key of the row: InsertMittente writes it as it is, and UpdateMittente and DeleteMittente
        /// use it as their only WHERE condition.
        /// </summary>
        private int _sender_id;
        private string _emailfrom;
        private string _emailto;
        private string _subject;
        private string _body;
        private string _status;
        private int _attempts;
        /// <summary>
        /// An OLE Automation date counts whole days plus a fraction for the time of day, so adding
        /// 0.5 means twelve hours later.
        /// </summary>
        private double _lastattempt;

        public int sender_id
        {
            get { return _sender_id; }
            set { _sender_id = value; }
        }
        public string emailfrom
        {
            get { return _emailfrom; }
            set { _emailfrom = value; }
        }
        public string emailto
        {
            get { return _emailto; }
            set { _emailto = value; }
        }
        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public string body
        {
            get { return _body; }
            set { _body = value; }
        }
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        public int attempts
        {
            get { return _attempts; }
            set { _attempts = value; }
        }
        public double lastattempt
        {
            get { return _lastattempt; }
            set { _lastattempt = value; }
        }

        public Cls_Sender()
        {
            this._sender_id = 0;
            this._status = "";
            this._attempts = 0;
            // An OLE Automation date, like the other dates of this database.
            this._lastattempt = DateTime.Now.ToOADate();
        }

        public int SelectMittente(System.Data.DataRow dtRow)
        {
            // The direct casts need Sender_ID and Attempts to arrive as Int32 and LastAttempt as
            // Double. Any other type, or a DBNull in one of these three columns, throws
            // InvalidCastException, which the private overload logs as code 35. NULL text columns
            // become empty strings through DBNull.ToString.
            _sender_id = (int)dtRow["Sender_ID"];
            _emailfrom = dtRow["EMailFrom"].ToString();
            _emailto = dtRow["EMailTo"].ToString();
            _subject = dtRow["Subject"].ToString();
            _body = dtRow["Body"].ToString();
            _status = dtRow["Status"].ToString();
            _attempts = (int)dtRow["Attempts"];
            _lastattempt = (double)dtRow["LastAttempt"];

            return _sender_id;
        }

        /// <returns>-1 => errore o nessuna riga, altrimenti sender_id</returns>
        public int SelectMittente(int snd_id)
        {
            // On a miss every field stays as it was: an instance loaded with id 7 still reports
            // sender_id 7 after SelectMittente(9) finds nothing.
            return SelectMittente("select * from [Senders] where [Sender_ID] = @Sender_ID", new OleDbParameter("@Sender_ID", snd_id));
        }

        /// <summary>
        /// Loads the sender with this address. With no match the fields keep their values, so a
        /// new instance keeps sender_id 0.
        /// </summary>
        public int SelectMittente(string emailfrom)
        {
            // TOP 1 keeps one row when several senders share the address; with no ORDER BY, the
            // database decides which row comes first.
            return SelectMittente("SELECT TOP 1 * FROM [Senders] WHERE [EMailFrom] = @EMailFrom", new OleDbParameter("@EMailFrom", emailfrom));
        }

        private int SelectMittente(string sql, OleDbParameter chiave)
        {
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet dsSnd = new System.Data.DataSet("result");
            // Stays -1 unless a row is found, so "no row" and "error" give the same result.
            int retVal = -1;

            try
            {
                // The connection is not opened here, because the adapter's Fill opens a closed
                // connection and closes it again after reading.
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                cmdSelect.Parameters.Add(chiave);
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(dsSnd);
                daSelect.Dispose();
                cmdSelect.Dispose();
                // Only the first row is copied into the fields.
                if (dsSnd.Tables[0].Rows.Count > 0)
                {
                    retVal = this.SelectMittente(dsSnd.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittente", 35);
                retVal = -1;
            }

            // The catch does not rethrow, so these disposes run after a failure as well.
            dsSnd.Dispose();
            cls_DB.Dispose();

            return retVal;
        }

        public int UpdateMittente()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;

            try
            {
                // OLE DB binds by position: the Add calls follow the placeholders, the id last.
                sql = "update [Senders] set [EMailFrom] = @EMailFrom, [EMailTo] = @EMailTo, [Subject] = @Subject, [Body] = @Body, [Status] = @Status, [Attempts] = @Attempts, [LastAttempt] = @LastAttempt where [Sender_ID] = @Sender_ID";

                // Opened here because ExecuteNonQuery, unlike Fill, needs a connection that is
                // already open.
                cls_DB.connessione.Open();
                OleDbCommand cmdUpdate = new OleDbCommand(sql, cls_DB.connessione);

                cmdUpdate.Parameters.Add(new OleDbParameter("@EMailFrom", this._emailfrom));
                cmdUpdate.Parameters.Add(new OleDbParameter("@EMailTo", this._emailto));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Subject", this._subject));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Body", this._body));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Status", this._status));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Attempts", this._attempts));
                cmdUpdate.Parameters.Add(new OleDbParameter("@LastAttempt", this._lastattempt));
                cmdUpdate.Parameters.Add(new OleDbParameter("@Sender_ID", this._sender_id));

                // Gives the number of rows changed: 0 when no row has this Sender_ID, which is not
                // logged as an error.
                retVal = cmdUpdate.ExecuteNonQuery();

                cmdUpdate.Parameters.Clear();
                cmdUpdate.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittente", 36);
                retVal = -1;
            }
            finally
            {
                // Closing a connection that never opened does nothing, so this also works when
                // Open itself failed.
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }

        public int InsertMittente()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            int retVal = -1;

            try
            {
                // Sender_ID is written from the field: callers take it from Funzioni.Contatore.
                sql = "insert into [Senders] ([Sender_ID], [EMailFrom], [EMailTo], [Subject], [Body], [Status], [Attempts], [LastAttempt]) values (@Sender_ID, @EMailFrom, @EMailTo, @Subject, @Body, @Status, @Attempts, @LastAttempt)";
                cls_DB.connessione.Open();
                OleDbCommand cmdInsert = new OleDbCommand(sql, cls_DB.connessione);

                // Added in the order of the VALUES list, id first, because the parameters are
                // bound by position.
                cmdInsert.Parameters.Add(new OleDbParameter("@Sender_ID", this._sender_id));
                cmdInsert.Parameters.Add(new OleDbParameter("@EMailFrom", this._emailfrom));
                cmdInsert.Parameters.Add(new OleDbParameter("@EMailTo", this._emailto));
                cmdInsert.Parameters.Add(new OleDbParameter("@Subject", this._subject));
                cmdInsert.Parameters.Add(new OleDbParameter("@Body", this._body));
                cmdInsert.Parameters.Add(new OleDbParameter("@Status", this._status));
                cmdInsert.Parameters.Add(new OleDbParameter("@Attempts", this._attempts));
                cmdInsert.Parameters.Add(new OleDbParameter("@LastAttempt", this._lastattempt));

                // 1 when the row is stored; any database error is logged with code 37 and turns
                // into -1.
                retVal = cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittente", 37);
                retVal = -1;
            }
            finally
            {
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }

        public int DeleteMittente()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            sql = "delete from [Senders] where [Sender_ID] = @Sender_ID";
            int retVal = -1;

            try
            {
                cls_DB.connessione.Open();
                OleDbCommand cmdDelete = new OleDbCommand(sql, cls_DB.connessione);
                cmdDelete.Parameters.Add(new OleDbParameter("@Sender_ID", this._sender_id));
                // Deletes by id only: on a new instance, id 0 removes a row with Sender_ID 0 if
                // one exists, and returns 0 otherwise.
                retVal = cmdDelete.ExecuteNonQuery();
                cmdDelete.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nMittente", 38);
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
        /// Loads the sender with this id; with no match the fields stay unchanged.
        /// </summary>
        public void GetMittente(int snd_id)
        {
            // The result is dropped, so the caller has to check sender_id itself to tell a load
            // from a miss.
            SelectMittente(snd_id);
        }

        /// <summary>
        /// Returns the Sender_ID of the sender with this address, or -1 when none matches or on a
        /// logged failure.
        /// </summary>
        public static int TrovaMittente(string emailfrom)
        {
            // A fresh instance is used and then thrown away, so none of the caller's objects is
            // changed.
            return new Cls_Sender().SelectMittente(emailfrom);
        }
    }
}
