using System;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using HP.SupportFramework.Common.Utilities;

namespace LordaRix.Utilities
{
    class ProcessLauncherHelper
    {
        /// <summary>
        /// The redirector's base address, from the appSettings key RedirectorURL of the program's
        /// settings. The file is opened by name: under Mono, ConfigurationManager.AppSettings turns
        /// to the web settings once System.Web's HttpUtility has been used.
        /// </summary>
        public static string getRedirectorURL()
        {
            KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["RedirectorURL"];
            return setting == null ? null : setting.Value;
        }

        /// <summary>
        /// Opens the redirector with the context as its query, for when no device data was found.
        /// </summary>
        public static void LaunchRedirector(string context)
        {
            string url = getRedirectorURL() + "?Context=" + HttpUtility.UrlEncode(context);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ProcessLauncherHelper - LaunchRedirector() - url: " + url, DebugLog.IndentType.None);
            }
            LaunchProcess(new ProcessStartInfo(url));
        }

        /// <summary>
        /// Starts the process; a failure is logged, not thrown.
        /// </summary>
        public static void LaunchProcess(ProcessStartInfo startInfo)
        {
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("ProcessLauncherHelper - LaunchProcess() - " + startInfo.FileName + " - Exception: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }
    }
}
