/*
 * Maps one row of the EmailStats table, keyed by a double Date, to five mail counters, and reads,
 * inserts, updates and deletes that row. Each database method creates its own VELMERIXDb and a
 * parameterized OleDb command. Errors are caught, passed to VELMERIXErrori.AddErrore and turned
 * into a -1 result. Constructing with a date loads the matching row or, if none exists, inserts a
 * row with that date and the current counters, so later updates have a row to change. Insert,
 * update and delete all use the current _datestat, so it must be set before they run.
 */
using System;
using System.Data;
using PelvaVia.Classi.Data;
using System.Data.OleDb;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Classe per contenere i dati da inserire su db relativi alle statistiche sul sistema VELMERIX
    /// </summary>
    public class Cls_EmailStats
    {
        /// <summary>
        /// Date key of the row; every SQL statement here matches or writes [Date] with this value.
        /// </summary>
        private double _datestat;
        private int _analizedmail;
        private int _unknownmail;
        private int _acceptedmail;
        private int _sentmail;
        private int _blockedmail;

        /// <summary>
        /// Data delle statistiche
        /// </summary>
        public double datestat
        {
            get { return _datestat; }
            set { _datestat = value; }
        }

        /// <summary>
        /// Numero di mail analizzate
        /// </summary>
        public int analizedmail
        {
            get { return _analizedmail; }
            set { _analizedmail = value; }
        }


        
        /// <summary>
        /// Numero di mail con mittente sconosciuto
        /// </summary>
        public int unknownmail
        {
            get { return _unknownmail; }
            set { _unknownmail = value; }
        }

        /// <summary>
        ///  Numero di mail accettate
        /// </summary>
        public int acceptedmail
        {
            get { return _acceptedmail; }
            set { _acceptedmail = value; }
        }

        /// <summary>
        /// Numero di mail inviate
        /// </summary>
        public int sentmail
        {
            get { return _sentmail; }
            set { _sentmail = value; }
        }

        /// <summary>
        /// Numero di mail bloccate
        /// </summary>
        public int blockedmail
        {
            get { return _blockedmail; }
            set { _blockedmail = value; }
        }

        /// <summary>
        /// Leaves every counter at its default of 0 and the date at 0 without touching the
        /// database; callers set the properties before calling InsertStatistiche or
        /// UpdateStatisticheMail.
        /// </summary>
        public Cls_EmailStats()
        {

            _datestat = 0;
        }
        public Cls_EmailStats(double dt)
        {
            _datestat = dt;

            // Counters start at zero, so when no row exists for dt the row inserted by
            // SelectStatistiche holds dt with all five counts 0.
            _acceptedmail = 0;
            _analizedmail = 0;
            _blockedmail = 0;
            _unknownmail = 0;
            _sentmail = 0;

            // The return value is discarded: -1 means either a failure or that a new row was
            // inserted, and the object cannot tell which afterwards.
            SelectStatistiche(dt);
        }

        /// <summary>
        /// Builds the object from an already fetched row with no database access; cast errors from
        /// SelectStatistiche(DataRow) are not caught here and reach the caller.
        /// </summary>
        public Cls_EmailStats(DataRow dtRow)
        {
            _datestat = 0;
            SelectStatistiche(dtRow);
        }

        ~Cls_EmailStats()
        {
        }

        /// <summary>
        /// Funzione che legge le statistiche da un datarow
        /// </summary>
        /// <param name="dtRow">DataRow con le informazioni</param>
        /// <returns>Data della statistica letta</returns>
        public double SelectStatistiche(DataRow dtRow)
        {

            // Unboxing casts need the columns to hold exactly double and int; a DBNull or another
            // numeric type such as short throws InvalidCastException, which this method does not
            // catch.
            _datestat = (double)dtRow["Date"];
            _analizedmail = (int)dtRow["AnalizedMail"];
            _blockedmail = (int)dtRow["BlockedMail"];
            _unknownmail = (int)dtRow["UnknownMail"];
            _acceptedmail = (int)dtRow["AcceptedMail"];
            _sentmail = (int)dtRow["SentMail"];
            return _datestat;
        }

        /// <summary>
        /// Funzione per selezionare le statistiche riferite alla data di sistema
        /// </summary>
        /// <param name="dt">data delle statistiche da estrarre</param>
        /// <returns>Data della statistica</returns>
        public double SelectStatistiche(double dt)
        {
            string g_strSQL;
            VELMERIXDb g_cDb = new VELMERIXDb();
            DataSet g_dsDati = new DataSet();

            g_strSQL = "select * from EmailStats where [Date] = @Date";
            double g_dblReturn = -1;
            try
            {
                // The connection is not opened here: OleDbDataAdapter.Fill opens a closed
                // connection for the query and closes it again.
                OleDbCommand cmdQuery = new OleDbCommand(g_strSQL, g_cDb.connessione);
                cmdQuery.Parameters.Add(new OleDbParameter("@Date", dt));
                OleDbDataAdapter daDati = new OleDbDataAdapter(cmdQuery);
                daDati.Fill(g_dsDati);
                daDati.Dispose();
                cmdQuery.Parameters.Clear();
                cmdQuery.Dispose();
                // Example: for dt = 5 with a stored row, the counters are loaded and 5 is
                // returned; with no row, a row with Date 5 and the current counters is inserted
                // and -1 is returned even if the insert succeeds.
                if (g_dsDati.Tables[0].Rows.Count > 0)
                {

                    // If several rows share the same Date, only the first one returned is loaded.
                    g_dblReturn = this.SelectStatistiche(g_dsDati.Tables[0].Rows[0]);
                }
                else
                {
                    this.InsertStatistiche();
                }
            }
            catch (Exception ex)
            {
                // Query failures are logged with code 44 and reported as -1, the same value
                // returned when a row was inserted.
                VELMERIXErrori.AddErrore(ex.Message + "\nStatistiche", 44);
                g_dblReturn = -1;
            }
            g_dsDati.Dispose();
            g_cDb.Dispose();
            return g_dblReturn;

        }

        /// <summary>
        /// Funzione per inserire il record corrente contenente le statistiche
        /// </summary>
        /// <returns>Numero di record inseriti, -1 in caso di errore</returns>
        public int InsertStatistiche()
        {
            string g_strSQL;
            VELMERIXDb g_cDb = new VELMERIXDb();

            // Values bind in the order they are added below, since OleDb matches parameters by
            // position; the Add calls must follow the column order of the VALUES list.
            g_strSQL = "insert into EmailStats ([Date], [AnalizedMail], [BlockedMail], [UnknownMail], [AcceptedMail], [SentMail]) values (@Date, @AnalizedMail, @BlockedMail, @UnknownMail, @AcceptedMail, @SentMail)";

            int g_intReturn = -1;

            try
            {
                g_cDb.connessione.Open();

                OleDbCommand cmdQuery = new OleDbCommand(g_strSQL, g_cDb.connessione);

                cmdQuery.Parameters.Add(new OleDbParameter("@Date", _datestat));
                cmdQuery.Parameters.Add(new OleDbParameter("@AnalizedMail", _analizedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@BlockedMail", _blockedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@UnknownMail", _unknownmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@AcceptedMail", _acceptedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@SentMail", _sentmail));

                // Returns 1 when the row is added; a second insert for an existing Date either
                // adds a duplicate or fails, depending on the table's keys, and a failure returns
                // -1.
                g_intReturn = cmdQuery.ExecuteNonQuery();
                cmdQuery.Parameters.Clear();
                cmdQuery.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nStatistiche", 45);
                g_intReturn = -1;
            }
            finally
            {
                g_cDb.connessione.Close();
                g_cDb.Dispose();
            }
            return g_intReturn;

        }

        /// <summary>
        /// Funzione per cancellare le statistiche relative al record corrente
        /// </summary>
        /// <returns>Numero di record cancellati, -1 in caso di errore</returns>
        public int DeleteStatisticheMail()
        {
            string g_strSQL;
            VELMERIXDb g_cDb = new VELMERIXDb();
            // Deletes every row with the current _datestat, so the result can exceed 1 if several
            // rows share that date.
            g_strSQL = "delete from EmailStats where [Date] = @Date";
            int g_intReturn = -1;
            try
            {
                g_cDb.connessione.Open();

                OleDbCommand cmdQuery = new OleDbCommand(g_strSQL, g_cDb.connessione);
                cmdQuery.Parameters.Add(new OleDbParameter("@Date", _datestat));

                // 0 means no row matched the date; this is not treated as an error.
                g_intReturn = cmdQuery.ExecuteNonQuery();
                cmdQuery.Parameters.Clear();
                cmdQuery.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nStatistiche", 46);
                g_intReturn = -1;
            }
            finally
            {
                g_cDb.connessione.Close();
            }
            g_cDb.Dispose();
            return g_intReturn;
        }

        /// <summary>
        /// Funzione per aggiornare le statistiche relative al record corrente
        /// </summary>
        /// <returns>Numero di record aggiornati, -1 in caso di errore</returns>
        public int UpdateStatisticheMail()
        {
            string g_strSQL;
            VELMERIXDb g_cDb = new VELMERIXDb();

            // Changes only the counters; the date is the WHERE key and cannot be modified by this
            // method.
            g_strSQL = "update EmailStats set [analizedmail] = @analizedmail, [blockedmail] = @blockedmail, [unknownmail] = @unknownmail, [acceptedmail] = @acceptedmail, [sentmail] = @sentmail where [Date] = @Date";

            int g_intReturn = -1;

            try
            {
                g_cDb.connessione.Open();

                OleDbCommand cmdQuery = new OleDbCommand(g_strSQL, g_cDb.connessione);

                // Parameter names differ in case from the SQL, which has no effect because OleDb
                // binds by position; the Add order must stay as the five counters in SET order,
                // followed by Date last.
                cmdQuery.Parameters.Add(new OleDbParameter("@analizedMail", _analizedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@blockedMail", _blockedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@unknownMail", _unknownmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@acceptedMail", _acceptedmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@sentmail", _sentmail));
                cmdQuery.Parameters.Add(new OleDbParameter("@Date", _datestat));


                // Returns 0 when no row has the current date, for instance after the default
                // constructor with no insert.
                g_intReturn = cmdQuery.ExecuteNonQuery();
                cmdQuery.Parameters.Clear();
                cmdQuery.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nStatistiche", 47);
                g_intReturn = -1;
            }
            finally
            {
                g_cDb.connessione.Close();
                g_cDb.Dispose();
            }


            return g_intReturn;
        }


    }
}
