/*
 * Maps rows of the OutgoingEmail table to an object and back. Instance methods load one row by id
 * or from a DataRow, write the current fields with a parameterized update or insert, or delete by
 * id. Static methods find an id by filename or Mail_ID, count rows, and return tables of rows past
 * a given id or with a non-empty LastError. Every lookup goes through SelectMailUscita(DataRow),
 * which fills the fields from the row's columns. Failures are caught, most of them logged through
 * VELMERIXErrori with a numeric code, and callers get -1, 0 or an empty DataTable instead of an
 * exception.
 */
using System;
using System.Data;
using System.Data.OleDb;

using PelvaVia.Classi.Data;

namespace PelvaVia.Classi.Oggetti
{
	/// <summary>
	/// One row of the OutgoingEmail table; each database call opens and disposes its own VELMERIXDb.
	/// </summary>
	public class Cls_OutgoingMail
	{
		/// <summary>
		/// -1 marks an object not yet loaded from a row, and the lookups below return -1 when they
		/// find nothing.
		/// </summary>
		private int _outgoingmail_id;
		private string _mail_id;
		private string _filename;
		private string _from;
		private string _to;
		/// <summary>
		/// Holds an OLE Automation date: a double counting days, with the time of day as the
		/// fraction. The Date column is cast straight to double when read, so it must come back
		/// from the database as a double.
		/// </summary>
		private double _dttime;
		private string _lasterror;
		public Funzioni.TypeEmail _emailtype;


		/// <summary>
		/// Each read runs a Count(*) query on a new connection, so reading it twice queries twice.
		/// It yields 0 if the query fails.
		/// </summary>
		public static int nOutgoingMail
		{
			get { return nOutgoingMailSql(); }
		}

		public int outgoingmail_id 	
		{ 
			get {return this._outgoingmail_id;}
			set {this._outgoingmail_id = value;} 
		}

		public string mail_id  
		{ 
			get {return this._mail_id;}
			set {this._mail_id = value;} 
		}

		public string filename  
		{ 
			get {return this._filename;}
			set {this._filename = value;} 
		}

		public string from 	
		{ 
			get {return this._from;}
			set {this._from = value;} 
		}

		public string to 	
		{ 
			get {return this._to;}
			set {this._to = value;} 
		}

		public double dttime 	
		{ 
			get {return this._dttime;}
			set {this._dttime = value;} 
		}

		public string lasterror 	
		{ 
			get {return this._lasterror;}
			set {this._lasterror = value;} 
		}

		public Funzioni.TypeEmail emailtype	
		{ 
			get {return this._emailtype;}
			set {this._emailtype = value;} 
		}

		/// <summary>
		/// The id stays -1 until a row is loaded, and the timestamp is the moment of construction.
		/// </summary>
		public Cls_OutgoingMail()
		{

			this._outgoingmail_id = -1;		
			this._lasterror = "";
			this._dttime = System.DateTime.Now.ToOADate();
		}

		/// <summary>
		/// The id given here is written as OutgoingMail_ID by InsertMailUscita, so the caller
		/// chooses the key.
		/// </summary>
		public Cls_OutgoingMail( int id, string mlid, string fname, string mailfrom, string mailto,Funzioni.TypeEmail tpMail )
		{

			this._outgoingmail_id = id;
			this._lasterror = "";
			this._dttime = System.DateTime.Now.ToOADate();

			this._mail_id			= mlid;
			this._filename			= fname;
			this._from				= mailfrom;
			this._to				= mailto;
			this._emailtype			= tpMail;
		}


		/// <summary>
		/// The int, double and enum columns use direct casts, which throw if the column holds
		/// DBNull or another type. The string columns go through ToString, which turns DBNull into
		/// "". Returns the id read from the row.
		/// </summary>
		public int SelectMailUscita( DataRow dtRow )
		{
			this._outgoingmail_id	= (int)	dtRow["OutgoingMail_ID"];
			this._mail_id			= dtRow["Mail_ID"].ToString();
			this._filename			= dtRow["filename"].ToString();
			this._from				= dtRow["from"].ToString();
			this._to				= dtRow["to"].ToString();
			this._dttime			= (double) dtRow["Date"];			
			this._lasterror			= dtRow["LastError"].ToString();
			this._emailtype			= (Funzioni.TypeEmail) dtRow["EmailType"];
			return this._outgoingmail_id;
		}
		/// <summary>
		/// Returns the loaded id. It returns -1 when no row matches, leaving the fields untouched,
		/// or when the query fails (logged with code 31).
		/// </summary>
		public int SelectMailUscita( int id  )
		{
			string cmd;

			VELMERIXDb db = new VELMERIXDb();
			DataSet ds	= new DataSet();

			cmd = "select * from OutgoingEmail where OutgoingMail_ID = " + id.ToString();

			int ret = -1;
			
			try 
			{
				ds = db.GetDataSet(cmd);

				if (ds.Tables[0].Rows.Count > 0)
					ret =  this.SelectMailUscita(ds.Tables[0].Rows[0]);
				
			}
			catch (Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message + "\nMailUscita" ,31 );
				ret = -1;
			}
			ds.Dispose();
			db.Dispose();
			return ret;

		}
		
		/// <summary>
		/// Returns the count of affected rows from ExecuteNonQuery: 0 when no row has this id, -1
		/// on failure (logged with code 32).
		/// </summary>
		public int UpdateMailUscita()
		{
			string		sqlUpdate;
			VELMERIXDb		m_cDbSql = new VELMERIXDb();
			int			ret = -1;

			try 
			{
				sqlUpdate =	"update OutgoingEmail set" +
							" [Mail_ID] = @Mail_ID" +
							", [Filename] = @Filename" +
							", [From] = @From" +
							", [To] = @To" +
							", [LastError] = @LastError" +
							", [EmailType] = @EmailType" +
							" where [OutgoingMail_ID] = @OutgoingMail_ID"
							;

				m_cDbSql.connessione.Open() ;

				OleDbCommand sqlCmd = 
					new OleDbCommand(sqlUpdate,m_cDbSql.connessione);

				// OleDb binds parameters by position, so the order of these Adds must follow the
				// order of the placeholders in the statement, with the id last for the where
				// clause.
				sqlCmd.Parameters.Add(new OleDbParameter("@Mail_ID", this._mail_id));
				sqlCmd.Parameters.Add(new OleDbParameter("@Filename", this._filename));
				sqlCmd.Parameters.Add(new OleDbParameter("@From", this._from));
				sqlCmd.Parameters.Add(new OleDbParameter("@To", this._to));
				sqlCmd.Parameters.Add(new OleDbParameter("@LastError", this._lasterror));
				sqlCmd.Parameters.Add(new OleDbParameter("@EmailType", this._emailtype));
			
				sqlCmd.Parameters.Add(new OleDbParameter("@OutgoingMail_ID",this._outgoingmail_id));

				ret = sqlCmd.ExecuteNonQuery();

				sqlCmd.Parameters.Clear();
				sqlCmd.Dispose();		
			} 
			catch (Exception err ) 
			{
				VELMERIXErrori.AddErrore(err.Message+ "\nMailUscita" ,32);
				ret = -1;
			}
			finally
			{
				// Runs even when Open or ExecuteNonQuery throws, so the connection is always
				// closed and disposed.
				m_cDbSql.connessione.Close() ;
				m_cDbSql.Dispose() ;
			}
			return ret;
		}
		
		/// <summary>
		/// Inserts with the current _outgoingmail_id as the key, so an object built with the
		/// default constructor inserts -1. Returns the affected row count, or -1 on failure (code
		/// 33).
		/// </summary>
		public int InsertMailUscita()
		{
			string		sqlInsert;
			VELMERIXDb		m_cDbSql = new VELMERIXDb();
			int			ret = -1;

			try 
			{
				sqlInsert =	"insert into OutgoingEmail" + 
							" ([OutgoingMail_ID], [Mail_ID], [Filename], [From], [To], [LastError], [EmailType])" +
							" values" +
							" (@OutgoingMail_ID, @Mail_ID, @Filename, @From, @To, @LastError, @EmailType)"
							;

				m_cDbSql.connessione.Open() ;

				OleDbCommand sqlCmd = 
					new OleDbCommand(sqlInsert,m_cDbSql.connessione);

				// Same positional binding as in the update: this order matches the column list in
				// the insert.
				sqlCmd.Parameters.Add(new OleDbParameter("@OutgoingMail_ID",this._outgoingmail_id));
				sqlCmd.Parameters.Add(new OleDbParameter("@Mail_ID", this._mail_id));
				sqlCmd.Parameters.Add(new OleDbParameter("@Filename", this._filename));
				sqlCmd.Parameters.Add(new OleDbParameter("@From", this._from));
				sqlCmd.Parameters.Add(new OleDbParameter("@To", this._to));
				sqlCmd.Parameters.Add(new OleDbParameter("@LastError", this._lasterror));
				sqlCmd.Parameters.Add(new OleDbParameter("@EmailType", this._emailtype));
			
				ret = sqlCmd.ExecuteNonQuery();

				sqlCmd.Parameters.Clear();
				sqlCmd.Dispose();		
			} 
			catch (Exception err ) 
			{
				VELMERIXErrori.AddErrore(err.Message+ "\nMailUscita" ,33);
				ret = -1;
			}
			finally
			{
				m_cDbSql.connessione.Close() ;
				m_cDbSql.Dispose() ;
			}
			return ret;
		}

		/// <summary>
		/// Returns the number of rows deleted, 0 if the id is absent, or -1 on failure (code 34).
		/// </summary>
		public int DeleteMailUscita()
		{
			string		cmd;
			VELMERIXDb		m_cDbSql = new VELMERIXDb();

			cmd = "delete from OutgoingEmail where OutgoingMail_ID = " + this._outgoingmail_id.ToString();

			int ret = -1;

			try 
			{
				ret = m_cDbSql.ExecuteSql(cmd);
			}
			catch (Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message + "\nMailUscita" ,34);
				ret = -1;
			}


			// Reached even after an error, because the catch above handles every Exception.
			m_cDbSql.Dispose();
			return ret;
		}


		/// <summary>
		/// Resets the id to -1 first and loads only when exactly one row matches. Afterwards,
		/// outgoingmail_id == -1 means not found, while the other fields keep their previous
		/// values.
		/// </summary>
		public void GetMailUscita(int id)
		{
			string cmd;
			
			VELMERIXDb dbase	= new VELMERIXDb();

			cmd = "SELECT * FROM OutgoingEmail WHERE OutgoingMail_ID = " + id.ToString();
		
			DataSet ds	= new DataSet("result");

			this.outgoingmail_id = -1;

			try
			{
				ds= dbase.GetDataSet(cmd);

				if(ds.Tables[0].Rows.Count == 1)
				{
					this.SelectMailUscita(ds.Tables[0].Rows[0]);
				}
			}
			catch(Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message,103, err.GetType().ToString());
			}
			finally
			{
				ds.Dispose();
			}
			dbase.Dispose();
		}



		/// <summary>
		/// Returns the id of the single row with this filename, or -1 for zero or several matches.
		/// Quotes are doubled for the SQL literal, so a'b.txt becomes a''b.txt. A null filename
		/// concatenates as empty, so the query then matches Filename = ''.
		/// </summary>
		public static int TrovaMailUscitaFilename( string filename)
		{
			string cmd;
			
			VELMERIXDb db	= new VELMERIXDb();

			int id = -1;

			string safeName = filename == null ? null : filename.Replace("'", "''");

			cmd = "SELECT * FROM OutgoingEmail WHERE Filename = '" + safeName + "'";

			DataSet ds	= new DataSet("result");

			try
			{
				ds= db.GetDataSet(cmd);

				if (ds.Tables[0].Rows.Count == 1)
				{
					// A temporary object is used only to read the id through the common row
					// mapping. A failed cast there is caught and logged with code 1032.
					Cls_OutgoingMail ML = new Cls_OutgoingMail();

					ML.SelectMailUscita(ds.Tables[0].Rows[0]);

					id = ML.outgoingmail_id;
				}
			}
			catch(Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message,1032, err.GetType().ToString());
			}
			finally
			{
				ds.Dispose();
			}
			db.Dispose();
			return id;
		}
			



		/// <summary>
		/// Same result rules as the filename lookup, with Mail_ID passed as a parameter.
		/// </summary>
		public static int TrovaMailUscita( string mail_id)
		{
			string cmd;
			
			VELMERIXDb db	= new VELMERIXDb();

			int id = -1;

			cmd = "SELECT * FROM OutgoingEmail WHERE Mail_ID = @Mail_ID" ;

			DataSet ds	= new DataSet("result");

			try
			{
				using (OleDbCommand sqlCmd = new OleDbCommand(cmd, db.connessione))
				using (OleDbDataAdapter da = new OleDbDataAdapter(sqlCmd))
				{
					sqlCmd.Parameters.Add(new OleDbParameter("@Mail_ID", mail_id));
					// Fill opens the connection itself if it is closed, and closes it again
					// afterwards.
					da.Fill(ds);
				}

				if (ds.Tables[0].Rows.Count == 1)
				{
					Cls_OutgoingMail ML = new Cls_OutgoingMail();

					ML.SelectMailUscita(ds.Tables[0].Rows[0]);

					id = ML.outgoingmail_id;
				}
			}
			catch(Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message,103, err.GetType().ToString());
			}
			finally
			{
				ds.Dispose();
			}
			db.Dispose();
			return id;
		}
			

		/// <summary>
		/// Takes the count via its string form and int.Parse. Any exception is swallowed without
		/// logging, and 0 is returned.
		/// </summary>
		private static int nOutgoingMailSql()
		{
			string cmd;
			
			VELMERIXDb db	= new VELMERIXDb();

			cmd = "SELECT Count(*) as Conto FROM OutgoingEmail";

			DataSet ds	= new DataSet("result");

			try
			{
				ds		= db.GetDataSet(cmd);

				if(ds.Tables[0].Rows.Count == 1)
				{
					// A return inside try still runs the finally block, so the DataSet and the
					// database object are disposed.
					return int.Parse( ds.Tables[0].Rows[0]["Conto"].ToString());
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				ds.Dispose();
				db.Dispose();
			}

			return 0;
		}


		/// <summary>
		/// Returns rows whose id is greater than the argument: passing 40 yields rows 41 and up.
		/// With no such rows, or on failure, it returns a new DataTable with no columns.
		/// </summary>
		public static DataTable GetTable ( int _lastIDread )
		{
			string cmd;
			
			VELMERIXDb db	= new VELMERIXDb();

			cmd = "SELECT * FROM OutgoingEmail WHERE OutgoingMail_ID > " + _lastIDread.ToString() ;

			DataSet ds	= new DataSet("result");

			try
			{
				ds = db.GetDataSet(cmd);

				if (ds.Tables[0].Rows.Count > 0 )
					return ds.Tables[0];
			}
			catch(Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message,103, err.GetType().ToString());
			}
			finally
			{
				ds.Dispose();
				db.Dispose();
			}

			return new DataTable();
		}

		public static DataTable GetTableError()
		{
			string cmd;
			
			VELMERIXDb db	= new VELMERIXDb();

			// Under SQL comparison rules, NULL <> '' is not true, so rows whose LastError is NULL
			// are left out along with the empty ones.
			cmd = "SELECT * FROM OutgoingEmail WHERE LastError <> ''" ;

			DataSet ds	= new DataSet("result");

			try
			{
				ds = db.GetDataSet(cmd);

				if (ds.Tables[0].Rows.Count > 0 )
					return ds.Tables[0];
			}
			catch(Exception err)
			{
				VELMERIXErrori.AddErrore(err.Message,103, err.GetType().ToString());
			}
			finally
			{
				ds.Dispose();
				db.Dispose();
			}

			return new DataTable();
		}
	}
}
