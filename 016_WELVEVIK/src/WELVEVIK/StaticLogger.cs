/*
 * Defining TRACE here keeps the Trace calls in this file compiled. The static constructor loads a
 * registry path and reads an on or off flag from it once. WriteInformation writes only when that
 * flag is set, and it stays off if reading the setting fails.
 */
#define TRACE
namespace WELVEVIK {
    public static class StaticLogger {
        private static readonly string registryKeyPath;
        private static bool enabled;
        static StaticLogger() {
            registryKeyPath = ResourceStringTable.LookupString(-697305086);
            enabled = ReadEnabledSetting();
        }
        private static bool ReadEnabledSetting() {
            bool result = false;
            try {
                // A missing key or value makes the chained call throw, so the catch logs the path
                // and the error and result stays false.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath);
                // A value that does not parse as a boolean also leaves result false.
                bool.TryParse(key.GetValue(ResourceStringTable.LookupString(-697305037)).ToString(), out result);
            } catch (System.Exception ex) {
                object[] parts = new object[4];
                parts[0] = ResourceStringTable.LookupString(-697305009);
                parts[1] = registryKeyPath;
                parts[2] = ResourceStringTable.LookupString(-697304959);
                parts[3] = ex;
                System.Diagnostics.Trace.TraceError(string.Concat(parts));
            }
            return result;
        }
        public static void WriteInformation(string text) {
            if (enabled) {
                System.Diagnostics.Trace.TraceInformation(text);
            }
        }
    }
}
