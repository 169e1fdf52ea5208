using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SNMPUsageTracker;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Starts the device program (stubs/Devices) with one device on 127.0.0.161 in a temporary folder.
    /// </summary>
    public class SnmpDeviceFixture : IDisposable
    {
        public const string Address = "127.0.0.161";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "printrelease-snmp-" + Guid.NewGuid().ToString("N"));
        private readonly Process devices;

        public SnmpDeviceFixture()
        {
            devices = ServerFixture.StartMono(Path.Combine(ServerFixture.RepoRoot, "stubs/Devices/bin/Debug/Devices.exe"),
                "--folder \"" + folder + "\" " + Address);
            SNMPUtility snmp = new SNMPUtility();
            snmp.setIPAddress(Address);
            for (int i = 0; i < 50 && snmp.getTotalPageCount() < 0; i++)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Has the device copy pages, as a user at its panel would, and waits until it has started.
        /// </summary>
        public void Copy(SNMPUtility snmp, int pages)
        {
            File.WriteAllText(Path.Combine(folder, Address + ".copy"), pages.ToString());
            Stopwatch started = Stopwatch.StartNew();
            while (!snmp.printerBusy() && started.Elapsed.TotalSeconds < 5)
            {
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            if (!devices.HasExited)
            {
                devices.Kill();
            }
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The device rules the Obrefen app rests on, through its SNMPUtility (001): it waits while the
    /// device is busy before it reads the counters at logout, and sends their growth since login.
    /// </summary>
    public class SnmpTests : IClassFixture<SnmpDeviceFixture>
    {
        private readonly SnmpDeviceFixture device;
        private readonly SNMPUtility snmp = new SNMPUtility();

        public SnmpTests(SnmpDeviceFixture device)
        {
            this.device = device;
            snmp.setIPAddress(SnmpDeviceFixture.Address);
        }

        private void WaitWhileBusy()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (snmp.printerBusy() && waited.Elapsed.TotalSeconds < 10) ;
        }

        [Fact]
        public void BusyWaitEndsWhenTheCopyIsDone()
        {
            Assert.False(snmp.printerBusy());
            device.Copy(snmp, 4);
            Assert.True(snmp.printerBusy());

            WaitWhileBusy();

            Assert.False(snmp.printerBusy());
        }

        [Fact]
        public void LogoutCountsThePagesCopiedSinceLogin()
        {
            Assert.True(snmp.userLogin());
            device.Copy(snmp, 3);
            WaitWhileBusy();

            Dictionary<string, int> used = snmp.userLogout();

            Assert.Equal(3, used["B&WSingleCopyCount"]);
            Assert.Equal(3, used["TotalPageCount"]);
            Assert.Equal(0, used["ColorSingleCopyCount"]);
            Assert.Equal(0, used["B&WSinglePrintCount"]);
        }

        [Fact]
        public void AuthenticationSettingsThatWereSetAreReadBack()
        {
            bool supported, enabled, legacy;
            List<string> settings;
            Assert.True(snmp.SetAuthenticationSettings("127.0.0.1.2507", "printserver", "/AuthServer.asmx", true, false, out settings));

            Assert.True(snmp.GetAuthenticationSettings(out supported, out enabled, out legacy, out settings));
            Assert.True(enabled);
            Assert.False(legacy);
            Assert.Equal(new[] { "printserver", "127.0.0.1.2507", "/AuthServer.asmx" }, settings);

            Assert.True(snmp.SetAuthenticationSettings("", "", "", false, false, out settings));
            Assert.True(snmp.GetAuthenticationSettings(out supported, out enabled, out legacy, out settings));
            Assert.False(enabled);
        }

        [Fact]
        public void LocalLogonAndFeatureLockNeedTheDevicePassword()
        {
            Assert.True(snmp.GetLocalLogon());
            Assert.True(snmp.GetFeaturesAccess());

            Assert.False(snmp.LockFeaturesAccess("wrong"));
            Assert.True(snmp.LockFeaturesAccess("12345678"));
            Assert.True(snmp.EnableLocalLogon("12345678"));
        }
    }
}
