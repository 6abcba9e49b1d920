using System.IO;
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

            Assert.Equal("RECEIVED", station.Send("shift.txt", new byte[] { 4 }));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(station.Dir("Download") + "shift.txt"));
        }

        [Fact]
        public void ANameThatIsNotAPlainFileNameIsRefused()
        {
            Assert.Equal("FAIL", station.Send("../escaped.txt", new byte[] { 1 }));
            Assert.False(File.Exists(station.Root + "/CHXDTCTY/escaped.txt"));
        }
    }
}
