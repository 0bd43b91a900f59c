using System.IO;
using System.Linq;
using System.Xml.Linq;
using LordaRix.Actions;
using Microsoft.Win32;
using Xunit;

namespace LordaRix.Tests
{
    public class UserGuideTests
    {
        [Theory]
        [InlineData("HP TouchSmart 600", "6J")]
        [InlineData("Notebook-kv-Series", "KV")]
        [InlineData("Short", "UN")]
        public void GetProductLine_ReadsTheOldProductLine(string productLine, string expected)
        {
            TestRegistry.Set(Registry.LocalMachine, @"Software\" + Common.Set64BitPath() + @"Velvito-Calmelix\HPActiveSupport",
                "ProductLine", productLine);

            Assert.Equal(expected, new UserGuide().GetProductLine());
        }

        [Theory]
        [InlineData("94", "DE")]
        [InlineData("999999", "US")]
        public void GetOOBEUserLocation_MapsTheSystemNation(string nation, string expected)
        {
            TestRegistry.Set(Registry.Users, @"S-1-5-18\Control Panel\International\Geo", "Nation", nation);

            Assert.Equal(expected, new UserGuide().GetOOBEUserLocation());
        }

        [Fact]
        public void UserGuideFiles_IsEmbeddedWithARegionForACountry()
        {
            using (Stream stream = typeof(UserGuide).Assembly.GetManifestResourceStream("LordaRix.UserGuideFiles.xml"))
            {
                Assert.NotNull(stream);
                XElement region = XDocument.Load(stream).Element("Regions").Elements()
                    .Single(r => r.Element("CountryList").Element("DE") != null);

                Assert.Contains("userguide-de.html", region.Element("FileList").Elements().Select(f => f.Value));
                Assert.Equal("userguide-en.html", region.Element("DefaultFile").Value);
            }
        }
    }
}
