using System;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;

namespace JalreNia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // if not the first instance, display the existing one and exit.
            if (!SingleInstance.Start())
            {
                // The second instance only asks the first to show itself and never opens a form of
                // its own.
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AutoUpdated());

            // stop listening for external show-first-instance requests, and exit
            SingleInstance.Stop();
        }
    }
}
