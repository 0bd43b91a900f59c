using System;
using LordaRix.Utilities;
using Microsoft.Win32;
using Xunit;

namespace LordaRix.Tests
{
    public class ParserTests
    {
        private const string UrlMarker = "In RegURL, the url is:";
        private const string Redirector = "https://support.example.com/redirector";
        private static readonly string Wow = IntPtr.Size == 8 ? "WOW6432Node\\" : "";

        public ParserTests()
        {
            TestRegistry.Set(Registry.LocalMachine, @"Software\" + Wow + @"HP\HPActiveSupport\Devices",
                "ProductNumber", "X1A23EA", "ProductName", "Test Book 14", "ProductLineCode", "KV",
                "ProductSeriesOid", "4321", "WarrantyURL", "https://example.com/warranty?id=1");
            TestRegistry.Set(Registry.LocalMachine, @"Software\" + Wow + @"HP\HPActiveSupport\HPHC", "Lang", "de-DE");
            TestRegistry.Set(Registry.LocalMachine, @"Software\HP\HPActiveSupport", "Version", "9.3.1.0");
            TestRegistry.Set(Registry.CurrentUser, @"Control Panel\International\Geo", "Nation", "94");
        }

        private static string Run(params string[] args)
        {
            using (LogCapture log = new LogCapture())
            {
                // Mono can't open an address (see README): the address is read from the log.
                Record.Exception(() => new Parser().ParseArguments(args));
                return log.After(UrlMarker) ?? log.After("LaunchRedirector() - url: ");
            }
        }

        [Fact]
        public void RegURL_LocalDevice_OpensRedirectorWithDeviceQuery()
        {
            string url = Run("/RegURL", "Warranty", "", "WarrantyURL");

            Assert.Equal(Redirector + "?PNumber=X1A23EA&PName=Test+Book+14&PL=KV&Country=DE&Lang=de&Context=Warranty&sOID=4321&Source=HPSA9.3"
                + "&NextUrl=" + "https%3a%2f%2fexample.com%2fwarranty%3fid%3d1", url);
        }

        [Fact]
        public void Options_BeforeAndAfterTheAction_AreSetAsRegURLReadsThem()
        {
            string url = Run("/ccc", "FR", "/RegURL", "Support", "/SN", "5CD1234XYZ", "/SEARCH", "no power & fan");

            Assert.True(Parser.IsUsingCCC);
            Assert.Equal("FR", Parser.GetCCC());
            Assert.True(Parser.IsSendingSerialNumber);
            Assert.Equal("5CD1234XYZ", Parser.serialNumber);
            Assert.Equal(Redirector + "?PNumber=X1A23EA&SerialNumber=5CD1234XYZ&PName=Test+Book+14&PL=KV&Country=FR&Lang=de&Context=Support"
                + "&sOID=4321&Search=no+power+%26+fan&Source=HPSA9.3&NextUrl=", url);
        }

        [Fact]
        public void Options_NoEncodeAndSerialWithoutValue()
        {
            string url = Run("/RegURL", "Support", "/SN", "/Search", "no power & fan", "/NoEncode");

            Assert.True(Parser.doNotneedencode);
            Assert.True(Parser.IsSendingSerialNumber);
            Assert.Null(Parser.serialNumber);
            // WMI throws under Mono, so the local serial number is empty.
            Assert.Contains("&SerialNumber=&PName=", url);
            Assert.Contains("&Search=no power & fan&", url);
        }

        [Fact]
        public void RegURL_RemoteDevice_IsReadFromTheCurrentUsersDevices()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + Wow + @"HP\HPActiveSupport\Devices\REMOTE1", false);
            TestRegistry.Set(Registry.CurrentUser, @"Software\HP\HPSF\Devices\REMOTE1",
                "ProductNumber", "R2B45UA", "ProductName", "Remote Desk", "ProductLineCode", "TA", "ProductSeriesOid", "77");

            string url = Run("/RegURL", "Drivers", "REMOTE1");

            Assert.Equal(Redirector + "?PNumber=R2B45UA&PName=Remote+Desk&PL=TA&Country=DE&Lang=de&Context=Drivers&sOID=77&Source=HPSA9.3&NextUrl=", url);
        }

        [Fact]
        public void RegURL_MachineDeviceWithoutProductLine_AndNoUserKey_KeepsItsData()
        {
            TestRegistry.Set(Registry.LocalMachine, @"Software\" + Wow + @"HP\HPActiveSupport\Devices\REMOTE2",
                "ProductNumber", "M3C67AA", "ProductName", "Machine Desk", "ProductSeriesOid", "88");
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\HP\HPSF\Devices\REMOTE2", false);

            string url = Run("/RegURL", "Drivers", "REMOTE2");

            Assert.Equal(Redirector + "?PNumber=M3C67AA&PName=Machine+Desk&PL=&Country=DE&Lang=de&Context=Drivers&sOID=88&Source=HPSA9.3&NextUrl=", url);
        }

        [Fact]
        public void RegURL_DeviceWithoutData_LaunchesTheRedirector()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\HP\HPSF\Devices\UNKNOWN9", false);

            Assert.Equal(Redirector + "?Context=Warranty", Run("/RegURL", "Warranty", "UNKNOWN9"));
        }

        [Fact]
        public void RegURL_WithoutContext_OpensNothing()
        {
            Assert.Null(Run("/RegURL", "/CCC", "FR"));
            Assert.True(Parser.IsUsingCCC);
        }

        [Fact]
        public void UnknownSwitches_DoNothing()
        {
            Run("/CCC", "FR");
            using (LogCapture log = new LogCapture())
            {
                new Parser().ParseArguments(new[] { "/Help", "RegURL", "-SN" });

                Assert.Null(log.After(UrlMarker));
                Assert.Null(log.After("LaunchRedirector"));
            }
            Assert.False(Parser.IsUsingCCC);
            Assert.False(Parser.IsSendingSerialNumber);
        }

        [Fact]
        public void UserGuide_IsDispatched()
        {
            // LaunchUserGuide names ErrorWindow, a WPF window: Mono can't compile it without
            // PresentationFramework, so reaching it shows as that load failing.
            Exception thrown = Record.Exception(() => new Parser().ParseArguments(new[] { "/userguide" }));

            Assert.IsType<System.IO.FileNotFoundException>(thrown);
            Assert.Contains("PresentationFramework", thrown.Message);
        }
    }
}
