/*
 * Reads and writes the CurrentState table through CommandSql. Every method builds CommandSql from
 * the static pvName and cString, so both must be set before any call. An instance carries one
 * CurrState string, which the instance methods insert or write over every row. The static methods
 * clear or return the whole table. Failures are logged through VELMERIXErrori and reported as -1,
 * or as null from SelectAll.
 */
using System.Data;
using DataLayer;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_CurrentState
    {
        /// <summary>
        /// Shared by all instances and the static methods; every CommandSql in this class is
        /// created from these two values.
        /// </summary>
        public static string pvName;
        public static string cString;

        private string _currstate;

        public string currstate
        {
            set { _currstate = value; }
            get { return _currstate; }
        }

        public Cls_CurrentState()
        {
            _currstate = "";
        }

        public Cls_CurrentState(System.Data.DataRow dtRow)
        {
            SelectCurrentState(dtRow);
        }

        ~Cls_CurrentState()
        {
        }

        /// <summary>
        /// Always returns 1; a DBNull column becomes an empty string through ToString.
        /// </summary>
        public int SelectCurrentState(System.Data.DataRow dtRow)
        {
            int myresult = 1;

            _currstate = dtRow["CurrState"].ToString();

            return myresult;
        }

        /// <summary>
        /// Returns 1 whenever no exception occurs, since the ExecuteNonQuery result is ignored;
        /// only a caught exception gives -1.
        /// </summary>
        public int InsertCurrentState()
        {
            int myresult = 1;
            string mySql = "";

            CommandSql MyCmd;

            try
            {
                mySql = "insert into [CurrentState] ([CurrState]) values (@CurrState)";

                MyCmd = new CommandSql(mySql, pvName, cString);
                MyCmd.AddParameter("@CurrState", System.Data.DbType.String, _currstate);
                MyCmd.ExecuteNonQuery();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nInsertCurrentState" + mySql), 741);
                myresult = -1;
            }

            return (myresult);
        }

        public int UpdateCurrentState()
        {
            int myresult = 1;
            string mySql = "";

            CommandSql MyCmd;

            try
            {
                // With no WHERE clause this sets CurrState on every row. On an empty table it
                // changes nothing and still returns 1.
                mySql = "update [CurrentState] SET [CurrState] = @CurrState";

                MyCmd = new CommandSql(mySql, pvName, cString);
                MyCmd.AddParameter("@CurrState", System.Data.DbType.String, _currstate);
                MyCmd.ExecuteNonQuery();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nUpdateCurrentState" + mySql), 742);
                myresult = -1;
            }

            return (myresult);
        }

        /// <summary>
        /// Static, so it depends only on pvName and cString; returns 1 on success and -1 on a
        /// caught exception.
        /// </summary>
        public static int DeleteCurrentState()
        {
            string mySql;
            CommandSql MyCmd;
            mySql = "delete from [CurrentState]";
            int myresult = 1;

            try
            {
                MyCmd = new CommandSql(mySql, pvName, cString);
                MyCmd.ExecuteNonQuery();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nDeleteCurrentState"), 744);
                myresult = -1;
            }

            return myresult;
        }

        /// <summary>
        /// Returns whatever ExecuteSelect gives. On a caught exception it returns null rather than
        /// an empty table, unlike Cls_Certificate.GetAllCertificate.
        /// </summary>
        public static DataTable SelectAll()
        {
            string mySql;
            CommandSql MyCmd;
            mySql = "select * from [CurrentState]";

            try
            {
                MyCmd = new CommandSql(mySql, pvName, cString);
                return MyCmd.ExecuteSelect();
            }
            catch (System.Exception Err)
            {
                VELMERIXErrori.AddErrore((Err.Message + "\nSelectAll"), 745);
            }

            return null;
        }
    }
}
