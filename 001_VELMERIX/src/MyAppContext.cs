/*
 * Runs the application from the tray. The constructor builds the main form and tray icon, then
 * waits on a splash screen before showing the icon with a balloon tip. The main form opens at
 * start-up unless the first argument is "startup", in which case it waits for a tray click.
 * Closing the main form or disposing the icon ends the message loop.
 */
using System;
using System.Windows.Forms;
using PelvaVia.Classi;
using PelvaVia.Classi.Oggetti;
using VELMERIX.Engine;
using VELMERIX.Finestre;

namespace VELMERIX
{
	public class MyAppContext : ApplicationContext
	{
		#region Variables and properties
		public Main        mdiMain;
		private SplashScreen frmSplash;

		private NotifyIcon _trayIcon;
		private PelvaViaBackup.FENLEVEL    _velmerixBackupEngine;
		private VELMERIXMotore _velmerixEngine;
		private CSMSMTPServer _SMTPServer;		
				

		#region Public Properties
		public PelvaViaBackup.FENLEVEL velmerixBackupEngine
		{
			get
			{
				return _velmerixBackupEngine;
			}
			set
			{
				_velmerixBackupEngine = value;
			}
		}
		public VELMERIXMotore velmerixEngine
		{
			get
			{
				return _velmerixEngine;
			}
			set
			{
				_velmerixEngine = value;
			}
		}
		public CSMSMTPServer SMTPServer
		{
			get
			{
				return _SMTPServer;
			}
			set
			{
				_SMTPServer = value;
			}
		}
		public NotifyIcon trayIcon
		{
			get
			{
				return _trayIcon;
			}
			set
			{
				_trayIcon = value;
			}
		}		
		#endregion

		#endregion

		// MAIN LOGIC -------------------------------------------------
		public MyAppContext(string[] args)
		{
			mdiMain = new Main(this);
			// Closing the main form ends the whole application thread, so the tray icon does not
			// keep the program running on its own.
			mdiMain.FormClosed+=new FormClosedEventHandler(mdiMain_FormClosed);

			// VELMERIX traybar
			_trayIcon = new NotifyIcon();
			_trayIcon.Disposed += new EventHandler(_trayIcon_Disposed);
			_trayIcon.Click += new EventHandler(_trayIcon_Click);
			_trayIcon.Icon = PelvaVia.Properties.Resources.BtnRosso1;
			_trayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info; 
			_trayIcon.MouseClick += new MouseEventHandler(_trayIcon_MouseClick);

			// Splash screen
			frmSplash = new SplashScreen(this);
			frmSplash.LoadData();			
			// Application.DoEvents keeps pumping messages so the splash can load and repaint. The
			// loop only exits once Caricato becomes true.
			while (!frmSplash.Caricato)
			{
				Application.DoEvents();				
			}			
			frmSplash.Close();
			frmSplash.Dispose();

			//the notification, once the icon shows: a hidden icon shows no balloon
			_trayIcon.Text = "VELMERIX";
			_trayIcon.Visible = true;
			_trayIcon.ShowBalloonTip(1000, "VELMERIX - Engine", "Here is VELMERIX", ToolTipIcon.Info);						

			// Example: args {} gives GetUpperBound(0) == -1, so the main form opens. args
			// {"startup"} returns early and leaves only the tray icon. Any other first argument
			// opens the main form.
			if(args != null)
			{
				if(args.GetUpperBound(0) == -1)
				{
					this.LoadMain();
				}
				else
				{
					if(args[0] == "startup")
					{
						return;
					}
					else
					{
						this.LoadMain();
					}
				}
			}
			else
			{
				this.LoadMain();
			}			
				
		}

		private void _trayIcon_MouseClick(object sender, MouseEventArgs e)
		{
			// Shows the last balloon again only if its text is not empty.
			if(_trayIcon.BalloonTipText !="")
			{
				_trayIcon.ShowBalloonTip(1000);
			}
		}

		private void mdiMain_FormClosed(object sender, FormClosedEventArgs e)
		{
			this.ExitThread();
		}

		private void _trayIcon_Click(object sender, EventArgs e)
		{
			this.LoadMain();
		}
		
		private void LoadMain()
		{	
			mdiMain.Show();

			// An empty mail table is treated as an unconfigured install, so the user is offered
			// the wizard instead of the problem check.
			if(Cls_MyeMail.GetTable().Rows.Count == 0)
			{
				//ask for the first configuration
				if(MessageBox.Show("Configure VELMERIX now ?", "Information",MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					ParametriFrm frm = new ParametriFrm();
					frm.OpenWizard();
				}
			}
			else
			{
				mdiMain.CheckProblems();
			}
		}

		private void _trayIcon_Disposed(object sender, EventArgs e)
		{
			this.ExitThread();	
		}
		
	}
}
