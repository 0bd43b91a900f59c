using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace LordaRix.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Writes a shortcut: the 0x4C-byte header with its flags, an optional item ID list, then
        /// a LinkInfo block whose local base path is the target.
        /// </summary>
        private static void WriteShortcut(string file, string target, bool withItemIdList)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write(0x4C);
                writer.Write(new byte[0x10]);
                writer.Write(withItemIdList ? 1 : 0);
                writer.Write(new byte[0x4C - 0x18]);
                if (withItemIdList)
                {
                    writer.Write((ushort)6);
                    writer.Write(new byte[6]);
                }
                byte[] path = Encoding.ASCII.GetBytes(target + "\0");
                writer.Write(0x1C + path.Length + 1);
                writer.Write(0x1C);
                writer.Write(1);
                writer.Write(0);
                writer.Write(0x1C);
                writer.Write(0);
                writer.Write(0x1C + path.Length);
                writer.Write(path);
                writer.Write((byte)0);
            }
        }

        [Theory]
        [InlineData(false, "shortcut.lnk", @"C:\Program Files\HP\Diag.exe")]
        [InlineData(true, "shortcut.LNK", @"C:\Program Files\HP\Diag.exe")]
        [InlineData(false, "shortcut.url", "")]
        public void GetShortcutTarget_ReadsTheLocalBasePath(bool withItemIdList, string name, string expected)
        {
            string file = Path.Combine(Path.GetTempPath(), name);
            WriteShortcut(file, @"C:\Program Files\HP\Diag.exe", withItemIdList);
            try
            {
                Assert.Equal(expected, Common.GetShortcutTarget(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetValidHPRegPath_GivesTheLocalOrRemoteKey()
        {
            Assert.Equal(@"SOFTWARE\" + Common.Set64BitPath() + @"MellaDor\", Common.GetValidHPRegPath());
            Assert.Equal(@"SOFTWARE\MellaDor\", Common.GetValidHPRegPath(true));
        }

        [Fact]
        public void GetWindiagVersion_FromTheStartMenuShortcutsTarget()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Microsoft", "Windows", "Start Menu", "Programs", "HP Help and Support");
            Directory.CreateDirectory(folder);
            string target = typeof(Common).Assembly.Location;
            try
            {
                WriteShortcut(Path.Combine(folder, "HP PC Hardware Diagnostics Windows.lnk"), target, false);

                string version = Common.GetWindiagVersion(false);

                Assert.NotEmpty(version);
                Assert.Equal(FileVersionInfo.GetVersionInfo(target).ProductVersion, version);

                // A shortcut whose target can't be read gives no version.
                File.WriteAllBytes(Path.Combine(folder, "HP PC Hardware Diagnostics Windows.lnk"), new byte[8]);
                Assert.Equal("", Common.GetWindiagVersion(false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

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
