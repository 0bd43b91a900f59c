using System;
using System.Collections.Generic;
using System.IO;
using ProductConfig;
using Xunit;

namespace LordaRix.Tests
{
    public class EventRecordsTests : IDisposable
    {
        private const string BCROut = "<BatteryTest>"
            + "<Result instance=\"0\"><ResultCode>0</ResultCode><SerialNumber>BAT-01</SerialNumber></Result>"
            + "<Result instance=\"1\"><ResultCode>4</ResultCode><SerialNumber>BAT-02</SerialNumber><FailureID>FX7</FailureID></Result>"
            + "</BatteryTest>";

        // Where the code looks: CommonApplicationData + \MellaDor\HP Support Framework\Devices\,
        // /usr/share under Mono, with the backslashes mapped by MONO_IOMAP=all.
        private readonly string devices = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "MellaDor", "HP Support Framework", "Devices");

        public EventRecordsTests()
        {
            Directory.CreateDirectory(devices);
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(devices)), true);
        }

        private static void AssertBatteries(IList<Dictionary<string, string>> batteries)
        {
            Assert.Equal(2, batteries.Count);
            Assert.Equal(new Dictionary<string, string> { { "instance", "0" }, { "ResultCode", "0" }, { "SerialNumber", "BAT-01" } }, batteries[0]);
            Assert.Equal(new Dictionary<string, string> { { "instance", "1" }, { "ResultCode", "4" }, { "SerialNumber", "BAT-02" }, { "FailureID", "FX7" } }, batteries[1]);
        }

        [Fact]
        public void GetBCROutAttributes_ReadsEachBatteryOrNothingWithoutTheFile()
        {
            string file = Path.Combine(devices, "test-bcrout.xml");
            File.WriteAllText(file, BCROut);

            AssertBatteries(EventRecords.GetBCROutAttributes(file));
            File.Delete(file);
            Assert.Empty(EventRecords.GetBCROutAttributes(file));
        }

        [Fact]
        public void GetSimulateCEEmentAttributes_ReadsTheBatteryOrTheDiskFiles()
        {
            File.WriteAllText(Path.Combine(devices, "BCROut.xml"), BCROut);
            File.WriteAllText(Path.Combine(devices, "HDDSimulateEvent.xml"),
                "<Event><attribute name=\"Category\" value=\"HDD\" /><Data><attribute name=\"ErrorId\" value=\"E12\" />"
                + "<attribute name=\"Category\" value=\"ignored\" /></Data></Event>");
            File.WriteAllText(Path.Combine(devices, "HDDSimulateEvent1.xml"), "<Event><attribute name=\"FailureId\" value=\"F3\" /></Event>");

            AssertBatteries(EventRecords.GetSimulateCEEmentAttributes(true));
            IList<Dictionary<string, string>> disks = EventRecords.GetSimulateCEEmentAttributes(false);

            Assert.Equal(2, disks.Count);
            Assert.Equal(new Dictionary<string, string> { { "Category", "HDD" }, { "ErrorId", "E12" } }, disks[0]);
            Assert.Equal(new Dictionary<string, string> { { "FailureId", "F3" } }, disks[1]);
        }
    }
}
