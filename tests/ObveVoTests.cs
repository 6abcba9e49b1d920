/*
 * Runs the ObveVo.exe tool from the test folder as a separate mono process and checks its console
 * output. Run as root, it should delete the AutoSendMail value from the current user's Run key and
 * kill the running process of that name. Without the administrator role it should only print its
 * request and close nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace JalreNia.Tests
{
    [Collection("station")]
    public class ObveVoTests
    {
        readonly Station station;
        public ObveVoTests(Station station) { this.station = station; }

        static string Run(string command)
        {
            // Input from /dev/null keeps the tool from waiting on the console, and 2>&1 puts its
            // error output into the returned text.
            return Station.Sh(command + " " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObveVo.exe") + " < /dev/null 2>&1");
        }

        [Fact]
        public void AsRootItRemovesTheStartUpValueAndClosesTheProcess()
        {
            string dir = Path.Combine(station.Root, "bin");
            Directory.CreateDirectory(dir);
            // A copy of sleep named AutoSendMail gives a real process with that name for the tool
            // to find and kill.
            File.Copy("/bin/sleep", Path.Combine(dir, "AutoSendMail"));
            Station.Sh("chmod +x " + dir + "/AutoSendMail");
            using (Process mail = Process.Start(Path.Combine(dir, "AutoSendMail"), "60"))
            {
                // Registers the startup value through the form's own method, so the tool has
                // something to delete.
                Assert.True((bool)station.Call("RunOnStartup", "AutoSendMail", station.Root + "/CHXDTCTY\\AutoSendMail\\AutoSendMail.exe"));

                string output = Run("mono");

                Assert.Contains("Delete AutoSendMail Startup Registry Sucess", output);
                Assert.Contains("AutoSendMail Process Kill Sucess", output);
                Assert.Contains("GALDEVIO_DB_Clean Process Not Exist", output);
                // The sleep was given 60 seconds, so an exit within 5 shows the tool killed it.
                Assert.True(mail.WaitForExit(5000));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                    Assert.Null(key.GetValue("AutoSendMail"));
            }
        }

        [Fact]
        public void WithoutTheAdministratorRoleItOnlyAsksForIt()
        {
            // A copy in a new folder under the system's temp folder, which the user nobody can
            // read wherever the checkout lies.
            string dir = Path.Combine(Path.GetTempPath(), "obvevo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObveVo.exe"), Path.Combine(dir, "ObveVo.exe"));
                // runuser runs the tool as nobody, who lacks the administrator role, and the chmod
                // lets that user read the copy.
                string output = Station.Sh("chmod -R a+rX " + dir + " && cd " + dir + " && runuser -u nobody -- mono ObveVo.exe < /dev/null 2>&1");
                Assert.Contains("Yeu cau khoi đong voi quyen Admintrator!!!", output);
                // The missing message shows the tool stopped before closing anything.
                Assert.DoesNotContain("Start Close Application", output);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
