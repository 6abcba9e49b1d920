using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace JalreNia
{
    /// <summary>
    /// Keeps one updater running. The first instance holds a listener on the loopback address,
    /// which works across processes on Windows and under Mono alike; a later start connects to it
    /// to ask the first instance to show its window.
    /// </summary>
    static class SingleInstance
    {
        const int ShowFirstInstancePort = 49215;
        static TcpListener listener;

        public static bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Loopback, ShowFirstInstancePort);
                listener.ExclusiveAddressUse = true;
                listener.Start();
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
            TcpListener current = listener;
            Thread thread = new Thread(() => Listen(current));
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public static void ShowFirstInstance()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ShowFirstInstancePort);
                }
            }
            catch (SocketException)
            {
            }
        }

        public static void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }

        static void Listen(TcpListener current)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = current.AcceptTcpClient())
                    {
                        // Waits for the caller to close first, so that this port is free again
                        // as soon as the listener stops.
                        client.ReceiveTimeout = 1000;
                        try { client.GetStream().Read(new byte[1], 0, 1); } catch (System.IO.IOException) { }
                    }
                    AutoUpdated form = Application.OpenForms.OfType<AutoUpdated>().FirstOrDefault();
                    if (form == null) continue;
                    form.BeginInvoke(new MethodInvoker(() =>
                    {
                        form.openToolStripMenuItem_Click(form, EventArgs.Empty);
                        form.WindowState = FormWindowState.Normal;
                        form.Activate();
                    }));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }
    }
}
