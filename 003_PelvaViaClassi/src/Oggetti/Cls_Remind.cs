/*
 * Stores and reads records of the RemindMessage table, each holding a recipient address, a sent
 * date and an integer sent flag. The DataRow overload of SelectRemind fills the fields, and both
 * SelectRemind(int) and SelectRemind_Last, which fetches the newest record for an address, pass
 * through it. InsertRemind, UpdateRemind and DeleteRemind write the current fields back, with the
 * last two keyed by remind_id. Each method uses its own VELMERIXDb, and failures are logged
 * through VELMERIXErrori.AddErrore and returned as -1.
 */
using System;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_Remind
    {
        private double _sentdate;
        private string _emailTo;
        private int _isSent;
        private int _remind_id;

        public double sentdate
        {
            get { return _sentdate; }
            set { _sentdate = value; }
        }
        public string emailTo
        {
            get { return _emailTo; }
            set { _emailTo = value; }
        }
        public int isSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }
        public int remind_id
        {
            get { return _remind_id; }
            set { _remind_id = value; }
        }

        public Cls_Remind()
        {
            this._remind_id = 0;
        }

        /// <summary>
        /// Empty defaults are set before loading, so if no row has this id the object keeps the id
        /// with an empty address, a zero date and isSent 0.
        /// </summary>
        public Cls_Remind(int id)
        {
            this._remind_id = id;
            this._emailTo = "";
            this._sentdate = 0;
            this._isSent = 0;

            this.SelectRemind(id);
        }

        public Cls_Remind(System.Data.DataRow dtRow)
        {
            this._remind_id = 0;
            this.SelectRemind(dtRow);
        }
        ~Cls_Remind()
        {
        }

        public int SelectRemind(System.Data.DataRow dtRow)
        {
            _remind_id = (int)dtRow["Remind_ID"];
            // EmailTo is cast directly instead of going through ToString, so a DBNull here throws
            // instead of becoming an empty string.
            _emailTo = (string)dtRow["EmailTo"];
            _sentdate = (double)dtRow["SentDate"];
            _isSent = (int)dtRow["isSent"];

            return _remind_id;
        }

        /// <summary>
        /// Returns the loaded Remind_ID widened to double, or -1 when no row matches or the query
        /// fails.
        /// </summary>
        public double SelectRemind(int id)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet dsRemind = new System.Data.DataSet();
            sql = "select * from [RemindMessage] where [Remind_ID] = " + id.ToString();
            int retVal = -1;

            try
            {
                dsRemind = cls_DB.GetDataSet(sql);
                if (dsRemind.Tables[0].Rows.Count > 0)
                {
                    retVal = this.SelectRemind(dsRemind.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nRemind", 90);
                retVal = -1;
            }

            dsRemind.Dispose();
            cls_DB.Dispose();

            return retVal;
        }
        /// <summary>
        /// Loads the newest record for the address acct by sorting on SentDate, highest first.
        /// remind_id is set to -1 before the query, so after a call with no match it reads -1 and
        /// callers can test it; the return value is that id or -1.
        /// </summary>
        public double SelectRemind_Last(string acct)
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            System.Data.DataSet dsRemind = new System.Data.DataSet();
            sql = "select TOP 1 * from [RemindMessage] WHERE [EmailTo] = @EmailTo ORDER BY SentDate DESC";
            int retVal = -1;
            this._remind_id = -1;

            try
            {
                OleDbCommand cmdSelect = new OleDbCommand(sql, cls_DB.connessione);
                // A null acct is matched as an empty string, and Fill opens and closes the
                // connection itself.
                cmdSelect.Parameters.Add(new OleDbParameter("@EmailTo", acct ?? ""));
                OleDbDataAdapter daSelect = new OleDbDataAdapter(cmdSelect);
                daSelect.Fill(dsRemind);
                daSelect.Dispose();
                cmdSelect.Dispose();
                if (dsRemind.Tables[0].Rows.Count > 0)
                {
                    retVal = this.SelectRemind(dsRemind.Tables[0].Rows[0]);
                }
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nRemind", 90);
                retVal = -1;
            }

            dsRemind.Dispose();
            cls_DB.Dispose();

            return retVal;
        }

        /// <summary>
        /// Inserts a new row from emailTo, sentdate and isSent without supplying Remind_ID, and
        /// this call does not change the object's remind_id; returns the affected-row count, or -1
        /// on error.
        /// </summary>
        public int InsertRemind()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            int retVal = -1;
            sql = "insert into RemindMessage ([EmailTo], [SentDate], [isSent]) values (@EmailTo, @SentDate, @isSent)";

            try
            {
                cls_DB.connessione.Open();
                OleDbCommand cmdInsert = new OleDbCommand(sql, cls_DB.connessione);
                cmdInsert.Parameters.Add(new OleDbParameter("@EmailTo", this._emailTo));
                cmdInsert.Parameters.Add(new OleDbParameter("@SentDate", this._sentdate));
                cmdInsert.Parameters.Add(new OleDbParameter("@isSent", this._isSent));

                retVal = cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nRemind", 91);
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
        /// Deletes the row keyed by remind_id and returns ExecuteSql's result, or -1 if it throws.
        /// </summary>
        public int DeleteRemind()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();

            sql = "delete from RemindMessage where [Remind_ID] = " + this._remind_id.ToString();
            int retVal = -1;

            try
            {
                retVal = cls_DB.ExecuteSql(sql);
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nRemind", 92);
                retVal = -1;
            }

            cls_DB.Dispose();

            return retVal;
        }

        public int UpdateRemind()
        {
            string sql;
            PelvaVia.Classi.Data.VELMERIXDb cls_DB = new PelvaVia.Classi.Data.VELMERIXDb();
            // The key is concatenated into the SQL text while the three values go in as
            // parameters; their Add order must match the placeholders, because OleDb binds
            // parameters by position.
            sql = "update RemindMessage set [EmailTo] = @EmailTo, [SentDate] = @SentDate, [isSent] = @isSent where [Remind_ID] = " + this._remind_id.ToString();
            int retVal = -1;

            try
            {
                cls_DB.connessione.Open();
                OleDbCommand cmdUpdate = new OleDbCommand(sql, cls_DB.connessione);

                cmdUpdate.Parameters.Add(new OleDbParameter("@EmailTo", this._emailTo));
                cmdUpdate.Parameters.Add(new OleDbParameter("@SentDate", this._sentdate));
                cmdUpdate.Parameters.Add(new OleDbParameter("@isSent", this._isSent));

                retVal = cmdUpdate.ExecuteNonQuery();

                cmdUpdate.Parameters.Clear();
                cmdUpdate.Dispose();
            }
            catch (Exception e)
            {
                PelvaVia.Classi.VELMERIXErrori.AddErrore(e.Message + "\nRemind", 93);
                retVal = -1;
            }
            finally
            {
                cls_DB.connessione.Close();
                cls_DB.Dispose();
            }

            return retVal;
        }
    }
}
