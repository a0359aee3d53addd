using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using PelvaVia.Classi.Data;
using System.Net.Mail;
using System.Net.Mime;
using Rebex.Mail;
using Rebex.Net;

namespace PelvaVia.Classi.Oggetti
{
    public class Cls_MyeMail
    {
		#region Costanti
		/// <summary>
		/// Chiave di conversione data di inserimento
		/// </summary>
		private const int constInsDate = 0;
		/// <summary>
		/// Chiave di conversione data di scadenza
		/// </summary>
		private const int constExpDate = 3;
		/// <summary>
		/// Giorni di durata in caso di versione nuova
		/// </summary>
		public const int NEWEMAILDAYS = 30;

		/// <summary>
		/// Stored in the BackupData column; UpdateMyeMailData writes it, while InsertMyeMail always
		/// writes true whatever this field holds.
		/// </summary>
		private bool _backupdata;

		public bool backupdata
		{
			get { return _backupdata; }
			set { _backupdata = value; }
		}

		/// <summary>
		/// Kept only in memory: no query here reads or writes it. SelectMyeMail and every
		/// constructor set it to true, and within this class only CreateNewEmail can leave it
		/// false, when the checksum test fails.
		/// </summary>
		private bool _active;

		public bool active
		{
			get { return _active; }
			set { _active=value; }
		}


		#endregion
		/// <summary>
		/// Key of the row in MyEmail. getEmail sets it to -1 before querying, and InsertMyeMail
		/// replaces it with a new value from Funzioni.Contatore.
		/// </summary>
		private int _myEmail_id;
		public int myEmail_id 
		{
			get {return _myEmail_id;}
			set {_myEmail_id = value;}
		}
		/// <summary>
		/// Also feeds the key in ConvertToString, so its value at the moment a date is set changes
		/// which key is chosen; InsertMyeMail also writes it into the Username column.
		/// </summary>
		private string _recipient;
		public string recipient
		{
			get { return _recipient;}
			set {_recipient = value;}
		}

		private string _contracttype;
		public string contracttype
		{
			get { return _contracttype; }
			set { _contracttype = value; }
		}

		/// <summary>
		/// Holds the encoded form from ConvertToString (a two-digit key plus the encrypted date).
		/// This is what the database stores and what GeneraCRC sums; the property converts it on
		/// each get and set.
		/// </summary>
		private string _insertdate;
		/// <summary>
		/// Data di inserimento
		/// </summary>
		public double insertdate
		{
			// Each read decrypts the stored string, which holds only the day, so a date set at
			// 14:30 comes back as midnight of that day.
			get { return ConvertToDate(this._insertdate); }
			set { this._insertdate = ConvertToString(value, constInsDate); }
		}
		/// <summary>
		/// Left null by the parameterless constructor, so reading expiredate before assigning it
		/// fails inside ConvertToDate.
		/// </summary>
		private string _expiredate;
		/// <summary>
		/// Data di scadenza
		/// </summary>
		public double expiredate
		{
			get { return ConvertToDate(this._expiredate); }
			set { this._expiredate = ConvertToString(value, constExpDate); }
		}

		private string _pop3server;

		public string pop3server
		{
			get { return _pop3server; }
			set { _pop3server = value; }
		}

		private bool _useSSL;

		public bool useSSL
		{
			get { return _useSSL; }
			set { _useSSL = value; }
		}

		private string _username;

		public string username
		{
			get { return _username; }
			set { _username = value; }
		}

		/// <summary>
		/// POP3 port. Only UpdateMyeMailData writes it, since InsertMyeMail stores 110 regardless
		/// of this field.
		/// </summary>
		private int _port;

		public int port
		{
			get { return _port; }
			set { _port = value; }
		}

		/// <summary>
		/// Read from the Registered column by SelectMyeMail, but neither the insert nor the two
		/// general updates write it; UpdateMyeMailRegister is the only writer here.
		/// SelectToRegister and CountRegister look for rows where it is 0.
		/// </summary>
		private bool _registered;

		public bool registered
		{
			get { return _registered; }
			set { _registered = value; }
		}

		private string _smtpserver;

		public string smtpserver
		{
			get { return _smtpserver; }
			set { _smtpserver = value; }
		}

		private int _smtpport;

		public int smtpport
		{
			get { return _smtpport; }
			set { _smtpport = value; }
		}

		private bool _smtpssl;

		public bool smtpssl
		{
			get { return _smtpssl; }
			set { _smtpssl = value; }
		}

		private string _smtpusername;

		public string smtpusername
		{
			get { return _smtpusername; }
			set { _smtpusername = value; }
		}

		private string _smtppassword;

		public string smtppassword
		{
			get { return _smtppassword; }
			set { _smtppassword = value; }
		}

		/// <summary>
		/// Free text; the constructors default it to "unsecure" and the authentication to "auto",
		/// and no code here checks either value.
		/// </summary>
		private string _smtpsecurity;
		public string smtpsecurity
		{
			get { return _smtpsecurity; }
			set { _smtpsecurity = value; }
		}
        private string _smtpauthentication;
        public string smtpauthentication
        {
            get { return _smtpauthentication; }
            set { _smtpauthentication = value; }
        }

		/// <summary>
		/// Converte la data da double in stringa
		/// </summary>
		/// <param name="d">Data da convertire</param>
		/// <returns>stringa convertita</returns>
		private string ConvertToString(double d, int sumKey)
		{
			// Builds the stored form of a date: a two-digit key followed by the day, without time,
			// encrypted with that key.
			DateTime dt = new DateTime();
			dt = DateTime.FromOADate(d);
            string retStr;
            // The key comes from a character sum over the date with hours and minutes plus the
            // recipient, so the same day can get different keys; the time and recipient only pick
            // the key and are not stored.
            int k = sumKey + Convert.ToInt32(Funzioni.SommaParticolareAscii(dt.ToString("dd/MM/yyyy HH.mm") + this._recipient));
            // Zero is replaced by 1, so the prefix written is never "00".
            if (k == 0)
			{
				k = 1;
			}
			// A negative sum is made positive before the length test, e.g. -57 becomes 57.
			if (k<0)
			{
				k = k*-1;
			}
			// A one-digit key is padded, so 7 gives "07". From 10 up only the first two digits are
			// kept, so 1237 gives "12" and 100 gives "10".
			if (k < 10)
			{
				retStr = "0" + k.ToString();
			}
			else
			{
				retStr = k.ToString().Substring(0,2);
			}
			// The key is parsed back from the padded prefix, so "07" yields 7. In the format, "/"
			// stands for the current culture's date separator, which matches the ParseExact in
			// ConvertToDate only while the culture is the same.
			retStr += Funzioni.Crypt( dt.ToString("dd/MM/yyyy"), Convert.ToInt32 (retStr) );
			return retStr;
		}

		/// <summary>
		/// Converte una data da stringa in double
		/// </summary>
		/// <param name="idate">Data da convertire</param>
		/// <returns>Data convertita</returns>
		public static double ConvertToDate(string idate)
		{
			DateTime myDate;
			// The first two characters are the key ConvertToString wrote, so decoding needs no
			// recipient or time. A null or shorter string, or a non-numeric prefix, throws here.
			// The result is midnight of the decoded day as an OLE Automation date.
			int k = Convert.ToInt32(idate.Substring(0,2));
			
			// Read back in the form ConvertToString writes: day first, whatever the culture's order.
			myDate = DateTime.ParseExact( Funzioni.deCrypta(idate.Substring(2), k), "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture );
			return myDate.ToOADate();
		}
		
		public Cls_MyeMail()
		{
			// _recipient is still null here, so the key uses only the current time. The expiry
			// date, username and port keep their defaults until they are assigned.
			this._insertdate = ConvertToString(DateTime.Now.ToOADate(), constInsDate);

			this._active = true;

			this._pop3server = "";

			this._useSSL = false;

			this._registered = false;

			this._smtpauthentication = "auto";

			this._smtppassword = "";

			this._smtpport = 25;

            this._smtpsecurity = "unsecure";

			this._smtpserver = "";

			this._smtpssl = false;

			this._smtpusername = "";
		}

		/// <summary>
		/// Generatore oggetto con versione senza sicurezza 
		/// </summary>
		public Cls_MyeMail(int id, string rcpt, string ctype, double idate, double edate)
		{
			this._myEmail_id = id;
			this._recipient = rcpt;
			this._contracttype = ctype;
			// The recipient is assigned just above, so it enters the key of both dates.
			this._insertdate = ConvertToString(idate, constInsDate);
			this._expiredate = ConvertToString(edate, constExpDate);
			
			// This overload and the next set BackupData to true; only the last overload takes it
			// as an argument.
			this._backupdata = true;

			this._pop3server = "";

			this._useSSL = false;


			this._smtpauthentication = "auto";

			this._smtppassword = "";

			this._smtpport = 25;

			this._smtpsecurity = "unsecure";

			this._smtpserver = "";

			this._smtpssl = false;

			this._smtpusername = "";

			this._active = true;
		}
		/// <summary>
		/// Generatore oggetto con versione senza sicurezza ma con connessione POP3 server
		/// </summary>
		public Cls_MyeMail(int id, string rcpt, string ctype, double idate, double edate, string p3serv, bool ssl, string usname)
		{
			this._myEmail_id = id;
			this._recipient = rcpt;
			this._contracttype = ctype;
			this._insertdate = ConvertToString(idate, constInsDate);
			this._expiredate = ConvertToString(edate, constExpDate);

			this._backupdata = true;

			this._pop3server = p3serv;

			this._useSSL = ssl;

			// No port is taken here, so it stays 0 until SelectMyeMail or the caller sets it.
			this._username = usname;


			this._smtpauthentication = "auto";

			this._smtppassword = "";

			this._smtpport = 25;

			this._smtpsecurity = "unsecure";

			this._smtpserver = "";

			this._smtpssl = false;

			this._smtpusername = "";


			this._active = true;

		}
		/// <summary>
		/// Geneneratore oggetto con versione con sicurezza e connessione POP3 server
		/// </summary>
		public Cls_MyeMail(int id, string rcpt, string ctype, double idate, double edate, string p3serv, bool ssl, string usname, bool bkpdata)
		{
			this._myEmail_id = id;
			this._recipient = rcpt;
			this._contracttype = ctype;
			this._insertdate = ConvertToString(idate, constInsDate);
			this._expiredate = ConvertToString(edate, constExpDate);

			this._backupdata = bkpdata;

			this._pop3server = p3serv;

			this._useSSL = ssl;

			this._username = usname;


			this._smtpauthentication = "auto";

			this._smtppassword = "";

			this._smtpport = 25;

			this._smtpsecurity = "unsecure";

			this._smtpserver = "";

			this._smtpssl = false;

			this._smtpusername = "";


			this._active = true;
		
		}
		/// <summary>
		/// Seleziona da oggetto Data Row
		/// </summary>
		public int SelectMyeMail(DataRow dtRow)
		{
			// Every column named here must be in the row, and the (int) and (bool) casts throw if
			// a column holds DBNull.
			this._myEmail_id = (int)dtRow["MyEmail_ID"];
			this._recipient = dtRow["Recipient"].ToString();
			this._contracttype = dtRow["ContractType"].ToString();
			// The dates are copied in their encoded form without passing through ConvertToString,
			// so the row keeps its stored keys and its GeneraCRC result.
			this._insertdate = dtRow["InsertDate"].ToString();
			this._expiredate = dtRow["ExpireDate"].ToString();
			this._backupdata = (bool) dtRow["BackupData"];
			this._useSSL = (bool) dtRow["UseSSL"];
			this._pop3server = dtRow["Pop3Server"].ToString();
			this._username = dtRow["Username"].ToString();
			this._port = (int) dtRow["Port"];
			this._registered = (bool) dtRow["Registered"];
			this._smtpauthentication = dtRow["SMTPAuthentication"].ToString();
			this._smtppassword = dtRow["SMTPPassword"].ToString();
			this._smtpport = (int) dtRow["SMTPPort"];
			this._smtpsecurity = dtRow["SMTPSecurity"].ToString();
			this._smtpserver = dtRow["SMTPServer"].ToString();
			this._smtpssl = (bool) dtRow["SMTPSSL"];
			this._smtpusername = dtRow["SMTPUsername"].ToString();

			// active is not a column, so loading a row resets it to true.
			this._active = true;
			return this._myEmail_id;
		}
		/// <summary>
		/// Seleziona l'oggetto su base di un id
		/// </summary>
		/// <param name="id">Identificativo dell'oggetto</param>
		/// <returns>ritorna l'id dell'oggetto o -1 se questo non è trovato</returns>
		public int SelectMyeMail(int id)
		{
			int retVal = id;
			// getEmail fills this object and returns false when no row matches or the query fails;
			// either way the caller gets -1 instead of the id.
			if (!this.getEmail(id))
			{
				retVal = -1;

			}
			return retVal;
		}

		/// <summary>
		/// Modifica dell'oggetto
		/// </summary>
		public int UpdateMyeMail()
		{
			// Writes the recipient, contract, encoded dates and SMTP settings of the row with this
			// id. Returns the rows changed (0 if the id is absent), or -1 after logging code 81.
			// POP3 settings, BackupData and Registered are left as they are.
			string sql;

			VELMERIXDb myDb = new VELMERIXDb();
			int i = -1;
			try 
			{
				//Query sql
				sql = @"update MyEmail set [Recipient] = @Recipient, [ContractType] = @ContractType, [InsertDate] = @InsertDate, [ExpireDate] = @ExpireDate, [SMTPAuthentication] = @SMTPAuthentication, [SMTPPassword] = @SMTPPassword, [SMTPPort] = @SMTPPort, [SMTPSecurity] = @SMTPSecurity, [SMTPServer] = @SMTPServer, [SMTPSSL] = @SMTPSSL, [SMTPUsername] = @SMTPUsername where [MyEmail_ID] = @MyEmail_ID";
				//Apertura connessione
				myDb.connessione.Open();

				// OLE DB binds parameters by position, not by name, so the Add calls must follow
				// the order of the placeholders in the statement.
				OleDbCommand myComm = new OleDbCommand(sql, myDb.connessione);
				myComm.Parameters.Add(new OleDbParameter("@Recipient", this._recipient));
				myComm.Parameters.Add(new OleDbParameter("@ContractType",this._contracttype));
				myComm.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
				myComm.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));

				myComm.Parameters.Add(new OleDbParameter("@SMTPAuthentication", this.smtpauthentication ));
				myComm.Parameters.Add(new OleDbParameter("@SMTPPassword", this.smtppassword));
				myComm.Parameters.Add(new OleDbParameter("@SMTPPort", this.smtpport));
				myComm.Parameters.Add(new OleDbParameter("@SMTPSecurity", this.smtpsecurity));
				myComm.Parameters.Add(new OleDbParameter("@SMTPServer", this.smtpserver));
				myComm.Parameters.Add(new OleDbParameter("@SMTPSSL", this.smtpssl));
				myComm.Parameters.Add(new OleDbParameter("@SMTPUsername", this.smtpusername));

				myComm.Parameters.Add(new OleDbParameter("@MyEmail_ID", this._myEmail_id));
				i = myComm.ExecuteNonQuery();
				myComm.Parameters.Clear();
				myComm.Dispose();
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 81);
				i = -1;
			}
			finally
			{
				// Closed in finally, so the connection is released after both success and a logged
				// error.
				myDb.connessione.Close();
				myDb.Dispose();
			}
			return i;
		}
		/// <summary>
		/// Modifica dell'oggetto
		/// </summary>
		public int UpdateMyeMailData()
		{
			// Writes the POP3 settings, BackupData and the SMTP settings, but not the recipient,
			// contract or dates; error code 84 is shared with UpdateMyeMailRegister.
			string sql;
			
						
			VELMERIXDb myDb = new VELMERIXDb();
			int i = -1;
			try 
			{
				//Query sql
				sql = "update [MyEmail] set [BackupData] = @BackupData, [Pop3Server] = @Pop3Server, [UseSSL] = @UseSSL, [UserName] = @UserName, [Port] = @Port, [SMTPAuthentication] = @SMTPAuthentication, [SMTPPassword] = @SMTPPassword, [SMTPPort] = @SMTPPort, [SMTPSecurity] = @SMTPSecurity, [SMTPServer] = @SMTPServer, [SMTPSSL] = @SMTPSSL, [SMTPUsername] = @SMTPUsername where [MyEmail_ID] = @MyEmail_ID";
				//Apertura connessione
				myDb.connessione.Open();

				OleDbCommand myComm = new OleDbCommand(sql, myDb.connessione);
				myComm.Parameters.Add(new OleDbParameter("@BackupData", this._backupdata));
				myComm.Parameters.Add(new OleDbParameter("@Pop3Server", this._pop3server));
				myComm.Parameters.Add(new OleDbParameter("@UseSSL", this._useSSL));
				myComm.Parameters.Add(new OleDbParameter("@UserName", this._username));
				myComm.Parameters.Add(new OleDbParameter("@Port", this._port));

				myComm.Parameters.Add(new OleDbParameter("@SMTPAuthentication", this.smtpauthentication));
				myComm.Parameters.Add(new OleDbParameter("@SMTPPassword", this.smtppassword));
				myComm.Parameters.Add(new OleDbParameter("@SMTPPort", this.smtpport));
				myComm.Parameters.Add(new OleDbParameter("@SMTPSecurity", this.smtpsecurity));
				myComm.Parameters.Add(new OleDbParameter("@SMTPServer", this.smtpserver));
				myComm.Parameters.Add(new OleDbParameter("@SMTPSSL", this.smtpssl));
				myComm.Parameters.Add(new OleDbParameter("@SMTPUsername", this.smtpusername));

				myComm.Parameters.Add(new OleDbParameter("@MyEmail_ID", this._myEmail_id));
				i = myComm.ExecuteNonQuery();
				myComm.Parameters.Clear();
				myComm.Dispose();
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 84);
				i = -1;
			}
			finally
			{
				myDb.connessione.Close();
				myDb.Dispose();
			}
			return i;
		}
		/// <summary>
		/// Inserisce l'oggetto 
		/// </summary>
		/// <returns>Righe inserite</returns>
        public int InsertMyeMail()
        {
            string sql;


            VELMERIXDb myDb = new VELMERIXDb();
            int i = -1;
            // A fresh id is drawn from Funzioni.Contatore and stored in this object before the
            // insert runs, so the object keeps it even if the insert fails.
            try
            {
                //Query sql
                this._myEmail_id = Funzioni.Contatore("MyEmail");
                // Pop3Server, UseSSL and Registered are not in the column list, so this statement
                // gives them no value.
                sql = @"insert into MyEmail ([MyEmail_ID], [Recipient], [ContractType], [InsertDate], [ExpireDate], [Username], [Port], [BackupData], [SMTPAuthentication], [SMTPPassword], [SMTPPort], [SMTPSecurity], [SMTPServer], [SMTPSSL], [SMTPUsername]) values (@MyEmail_ID, @Recipient, @ContractType, @InsertDate, @ExpireDate, @Username, @Port, @BackupData, @SMTPAuthentication, @SMTPPassword, @SMTPPort, @SMTPSecurity, @SMTPServer, @SMTPSSL, @SMTPUsername)";
                //Apertura connessione
                myDb.connessione.Open();

                OleDbCommand myComm = new OleDbCommand(sql, myDb.connessione);
                myComm.Parameters.Add(new OleDbParameter("@MyEmail_ID", this._myEmail_id));
                myComm.Parameters.Add(new OleDbParameter("@Recipient", this._recipient));
                myComm.Parameters.Add(new OleDbParameter("@ContractType", this._contracttype));
                myComm.Parameters.Add(new OleDbParameter("@InsertDate", this._insertdate));
                myComm.Parameters.Add(new OleDbParameter("@ExpireDate", this._expiredate));

                // The username is copied from the recipient, and the port and BackupData are fixed
                // at 110 and true, whatever the object's own fields hold.
                myComm.Parameters.Add(new OleDbParameter("@Username", this._recipient));
                myComm.Parameters.Add(new OleDbParameter("@Port", 110));
                myComm.Parameters.Add(new OleDbParameter("@BackupData", true));


                myComm.Parameters.Add(new OleDbParameter("@SMTPAuthentication", this.smtpauthentication));
                myComm.Parameters.Add(new OleDbParameter("@SMTPPassword", this.smtppassword));
                myComm.Parameters.Add(new OleDbParameter("@SMTPPort", this.smtpport));
                myComm.Parameters.Add(new OleDbParameter("@SMTPSecurity", this.smtpsecurity));
                myComm.Parameters.Add(new OleDbParameter("@SMTPServer", this.smtpserver));
                myComm.Parameters.Add(new OleDbParameter("@SMTPSSL", this.smtpssl));
                myComm.Parameters.Add(new OleDbParameter("@SMTPUsername", this.smtpusername));

                i = myComm.ExecuteNonQuery();
                myComm.Parameters.Clear();
                myComm.Dispose();
            }
            catch (Exception e)
            {
                VELMERIXErrori.AddErrore((e.Message + "\nInsertMyEmail"), 82);
                i = -1;
            }
            finally
            {
                myDb.connessione.Close();
                myDb.Dispose();
            }
            return i;
        }
		/// <summary>
		/// Esclusione dell'oggetto
		/// </summary>
		/// <returns>Righe escluse</returns>
		public int DeleteMyeMail()
		{
			// Deletes by the current id through ExecuteSql and returns the rows removed, or -1
			// after logging code 83.
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			sql = "delete from MyEmail where MyEmail_ID = " + this._myEmail_id.ToString();
			int i = -1;
			try 
			{
				i = myDb.ExecuteSql(sql);
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 83);
				i = -1;
			}
			myDb.Dispose();
			return i;
		}

		#region funzioni varie
		/// <summary>
		/// Genera CRC programma
		/// </summary>
		/// <returns>CRC</returns>
		public string GeneraCRC()
		{
			// Joins recipient, id, encoded insertion date, encoded expiry date and contract type
			// with underscores, and returns their character sum as a decimal string. Because it
			// sums the encoded dates, setting the same day again through a setter can pick another
			// key and change the result.
			StringBuilder rcStrBuild = new StringBuilder();

			rcStrBuild.Append(this._recipient);
			rcStrBuild.Append("_");
			rcStrBuild.Append(this._myEmail_id);
			rcStrBuild.Append("_");
			rcStrBuild.Append(this._insertdate);
			rcStrBuild.Append("_");
			rcStrBuild.Append(this._expiredate);
			rcStrBuild.Append("_");
			rcStrBuild.Append(this._contracttype);

			string retString = Funzioni.SommaParticolareAscii( rcStrBuild.ToString() ).ToString();
			return retString;
		}

		public bool getEmail(int id)
		{
			// Sets the id to -1 before the query, so a miss leaves -1, and the other fields keep
			// their old values. Only the first matching row is loaded through SelectMyeMail.
			// Returns true only when a row was found; errors are logged as code 80.
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			DataSet dtSet = new DataSet();
			this.myEmail_id = -1;
            sql = @"select * from MyEmail where MyEmail_ID = " + id.ToString();
			bool blRet = false;
			try 
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					this.SelectMyeMail(dtSet.Tables[0].Rows[0]);
					blRet = true;
				}
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 80);
				blRet = false;
			}
			dtSet.Dispose();
			myDb.Dispose();
			return blRet;
		}

        public bool getEmail(string email)
        {
            // Same as the int overload, but matches on recipient through a parameter. A null
            // address is sent as an empty string, and if several rows share the address only the
            // first is loaded.
            string sql;
            VELMERIXDb myDb = new VELMERIXDb();
            DataSet dtSet = new DataSet();
            this.myEmail_id = -1;
            sql = @"select * from MyEmail where recipient = @Recipient";
            bool blRet = false;
            try
            {
                OleDbCommand myComm = new OleDbCommand(sql, myDb.connessione);
                myComm.Parameters.Add(new OleDbParameter("@Recipient", (object)email ?? ""));
                OleDbDataAdapter myAdapter = new OleDbDataAdapter(myComm);
                // Fill opens and closes the connection itself, so this overload needs no Open
                // call.
                myAdapter.Fill(dtSet);
                myAdapter.Dispose();
                myComm.Dispose();
                if (dtSet.Tables[0].Rows.Count > 0)
                {
                    this.SelectMyeMail(dtSet.Tables[0].Rows[0]);
                    blRet = true;
                }
            }
            catch (Exception e)
            {
                VELMERIXErrori.AddErrore(e.Message, 80);
                blRet = false;
            }
            dtSet.Dispose();
            myDb.Dispose();
            return blRet;
        }
		/// <summary>
		/// CRCControl
		/// </summary>
		public static string CRCControl()
		{
			// Concatenates GeneraCRC of every row into one string. An empty table gives "", which
			// CreateNewEmail treats as a pass. On an error, the part built so far is returned
			// after logging code 109.
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			DataSet dtSet;
			StringBuilder strB = new StringBuilder();
			// The fixed order matters: the same rows in another order give a different string.
			sql = "SELECT * FROM MyEmail ORDER BY MyEmail_ID";
			dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					Cls_MyeMail me;
					foreach (DataRow dRow in dtSet.Tables[0].Rows)
					{
						me = new Cls_MyeMail();
						me.SelectMyeMail(dRow);
						strB.Append(me.GeneraCRC());
					}
				}
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 109, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
			}
			return strB.ToString();
		}
		/// <summary>
		/// Restituisce tutta la tabella con date convertite
		/// </summary>
		public static DataTable GetTable()
		{
			// Returns all rows sorted by recipient with the dates decoded into text;
			// GetTableNormal returns them still encoded.
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			DataSet dtSet;
			DataTable retTable = new DataTable();
			StringBuilder strB = new StringBuilder();
			sql = "SELECT * FROM MyEmail ORDER BY recipient";
			dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					foreach (DataRow dRow in dtSet.Tables[0].Rows)
					{
						// Each encoded date becomes that day's DateTime text at 00:00:00 in the
						// current culture's format. A row with an empty or malformed date stops
						// the loop and jumps to the catch.
						dRow["InsertDate"] = DateTime.FromOADate( Cls_MyeMail.ConvertToDate(dRow["InsertDate"].ToString()) ).Date.ToString();
						dRow["ExpireDate"] = DateTime.FromOADate( Cls_MyeMail.ConvertToDate(dRow["ExpireDate"].ToString()) ).Date.ToString();
					}
				}
				retTable = dtSet.Tables[0];
				// These defaults apply to rows added later to the returned table: port 110 and no
				// SSL.
				retTable.Columns["Port"].DefaultValue = 110;
				retTable.Columns["UseSSL"].DefaultValue = false;
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 110, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
				myDb.Dispose();
			}
			// Marks the decoded dates as unchanged, so they do not show up as pending edits in the
			// returned table.
			retTable.AcceptChanges();
			return retTable;
		}

        /// <summary>
        /// Restituisce tutta la tabella senza conversione delle date
        /// </summary>
        public static DataTable GetTableNormal()
        {
            // When MyEmail is empty or the query fails, a new DataTable with no columns is
            // returned instead of the empty result, so the schema is present only when there are
            // rows.
            string sql;
            VELMERIXDb myDb = new VELMERIXDb();
            DataSet dtSet;
            DataTable retTable = new DataTable();
            StringBuilder strB = new StringBuilder();
            sql = "SELECT * FROM MyEmail ORDER BY recipient";
            dtSet = new DataSet("result");
            try
            {
                dtSet = myDb.GetDataSet(sql);
                if (dtSet.Tables[0].Rows.Count > 0)
                {
                   retTable = dtSet.Tables[0];
                }
            }
            catch (Exception e)
            {
                VELMERIXErrori.AddErrore(e.Message, 110, e.GetType().ToString());
            }
            finally
            {
                dtSet.Dispose();
                myDb.Dispose();
            }
            return retTable;
        }

		/// <summary>
		/// Restituisce proprietà di abilitazione pop3 se c'è un account senza pop3
		/// </summary>
		public static bool CheckPop3()
		{
			// True when at least one row has no POP3 server (empty or null); TOP 1 1 only tests
			// whether such a row exists. Errors are logged and give false.
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			sql = "SELECT TOP 1 1 FROM MyEmail WHERE (Pop3Server = '') or (Pop3Server is null)";
			DataSet dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					return true;	
				}
				return false;
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 110, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
				myDb.Dispose();
			}
			return false;
		}
		/// <summary>
		/// Restituisce la tabella da registrare
		/// </summary>
		public static DataTable SelectToRegister()
		{
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			// Rows not yet registered. Returns null both when there are none and on an error,
			// never an empty table.
			sql = "SELECT * FROM MyEmail WHERE [Registered] = 0";
			DataSet dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					return dtSet.Tables[0];	
				}
				return null;
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 11099, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
				myDb.Dispose();
			}
			return null;
		}
		/// <summary>
		/// Restituisce la tabella da recuperare su pop3
		/// </summary>
		public static DataTable SelectToPop3()
		{
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			// Same pattern as SelectToRegister, for rows with an empty or null POP3 server.
			sql = "SELECT * FROM MyEmail WHERE ([Pop3Server] = '') or ([Pop3Server] is null)";
			DataSet dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					return dtSet.Tables[0];	
				}
				return null;
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 11099, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
				myDb.Dispose();
			}
			return null;
		}
		/// <summary>
		/// Conteggio altre email da registrare
		/// </summary>
		public static int CountRegister()
		{
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			// COUNT(*) without GROUP BY yields one row, and its value is cast straight to int. 0
			// also comes back after a logged error.
			sql = "SELECT COUNT(*) FROM MyEmail WHERE [Registered] = 0";
			DataSet dtSet = new DataSet("result");
			try
			{
				dtSet = myDb.GetDataSet(sql);
				if (dtSet.Tables[0].Rows.Count > 0)
				{
					return (int)dtSet.Tables[0].Rows[0][0];	
				}
				return 0;
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 110, e.GetType().ToString() );
			}
			finally
			{
				dtSet.Dispose();
				myDb.Dispose();
			}
			return 0;
		}
		/// <summary>
		/// Crea una nuova email con contratto trial
		/// </summary>
		public static Cls_MyeMail CreateNewEmail(string recipt)
		{
			Cls_MyeMail myMail = new Cls_MyeMail();
			bool active;
			// The checksum is taken over the existing rows before the new one is inserted. The
			// address starts active only when it equals Funzioni.CheckMails() or the table is
			// empty.
			string crc = CRCControl();
			if( crc == Funzioni.CheckMails() || crc == "")
			{
				active = true;
			}
			else
			{
				active = false;
			}
			myMail.active = active;
			// The recipient is set before the two dates so the setters mix it into their keys.
			myMail.recipient = recipt;
			myMail.contracttype = "TRIAL";
			myMail.backupdata = true;
			// Expiry is now plus NEWEMAILDAYS (30 days). Both dates are stored without time of
			// day.
			myMail.expiredate = DateTime.Now.AddDays(Cls_MyeMail.NEWEMAILDAYS).ToOADate();
			myMail.insertdate = System.DateTime.Now.ToOADate();
			// The row is inserted whether or not the check passed, and active itself is not saved;
			// the insert's return value is not checked.
			myMail.InsertMyeMail();
			if (active)
			{
				// SalvaMails runs only after a passing check.
				Funzioni.SalvaMails();
			}
			return myMail;
		}
		/// <summary>
		/// Modifica la variabile di registrazione
		/// </summary>
		public int UpdateMyeMailRegister( bool reg)
		{
			string sql;
			VELMERIXDb myDb = new VELMERIXDb();
			// Sets only the Registered flag for this id. i starts at 0, unlike the other updates,
			// and becomes the number of rows changed, or -1 after logging code 84.
			int i = 0;
			try 
			{
				//Query sql
				sql = @"update [MyEmail] set [Registered] = @Registered where [MyEmail_ID] = @MyEmail_ID";
				//Apertura connessione
				myDb.connessione.Open();
				OleDbCommand myComm = new OleDbCommand(sql, myDb.connessione);
				myComm.Parameters.Add(new OleDbParameter("@Registered", reg));
				myComm.Parameters.Add(new OleDbParameter("@MyEmail_ID", this.myEmail_id));
				i = myComm.ExecuteNonQuery();
				myComm.Parameters.Clear();
				myComm.Dispose();
			}
			catch (Exception e)
			{
				VELMERIXErrori.AddErrore(e.Message, 84);
				i = -1;
			}
			finally 
			{
				myDb.connessione.Close();
				myDb.Dispose();
			}
			return i;
		}

		#endregion
	}
}
