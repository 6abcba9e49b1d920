/*
 * Drives the form's database methods through reflection and checks their effects with direct
 * queries. It covers the UpdatedProgress flag in MD.Sysparams, event rows in CHXD.Eventlog, and
 * running an update script with its success or error message.
 */
using System;
using System.IO;
using Xunit;

namespace JalreNia.Tests
{
    /// <summary>The updater's SQL Server calls against the SQL Server stand-in, with the SQL login of init.xml.</summary>
    [Collection("station")]
    public class DatabaseTests
    {
        readonly Station station;
        public DatabaseTests(Station station) { this.station = station; }

        [Fact]
        public void TheFlagIsWrittenAndReadThroughTheFormsOwnMethods()
        {
            // The value is passed as given; reading it back directly shows it reached the
            // database.
            Assert.True((bool)station.Call("SetFlagUpdatedProgress", "19"));
            Assert.Equal("19", station.Flag);

            station.Sql("UPDATE MD.Sysparams SET SysValue = '3' WHERE C = 'UpdatedProgress'");
            // After "3" is stored, the form's reader is expected to return "39" rather than the
            // raw stored value.
            Assert.Equal("39", station.Call("ReadFlagUpdatedProgress"));
        }

        [Fact]
        public void AnEventWrittenWithSqlInsertBecomesOneRowOfCHXDEventlog()
        {
            string description = "Co file cap nhat " + Guid.NewGuid().ToString("N");
            var eventlog = new ClsEventLog();
            eventlog.WriteToEventlog(description, "tcp", "4002", true);
            // The repeated call with identical arguments must not add a second row, as the count
            // of 1 below checks.
            eventlog.WriteToEventlog(description, "tcp", "4002", true);
            // The false argument keeps this event out of the table, so it appears only in
            // Eventlog.dat.
            eventlog.WriteToEventlog(description, "only in the file", "500", false);

            Assert.Equal(1, station.Sql("SELECT COUNT(*) FROM CHXD.Eventlog WHERE Description = '" + description + ";tcp' AND EventCodeID = '4002' AND Status = 1"));
            Assert.Equal(0, station.Sql("SELECT COUNT(*) FROM CHXD.Eventlog WHERE Description LIKE '" + description + ";only%'"));
            Assert.Contains("GaldevioUpdated: " + description + ";only in the file", File.ReadAllText(station.Root + "/CHXDTCTY/GaldevioGateway/TankPumpInventory/Log/Eventlog.dat"));
        }

        [Fact]
        public void TheUpdateScriptRunsOnTheDatabaseAndItsErrorIsReported()
        {
            Assert.Equal("Chạy SQL Script thành công!!!", station.Call("bRunSQLScript", "INSERT INTO CHXD.Eventlog (Description, EventCodeID) VALUES ('from the script', '9001');"));
            Assert.Equal(1, station.Sql("SELECT COUNT(*) FROM CHXD.Eventlog WHERE EventCodeID = '9001'"));

            // A statement on a missing table must come back as the error text with the driver's
            // message appended, not as an exception.
            Assert.StartsWith("Lỗi chạy file script. Nguyên nhân:no such table", (string)station.Call("bRunSQLScript", "DELETE FROM CHXD.Missing;"));
        }
    }
}
