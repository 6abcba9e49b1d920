using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalreNia.Tests
{
    [CollectionDefinition("station")]
    public class StationCollection : ICollectionFixture<Station> { }

    /// <summary>
    /// A small station laid out as the README's start command does (sample/init.txt with C:\ set to
    /// a temporary folder, sample/init.xml pointing at the SQL Server stand-in that stubs/services.sh
    /// runs), and the updater's window running on a UI thread of its own with its receiver listening.
    /// init.txt goes where the program reads it: beside the running exe (the test host).
    /// </summary>
    public class Station : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "station-" + Guid.NewGuid().ToString("N"));
        public readonly string InitTxt = Application.StartupPath + "/init.txt";
        public readonly int Port = FreePort();
        public readonly string SqlPort = Environment.GetEnvironmentVariable("SQL_STANDIN_PORT");
        public AutoUpdated Form;
        SynchronizationContext uiContext;
        readonly bool hadLog = Directory.Exists(Application.StartupPath + "/Log");

        public Station()
        {
            Assert.True(SqlPort != null, "run the tests under stubs/services.sh (see README)");
            Directory.CreateDirectory(Root);
            foreach (string dir in new[] { "Download", "Handle", "Unzip", "Galdevio/Log", "AutoSendMail", "SQLScript", "TankService", "PumpService",
                "JalreNia", "GaldevioWebScada", "DB", "KTMS", "GaldevioGateway/TankPumpInventory/Files", "GaldevioGateway/TankPumpInventory/Log" })
                Directory.CreateDirectory(Path.Combine(Root, "CHXDTCTY", dir));
            File.WriteAllText(Path.Combine(Root, "CHXDTCTY/GaldevioGateway/TankPumpInventory/Log/Eventlog.dat"), "");
            WriteInit(File.ReadAllText(Path.Combine(Repo, "JalreNia/sample/init.txt")).Replace("C:\\CHXDTCTY", Root + "/CHXDTCTY").Replace("tcp|2015|", "tcp|" + Port + "|"));
            string xml = File.ReadAllText(Path.Combine(Repo, "JalreNia/sample/init.xml")).Replace("localhost,14330", "localhost," + SqlPort);
            // The program tests File.Exists("C:\\init.xml"), which sees the file of that literal name,
            // and reads it through MONO_IOMAP as C:/init.xml: the first is a link to the second.
            Directory.CreateDirectory("C:");
            File.WriteAllText("C:/init.xml", xml);
            Sh("ln -sf C:/init.xml 'C:\\init.xml'");
            File.WriteAllText(Path.Combine(Root, "applicationHost.config"),
                "<configuration><system.applicationHost><sites><site name=\"GaldevioWebScada\" state=\"Started\" /></sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG", Path.Combine(Root, "applicationHost.config"));

            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Form = new AutoUpdated();
                Form.HandleCreated += (s, e) => { uiContext = SynchronizationContext.Current; ready.Set(); };
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ready.Wait(30000), "the window did not open");
            WaitFor(() => Send("probe.txt", new byte[] { 1 }) == "RECEIVED", 30, "the receiver never listened");
        }

        public string Dir(string name) { return Path.Combine(Root, "CHXDTCTY", name) + "/"; }

        public void WriteInit(string text) { File.WriteAllText(InitTxt, text); }

        // Through the UI thread's context, not the form: the form's handle is made anew while it
        // goes to or comes back from the tray, and Invoke refuses a form without one.
        public T Ui<T>(Func<T> f) { T result = default(T); uiContext.Send(_ => result = f(), null); return result; }

        public void Ui(Action f) { uiContext.Send(_ => f(), null); }

        public object Field(string name) { return Ui(() => typeof(AutoUpdated).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)); }

        public object Call(string name, params object[] args)
        {
            return Ui(() => typeof(AutoUpdated).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Form, args));
        }

        public string Info { get { return Ui(() => ((Label)Field("lblinfo")).Text); } }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, what);
                Thread.Sleep(200);
            }
        }

        /// <summary>Plays Egas: sends one file to the receiver in its framing and returns the reply.</summary>
        public string Send(string name, byte[] data)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", Port))
                {
                    NetworkStream stream = client.GetStream();
                    var greeting = new byte[6];
                    for (int got = 0; got < 6; ) got += stream.Read(greeting, got, 6 - got);
                    Assert.Equal("ACCEPT", Encoding.ASCII.GetString(greeting));
                    byte[] encoded = Encoding.ASCII.GetBytes(name);
                    byte[] message = BitConverter.GetBytes(encoded.Length).Concat(encoded).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
                    stream.Write(message, 0, message.Length);
                    var reply = new MemoryStream();
                    stream.CopyTo(reply);
                    return Encoding.ASCII.GetString(reply.ToArray());
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>Runs SQL on the SQL Server stand-in with a plain SQL login; the first column of the first row.</summary>
        public object Sql(string sql)
        {
            using (var conn = new SqlConnection("user id=sa;password=station;server=localhost," + SqlPort + ";database=GasStation;connection timeout=10"))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public string Flag { get { return (string)Sql("SELECT SysValue FROM MD.Sysparams WHERE C = 'UpdatedProgress'"); } }

        public void Dispose()
        {
            try { Ui(() => Application.ExitThread()); } catch (Exception) { }
            File.Delete(InitTxt);
            Sh("rm -rf C: 'C:\\init.xml'");
            if (!hadLog && Directory.Exists(Application.StartupPath + "/Log")) Directory.Delete(Application.StartupPath + "/Log", true);
            Directory.Delete(Root, true);
        }

        /// <summary>Waits for the message box of that caption and clicks its button.</summary>
        public void ClickInMessageBox(string caption, string button)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption)) != null, 10, "no message box " + caption);
            box.Invoke(new Action(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
        }

        public static string Sh(string command)
        {
            var start = new System.Diagnostics.ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "JalreNia"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
