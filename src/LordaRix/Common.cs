/*
 * Static helpers that find folders and registry paths, identify the logged-on user and read
 * version data. Several methods share one chain: GetLoggedOnUserFullName asks WMI for the
 * interactive user's DOMAIN\name, and getLoggedOnUser keeps only the part after the last backslash
 * to build profile folders. GetCurrentUserSID turns the full name into a SID, which
 * GetWindiagVersion uses to open that user's hive under HKEY_USERS. Bitness checks decide the
 * registry node and the Program Files folder. Failures are mostly caught and turned into empty
 * strings, false or the literal text NULL, so callers must check for those values rather than
 * catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using HP.SupportFramework.Common;
using HP.SupportFramework.Common.Utilities;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Text;
namespace LordaRix
{
    class Common
    {
        /// <summary>
        /// The function copies at most nSize characters, including the terminator, and returns how
        /// many it copied; ReadINISetting ignores that count and reads the buffer as it is.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, UInt32 nSize, string lpFileName);
        /// <summary>
        /// Returns the registry node where 32-bit entries are redirected on 64-bit Windows, with
        /// its trailing backslash, so it can be placed between SOFTWARE\ and a key name. It returns
        /// empty on 32-bit systems or if the bitness check throws.
        /// </summary>
        public static string Set64BitPath()
        {
            try {
                return Is64BitSystem ? @"Wow6432Node\" : "";
            }
            catch
            {
                return "";
            }
        }

        public static bool Is64BitSystem
        {
            // Treats the system as 64-bit when notepad.exe exists in SysWOW64 on the system drive,
            // a folder that exists only on 64-bit Windows. The answer does not depend on whether
            // this process itself is 32-bit or 64-bit.
            get { return (System.IO.File.Exists(System.IO.Path.GetPathRoot(System.Environment.SystemDirectory) + "Windows\\syswow64\\notepad.exe")); }
        }
        /// <summary>
        /// Get ProgramData folder path
        /// </summary>
        /// <returns></returns>
        public static string ProgramDataPath()
        {
            // GetFolderPath returns the folder without a trailing backslash, so callers append
            // paths that begin with a backslash.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
        public static string GetProgramFilesPath()
        {
            // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set only for
            // a 32-bit process under WOW64. Either test therefore means a 64-bit OS, and the
            // 32-bit Program Files folder is returned; a 32-bit OS gets the plain ProgramFiles
            // value.
            if  (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");//64bit
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Builds the relative key path for the MellaDor key. The result always ends with a
        /// backslash, so a subkey name can be appended directly.
        /// </summary>
        public static string GetValidHPRegPath(bool isRemote = false)
        {
        #region GetValidProgramDataHPPath
            string basepath = @"SOFTWARE\";
            try
            {
                if (!isRemote)
                {
                    // On a 64-bit local system this gives SOFTWARE\Wow6432Node\MellaDor\, and
                    // otherwise SOFTWARE\MellaDor\. Remote callers always get the second form,
                    // since Is64BitSystem only inspects the local machine.
                    basepath = @"SOFTWARE\" + Set64BitPath() + @"MellaDor\";
                }
                else
                {
                    basepath = @"SOFTWARE\MellaDor\";
                }
                return basepath;
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetValidHPRegPath method:" + ex.Message, DebugLog.IndentType.None);
                }
            }
        #endregion
            // Reached only if the try block throws, so callers get an empty path rather than the
            // bare SOFTWARE\ base.
            return "";
        }
        /// <summary>
        /// Uses one of two lookups. For the packaged app it reads the version from the package key
        /// name in the logged-on user's hive; otherwise it resolves the Start Menu shortcut and
        /// reads the target file's product version. Returns empty when the key, a matching package
        /// or the shortcut is absent.
        /// </summary>
        public static string GetWindiagVersion(bool isUwp)
        {
            string version = string.Empty;
            if (isUwp)
            {
                // The SID is taken from the interactive user, not from the process identity, so
                // the hive searched belongs to that user even when the process runs under another
                // account.
                string userSid = GetCurrentUserSID();
                
                string windiagPath = "\\" + "SOFTWARE\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\Repository\\Packages";
                RegistryKey key = Registry.Users.OpenSubKey(userSid + windiagPath);

                if (key != null)
                {
                    foreach (string subKey in key.GetSubKeyNames())
                    {
                        if (subKey.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                        {
                            string temp = subKey.Substring(subKey.IndexOf("_") + 1);
                            version = temp.Substring(0, temp.IndexOf("_"));
                            break;
                        }
                    }
                    key.Close();
                }
            }
            else
            {
                string path = ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
                if (File.Exists(path))
                {
                    // The version comes from the file the shortcut points to, not from the .lnk
                    // itself. ProductVersion can be null if the target has no version resource.
                    // A target that can't be read or found leaves the version empty.
                    string target = GetShortcutTarget(path);
                    if (File.Exists(target))
                    {
                        version = FileVersionInfo.GetVersionInfo(target).ProductVersion;
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Gets desktop/start menu shortcut target path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetShortcutTarget(string file)
        {
            // Parses the binary .lnk layout directly rather than through the shell: a fixed
            // 0x4C-byte header, an optional item ID list, then the LinkInfo block, whose local
            // base path is the target. Any failure, including the extension check below, is caught
            // and gives an empty string.
            try
            {
                // The extension check ignores case. A file that is not a .lnk throws here and
                // lands in the catch, so the caller only sees an empty result.
                if (Path.GetExtension(file).ToLower() != ".lnk")
                {
                    throw new Exception("Supplied file must be a .LNK file");
                }

                // The reader's using block also closes this stream when parsing ends or throws.
                FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);
                using (System.IO.BinaryReader fileReader = new BinaryReader(fileStream))
                {
                    fileStream.Seek(0x14, SeekOrigin.Begin);     // Seek to flags
                    uint flags = fileReader.ReadUInt32();        // Read flags
                    fileStream.Seek(0x4c, SeekOrigin.Begin); // Seek to the end of the header
                    if ((flags & 1) == 1)
                    {                      // Bit 1 set means we have to
                                           // skip the shell item ID list
                        UInt16 offset = fileReader.ReadUInt16(); // Read the length of the Shell item ID list
                        fileStream.Seek(offset, SeekOrigin.Current); // Seek past it (to the file locator info)
                    }
                    
                        long fileInfoStartsAt = fileStream.Position; // Store the offset where the file info
                                                                     // structure begins
                        uint totalStructLength = fileReader.ReadUInt32(); // read the length of the whole struct
                        // The LinkInfo block starts with its size, header size, flags and volume
                        // ID offset. Skipping 12 bytes after the size lands on the local base path
                        // offset.
                        fileStream.Seek(0xc, SeekOrigin.Current); // seek to offset to base pathname
                        uint fileOffset = fileReader.ReadUInt32(); // read offset to base pathname
                                                                   // the offset is from the beginning of the file info struct (fileInfoStartsAt)
                        fileStream.Seek((fileInfoStartsAt + fileOffset), SeekOrigin.Begin); // Seek to beginning of
                                                                                    // base pathname (target)
                        long pathLength = (totalStructLength + fileInfoStartsAt) - fileStream.Position - 2; // read
                                                                               // the base pathname. I don't need the 2 terminating nulls.
                        char[] linkTarget = fileReader.ReadChars((int)pathLength); // should be unicode safe
                        // The text is read up to the end of the LinkInfo block, so the string can
                        // hold the base path followed by further null-separated fields.
                        var link = new string(linkTarget);

                        // When a double null is present, everything before it is kept. The span up
                        // to and including the first null after the next pair of backslashes is
                        // dropped, and the rest is appended to the kept part. Without a double
                        // null the raw string is returned unchanged.
                        var begin = link.IndexOf("\0\0");
                        if (begin > -1)
                        {
                            var end = link.IndexOf("\\\\", begin + 2) + 2;
                            end = link.IndexOf('\0', end) + 1;

                            var firstPart = link.Substring(0, begin);
                            var secondPart = link.Substring(end);

                            return firstPart + secondPart;
                        }
                        else
                        {
                            return link;
                        }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetShortcutTarget:" + ex.Message, DebugLog.IndentType.None);
                }
                return "";
            }
        }

        /// <summary>
        /// Builds the local AppData path from the system drive's Users folder and the account name,
        /// so the profile folder is taken to be named after the account. If the user lookup fails,
        /// the path contains a folder named NULL.
        /// </summary>
        public static string LocalAPPDataPath()
        {
            return System.IO.Path.GetPathRoot(System.Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Local";
        }

        /// <summary>
        /// Built the same way as LocalAPPDataPath but for the roaming folder, and always for the
        /// logged-on user rather than for the account running this process.
        /// </summary>
        public static string GetLoggedOnUserAppDataPath()
        {
            return System.IO.Path.GetPathRoot(System.Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Roaming";
        }

        private static string getLoggedOnUser()
        {
            string fullname = GetLoggedOnUserFullName();
            if (!string.IsNullOrEmpty(fullname))
            {
                return fullname.Substring(fullname.LastIndexOf('\\') + 1);   //domain fullname\username ; local fullname\username
            }
            // An empty name becomes the literal text NULL, the same marker the WMI lookup returns
            // when it fails.
            return "NULL";
        }

        private static string GetLoggedOnUserFullName()
        {
            try
            {
                string loggedOnUser = "";
                // The loop keeps the UserName of the last instance returned. If there are no
                // instances, the result stays empty.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_ComputerSystem")))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject managementObject in results)
                    {
                        // If UserName is null, ToString throws and the catch returns NULL.
                        loggedOnUser = managementObject["UserName"].ToString();
                    }
                }
                return loggedOnUser;
            }
            catch
            {
                return "NULL";
            }
        }
        /// <summary>
        /// Get Logged on user info.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserSID()
        {
            try
            {
                // Resolves the WMI user name, not the process token. The NULL marker or a name
                // that cannot be mapped makes Translate throw, and the method then returns an
                // empty string.
                string currentUserInfo = GetLoggedOnUserFullName();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Common - GetCurrentUserSID() - Logged on user name: " + currentUserInfo, DebugLog.IndentType.None);
                }
                string sid = new NTAccount(currentUserInfo).Translate(typeof(SecurityIdentifier)).ToString();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Common - GetCurrentUserSID() - Logged on user sid: " + sid, DebugLog.IndentType.None);
                }
                return sid;
            }
            catch (Exception ex)
            {
                // This failure goes to the console rather than to the debug log.
                Console.WriteLine("Common - GetCurrentUserSID() - Exception - " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Is running as system account
        /// </summary>
        public static bool IsRunningAsSYSTEMAccount()
        {
            // Starts as false, so any exception while reading the token reports a non-SYSTEM
            // account.
            bool isSystem = false;
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    isSystem = identity.IsSystem;
                }
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Common - IsRunningAsSYSTEMAccount() - Exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Common - IsRunningAsSYSTEMAccount() - isSystem: " + isSystem.ToString(), DebugLog.IndentType.None);
            }            
            return isSystem;
        }

        internal static string ReadINISetting(string iniFilePath, string section, string key)
        {
            // The buffer holds 255 characters, so longer values come back truncated. A missing
            // section, key or file gives the empty default.
            StringBuilder returnValue = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", returnValue, 255, iniFilePath);
            return returnValue.ToString();
        }
    }

    /// <summary>
    /// Each property builds on the previous one, so changing the ProgramData root changes all
    /// three. Only Device_ProgramData ends with a backslash: file names can be appended to it
    /// directly, but the other two need a separator.
    /// </summary>
    class ConstantPaths
    {
        /// <summary>
        /// HP ProgramData path
        /// </summary>
        public static string ProgramDataPath
        {
                get { return Common.ProgramDataPath() + @"\HP"; }
        }

        /// <summary>
        /// HP Support Framework ProgramData path
        /// </summary>
        public static string Fwork_PrgramData
        {
            get { return ProgramDataPath + @"\HP Support Framework"; }
        }
        /// <summary>
        /// C:\\ProgramData\\HP\\HP Support Framework\\Devices
        /// </summary>
        public static string Device_ProgramData
        {
            get { return Fwork_PrgramData + @"\Devices\"; }
        }
    }
    /// <summary>
    /// A plain data holder in which every field, dates and IDs included, is kept as text. No
    /// parsing or validation happens here.
    /// </summary>
    public class Event
    {
        public string Index { get; set; }
        public string Category { get; set; }
        public string ComponentSN { get; set; }
        public string Value { get; set; }
        public string EventDate { get; set; }
        public string ErrorId { get; set; }
        public string FailureId { get; set; }
        public string Data { get; set; }
    }
    /// <summary>
    /// Events has no initial value, so it is null until it is assigned.
    /// </summary>
    public class BatteryHDDEvents
    {
        public IList<Event> Events { get; set; }
    }
}
