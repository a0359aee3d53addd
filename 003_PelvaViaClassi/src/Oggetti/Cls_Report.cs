using System;
using System.Data;
using System.Data.OleDb;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;

namespace PelvaVia.Classi.Oggetti
{
    /// <summary>
    /// Indica lo stato di massaggio inviato o ricevuto
    /// </summary>
    public class Cls_Report
    {
        /// <summary>
        /// Stored as a double, not a DateTime, and bound as a double on insert and update.
        /// SelectReport_Last picks the row with the largest value.
        /// </summary>
        private double _sentdate;
        /// <summary>
        /// Indica la data del messaggio inviato o da inviare
        /// </summary>
        public double sentdate
        {
            get { return _sentdate; }
            set { _sentdate = value; }
        }

        private string _emailTo;
        /// <summary>
        /// Email del ricevente del report
        /// </summary>
        public string emailTo
        {
            get { return _emailTo; }
            set { _emailTo = value; }
        }

        private string _title;
        /// <summary>
        /// Titolo del messaggio
        /// </summary>
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _body;
        /// <summary>
        /// Corpo del messaggio
        /// </summary>
        public string body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Values other than 0, 1 and 2 are not rejected here.
        /// </summary>
        private int _isSent;
        /// <summary>
        /// 0=Da inviare 1=Inviato 2=Errore
        /// </summary>
        public int isSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }

        private int _report_id;
        /// <summary>
        /// ID del messaggio
        /// </summary>
        public int report_id
        {
            get { return _report_id; }
            set { _report_id = value; }
        }

        /// <summary>
        /// Inizializza i valori
        /// </summary>
        public Cls_Report()
        {
            this._report_id = 0;
        }

        /// <summary>
        /// Inizializza i valori ed effettua una query per selezionare il messaggio
        /// </summary>
        /// <param name="id">ID del messaggio</param>
        public Cls_Report(int id)
        {
            // These defaults are set before the query. If no row matches, they remain, and
            // report_id keeps the requested id.
            this._report_id = id;
            this._body = "";
            this._emailTo = "";
            this._title = "";
            this._sentdate = 0;
            this._isSent = 0;
            this.SelectReport(id);
        }

        /// <summary>
        /// Inizializza i valori ed effettua una query per selezionare il messaggio da una datarow
        /// </summary>
        /// <param name="dtRow">Record da leggere</param>
        public Cls_Report(DataRow dtRow)
        {
            // SelectReport(DataRow) overwrites every field. It has no try/catch, so a cast failure
            // reaches the caller of this constructor.
            _report_id = 0;
            SelectReport(dtRow);
        }

        ~Cls_Report()
        {

        }

        /// <summary>
        /// Inizializza i valori contenuti in una DataRow
        /// </summary>
        /// <param name="dtRow">Record contente le informazioni da inizializzare</param>
        /// <returns>Restituisce l'ID o -1 in caso di errore</returns>
        public int SelectReport(DataRow dtRow)
        {
            // Direct casts need non-null columns of exactly these types. DBNull or another numeric
            // type (for example an Int16 isSent) throws InvalidCastException, and nothing catches
            // it here.
            this._report_id = (int)dtRow["Report_ID"];
            this._emailTo = (string)dtRow["EmailTo"];
            this._title = (string)dtRow["Title"];
            this._body = (string)dtRow["Body"];
            this._sentdate = (double)dtRow["SentDate"];
            this._isSent = (int)dtRow["isSent"];
            return _report_id;
        }

        /// <summary>
        /// Inizializza i valori contenuti all'interno di una tabella dati con l'ID passato
        /// </summary>
        /// <param name="id">ID del messaggio che si desidera 'leggere' dal DB</param>
        /// <returns>Restituisce l'ID o -1 in caso di errore</returns>
        public double SelectReport(int id)
        {
            string sql;

            VELMERIXDb db = new VELMERIXDb();
            DataSet dataset = new DataSet();

            // id is an int, so the appended text holds only digits and an optional minus sign.
            sql = "select * from [ReportMessage] where [Report_ID] = " + id.ToString();
            int risultato = -1;

            try
            {
                dataset = db.GetDataSet(sql);
                // With no matching row, risultato stays -1 and the fields are left as they were.
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    risultato = SelectReport(dataset.Tables[0].Rows[0]);
                }
            }
            catch (Exception err)
            {
                // Code 50 is shared by both read methods. Insert logs 51, delete 52 and update 53.
                VELMERIXErrori.AddErrore(err.Message + "\nReport", 50);
                risultato = -1;
            }

            // The catch does not rethrow, so both objects are disposed after a logged failure as
            // well.
            dataset.Dispose();
            db.Dispose();
            return risultato;
        }

        /// <summary>
        /// Inizializza i valori contenuti all'interno di una tabella dati con l'ultimo messaggio inserito
        /// </summary>
        /// <returns>Restituisce l'ID o -1 in caso di errore</returns>
        public double SelectReport_Last()
        {
            string sql;

            VELMERIXDb db = new VELMERIXDb();
            DataSet dataset = new DataSet();

            // If several rows share the largest SentDate, which one comes back is not defined.
            sql = "select TOP 1 * from [ReportMessage] ORDER BY SentDate DESC";
            int risultato = -1;

            try
            {
                dataset = db.GetDataSet(sql);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    risultato = SelectReport(dataset.Tables[0].Rows[0]);
                }
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nReport", 50);
                risultato = -1;
            }

            dataset.Dispose();
            db.Dispose();
            return risultato;
        }

        /// <summary>
        /// Inserisce il record in modo automatico ricercando i parametri all'internod di questa classe
        /// </summary>
        /// <returns>Restituisce il numero di record inseriti</returns>
        public int InsertReport()
        {
            string sql;

            VELMERIXDb db = new VELMERIXDb();

            // Report_ID is not in the column list, so the database must generate it. report_id on
            // this object is not updated after the insert.
            sql = "insert into ReportMessage " +
                "([EmailTo], [Title], [Body], [SentDate], [isSent]) " +
                "values (@EmailTo, @Title, @Body, @SentDate, @isSent)";

            int risultato;
            try
            {
                // ExecuteNonQuery needs an open connection. The finally block closes it even when
                // the command throws.
                db.connessione.Open();
                OleDbCommand cmd = new OleDbCommand(sql, db.connessione);

                // OLE DB binds parameters by position, not by name. They must be added in the same
                // order as the placeholders in the SQL.
                cmd.Parameters.Add(new OleDbParameter("@EmailTo", _emailTo));
                cmd.Parameters.Add(new OleDbParameter("@Title", _title));
                cmd.Parameters.Add(new OleDbParameter("@Body", _body));
                cmd.Parameters.Add(new OleDbParameter("@SentDate", _sentdate));
                cmd.Parameters.Add(new OleDbParameter("@isSent", _isSent));

                // Holds the affected row count. Any exception replaces it with -1.
                risultato = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();

            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nReport", 51);
                risultato = -1;
            }
            finally
            {
                db.connessione.Close();
                db.Dispose();
            }
            return risultato;
        }

        /// <summary>
        /// Cancella il record nel quale ID è uguale a quello contenuto in questa classe
        /// </summary>
        /// <returns>Restituisce il numero di record eliminati</returns>
        public int DeleteReport()
        {
            string sql;

            VELMERIXDb db = new VELMERIXDb();

            sql = "delete from ReportMessage where [Report_ID] = " + this._report_id.ToString();
            int risultato = -1;

            try
            {

                // ExecuteSql's result is returned as is. It is replaced by -1 only when it throws.
                risultato = db.ExecuteSql(sql);

            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nReport", 52);
                risultato = -1;
            }

            db.Dispose();
            return risultato;
        }

        /// <summary>
        /// Aggiorna il record corrispondente convalori contenuti all'interno di questa classe
        /// </summary>
        /// <returns>Restituisce il numero di record modificati</returns>
        public int UpdateReport()
        {
            string sql;

            VELMERIXDb db = new VELMERIXDb();

            // Report_ID is appended as text, not as a placeholder. The five Add calls below
            // therefore still line up one-to-one with the five positional placeholders.
            sql = "update ReportMessage set [EmailTo] = @EmailTo, [Title] = @Title, [Body] = @Body, [SentDate] = @SentDate, [isSent] = @isSent " +
                "where [Report_ID] = " + _report_id.ToString();

            int risultato;

            try
            {
                db.connessione.Open();
                OleDbCommand cmd = new OleDbCommand(sql, db.connessione);
                cmd.Parameters.Add(new OleDbParameter("@EmailTo", _emailTo));
                cmd.Parameters.Add(new OleDbParameter("@Title", _title));
                cmd.Parameters.Add(new OleDbParameter("@Body", _body));
                cmd.Parameters.Add(new OleDbParameter("@SentDate", _sentdate));
                cmd.Parameters.Add(new OleDbParameter("@isSent", _isSent));
                risultato = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();
            }
            catch (Exception err)
            {
                VELMERIXErrori.AddErrore(err.Message + "\nReport", 53);
                risultato = -1;
            }
            finally
            {
                //Chiude la connessione se ancora aperta e libera la memoria
                db.connessione.Close();
                db.Dispose();
            }

            return risultato;
        }
    }

}
