/*
 * Checks the updater's file receiver through Station.Send. A received file lands in the Download
 * folder and a resend overwrites it, and a name with a path part is refused. Large uploads keep
 * their own name and reply while refused uploads run at the same time on another thread.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace JalreNia.Tests
{
    [Collection("station")]
    public class ReceiverTests
    {
        readonly Station station;
        public ReceiverTests(Station station) { this.station = station; }

        [Fact]
        public void AFileFromEgasIsStoredInTheDownloadFolder()
        {
            Assert.Equal("RECEIVED", station.Send("shift.txt", new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(station.Dir("Download") + "shift.txt"));

            // A second upload of the same name replaces the content instead of appending: 1,2,3
            // followed by 4 leaves just 4.
            Assert.Equal("RECEIVED", station.Send("shift.txt", new byte[] { 4 }));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(station.Dir("Download") + "shift.txt"));
        }

        [Fact]
        public void ANameThatIsNotAPlainFileNameIsRefused()
        {
            // The leading "../" would place the file one level above Download; the reply is FAIL
            // and nothing is written there.
            Assert.Equal("FAIL", station.Send("../escaped.txt", new byte[] { 1 }));
            Assert.False(File.Exists(station.Root + "/CHXDTCTY/escaped.txt"));
        }

        [Fact]
        public void UploadsAtTheSameTimeKeepTheirOwnNameAndReply()
        {
            // A package of some MB is stored long enough for refused uploads (no name) to come in meanwhile.
            var package = new byte[3000000];
            new Random(1).NextBytes(package);
            // An upload named GaldevioUpdate.zip is expected in Handle under the name
            // GaldevioUpdated.zip, not in Download.
            string kept = station.Dir("Handle") + "GaldevioUpdated.zip";
            bool stop = false;
            int wrongReplies = 0;
            // Every empty-name upload must be refused; any other reply counts as wrong, including
            // null from a failed connection.
            var other = new Thread(() => { while (!Volatile.Read(ref stop)) if (station.Send("", new byte[] { 1 }) != "FAIL") wrongReplies++; });
            other.Start();
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    // Deleting first means each round's comparison checks a fresh write.
                    File.Delete(kept);
                    Assert.Equal("RECEIVED", station.Send("GaldevioUpdate.zip", package));
                    Assert.Equal(package, File.ReadAllBytes(kept));
                }
            }
            finally
            {
                // Stops the other thread even when an assert fails, so it does not keep sending
                // during later tests.
                Volatile.Write(ref stop, true);
                other.Join();
            }
            Assert.Equal(0, wrongReplies);
        }
    }
}
