using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Windows calls of the library: the filter manager's port (fltlib), the completion port and
/// memory calls (kernel32), the system time (ntdll) and the descriptor to SDDL conversion (advapi32).
/// </summary>
internal static class NativeFilterApi
{
    /// <summary>FILTER_REPLY_HEADER, in front of a reply to the driver.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ReplyMessageHeader
    {
        internal int Status;
        internal ulong MessageId;
    }

    /// <summary>FILTER_MESSAGE_HEADER, in front of a message from the driver.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MessagePayload
    {
        internal uint ReplyLength;
        internal ulong MessageId;
    }

    [DllImport("fltlib.dll", CharSet = CharSet.Unicode)]
    internal static extern int FilterConnectCommunicationPort(string lpPortName, uint dwOptions, IntPtr lpContext, ushort wSizeOfContext, IntPtr lpSecurityAttributes, IntPtr hPort);

    [DllImport("fltlib.dll")]
    internal static extern int FilterGetMessage(IntPtr hPort, IntPtr lpMessageBuffer, uint dwMessageBufferSize, IntPtr lpOverlapped);

    [DllImport("fltlib.dll")]
    internal static extern int FilterReplyMessage(IntPtr hPort, IntPtr lpReplyBuffer, uint dwReplyBufferSize);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CloseHandle(IntPtr hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr CreateIoCompletionPort(IntPtr fileHandle, IntPtr existingCompletionPort, IntPtr completionKey, uint numberOfConcurrentThreads);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool GetQueuedCompletionStatus(IntPtr completionPort, IntPtr lpNumberOfBytes, IntPtr lpCompletionKey, IntPtr lpOverlapped, uint dwMilliseconds);

    [DllImport("kernel32.dll")]
    internal static extern void RtlMoveMemory(IntPtr destination, IntPtr source, int length);

    [DllImport("kernel32.dll")]
    internal static extern IntPtr LocalFree(IntPtr hMem);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

    [DllImport("ntdll.dll")]
    internal static extern int NtQuerySystemTime(IntPtr systemTime);

    [DllImport("advapi32.dll", EntryPoint = "ConvertSecurityDescriptorToStringSecurityDescriptorW", SetLastError = true)]
    internal static extern bool ConvertSecurityDescriptorToStringSecurityDescriptor(IntPtr securityDescriptor, int requestedRevision, int securityInformation, IntPtr stringSecurityDescriptor, IntPtr stringSecurityDescriptorLen);
}
