using System;
using System.Windows.Forms;

namespace VELMERIX_Server
{
    public class MyAppContext : ApplicationContext
    {
        #region Variables
        private TSRServer _server;
        #endregion

        public MyAppContext(string[] args)
        {
            _server = new TSRServer();
            _server.OnDispose += new TSRServer.OnDisposeEventHandler(_server_OnDispose);
        }

        private void _server_OnDispose(object sender, EventArgs e)
        {
            // TSRServer stops itself when VELMERIX is gone or the current state is empty. This runs on
            // its timer's thread: ExitThread would end only that thread's loop under mono, Exit
            // ends the program's.
            Application.Exit();
        }
    }
}
