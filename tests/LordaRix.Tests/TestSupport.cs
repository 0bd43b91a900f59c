using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LordaRix.Tests
{
    /// <summary>
    /// Turns the debug log on and keeps what it writes while the test runs.
    /// </summary>
    sealed class LogCapture : IDisposable
    {
        private readonly StringWriter text = new StringWriter();
        private readonly TextWriterTraceListener listener;

        public LogCapture()
        {
            Environment.SetEnvironmentVariable("LORDARIX_DEBUG", "1");
            listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
        }

        public string Text
        {
            get { listener.Flush(); return text.ToString(); }
        }

        /// <summary>
        /// The rest of the first logged line that holds the marker, or null.
        /// </summary>
        public string After(string marker)
        {
            foreach (string line in Text.Split('\n'))
            {
                int at = line.IndexOf(marker, StringComparison.Ordinal);
                if (at >= 0)
                {
                    return line.Substring(at + marker.Length).TrimEnd('\r');
                }
            }
            return null;
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            Environment.SetEnvironmentVariable("LORDARIX_DEBUG", null);
        }
    }

    static class TestRegistry
    {
        /// <summary>
        /// Creates the key anew, deleting what it held, and sets the name/value pairs given.
        /// </summary>
        public static void Set(RegistryKey root, string path, params string[] namesAndValues)
        {
            root.DeleteSubKeyTree(path, false);
            using (RegistryKey key = root.CreateSubKey(path))
            {
                for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }
    }
}
