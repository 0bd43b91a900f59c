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
    }
}
