using System.IO;
using Xunit;

namespace LordaRix.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ReadINISetting_GivesTheKeysValueOrEmpty()
        {
            string ini = Path.GetTempFileName();
            File.WriteAllText(ini, "[Other]\nMode=wrong\n[Settings]\nName=first\nmode = Silent\n");
            try
            {
                Assert.Equal("Silent", Common.ReadINISetting(ini, "settings", "Mode"));
                Assert.Equal("", Common.ReadINISetting(ini, "Settings", "Missing"));
            }
            finally
            {
                File.Delete(ini);
            }
        }
    }
}
