using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

/// <summary>
/// Who the agent is (its event source and folder) and the tags its trace lines start with.
/// </summary>
internal static class AgentIdentity
{
    /// <summary>
    /// Event source of the blocker's own audit events.
    /// </summary>
    public static string Agent
    {
        get { return UBSharedLibrary.InterfaceUB.UBAgent.productEventSource; }
    }

    /// <summary>
    /// The agent's folder, ending with a separator.
    /// </summary>
    public static string AgentFolder = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// "[Method] " of the method that called the caller of Tag (none of them is inlined).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static string Tag()
    {
        return "[" + new StackTrace().GetFrame(2).GetMethod().Name + "] ";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetCallerName() { return Tag(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetLogPrefix() { return Tag(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetTraceTag() { return Tag(); }

    public static string DescribeException(Exception ex)
    {
        return ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace;
    }

    /// <summary>
    /// The exception with its calling method and, when given, what the caller was doing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string DescribeCallerException(Exception ex, string info)
    {
        return Tag() + (string.IsNullOrEmpty(info) ? string.Empty : info + Environment.NewLine) + DescribeException(ex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string DescribeCallerException(Exception ex)
    {
        return Tag() + DescribeException(ex);
    }
}
