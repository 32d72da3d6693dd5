/*
 * Writes one fixed informational message through Trace.TraceInformation.
 */
#define TRACE

using System.Diagnostics;

public static class TraceLog
{
    public static void LogInformation()
    {
        Trace.TraceInformation(StringResources.GetString(787193664));
    }
}
