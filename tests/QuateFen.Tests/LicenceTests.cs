using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LicenseServerStandIn;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// A test that writes the licence files. They live in %APPDATA%\QuateFenData, which Mono takes
    /// from XDG_CONFIG_HOME (so the test points it at a temporary directory); on .NET Framework the
    /// folder (and the HKCU registry key TimeGuard reads) cannot be moved, so there the test is
    /// skipped rather than touch a real licence.
    /// </summary>
    public sealed class LicenceFilesFactAttribute : FactAttribute
    {
        public LicenceFilesFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") == null)
                Skip = "The licence files sit in the user's real %APPDATA% on .NET Framework; this test runs under Mono only.";
        }
    }

    /// <summary>
    /// One temporary %APPDATA% for the licence tests. LicenseManager keeps its state in statics, so
    /// these tests run one after the other in their own collection.
    /// </summary>
    public sealed class LicenceAppData
    {
        public string Root { get; }
        public string LicenceFolder => Path.Combine(Root, "QuateFenData");

        public LicenceAppData()
        {
            Root = Path.Combine(Path.GetTempPath(), "quatefen-licence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            if (Type.GetType("Mono.Runtime") != null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        }
    }

    [CollectionDefinition("Licence")]
    public sealed class LicenceCollection : ICollectionFixture<LicenceAppData> { }

    [Collection("Licence")]
    public class LicenceTests
    {
        private readonly LicenceAppData _appData;

        public LicenceTests(LicenceAppData appData)
        {
            _appData = appData;
        }

        private string LicenceFile => Path.Combine(_appData.LicenceFolder, "MatrixLicense.dat");

        private static void AssertNotActive()
        {
            Assert.Equal(MatrixVersion.Lite, LicenseManager.ActiveVersion);
            Assert.False(LicenseManager.StatusMessage.StartsWith("Active", StringComparison.Ordinal));
            Assert.Equal(MatrixVersion.Lite, AppPermissions.CurrentVersion);
            Assert.Equal("Lite (Restricted)", AppPermissions.LicenseName);
        }

        [LicenceFilesFact]
        public void NoLicenceFile_IsNotActive_AndTheGateIsDue()
        {
            Assert.StartsWith(_appData.Root, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (File.Exists(LicenceFile)) File.Delete(LicenceFile);

            Assert.True(LicenseGate.IsDue(out string message));
            Assert.Null(message);

            AssertNotActive();
            Assert.Equal("ملف الترخيص غير موجود.", LicenseManager.StatusMessage);
        }

        [LicenceFilesFact]
        public void MalformedLicenceFile_IsRefused()
        {
            DpapiStore.SaveString(LicenceFile, "Pro|not-a-number|1000");

            LicenseManager.LoadAndValidateLicense();

            AssertNotActive();
            Assert.Equal("خطأ في ملف الترخيص (Tampred File).", LicenseManager.StatusMessage);
        }

        [LicenceFilesFact]
        public void ExpiredTrialLicence_IsRefused()
        {
            DateTime now = DateTime.Now;
            // Trial, ended yesterday; the periodic check is not due yet.
            DpapiStore.SaveString(LicenceFile, "Trial|" + now.AddDays(-1).Ticks + "|50|" + now.AddDays(-8).Ticks
                + "|" + now.AddDays(5).Ticks + "|7");

            LicenseManager.LoadAndValidateLicense();

            AssertNotActive();
            Assert.Equal("انتهت الفترة التجريبية.", LicenseManager.StatusMessage);
        }

        [LicenceFilesFact]
        public void LicenceWhosePeriodicCheckIsDue_IsRefused_AndDeleted()
        {
            DateTime now = DateTime.Now;
            DpapiStore.SaveString(LicenceFile, "Pro|" + DateTime.MaxValue.Ticks + "|1000|" + now.AddDays(-31).Ticks
                + "|" + now.AddDays(-1).Ticks + "|30");

            LicenseManager.LoadAndValidateLicense();

            AssertNotActive();
            Assert.False(File.Exists(LicenceFile));
        }

        /// <summary>
        /// Only the rollback path is taken: it reads HKCU (under Mono, files in $HOME/.mono/registry,
        /// a folder the test cannot move) and writes nothing there; a clean run would write "lr".
        /// </summary>
        [LicenceFilesFact]
        public void TimeGuard_NoticesAClockSetBack_AndATrialIsBlocked()
        {
            // The last run is stored as an hour from now: to the guard, the clock went back an hour.
            string lastRun = Path.Combine(_appData.LicenceFolder, "last_run.dat");
            DpapiStore.SaveString(lastRun, DateTime.UtcNow.AddHours(1).ToString("u"));

            string reason;
            Assert.True(TimeGuard.DetectRollback(out reason));
            Assert.False(string.IsNullOrEmpty(reason));

            GuardDecision decision = LicensePolicyGuard.Evaluate(MatrixVersion.Trial);
            Assert.Equal(GuardResult.Block, decision.Result);
            Assert.True(decision.Strikes >= 1);
            Assert.Equal(decision.Strikes, UsageStateStore.Load().Strikes);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void LicenceServer_ThatRefuses_IsReadAsRefused()
        {
            using (var server = new RefusingLicenseServer(FreePort()))
            {
                CentralLicenseClient.TestBaseUrl = server.BaseUrl;
                try
                {
                    var lookup = CentralLicenseClient.Lookup("ABCD-1234", "device-1");
                    Assert.True(lookup.Transport);
                    Assert.False(lookup.Found);
                    Assert.Null(lookup.Serial);

                    Assert.Equal(SerialHandler.SerialCheckState.Invalid, SerialHandler.CheckSerialState("device-1", "ABCD-1234"));
                    Assert.Null(SerialHandler.GetSerial("ABCD-1234", "device-1"));

                    var bind = CentralLicenseClient.Bind("ABCD-1234", new Dictionary<string, object> { { "DeviceId", "device-1" } });
                    Assert.True(bind.Transport);
                    Assert.False(bind.Ok);
                    Assert.NotEmpty(bind.Rejected);

                    Assert.Null(SerialHandler.UpdateSerial(null, new Serial { Code_2026 = "ABCD-1234", DeviceId = "device-1" }));
                    Assert.True(server.Requests >= 5);
                }
                finally
                {
                    CentralLicenseClient.TestBaseUrl = null;
                }
            }
        }
    }
}
