using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PrivaLio
{
    /// <summary>
    /// Sends the program's Trace output to a log named after the program in the temporary folder.
    /// </summary>
    public static class TraceHelper
    {
        private static TextWriterTraceListener listener;

        public static void InitTracing()
        {
            if (listener != null)
                return;
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            string path = Path.Combine(Path.GetTempPath(), assembly.GetName().Name + ".log");
            listener = new TextWriterTraceListener(path);
            Trace.Listeners.Add(listener);
            Trace.AutoFlush = true;
            Trace.WriteLine(DateTime.Now + ": " + assembly.GetName().Name + " " + assembly.GetName().Version + " started");
        }
    }
}
