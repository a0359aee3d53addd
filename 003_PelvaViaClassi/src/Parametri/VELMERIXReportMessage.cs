/*
 * Loads rows of the ReportMessage table into a shared static list of Cls_Report objects and looks
 * them up by id. LeggiReport builds a SELECT, optionally limited by top and filtered by Report_ID,
 * sorted by newest SentDate first. It empties the list before querying, so each call replaces
 * earlier results. GetReport searches only what the last load stored, so a load must come first.
 * Query errors go to VELMERIXErrori with code 107.
 */
using System;
using System.Collections.Generic;

using System.Data;

using PelvaVia.Classi.Data;
using PelvaVia.Classi.Oggetti;

namespace PelvaVia.Classi.Parametri
{
    class VELMERIXReportMessage
    {
        private static int _nReports = 0;
        private static List<Cls_Report> _Reports = new List<Cls_Report>();

        public static int nReports
        {
            get { return VELMERIXReportMessage._nReports; }
            set { VELMERIXReportMessage._nReports = value; }
        }

        /// <summary>
        /// pulisce i dati utilizzati
        /// </summary>
        private static void ClearReport()
        {
            _nReports = 0;
            _Reports.Clear();
        }

        public static void LeggiReport()
        {
            LeggiReport(0, 0);
        }

        public static void LeggiReport(int top)
        {
            LeggiReport(top, 0);
        }

        public static void LeggiReport(int top, int id)
        {
            string strSelect;
            VELMERIXDb myDb = new VELMERIXDb();

            // A top of 0 means no row limit; for example, top 5 gives "SELECT TOP 5 * ".
            if (top == 0)
            {
                strSelect = "SELECT * ";
            }
            else
            {
                strSelect = "SELECT TOP " + top.ToString() + " * ";
            }

            strSelect += "FROM ReportMessage ";

            // An id of 0 selects every report; for example, id 12 appends "WHERE Report_ID = 12 ".
            if (id != 0)
            {
                strSelect = strSelect + "WHERE Report_ID = " + id.ToString() + " ";
            }

            strSelect += "ORDER BY SentDate DESC";

            DataSet dsResult = new DataSet("result");

            try
            {
                // The list is cleared before the query runs, so a failing query leaves it empty
                // rather than holding the previous results.
                ClearReport();

                //torno il risultato dalla query
                dsResult = myDb.GetDataSet(strSelect);

                //faccio il riempimento dei dettagli dei singoli report
                if (dsResult.Tables[0].Rows.Count > 0)
                {
                    Cls_Report report;

                    foreach (DataRow drReport in dsResult.Tables[0].Rows)
                    {
                        report = new Cls_Report(drReport);

                        _Reports.Add(report);
                    }
                }

            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 107, ex.GetType().ToString());
            }
            finally
            {
                //libera le risorse
                dsResult.Dispose();
            }

            //libera le risorse
            myDb.Dispose();

        }

        public static Cls_Report GetReport(int id)
        {
            Cls_Report res = new Cls_Report();

            // The scan continues past a match, so with duplicate ids the last one wins. With no
            // match, a new empty Cls_Report is returned, never null.
            for (int i = 0; i < _Reports.Count; i++)
            {
                if (_Reports[i].report_id == id)
                {
                    res = _Reports[i];
                }
            }

            return res;
        }

    }


}
