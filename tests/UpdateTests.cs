/*
 * Takes update packages through the updater's whole path. Station.Send delivers a zip, the form's
 * timer notices it and moves the UpdatedProgress flag in MD.Sysparams to ask for permission. Each
 * test answers by writing the flag itself, then checks the installed files, the flag, the log and
 * the window text. The tests change only the flag's first digit: 19 becomes 39 to grant the main
 * update, and 91 becomes 93 for the KTMS step. Each test sets the flag to 99 before sending, so no
 * earlier state carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace JalreNia.Tests
{
    /// <summary>Packages from Egas taken through the form's timer to installed files.</summary>
    [Collection("station")]
    public class UpdateTests
    {
        /// <summary>
        /// Relative paths under CHXDTCTY that each package replaces; Installed checks every one of
        /// them.
        /// </summary>
        static readonly string[] Parts = { "GaldevioGateway/GaldevioGatewaySvc.exe", "TankService/TankService.exe", "PumpService/PumpService.exe",
            "GaldevioWebScada/Web.config", "JalreNia/JalreNiaService.exe", "AutoSendMail/AutoSendMail.exe" };
        readonly Station station;
        public UpdateTests(Station station) { this.station = station; }

        /// <summary>Installed files two days old; a package with newer, longer ones; returns the package.</summary>
        byte[] Package(string script)
        {
            // Marks each installed file as two days old, so the package's entries, written now,
            // count as newer.
            foreach (string part in Parts.Concat(new[] { "DB/UpdateDBGaldevio2.sql" }))
            {
                string installed = station.Root + "/CHXDTCTY/" + part;
                File.WriteAllText(installed, "old");
                File.SetLastWriteTime(installed, DateTime.Now.AddDays(-2));
            }
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                // Entries keep the CHXDTCTY folder layout, so each lands on the file it replaces.
                foreach (string part in Parts) zip.AddEntry(part, "new version of " + part);
                zip.AddEntry("DB/UpdateDBGaldevio2.sql", script);
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Any content other than "old" counts as installed; the new text itself is not checked.
        /// </summary>
        bool Installed(string part) { return File.ReadAllText(station.Root + "/CHXDTCTY/" + part) != "old"; }

        [Fact]
        public void AReceivedPackageWaitsForEgasThenIsInstalled()
        {
            station.Sql("UPDATE MD.Sysparams SET SysValue = '99' WHERE C = 'UpdatedProgress'");
            Assert.Equal("RECEIVED", station.Send("GaldevioUpdate.zip", Package("INSERT INTO CHXD.Eventlog (Description, EventCodeID) VALUES ('update script', '9002');")));

            // 19 is the value the updater writes when it asks for permission, and until the flag
            // changes the service files stay old.
            Station.WaitFor(() => station.Flag == "19", 30, "the updater did not ask Egas for permission");
            Assert.Contains("Co file cap nhat Galdevio moi;", (string)station.Sql("SELECT MAX(Description) FROM CHXD.Eventlog WHERE EventCodeID = '4002'"));
            Assert.Contains("Có bản cập nhật Galdevio mới", station.Info);
            Assert.False(Installed("TankService/TankService.exe"));
            Assert.NotEqual("Chưa bao giờ", station.Ui(() => ((Label)station.Field("LastCheckUpdate")).Text));
            // AutoSendMail is installed and registered for startup before permission is granted,
            // unlike the other parts.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Assert.EndsWith("AutoSendMail.exe", (string)key.GetValue("AutoSendMail"));
            Assert.True(Installed("AutoSendMail/AutoSendMail.exe"));

            // Replaces only the first digit with 3 and keeps the rest, so 19 becomes 39, which the
            // updater takes as permission to install.
            station.Sql("UPDATE MD.Sysparams SET SysValue = '3' || substr(SysValue, 2) WHERE C = 'UpdatedProgress'");
            Station.WaitFor(() => Installed("TankService/TankService.exe") && station.Info.Contains("JalreNia Service"), 30, "the package was not installed");
            Assert.True(Parts.All(Installed));
            // 79 marks a finished install and is also written to updatedprogress.txt.
            Assert.Equal("79", station.Flag);
            Assert.Equal("79", File.ReadAllText(station.Root + "/CHXDTCTY/GaldevioGateway/TankPumpInventory/Files/updatedprogress.txt"));
            Assert.Equal(1, station.Sql("SELECT COUNT(*) FROM CHXD.Eventlog WHERE EventCodeID = '9002'"));
            Assert.Contains("Chạy SQL Script thành công!!!", station.Info);
            Assert.Contains("Dừng IIS GaldevioWebScada thành công.", station.Info);
            Assert.Contains("GaldevioWebScada IIS Running!", station.Info);
            // The site was stopped for the install, and its state was written back as Started
            // afterwards.
            Assert.Contains("state=\"Started\"", File.ReadAllText(station.Root + "/applicationHost.config"));
        }

        [Fact]
        public void KtmsFilesAreCopiedAfterTheS3MGrantAndRolledBackWhenItsServiceDoesNotRun()
        {
            string installed = station.Root + "/CHXDTCTY/KTMS/KTMS.exe";
            File.WriteAllText(installed, "old");
            File.SetLastWriteTime(installed, DateTime.Now.AddDays(-2));
            byte[] package;
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddEntry("KTMS/KTMS.exe", "new version of KTMS");
                zip.Save(stream);
                package = stream.ToArray();
            }
            station.Sql("UPDATE MD.Sysparams SET SysValue = '99' WHERE C = 'UpdatedProgress'");
            Assert.Equal("RECEIVED", station.Send("GaldevioUpdate.zip", package));
            // With only a KTMS entry in the package, the updater asks with 91 instead of 19.
            Station.WaitFor(() => station.Flag == "91", 30, "the updater did not ask Egas for the S3M update");

            // 93 grants the KTMS copy; when the copied service does not run, the updater restores
            // the old file and removes its _bak copy.
            station.Sql("UPDATE MD.Sysparams SET SysValue = '93' WHERE C = 'UpdatedProgress'");
            string events = station.Root + "/CHXDTCTY/GaldevioGateway/TankPumpInventory/Log/Eventlog.dat";
            Station.WaitFor(() => File.ReadAllText(events).Contains("Lỗi khi cập nhật KTMS;Rolback"), 30, "the KTMS update did not end");
            Assert.Contains("Copy file KTMS;1st", File.ReadAllText(events));
            Assert.Equal("old", File.ReadAllText(installed));
            Assert.False(File.Exists(installed + "_bak"));
            // 97 is the flag left after the rollback.
            Assert.Equal("97", station.Flag);
        }

        [Fact]
        public void TheManualUpdateInstallsTheLastPackageWithoutEgas()
        {
            station.Sql("UPDATE MD.Sysparams SET SysValue = '99' WHERE C = 'UpdatedProgress'");
            Assert.Equal("RECEIVED", station.Send("GaldevioUpdate.zip", Package("SELECT 1;")));
            Station.WaitFor(() => station.Flag == "19", 30, "the updater did not ask Egas for permission");

            // BeginInvoke rather than a blocking call, because the click opens a modal message box
            // that would hold the UI call until it is dismissed.
            station.Form.BeginInvoke(new Action(() => ((Button)station.Field("BtbColdUpdated")).PerformClick()));
            // Confirms the box the click opened, after which the install runs without the test
            // setting the flag.
            station.ClickInMessageBox("Cập nhật Galdevio", "OK");

            Station.WaitFor(() => Parts.All(Installed), 30, "the manual update did not install the package");
            Assert.Equal("79", station.Flag);
        }
    }
}
