/*
 * Checks how the updater loads its configuration inside the shared station. It covers three
 * things: the window started from the station's init.txt, ClsAppInfo's field-by-field reading of
 * init.txt and init.xml, and the messages a new window shows when either file is short, malformed
 * or missing. The last two tests overwrite or delete the station's files and restore them in
 * finally, so later tests in the collection see the good configuration again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace JalreNia.Tests
{
    [Collection("station")]
    public class ConfigTests
    {
        readonly Station station;
        public ConfigTests(Station station) { this.station = station; }

        [Fact]
        public void TheWindowStartsInTcpModeWithItsReceiverOnTheConfiguredPort()
        {
            // The log lines show that the window read "tcp" from init.txt and started its
            // receiver; the Send then shows it listens on the station's port.
            string events = File.ReadAllText(station.Root + "/CHXDTCTY/GaldevioGateway/TankPumpInventory/Log/Eventlog.dat");
            Assert.Contains("GaldevioUpdated: JalreNia:GaldevioUpdated with tcp;", events);
            Assert.Contains("GaldevioUpdated: Start listen, receive file from Egas;tcp", events);
            Assert.Equal("RECEIVED", station.Send("hello.txt", new byte[] { 104, 105 }));
        }

        [Fact]
        public void InitTxtIsReadFieldByFieldAndInitXmlGivesTheLogin()
        {
            var info = new ClsAppInfo();
            Assert.Equal("Sucess", info.outReadInit);
            Assert.Equal("Sucess", info.outReadSQLInfo);
            Assert.Equal("tcp", info.outurlinit);
            // The second field was rewritten from 2015 to the station's free port when the station
            // wrote init.txt.
            Assert.Equal(station.Port.ToString(), info.outfileinit);
            Assert.Equal(station.Root + "/CHXDTCTY\\Handle\\", info.outresourceDownloadHandle);
            Assert.Equal("GaldevioUpdate.zip", info.outstrFileDownload);
            Assert.Equal("KTMS", info.outstrS3MProcess);
            Assert.Equal("localhost," + station.SqlPort, info.outSrvname);
            Assert.Equal("GasStation", info.outstrDatabase);
            Assert.Equal("GasStation", info.outstrDatbaseLog);
        }

        [Fact]
        public void AMissingOrShortInitTxtIsReportedInTheWindow()
        {
            string good = File.ReadAllText(station.InitTxt);
            try
            {
                // Three fields are fewer than the 27 ClsAppInfo requires, so the read fails
                // instead of copying part of them.
                station.WriteInit("tcp|2015|C:\\CHXDTCTY\\Download\\");
                Assert.Equal("Fail", new ClsAppInfo().outReadInit);
                Assert.Contains("Lỗi file config init.txt!", Reasons());

                File.Delete(station.InitTxt);
                Assert.Equal("Missing init.txt config file", new ClsAppInfo().outReadInit);
                Assert.Contains("Lỗi thiếu file config init.txt!", Reasons());
            }
            finally
            {
                station.WriteInit(good);
            }
        }

        [Fact]
        public void AMissingOrBadInitXmlIsReportedInTheWindow()
        {
            string good = File.ReadAllText("C:/init.xml");
            try
            {
                // The unclosed tags make XDocument.Parse throw, which ClsAppInfo reports as
                // "Fail".
                File.WriteAllText("C:/init.xml", "<init><server>");
                Assert.Equal("Fail", new ClsAppInfo().outReadSQLInfo);
                Assert.Contains("Lỗi file config C:\\init.xml!", Reasons());

                // Removes the literally named 'C:\init.xml' link that File.Exists checks, so the
                // program sees the file as missing while C:/init.xml itself remains.
                Station.Sh("rm 'C:\\init.xml'");
                Assert.Equal("Missing C:\\init.xml file", new ClsAppInfo().outReadSQLInfo);
                Assert.Contains("Lỗi thiếu file config C:\\init.xml!", Reasons());
            }
            finally
            {
                File.WriteAllText("C:/init.xml", good);
                // Recreates the link, because restoring C:/init.xml alone would leave the
                // existence check failing.
                Station.Sh("ln -sf C:/init.xml 'C:\\init.xml'");
            }
        }

        /// <summary>
        /// Builds a fresh window on the UI thread so its constructor reads the current files, and
        /// returns the text of its lblinfo label.
        /// </summary>
        string Reasons()
        {
            return station.Ui(() =>
            {
                using (var form = new AutoUpdated())
                {
                    return form.Controls["lblinfo"].Text;
                }
            });
        }
    }
}
