using System;
using System.IO;
using Xunit;

namespace LordaRix.Tests
{
    public class McAfeeAPITests : IDisposable
    {
        private readonly string summaryFile = Path.GetTempFileName();
        private readonly string statusFile = Path.GetTempFileName();

        public McAfeeAPITests()
        {
            Environment.SetEnvironmentVariable("MCSYSSECCHECK_SUMMARY_FILE", summaryFile);
            Environment.SetEnvironmentVariable("MCSYSSECCHECK_STATUS_FILE", statusFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MCSYSSECCHECK_SUMMARY_FILE", null);
            Environment.SetEnvironmentVariable("MCSYSSECCHECK_STATUS_FILE", null);
            File.Delete(summaryFile);
            File.Delete(statusFile);
        }

        private void WriteStatus(string expired, string trial, string daysSinceExpiry, string daysLeft)
        {
            File.WriteAllText(statusFile, "<status><mcafeeSubscriptionstatus><expirydetails expired=\"" + expired + "\" trial=\"" + trial
                + "\" days-since-expiry=\"" + daysSinceExpiry + "\" days-left=\"" + daysLeft + "\" /></mcafeeSubscriptionstatus></status>");
        }

        [Fact]
        public void GetAVProducts_ListsAVProductsAndGivesTheMatchedOneItsExpiry()
        {
            File.WriteAllText(summaryFile, "<summary>"
                + "<productdetails product-type=\"AV\" product-name=\"Other Antivirus\" product-status=\"1\" signature-status=\"0\" />"
                + "<productdetails product-type=\"FW\" product-name=\"McAfee Firewall\" product-status=\"0\" signature-status=\"1\" />"
                + "<productdetails product-type=\"AV\" product-name=\"McAfee LiveSafe\" product-status=\"3\" signature-status=\"1\" />"
                + "</summary>");
            WriteStatus("0", "1", "0", "42");
            McAfeeAPI api = new McAfeeAPI();

            McAfeeAPI.AVProduct[] products = api.GetAVProducts();

            Assert.Equal(2, products.Length);
            Assert.Equal("Other Antivirus", products[0].Name);
            Assert.Equal(McAfeeAPI.AVProduct.StatusType.Off, products[0].Status);
            Assert.False(products[0].SignatureUpToDate);
            Assert.Null(products[0].McAfeeStatus);
            Assert.Equal(McAfeeAPI.AVProduct.StatusType.Expired, products[1].Status);
            Assert.True(products[1].SignatureUpToDate);
            Assert.True(products[1].McAfeeStatus.IsActive);
            Assert.False(products[1].McAfeeStatus.IsPaid);
            Assert.Equal(42, products[1].McAfeeStatus.DaysLeft);
        }

        [Fact]
        public void GetMcAfeeStatus_ReadsTheExpiryDetails()
        {
            WriteStatus("1", "1", "12", "0");

            McAfeeAPI.McAfeeStatusInfo status = new McAfeeAPI().GetMcAfeeStatus();

            Assert.False(status.IsActive);
            Assert.Equal(12, status.DaysSinceExpiry);
            Assert.Equal(0, status.DaysLeft);
        }

        [Theory]
        [InlineData("<summary><productdetails", "")]
        [InlineData(null, "Return code from GetSummaryProtectionStatus: 80004005")]
        public void GetAVProducts_FailureGivesNullAndTheReason(string summary, string reason)
        {
            if (summary == null)
            {
                File.Delete(summaryFile);
            }
            else
            {
                File.WriteAllText(summaryFile, summary);
            }
            McAfeeAPI api = new McAfeeAPI();

            Assert.Null(api.GetAVProducts());
            Assert.StartsWith(reason, api.ExceptionString);
            Assert.NotEqual("", api.ExceptionString);
        }

        [Fact]
        public void GetMcAfeeStatus_WithoutExpiryDetails_GivesNull()
        {
            File.WriteAllText(statusFile, "<status><mcafeeSubscriptionstatus /></status>");
            McAfeeAPI api = new McAfeeAPI();

            Assert.Null(api.GetMcAfeeStatus());
            Assert.StartsWith("mcafeeSubscriptionstatus/expirydetails node doesn't exist", api.ExceptionString);
        }
    }
}
