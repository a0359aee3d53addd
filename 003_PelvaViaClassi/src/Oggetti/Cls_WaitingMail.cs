/*
 * Maps one row of the WaitingEmail table to an object and moves it to and from the database.
 * Instance methods either fill the fields from a DataRow or an id lookup, or write the current
 * fields back by insert, update or delete keyed on waitingmail_id. Static methods look up an id by
 * Mail_ID, count rows in one Action state, and return all rows not marked Processed. Each database
 * method catches its failures instead of throwing, queues most of them to VELMERIXErrori and
 * returns -1, 0, an empty table or nothing.
 */
using System;

using System.Data.OleDb;
using static PelvaVia.Classi.Funzioni;
using PelvaVia.Classi.Data;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Row object for the WaitingEmail table; each method opens and disposes its own VELMERIXDb, so
    /// instances hold no connection between calls.
    /// </summary>
    public class Cls_WaitingMail
    {
        #region ENUMS

        /// <summary>
        /// Waiting, Processed and Accept are stored as 0, 1 and 2 in the Action column. WAIT and
        /// SEND are aliases, so WAIT == Waiting and SEND == Accept compare equal and write the same
        /// number.
        /// </summary>
        public enum ActionType : int{Waiting = 0, Processed = 1, Accept = 2, WAIT = Waiting, SEND = Accept};

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Runs a COUNT query on every read and counts only rows with Action 0 (Waiting). Accept
        /// rows, which GetAllWaitingMailNotProcessed does return, are not counted here. Gives 0
        /// when the query fails.
        /// </summary>
        public static int nWaitingMailNotProcessed
        {
            get
            {
                return WaitingMailSql(Cls_WaitingMail.ActionType.Waiting);
                
            }
        }

        #region INTERNAL

        /// <summary>
        /// Stays -1 until a row is loaded or an id is passed in. It is the key for update and
        /// delete, and insert writes it as it is.
        /// </summary>
        private int _waitingmail_id;
        
        public int waitingmail_id
        {
            get { return _waitingmail_id; }
            set { _waitingmail_id = value; }
        }

        private string _mail_id;

        public string mail_id
        {
            get { return _mail_id; }
            set { _mail_id = value; }
        }

        private string _filename;

        public string filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        private string _subject;

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        private string _from;

        public string from
        {
            get { return _from; }
            set { _from = value; }
        }

        private string _to;

        public string to
        {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// OLE Automation date: whole days from the OLE base day plus the fraction of the day, so
        /// 18:00 adds 0.75. Both constructors set it to the current time and loads read it from the
        /// Date column, but neither insert nor update writes it.
        /// </summary>
        private double _dttime;

        public double dttime
        {
            get { return _dttime; }
            set { _dttime = value; }
        }

        private ActionType _emailtype;

        public ActionType emailtype
        {
            get { return _emailtype; }
            set { _emailtype = value; }
        }

        #endregion

        #endregion

        #region PUBLIC METODI
        /// <summary>
        /// Leaves the text fields null and emailtype at Waiting (0), the enum default.
        /// </summary>
        public Cls_WaitingMail()
        {
            _waitingmail_id = -1;
            _dttime = DateTime.Now.ToOADate();
            
        }

        public Cls_WaitingMail(int id, string mlid, string fname, string mailfrom, string mailto, Cls_WaitingMail.ActionType tpMail, string subj)
        {
            _waitingmail_id = id;
            _dttime = DateTime.Now.ToOADate();
            _mail_id = mlid;
            _filename = fname;
            _from = mailfrom;
            _to = mailto;
            _emailtype = tpMail;
            _subject = subj;
        }

        /// <summary>
        /// Copies one WaitingEmail row into the fields and returns its id. It catches nothing: the
        /// casts need WaitingMail_ID as Int32, Date as Double and Action as a boxed Int32, or they
        /// throw InvalidCastException, also on DBNull. Text columns holding DBNull become empty
        /// strings through ToString. Every caller here calls it inside a try block.
        /// </summary>
        public int SelectWaitingMail(System.Data.DataRow dtRow)
        {
            _waitingmail_id = (int)dtRow["WaitingMail_ID"];
            _mail_id = dtRow["Mail_ID"].ToString();
            _filename = dtRow["filename"].ToString();
            _from = dtRow["from"].ToString();
            _to = dtRow["to"].ToString();
            _dttime = (double)dtRow["Date"];
            _emailtype = (ActionType)(dtRow["Action"]);
            _subject = dtRow["Subject"].ToString();

            return _waitingmail_id;
        }

        /// <summary>
        /// Loads the matching row into the fields and returns its id. Returns -1 when no row
        /// matches, leaving the fields unchanged, or when the query fails, logged as 70.
        /// </summary>
        public int SelectWaitingMail(int id)
        {
            VELMERIXDb d = new VELMERIXDb();
            System.Data.DataSet ds = new System.Data.DataSet();
            string sql = "select * from WaitingEmail where WaitingMail_ID = " + id.ToString();
            int rVal = -1;

            try
            {
                ds = d.GetDataSet(sql);
                // If several rows share the id, the first one returned is used.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    rVal = SelectWaitingMail(ds.Tables[0].Rows[0]);
                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message + "\nSelectWaitingMail", 70);
                rVal = -1;
            }

            ds.Dispose();
            d.Dispose();

            return rVal;
        }

        /// <summary>
        /// Writes every field except the id and dttime back to the row whose WaitingMail_ID is
        /// _waitingmail_id. Returns the rows affected, which is 0 when no row has that id, or -1
        /// after logging code 71.
        /// </summary>
        public int UpdateWaitingMail()
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "update WaitingEmail set [Mail_ID] = @Mail_ID, [Filename] = @Filename, [From] = @From, [To] = @To, " +
                        " [Action] = @Action, [Subject] = @Subject where [WaitingMail_ID] = @WaitingMail_ID";
            int rVal = -1;
            
            try
            {
                d.connessione.Open();
                
                OleDbCommand oleCmd = new OleDbCommand(sql, d.connessione);
                
                // OleDb binds parameters by position, not by name, so these Add calls must follow
                // the order of the placeholders in sql. That is why @WaitingMail_ID, last in the
                // WHERE clause, is added last.
                oleCmd.Parameters.Add(new OleDbParameter("@Mail_ID", _mail_id));
                oleCmd.Parameters.Add(new OleDbParameter("@Filename", _filename));
                oleCmd.Parameters.Add(new OleDbParameter("@From", _from));
                oleCmd.Parameters.Add(new OleDbParameter("@To", _to));
                oleCmd.Parameters.Add(new OleDbParameter("@Action", _emailtype));
                oleCmd.Parameters.Add(new OleDbParameter("@Subject", _subject));

                oleCmd.Parameters.Add(new OleDbParameter("@WaitingMail_ID", _waitingmail_id));

                rVal = oleCmd.ExecuteNonQuery();
                oleCmd.Parameters.Clear();
                oleCmd.Dispose();
                
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message + "\nUpdateWaitingMail", 71);
                rVal = -1;
            }
            finally
            {
                // Runs even if Open failed. Closing a connection that is not open does nothing.
                d.connessione.Close();
                d.Dispose();
            }

            return rVal;
        }

        /// <summary>
        /// Inserts the fields as a new row. The id comes from _waitingmail_id and is not generated,
        /// so the caller sets it first; Date is not in the column list. Returns the rows inserted,
        /// or -1 after logging code 72.
        /// </summary>
        public int InsertWaitingMail()
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "insert into WaitingEmail ([WaitingMail_ID], [Mail_ID], [Filename], [From], " +
                        " [To], [Action], [Subject]) values " +
                        " (@WaitingMail_ID, @Mail_ID, @Filename, @From, @To, @Action, @Subject)";
            int rVal = -1;

            try
            {
                d.connessione.Open();
                
                OleDbCommand oleCmd = new OleDbCommand(sql, d.connessione);

                // Positional binding again: this order matches both the column list and the VALUES
                // list.
                oleCmd.Parameters.Add(new OleDbParameter("@WaitingMail_ID", _waitingmail_id));
                oleCmd.Parameters.Add(new OleDbParameter("@Mail_ID", _mail_id));
                oleCmd.Parameters.Add(new OleDbParameter("@Filename", _filename));
                oleCmd.Parameters.Add(new OleDbParameter("@From", _from));
                oleCmd.Parameters.Add(new OleDbParameter("@To", _to));
                oleCmd.Parameters.Add(new OleDbParameter("@Action", _emailtype));
                oleCmd.Parameters.Add(new OleDbParameter("@Subject", _subject));

                rVal = oleCmd.ExecuteNonQuery();
                oleCmd.Parameters.Clear();
                oleCmd.Dispose();
                
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message + "\nInsertWaitingMail", 72);
                rVal = -1;
            }
            finally
            {
                d.connessione.Close();
                d.Dispose();
            }

            return rVal;
        }

        /// <summary>
        /// Deletes the row keyed by _waitingmail_id and returns what ExecuteSql returns, or -1
        /// after logging code 73.
        /// </summary>
        public int DeleteWaitingMail()
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "delete from WaitingEmail where WaitingMail_ID = " + _waitingmail_id.ToString();
            int rVal = -1;

            try
            {
                rVal = d.ExecuteSql(sql);
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message + "\nDeleteWaitingMail", 73);
                rVal = -1;
            }

            d.Dispose();

            return rVal;
        }

        /// <summary>
        /// Works like SelectWaitingMail(int), but it loads only when exactly one row matches and
        /// returns nothing. Failures are logged with code 108 and the exception type.
        /// </summary>
        public void GetWaitingMail(int id)
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "SELECT * FROM WaitingEmail WHERE WaitingMail_ID = " + id.ToString();
            System.Data.DataSet ds = new System.Data.DataSet("result");

            try
            {
                ds = d.GetDataSet(sql);
                if(ds.Tables[0].Rows.Count == 1)
                {
                    this.SelectWaitingMail(ds.Tables[0].Rows[0]);
                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 108, Err.GetType().ToString());
            }
            finally
            {
                ds.Dispose();
            }
            
            d.Dispose();
        }
        
        #endregion

        #region PUBLIC STATIC METODI

        /// <summary>
        /// Returns the WaitingMail_ID of a row with this Mail_ID, or -1 when none matches or the
        /// query fails (logged as 108). The connection is not opened here, because the data
        /// adapter's Fill opens and closes it itself. With several matches, TOP 1 without ORDER BY
        /// leaves the choice of row to the database.
        /// </summary>
        public static int TrovaWaitingMail(string mail_id)
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "SELECT TOP 1 * FROM WaitingEmail WHERE Mail_ID = @Mail_ID";
            System.Data.DataSet ds = new System.Data.DataSet("result");
            int ID = -1;

            try
            {
                OleDbCommand oleCmd = new OleDbCommand(sql, d.connessione);
                oleCmd.Parameters.Add(new OleDbParameter("@Mail_ID", mail_id));
                OleDbDataAdapter oleAdapter = new OleDbDataAdapter(oleCmd);
                oleAdapter.Fill(ds);
                oleAdapter.Dispose();
                oleCmd.Dispose();

                if (ds.Tables[0].Rows.Count > 0)
                {
                    // A temporary object is filled only to read the id back, through the same
                    // casts as the other loads.
                    Cls_WaitingMail waitH = new Cls_WaitingMail();
                    waitH.SelectWaitingMail(ds.Tables[0].Rows[0]);
                    ID = waitH.waitingmail_id;
                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 108, Err.GetType().ToString());
            }
            finally
            {
                ds.Dispose();
            }
            
            d.Dispose();
            return ID;
        }

        /// <summary>
        /// Counts rows whose Action equals the numeric value of aType, for example 0 for Waiting.
        /// Any failure, or a result without exactly one row, gives 0 and is not logged.
        /// </summary>
        private static int WaitingMailSql(ActionType aType)
        {
            VELMERIXDb d = new VELMERIXDb();
            // The cast to int puts the number into the SQL rather than the enum name.
            string sql = "SELECT COUNT(*) as Conto FROM WaitingEmail WHERE [Action] = " + ((int)aType).ToString();
            System.Data.DataSet ds = new System.Data.DataSet("result");

            try
            {
                ds = d.GetDataSet(sql);
                if (ds.Tables[0].Rows.Count == 1)
                {
                    // This return goes through finally, which disposes ds and d.
                    return int.Parse(ds.Tables[0].Rows[0]["Conto"].ToString());
                }
                

            }
            catch (Exception)
            {

            }
            finally
            {
                ds.Dispose();
                d.Dispose();
            }

            return 0;
        }

        /// <summary>
        /// Selects rows whose Action differs from Processed, that is Waiting or Accept: the server
        /// releases Accept at once and Waiting after Globale.WaitDays. Returns an empty table,
        /// never null, on no rows or error.
        /// </summary>
        public static System.Data.DataTable GetAllWaitingMailNotProcessed()
        {
            VELMERIXDb d = new VELMERIXDb();
            // (int)ActionType.Processed puts 1 into the SQL, so the filter reads [Action] <> 1.
            string sql = "SELECT * FROM WaitingEmail WHERE [Action] <> " + ((int)ActionType.Processed).ToString();
            System.Data.DataSet ds = new System.Data.DataSet("result");

            try
            {
                ds = d.GetDataSet(sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0];

                }
            }
            catch (Exception Err)
            {
                VELMERIXErrori.AddErrore(Err.Message, 113, Err.GetType().ToString());
            }
            finally
            {
                ds.Dispose();
                d.Dispose();
            }

            return new System.Data.DataTable();
        }

        #endregion
    }
}
