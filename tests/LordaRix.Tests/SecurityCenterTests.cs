using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace LordaRix.Tests
{
    public class SecurityCenterTests : IDisposable
    {
        private readonly string healthFile = Path.GetTempFileName();

        public SecurityCenterTests()
        {
            Environment.SetEnvironmentVariable("WSC_HEALTH_FILE", healthFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WSC_HEALTH_FILE", null);
            File.Delete(healthFile);
        }

        [Fact]
        public void GetComputerStatus_MapsEachProvidersHealth()
        {
            // 0x20 answers a value outside the enum and 0x40 is not listed: both are UNKNOWN.
            File.WriteAllText(healthFile, "0x1=0\n0x2=1\n0x4=2\n0x8=3\n0x10=4\n0x20=9\n");

            Dictionary<string, string> status = SecurityCenter.GetComputerStatus();

            Assert.Equal(new Dictionary<string, string>
            {
                { "FIREWALL", "WSC_SECURITY_PROVIDER_HEALTH_GOOD" },
                { "AUTOUPDATE_SETTINGS", "WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED" },
                { "ANTIVIRUS", "WSC_SECURITY_PROVIDER_HEALTH_POOR" },
                { "ANTISPYWARE", "WSC_SECURITY_PROVIDER_HEALTH_SNOOZE" },
                { "INTERNET_SETTINGS", "WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN" },
                { "USER_ACCOUNT_CONTROL", "WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN" },
                { "SERVICE", "WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN" },
            }, status);
        }

        [Fact]
        public void ChangeHandler_IsCalledOnChangeAndRegisteredOnceAtATime()
        {
            File.WriteAllText(healthFile, "0x1=0\n");
            ManualResetEvent changed = new ManualResetEvent(false);
            SecurityCenter.WscChangedNotification handler = param => changed.Set();
            SecurityCenter.RegisterForWscChange(ref handler);
            try
            {
                SecurityCenter.WscChangedNotification second = SecurityCenter.ScStatusChangedHandler;
                Assert.Throws<ApplicationException>(() => SecurityCenter.RegisterForWscChange(ref second));

                Thread.Sleep(50);
                File.WriteAllText(healthFile, "0x1=2\n");

                Assert.True(changed.WaitOne(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                SecurityCenter.UnRegisterForWscChange();
            }
            SecurityCenter.WscChangedNotification again = SecurityCenter.ScStatusChangedHandler;
            SecurityCenter.RegisterForWscChange(ref again);
            SecurityCenter.UnRegisterForWscChange();
        }
    }
}
