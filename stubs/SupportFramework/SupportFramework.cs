/*
 * Stand-in for the support framework library that LordaRix and ProductConfig import, which can't
 * be had here. It holds only the members that the program calls: the debug log, the URL check and
 * the product number and name read from the machine's BIOS values.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace HP.SupportFramework.Common.Utilities
{
    public static class DebugLog
    {
        public enum IndentType { None }

        /// <summary>
        /// Logging is on while the environment variable LORDARIX_DEBUG is 1.
        /// </summary>
        public static bool IsDebug
        {
            get { return Environment.GetEnvironmentVariable("LORDARIX_DEBUG") == "1"; }
        }

        public static void LogDebugMessage(string message)
        {
            LogDebugMessage(message, IndentType.None);
        }

        /// <summary>
        /// Writes the message to the trace listeners.
        /// </summary>
        public static void LogDebugMessage(string message, IndentType indent)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message);
        }
    }
}

namespace HP.SupportFramework.Common.Security
{
    public static class FieldValidator
    {
        /// <summary>
        /// True for an absolute http or https address that carries a query.
        /// </summary>
        public static bool IsValidURLWithQuery(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && uri.Query.Length > 1;
        }
    }
}

namespace HP.SupportFramework.Common.SystemInformation
{
    public class HPSystemInformation
    {
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

        public string ProductNumber
        {
            get { return ReadBiosValue("SystemSKU"); }
        }

        public string ProductName
        {
            get { return ReadBiosValue("SystemProductName"); }
        }

        private static string ReadBiosValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BiosKey))
            {
                return key == null ? string.Empty : Convert.ToString(key.GetValue(name, string.Empty));
            }
        }
    }
}
