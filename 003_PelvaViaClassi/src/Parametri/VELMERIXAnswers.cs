using System;
using System.Collections.Generic;
using System.Data.OleDb;
using PelvaVia.Classi.Data;

namespace PelvaVia.Classi.Parametri
{
    /// <summary>
    /// Classe che contiene tutte le risposte possibili per l'active mail
    /// </summary>
    public class VELMERIXAnswers
    {
        /// <summary>
        /// Struttura dati voce di Risposta
        /// </summary>
        public struct typeAnswer
        {
            /// <summary>
            /// answer_id is the key used by SaveRisposte; type is the lookup key used by
            /// GetRisposta and SetRisposta.
            /// </summary>
            public int answer_id;
            public string subject;
            public string body;
            public string website;
            public string type;
        }

        #region VARIABILI GLOBALI
        /// <summary>
        /// numero voci presenti nella configurazione
        /// </summary>
        private static int m_nAnswers = 0;
        
        /// <summary>
        /// elenco di tutte le voci di configurazione
        /// </summary>
        private static List<typeAnswer> m_Answers = new List<typeAnswer>();
        #endregion

        #region PROPRIETA
        /// <summary>
        /// The setter can make this differ from the list size; ClearRisposte and AddRisposta keep
        /// the two equal.
        /// </summary>
        public static int nAnswers
        {
            get { return VELMERIXAnswers.m_nAnswers; }
            set { VELMERIXAnswers.m_nAnswers = value; }
        }
        #endregion

        #region METODI PRIVATI
        /// <summary>
        /// Cancellare tutte le risposte
        /// </summary>
        private static void ClearRisposte()
        {
            m_nAnswers = 0;
            m_Answers.Clear();
        }

        /// <summary>
        /// Aggiunge una risposta
        /// </summary>
        /// <param name="rID">ID della risposta</param>
        /// <param name="ogg">Oggetto dell'email</param>
        /// <param name="tst">Corpo dell'email</param>
        /// <param name="www">Sito web di riferimento</param>
        /// <param name="tp">Tipo dell'email</param>
        private static void AddRisposta(int rID, string ogg, string tst, string www, string tp)
        {
            typeAnswer temp;

            temp.answer_id = rID;
            temp.subject = ogg;
            temp.body = tst;
            temp.website = www;
            temp.type = tp;

            m_nAnswers++;
            m_Answers.Add(temp);
        }
        #endregion

        #region METODI PUBBLICI

        /// <summary>
        /// Leggere tutte le nRisposte dal DB
        /// </summary>
        public static void  LeggiRisposte()
        {
            VELMERIXDb d = new VELMERIXDb();
            string sql = "SELECT * FROM Answers WHERE Active = true";
            System.Data.DataSet ds = new System.Data.DataSet("result");
            
            try
            {
                ClearRisposte();
                ds = d.GetDataSet(sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        AddRisposta((int)dr["Answer_ID"],dr["Subject"].ToString(),
                            dr["Body"].ToString(),dr["WebSite"].ToString(),dr["Type"].ToString());
                    }
                }
            }
            catch (Exception Err)
            {
                Classi.VELMERIXErrori.AddErrore(Err.Message, 106, Err.GetType().ToString());
            }
            finally
            {
                ds.Dispose();
            }
            d.Dispose();
        }

        /// <summary>
        /// Estragga tutti i dati della risposta
        /// </summary>
        /// <param name="tp">Restituisce i dati della risposta in base al tipo</param>
        /// <returns>Dati della risposta</returns>
        public static typeAnswer GetRisposta(string tp)
        {
            return GetRisposta(tp, false);
        }

        /// <summary>
        /// Estragga tutti i dati della risposta con tags
        /// </summary>
        /// <param name="tp">Restituisce i dati della risposta in base al tipo</param>
        /// <returns>Dati della risposta</returns>
        public static typeAnswer GetRisposta(string tp, bool original)
        {
            typeAnswer tRet;
            tRet.answer_id = -1;
            tRet.subject = "";
            tRet.website = "";
            tRet.body = "";
            tRet.type = "";

            for (int i = 0; i < m_Answers.Count; i++)
            {
                if (m_Answers[i].type == tp)
                {
                    tRet = m_Answers[i];

                    if (!original)
                        tRet.body = SostituisciSocieta(tRet.body);
                }
            }

            return tRet;
        }

        /// <summary>
        /// Replaces every [%COMPANY%] tag; 11 is the tag's length. If the company name itself
        /// contained the tag, this loop would never end.
        /// </summary>
        private static string SostituisciSocieta(string p)
        {
            int cpos = p.IndexOf("[%COMPANY%]");
            while (cpos > -1)
            {
                p = p.Substring(0, cpos) + Globale.RagioneSociale + p.Substring(cpos + 11);
                cpos = p.IndexOf("[%COMPANY%]");
            }
            return p;
        }

        /// <summary>
        /// Imposta i dati della risposta del tipo indicato
        /// </summary>
        /// <param name="tp">tipo da modificare sul database</param>
        /// <param name="tR">Risposta da impostare</param>
        public static void SetRisposta(string tp, typeAnswer tR)
        {
            for (int i = 0; i < m_Answers.Count; i++)
            {
                if (m_Answers[i].type == tp)
                {
                    m_Answers[i] = tR;
                }
            }
        }

        /// <summary>
        /// Salva le modifiche alle risposte
        /// </summary>
        public static void SaveRisposte()
        {
            VELMERIXDb d = new VELMERIXDb();
            d.connessione.Open();
            OleDbTransaction trans = d.connessione.BeginTransaction();

            try
            {
                for (int i = 0; i < m_Answers.Count; i++)
                {
                    string sql = "UPDATE Answers SET Subject = @Subject, Body = @Body, WebSite = @WebSite WHERE Answer_ID = @Answer_ID";
                    OleDbCommand oleCmd = new OleDbCommand(sql, d.connessione, trans);

                    oleCmd.Parameters.Add(new OleDbParameter("@Subject",    m_Answers[i].subject));
                    oleCmd.Parameters.Add(new OleDbParameter("@Body",       m_Answers[i].body));
                    oleCmd.Parameters.Add(new OleDbParameter("@WebSite",    m_Answers[i].website));
                    oleCmd.Parameters.Add(new OleDbParameter("@Answer_ID",  m_Answers[i].answer_id));

                    oleCmd.ExecuteNonQuery();
                    oleCmd.Dispose();
                }

                trans.Commit();
            }
            catch(Exception Err)
            {
                if (trans != null)
                    trans.Rollback();

                Classi.VELMERIXErrori.AddErrore("SaveRisposte: " + Err.Message, 202);
            }
            finally
            {
                if(d.connessione.State != System.Data.ConnectionState.Closed)
                    d.connessione.Close();
                d.Dispose();
            }
        }
        #endregion
    }
}
