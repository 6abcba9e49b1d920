/*
 * Tests that closing the main form hides it to a tray icon instead of disposing it, and that the
 * open menu item brings it back. They also check that a second single-instance start is refused
 * and makes the first instance show its window, and that startup registration writes and then
 * removes a value under the current user's Run key. A shared Station fixture runs each call on the
 * UI thread and reads fields by name.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace JalreNia.Tests
{
    [Collection("station")]
    public class WindowTests
    {
        readonly Station station;
        public WindowTests(Station station) { this.station = station; }

        /// <summary>
        /// All three conditions must hold: the form is hidden, it is off the taskbar, and the tray
        /// icon is visible. Shown requires the opposite of each.
        /// </summary>
        bool InTray()
        {
            return station.Ui(() => !station.Form.Visible && !station.Form.ShowInTaskbar && ((NotifyIcon)station.Field("notifyAutoUpdate")).Visible);
        }

        bool Shown()
        {
            return station.Ui(() => station.Form.Visible && station.Form.ShowInTaskbar && !((NotifyIcon)station.Field("notifyAutoUpdate")).Visible);
        }

        [Fact]
        public void ClosingTheWindowKeepsTheUpdaterInTheTrayAndOpenBringsItBack()
        {
            station.Ui(() => station.Form.Close());
            Assert.True(InTray());
            // Close is intercepted rather than destroying the form, so the same form is still
            // available to reopen.
            Assert.False(station.Ui(() => station.Form.IsDisposed));
            Assert.NotNull(station.Ui(() => ((NotifyIcon)station.Field("notifyAutoUpdate")).Icon));

            station.Ui(() => ((ToolStripMenuItem)station.Field("openToolStripMenuItem")).PerformClick());
            Assert.True(Shown());
        }

        [Fact]
        public void ASecondStartShowsTheRunningWindowInsteadOfOpeningAnother()
        {
            // The first Start claims the instance, and a second Start fails while that claim is
            // held. Stop in the finally block releases it for later tests even if an assertion
            // fails.
            Assert.True(SingleInstance.Start());
            try
            {
                Assert.False(SingleInstance.Start());
                station.Ui(() => station.Form.Close());
                Assert.True(InTray());

                SingleInstance.ShowFirstInstance();
                // The show request is not checked immediately, so Shown is polled through WaitFor,
                // with 10 as the limit.
                Station.WaitFor(Shown, 10, "the running window was not shown");
            }
            finally
            {
                SingleInstance.Stop();
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunValue()
        {
            const string run = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            Assert.True((bool)station.Call("RunOnStartup", "AutoSendMail", "C:\\CHXDTCTY\\AutoSendMail\\AutoSendMail.exe"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run))
                Assert.Equal("C:\\CHXDTCTY\\AutoSendMail\\AutoSendMail.exe", key.GetValue("AutoSendMail"));

            Assert.True((bool)station.Call("RemoveFromStartup", "AutoSendMail", null));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run))
                Assert.Null(key.GetValue("AutoSendMail"));
        }
    }
}
