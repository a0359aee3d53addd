/*
 * Loads, saves, counts and deletes rows of the Users table over ODBC, holding one user's data in
 * public fields that the methods fill or read. GetUser by name and password fills the fields and
 * the list of recipient accounts. GetUser by id fills the fields and the stored password but no
 * accounts. Insert and Update write the fields back, and Delete removes the row by user_id. Insert
 * reloads the object afterwards to pick up the new id. Each method makes its own MSCODBC
 * connection, and errors in the query steps are caught and logged to VELMERIXErrori.
 */
using System;
using System.Data.Odbc;
using System.Collections.Generic;
using PelvaVia.Classi;
using PelvaVia.Classi.Data;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace FENLEVEL.Classi
{
    public class Cls_User
    {
        /// <summary>
        /// -1 means no user is loaded; the constructor sets it, and each GetUser resets it before
        /// reading a match.
        /// </summary>
        public int user_id;
        public string usname;
        /// <summary>
        /// Recipients this user may use: the user's own rows from Users_Account, or for an
        /// ADMINISTRATOR every row of Accounts.
        /// </summary>
        public List<String> accounts;
        /// <summary>
        /// Compared verbatim with "ADMINISTRATOR" when accounts are loaded; any other text gets
        /// only the user's own accounts.
        /// </summary>
        public string level;
        public string myaccount;
        /// <summary>
        /// The password as the table keeps it: its hash (Hash), never the text typed.
        /// </summary>
        public String password;


        public Cls_User()
        {
            user_id = -1;
            level = "USER";
            accounts = new List<String>();
        }

        /// <summary>
        /// One-way hash of a typed password, the form Password is stored and compared in: PBKDF2,
        /// salted with the user name as the login matches it (whatever its case).
        /// </summary>
        public static string Hash(String usname, String pwd)
        {
            // Hashing a null user name throws here, since ToLowerInvariant is called on it.
            byte[] salt = Encoding.UTF8.GetBytes("FENLEVEL " + usname.ToLowerInvariant());
            // PBKDF2 with SHA-256 and 10000 iterations gives 32 bytes, which Base64 turns into a
            // 44-character string.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(pwd, salt, 10000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        /// <summary>
        /// Looks up the user whose Username and Password both equal the arguments. pwd is compared
        /// as given, so it must already be in stored form. It also fills the accounts list.
        /// </summary>
        internal void GetUser(String usname, String pwd)
        {
            MSCODBC connDb = new MSCODBC();
            // The left join gives one row per linked recipient, so the user's columns repeat on
            // every row.
            String sql = "SELECT DISTINCT us1.*, us2.recipient ";
            sql += "FROM Users us1 LEFT JOIN Users_Account us2 ON  us1.User_ID = us2.User_ID ";
            // ODBC parameters are positional, so the two Add calls below must stay in this order:
            // username first, then password.
            sql += "WHERE us1.Username = ? and us1.Password = ?";

            try 
            {
                DataTable dt;
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                OdbcParameter ParUsername = cmd.CreateParameter();
                ParUsername.DbType = DbType.String;
                ParUsername.Value = usname;
                ParUsername.ParameterName = "username";
                cmd.Parameters.Add(ParUsername);

                OdbcParameter ParPassword = cmd.CreateParameter();
                ParPassword.DbType = DbType.String;
                ParPassword.Value = pwd;
                ParPassword.ParameterName = "password";
                cmd.Parameters.Add(ParPassword);

                dt = connDb.GetDataTable(cmd);
                // Reset only after the query returns; if the query throws, user_id keeps its
                // earlier value.
                user_id = -1;

                if (dt.Rows.Count > 0)
                {
                    // Reading the first row is enough, because every joined row carries the same
                    // user columns.
                    user_id = Int32.Parse(dt.Rows[0]["User_ID"].ToString());
                    level = dt.Rows[0]["UserLevel"].ToString();
                    this.usname = dt.Rows[0]["Username"].ToString();
                    this.myaccount = dt.Rows[0]["MyEmail"].ToString();

                    // For an administrator, dt is replaced by every recipient in Accounts, so the
                    // loop below lists all accounts rather than the user's own.
                    if (dt.Rows[0]["UserLevel"].ToString() == "ADMINISTRATOR")
                    {
                        sql = "SELECT us2.recipient ";
                        sql += "FROM Accounts us2";
                        cmd = new OdbcCommand(sql, connDb.connessione);
                        dt = connDb.GetDataTable(cmd);
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        // A user with no account has one row, its recipient null from the left join.
                        if (row["Recipient"] != DBNull.Value) accounts.Add(row["Recipient"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 21001);
            }
        }

        /// <summary>
        /// Reloads the fields, including the stored password, from the row with this id. Accounts
        /// are not touched, and user_id stays -1 if no row matches.
        /// </summary>
        internal void GetUser(int id)
        {
            MSCODBC connDb = new MSCODBC();
            String sql = "SELECT us1.*";
            sql += "FROM Users us1 ";
            sql += "WHERE us1.User_ID = ?";

            try
            {
                DataTable dt;
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                OdbcParameter par = cmd.CreateParameter();
                par.DbType = DbType.Int32;
                par.Value = id;
                par.ParameterName = "User_ID";
                cmd.Parameters.Add(par);

                dt = connDb.GetDataTable(cmd);
                user_id = -1;

                if (dt.Rows.Count > 0)
                {
                    user_id = Int32.Parse(dt.Rows[0]["User_ID"].ToString());
                    level = dt.Rows[0]["UserLevel"].ToString();
                    usname = dt.Rows[0]["Username"].ToString();
                    myaccount = dt.Rows[0]["MyEmail"].ToString();
                    password = dt.Rows[0]["Password"].ToString();
                }
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message, 21001);
            }
        }

        /// <summary>
        /// Adds a row from the current fields, storing password exactly as held, so it must already
        /// be a Hash result. Returns the rows affected, or -1 on error.
        /// </summary>
        internal int Insert()
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sql = "";

            try
            {
                sql = "insert into Users (Username, Password, UserLevel, MyEmail) values (?, ?, ?, ?)";

                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("Username", usname));
                // The parameters are positional and must match the order of the columns in the
                // insert statement.
                cmd.Parameters.Add(new OdbcParameter("Password", password));
                cmd.Parameters.Add(new OdbcParameter("UserLevel", level));
                cmd.Parameters.Add(new OdbcParameter("MyEmail", myaccount));
                ret = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nInsert" + sql, 699);
                ret = -1;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }

            // Runs whether or not the insert succeeded. It finds the new row by name and stored
            // password to set user_id, and leaves -1 if nothing matches.
            GetUser(usname, password);
            return ret;
        }

        /// <summary>
        /// Rewrites all four columns of the row whose id is user_id. Returns the rows changed, so 0
        /// means no such id and -1 means an error.
        /// </summary>
        internal int Update()
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sql = "";

            try
            {
                sql = "UPDATE Users SET Username = ?, Password = ?, UserLevel = ?, MyEmail = ? WHERE User_ID = ?";
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);

                cmd.Parameters.Add(new OdbcParameter("Username", usname));
                cmd.Parameters.Add(new OdbcParameter("Password", password));
                cmd.Parameters.Add(new OdbcParameter("UserLevel", level));
                cmd.Parameters.Add(new OdbcParameter("MyEmail", myaccount));
                // The id is added last because it fills the WHERE placeholder, which comes after
                // the four SET placeholders.
                cmd.Parameters.Add(new OdbcParameter("User_ID", user_id));
                ret = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();

            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nUpdate" + sql, 699);
                ret = -1;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Returns the number of rows in Users. On failure it shows the message, logs it and
        /// returns 0.
        /// </summary>
        public static int Count()
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sql = "";

            try
            {
                sql = "SELECT COUNT(*) FROM Users";

                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sql, connDb.connessione);
                ret = Convert.ToInt32(cmd.ExecuteScalar().ToString());
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                VELMERIXErrori.AddErrore(ex.Message + "\nCount: " + sql, 698);
                ret = 0;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Removes only the Users row for user_id, leaving Users_Account alone. Returns the rows
        /// deleted, 0 if there is no such id, or -1 on error.
        /// </summary>
        internal int Delete()
        {
            MSCODBC connDb = new MSCODBC();
            int ret = 1;
            String sqlDel = "";

            try
            {
                sqlDel = "DELETE FROM Users WHERE User_ID = ?";
                connDb.connessione.Open();
                OdbcCommand cmd = new OdbcCommand(sqlDel, connDb.connessione);
                cmd.Parameters.Add(new OdbcParameter("User_ID", user_id));
                ret = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                VELMERIXErrori.AddErrore(ex.Message + "\nDelete" + sqlDel, 699);
                ret = -1;
            }
            finally
            {
                connDb.connessione.Close();
                connDb.Dispose();
            }
            return ret;
        }
    }
}
