using System;
using System.Runtime.InteropServices;

namespace IPC
{
	/// <summary>
	/// kernel32 named-pipe calls used by NamedPipeServer and NamedPipeClient.
	/// </summary>
	internal static class NamedPipeHelper
	{
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr CreateNamedPipe(string lpName, int dwOpenMode, int dwPipeMode, int nMaxInstances,
			int nOutBufferSize, int nInBufferSize, int nDefaultTimeOut, IntPtr lpSecurityAttributes);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool DisconnectNamedPipe(IntPtr hNamedPipe);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool FlushFileBuffers(IntPtr hFile);

		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes,
			int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool SetNamedPipeHandleState(IntPtr hNamedPipe, IntPtr lpMode, IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, IntPtr lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern void RtlZeroMemory(IntPtr Destination, IntPtr Length);
	}
}
