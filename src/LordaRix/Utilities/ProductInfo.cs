using System;
using System.Management;
using HP.SupportFramework.Common.Utilities;

namespace LordaRix.Utilities
{
    class ProductInfo
    {
        /// <summary>
        /// The local machine's serial number from WMI's Win32_BIOS, or empty when it can't be read.
        /// </summary>
        public static string LocalHostSN
        {
            get
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                    {
                        foreach (ManagementObject bios in searcher.Get())
                        {
                            return Convert.ToString(bios["SerialNumber"]).Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ProductInfo - LocalHostSN - Exception: " + ex.Message, DebugLog.IndentType.None);
                    }
                }
                return string.Empty;
            }
        }
    }
}
