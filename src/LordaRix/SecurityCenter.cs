/*
 * Wraps the Windows Security Center API in wscapi.dll to read the health of each provider and to
 * receive change notifications. GetSecurityProviderHealth turns the raw health integer into the
 * enum, and GetComputerStatus calls it for every single-provider flag to build a table of names
 * and health values. Only one callback can be registered at a time: RegisterForWscChange pins the
 * delegate in the static GCHandle and stores the native handle. UnRegisterForWscChange must run
 * before another handler can be registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace LordaRix
{
    public static class SecurityCenter
    {
        /// <summary>
        /// The list of security products exposed to the application
        /// </summary>
        [FlagsAttribute]
        public enum WSC_SECURITY_PROVIDER
        {
            /// <summary>
            /// Each provider is one bit, and ALL (0x7F) is the union of all seven. NONE is zero;
            /// GetComputerStatus skips it along with ALL.
            /// </summary>
            WSC_SECURITY_PROVIDER_FIREWALL = 0x1,
            WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = 0x2,
            WSC_SECURITY_PROVIDER_ANTIVIRUS = 0x4,
            WSC_SECURITY_PROVIDER_ANTISPYWARE = 0x8,
            WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = 0x10,
            WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = 0x20,
            WSC_SECURITY_PROVIDER_SERVICE = 0x40,
            WSC_SECURITY_PROVIDER_NONE = 0x0,
            WSC_SECURITY_PROVIDER_ALL = 0x7F
        }

        /// <summary>
        /// The possible status values associated with each security product
        /// </summary>
        [FlagsAttribute]
        public enum WSC_SECURITY_PROVIDER_HEALTH
        {
            
            /// <summary>
            /// The values are consecutive integers rather than bits, so they are matched by
            /// equality, not by masks. UNKNOWN is also the fallback for any result that does not
            /// match.
            /// </summary>
            WSC_SECURITY_PROVIDER_HEALTH_GOOD = 0,
            WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED = 1,
            WSC_SECURITY_PROVIDER_HEALTH_POOR = 2,
            WSC_SECURITY_PROVIDER_HEALTH_SNOOZE = 3,
            WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN = 4
        }

        /// <summary>
        /// GetSecurityProviderHealth ignores this call's return code; only the out value decides
        /// the result.
        /// </summary>
        [DllImport("wscapi.dll")]
        public static extern int WscGetSecurityProviderHealth(Int32 inValue, ref Int32 outValue);
        //handle to the Notification registration
        private static IntPtr regHandler;
        //Delegate the Notification callback  define
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void WscChangedNotification(IntPtr param);

        //If we allocate this ourselves, we need to manage its freeing
        private static GCHandle gHandle;

        /// <summary>
        /// 注销通知
        /// </summary>
        /// <param name="hRegistrationHandle"></param>
        /// <returns></returns>
        [DllImport("wscapi.dll")]
        public static extern int WscUnRegisterChanges(IntPtr hRegistrationHandle);

        /// <summary>
        /// 注册事件回调 Register to the Notification.
        /// </summary>
        /// <param name="Reserved"></param>
        /// <param name="phCallbackRegistration"></param>
        /// <param name="lpCallbackAddress"></param>
        /// <param name="pContext"></param>
        /// <returns></returns>
        [DllImport("wscapi.dll")]
        public static extern Int32 WscRegisterForChanges(IntPtr Reserved, out IntPtr phCallbackRegistration, WscChangedNotification lpCallbackAddress, IntPtr pContext);
        
        /// <summary>
        /// Get status of a specific security product by passing in its 
        /// ID received from the security center
        /// </summary>
        /// <param name="inputValue">
        /// The status of this security product will be retrieved
        /// </param>
        /// <returns>The status value of the given security product</returns>
        public static WSC_SECURITY_PROVIDER_HEALTH GetSecurityProviderHealth(
                        WSC_SECURITY_PROVIDER inputValue)
        {
            // -1 matches no health value. If the native call fails without writing the out value,
            // the result is UNKNOWN.
            int outputValue = -1;

            WscGetSecurityProviderHealth((int)inputValue, ref outputValue);

            
            // Maps the raw integer back to the enum: 2 gives POOR, while anything outside 0 to 4
            // falls through to UNKNOWN.
            foreach (WSC_SECURITY_PROVIDER_HEALTH value in 
                                    Enum.GetValues(typeof(WSC_SECURITY_PROVIDER_HEALTH)))
            {
                if ((int)value == outputValue)
                {
                    return value;
                }
            }
            return WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN;
        }

        /// <summary>
        /// Register the given function for Security Center changes
        /// </summary>
        /// <param name="handler">Handler to be called for SC changes</param>
        public static void RegisterForWscChange(ref WscChangedNotification handler)
        {
            //need to use GCHandle to prevent the delegate from being recycled by GC
            if (gHandle.IsAllocated)
            {
                // Only one registration is allowed; call UnRegisterForWscChange first to replace
                // the handler.
                throw new ApplicationException("Change handler already registered!");
            }
            // Keeps the delegate from being collected while native code holds its function
            // pointer. It is freed only in UnRegisterForWscChange.
            gHandle = GCHandle.Alloc(handler);
            // The registration result is not checked, so gHandle is allocated even if registration
            // fails, and unregistering still frees it.
            WscRegisterForChanges(IntPtr.Zero, out regHandler, handler, IntPtr.Zero);
        }

        /// <summary>
        /// Un-registers the handler if one was registered.
        /// </summary>
        public static void UnRegisterForWscChange()
        {
            // Does nothing when no handler is registered. After Free, IsAllocated is false, so a
            // new registration is allowed.
            if (gHandle.IsAllocated)
            {
                // Native unregistration comes first, so no callback can arrive after the delegate
                // is released.
                WscUnRegisterChanges(regHandler);
                gHandle.Free();
            }
        }

        /// <summary>
        /// A handler matching WscChangedNotification. It writes the firewall health to the trace
        /// output and swallows any exception, so none escapes into the native caller.
        /// </summary>
        public static void ScStatusChangedHandler(IntPtr param)
        {
            try
            {
                Trace.WriteLine(GetSecurityProviderHealth(WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_FIREWALL));
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Returns seven entries keyed by the flag name without its prefix, for example ANTIVIRUS
        /// mapped to WSC_SECURITY_PROVIDER_HEALTH_GOOD. Each key comes from a distinct enum name,
        /// so Add never meets a duplicate.
        /// </summary>
        public static Dictionary<string, string> GetComputerStatus()
        {
            Dictionary<string, string> statusDic = new Dictionary<string, string>();
            foreach (WSC_SECURITY_PROVIDER value in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER)))
            {
                switch (value)
                {
                    case WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_NONE:
                        break;
                    case WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_ALL:
                        break;
                    default:
                        WSC_SECURITY_PROVIDER_HEALTH retValue = GetSecurityProviderHealth(value);
                        statusDic.Add(value.ToString().Replace("WSC_SECURITY_PROVIDER_", ""), retValue.ToString());
                        break;
                }
            }
            return statusDic;
        }
    }
}
