using System;
using HP.SupportFramework.Common.Utilities;
using LordaRix.Actions;

namespace LordaRix.Utilities
{
    /// <summary>
    /// Reads the command line, sets the options that the actions read, then runs the one action it
    /// names. Switches match without regard to case; anything else is ignored.
    /// </summary>
    class Parser
    {
        public static bool IsUsingCCC;
        public static bool IsSendingSerialNumber;
        public static string serialNumber;
        public static string search;
        public static bool doNotneedencode;
        private static string ccc;

        public static string GetCCC()
        {
            return ccc;
        }

        public void ParseArguments(string[] args)
        {
            IsUsingCCC = false;
            ccc = null;
            IsSendingSerialNumber = false;
            serialNumber = null;
            search = null;
            doNotneedencode = false;
            Action action = null;

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "/ccc":
                        ccc = NextValue(args, ref i);
                        IsUsingCCC = ccc != null;
                        break;
                    case "/sn":
                        IsSendingSerialNumber = true;
                        serialNumber = NextValue(args, ref i);
                        break;
                    case "/search":
                        search = NextValue(args, ref i);
                        break;
                    case "/noencode":
                        doNotneedencode = true;
                        break;
                    case "/userguide":
                        action = () => new UserGuide().LaunchUserGuide();
                        break;
                    case "/regurl":
                        string context = NextValue(args, ref i);
                        string deviceKey = context == null ? null : NextValue(args, ref i);
                        string valueName = deviceKey == null ? null : NextValue(args, ref i);
                        action = () => new RegURL().OpenRegURL(context, deviceKey, valueName);
                        break;
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Parser - ParseArguments() - arguments: " + string.Join(" ", args), DebugLog.IndentType.None);
            }
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Returns the argument after the switch at index and steps past it, or null when the next
        /// argument is missing or is another switch.
        /// </summary>
        private static string NextValue(string[] args, ref int index)
        {
            if (index + 1 < args.Length && !args[index + 1].StartsWith("/"))
            {
                index++;
                return args[index];
            }
            return null;
        }
    }
}
