namespace PrivaLio.Log
{
    /// <summary>
    /// Short entries in the program's Trace output (see TraceHelper).
    /// </summary>
    public static class Log
    {
        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        /// <summary>
        /// An information entry, or an error entry when information is false.
        /// </summary>
        public static void Write(string message, bool information)
        {
            if (information)
                System.Diagnostics.Trace.TraceInformation(message);
            else
                System.Diagnostics.Trace.TraceError(message);
        }
    }
}
