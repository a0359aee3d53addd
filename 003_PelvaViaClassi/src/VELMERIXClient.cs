/*
 * Wraps a single Rebex POP3 client created in the constructor. The Connect overloads store the
 * host, port, credentials, authentication mode and SSL choice in fields and then call Connect(),
 * which opens the session and logs in. Connect() returns the error message, or an empty string on
 * success. Retrieval, listing and deletion pass straight through to the client. Disconnect and the
 * finalizer tear the session down according to its current state.
 */
using System;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Net;
using System.IO;

using System.Threading;

namespace PelvaVia.Classi
{
	public class VELMERIXClient
	{

		private Rebex.Net.Pop3 p3client ;
		private string m_host ;
		private int m_port ;
		private string m_username ;
		private string m_password ;
		private Rebex.Net.Pop3Authentication m_p3auth ;
		/// <summary>
		/// Only its nullness is read: a non-null value makes Connect() use Pop3Security.Ssl, and
		/// the object itself is not passed on.
		/// </summary>
		private Rebex.Net.TlsParameters _ssl;

		public Rebex.Net.Pop3Authentication p3auth
		{
			get 
			{
				return this.m_p3auth ;
			}
			set 
			{
				this.m_p3auth = value ;
			}
		}

		public string username
		{
			get 
			{
				return this.m_username ;
			}
			set 
			{
				this.m_username = value ;
			}
		}

		public string host
		{
			get 
			{
				return this.m_host ;
			}
			set 
			{
				this.m_host = value ;
			}
		}

		public int port
		{
			get 
			{
				return this.m_port ;
			}
			set 
			{
				this.m_port = value ;
			}
		}
		
		public string password 
		{
			get 
			{
				return this.m_password ;
			}
			set 
			{
				this.m_password = value ;
			}
		}

		public VELMERIXClient()
		{
			p3client		=	new Rebex.Net.Pop3();
		}

		~VELMERIXClient()
		{
			// Abort may leave the session closed, and Disconnect then throws; an exception on the
			// finalizer thread would end the program.
			try
			{
				// Every state except Reseting aborts first. Closed then only disposes, and
				// Reseting leaves the client untouched.
				switch (this.p3client.State) 
				{
					case Rebex.Net.Pop3State.Busy:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.Closed:
						p3client.Abort();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.Connected:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.Disconnecting:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.Reset:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.ResetFailed:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
					case Rebex.Net.Pop3State.Reseting:
						break;
					default:
						p3client.Abort();
						p3client.Disconnect();
						p3client.Dispose();
						break;
				}
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Like the other overloads, it stores its settings, so later Connect() or Reset calls
		/// reuse them.
		/// </summary>
		public string Connect(string usr , string pwd , string hst , int pt , Rebex.Net.Pop3Authentication aut) 
		{
			m_host		= hst ;
			m_port		= pt ;
			m_username	= usr ;
			m_password	= pwd ;
			m_p3auth	= aut ;  

			return Connect() ;
		}

		/// <summary>
		/// This is the only overload that sets _ssl. After Connect(..., true), a later Connect(usr,
		/// pwd, hst) still connects with SSL.
		/// </summary>
		public string Connect(string usr , string pwd , string hst , int pt ,bool ssl) 
		{
			m_host		= hst ;
			m_port		= pt ;
			m_username	= usr ;
			m_password	= pwd ;
			m_p3auth	= Rebex.Net.Pop3Authentication.Plain ;  

			if (ssl)
			{
				_ssl = new TlsParameters();
			}
			else
				_ssl = null;
			
			return Connect() ;
		}
		/// <summary>
		/// Uses 110, the standard POP3 port, with plain authentication.
		/// </summary>
		public string Connect(string usr , string pwd , string hst) 
		{
			m_host		= hst ;
			m_port		= 110 ;
			m_username	= usr ;
			m_password	= pwd ;
			m_p3auth	= Rebex.Net.Pop3Authentication.Plain ;  

			return Connect() ;
		}

		/// <summary>
		/// Keeps the host, port and authentication mode from earlier calls. Without those calls,
		/// the host is null and the port is 0.
		/// </summary>
		public string Connect(string usr , string pwd) 
		{
			m_username	= usr ;
			m_password	= pwd ;

			return Connect() ;
		}

		public string Connect() 
		{
			string	sReturn = "";
			
			try 
			{
				if (_ssl != null)
					p3client.Connect(m_host,m_port,null,Pop3Security.Ssl);
				else
					p3client.Connect(m_host,m_port);

				p3client.Login(m_username,m_password,m_p3auth);
				
			}
			catch(Exception err)
			{
				sReturn = err.Message;

				// A failure after the connection opened, such as a rejected login, disconnects the
				// session so the next attempt starts anew.
				if(p3client.State == Pop3State.Connected)
					p3client.Disconnect();
			}
			return sReturn;

		}

		public string Disconnect() 
		{
			// Aborts repeatedly, with a short spin between checks, until the session settles as
			// Closed or Connected.
			while (p3client.State != Pop3State.Closed 
				&& p3client.State != Pop3State.Connected) 
			{
				 
				p3client.Abort();
				Thread.SpinWait(100);
			}
			// A closed session, as after a failed connect, has nothing to end.
			if (p3client.State == Pop3State.Closed)
				return "";
			return p3client.Disconnect() ;
		}

		/// <summary>
		/// Unlike Disconnect(), it does not abort a busy session first. The flag is passed
		/// unchanged to the client.
		/// </summary>
		public string Disconnect(bool roolback) 
		{
			if (p3client.State == Pop3State.Closed)
				return "";
			return p3client.Disconnect(roolback) ;
		}

		/// <summary>
		/// Reconnects with the stored settings, and the message returned by Connect is discarded.
		/// </summary>
		public void Reset()
		{
			this.Disconnect();
			this.Connect();
		}

		public Rebex.Net.Pop3State State()
		{ 
			return this.p3client.State;
		}

		public long GetMailboxSize() 
		{
			return p3client.GetMailboxSize() ;
		}

		/// <summary>
		/// POP3 sequence numbers start at 1.
		/// </summary>
		public Rebex.Mail.MailMessage GetMailMessage(int seqNum)
		{
			return p3client.GetMailMessage(seqNum) ;
		}

		public long GetMessage(int seqNum, string fname)
		{
			return p3client.GetMessage(seqNum,fname) ;
		}

		public long GetMessage(int seqNum, Stream strm)
		{
			return p3client.GetMessage(seqNum,strm) ;
		}

		public int GetMessageCount()
		{
			return p3client.GetMessageCount() ;
		}

		public long GetMessageHeaders(int seqNum, Stream strm ) 
		{
			return p3client.GetMessageHeaders(seqNum,strm) ;
		}

		public Pop3MessageInfo GetMessageInfo(int seqNum, Pop3ListFields flds )
		{
			return p3client.GetMessageInfo(seqNum,flds) ;
		}
		
		public Pop3MessageCollection GetMessageList()
		{
			return p3client.GetMessageList() ;
		}

		public Pop3MessageCollection GetMessageList(Pop3ListFields flds)
		{
			return p3client.GetMessageList(flds) ;
		}

		public Rebex.Mime.MimeMessage GetMimeMessage(int seqNum)
		{
			return p3client.GetMimeMessage(seqNum) ;
		}
		/// <summary>
		/// Under POP3, a deletion only takes effect when the session ends with a normal disconnect.
		/// </summary>
		public void Delete(int seqNum) 
		{
			p3client.Delete(seqNum) ;
		}

		public void Dispose()
		{
			p3client.Dispose() ;
		}

		public void Abort()
		{
			p3client.Abort() ;
		}

	}
}
