using System;
using System.Runtime.InteropServices;

namespace IPC
{
	/// <summary>
	/// Provides access to a named pipe.
	/// </summary>
	public sealed class NamedPipeServer : IDisposable
	{
		private IntPtr Pipe = IntPtr.Zero;
		private int BufferSize = 1024;
		private string Error = string.Empty;

		/// <summary>
		/// Creates a new instance of the NamedPipeServer class.
		/// </summary>
		///
		/// <param name="Name">Pipe name.</param>
		/// <param name="BufferSize">Buffer size (default - 1024 bytes).</param>
		public NamedPipeServer(string Name, int BufferSize)
		{
			if (BufferSize > 0) this.BufferSize = BufferSize;

			try
			{
				// PIPE_ACCESS_DUPLEX, PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE | PIPE_WAIT
				Pipe = NamedPipeHelper.CreateNamedPipe(Name, 3, 6, 1, this.BufferSize, this.BufferSize, 0, IntPtr.Zero);
				// CreateNamedPipe returns INVALID_HANDLE_VALUE (-1) on failure; Pipe keeps -1 and
				// the finalizer skips it.
				if (Pipe.ToInt64() == -1)
				{
					int Error = Marshal.GetLastWin32Error();
					this.Error = "Init (CreateFile): " + Error.ToString();
				}
				else
				{
					// Blocks the constructor until a client connects, since no OVERLAPPED is
					// passed; the single instance limit allows one partner.
					bool Res = NamedPipeHelper.ConnectNamedPipe(Pipe, IntPtr.Zero);
					// ERROR_PIPE_CONNECTED (535): the client connected before the call, which is success.
					if (!Res && Marshal.GetLastWin32Error() != 535)
					{
						int Error = Marshal.GetLastWin32Error();
						this.Error = "Init (ConnectNamedPipe): " + Error.ToString();

						// Zeroing after close stops the finalizer from disconnecting or closing
						// the same handle again.
						if (Pipe != IntPtr.Zero)
						{
							NamedPipeHelper.CloseHandle(Pipe);
							Pipe = IntPtr.Zero;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Pipe != IntPtr.Zero)
				{
					NamedPipeHelper.CloseHandle(Pipe);
					Pipe = IntPtr.Zero;
				}

				Error = "Init (CreatePipe): " + ex.ToString();
			}
		}

		/// <summary>
		/// Gets an error message from process initialization.
		/// </summary>
		public string InitializationError
		{
			get { return this.Error; }
		}

		/// <summary>
		/// Sends a structure in binary form to client.
		/// </summary>
		///
		/// <param name="Structure">Structure to send it to client.</param>
		///
		/// <returns>Typically returns a string.Empty in the case of success or an error message (exception string) in the case of failure.</returns>
		public string Send(object Structure)
		{
			// A failed constructor leaves Error set, and every later Send is refused.
			if (!string.IsNullOrEmpty(this.Error)) return "Instance Error";

			IntPtr Buffer = IntPtr.Zero;
			IntPtr lpNumberOfBytesRead = IntPtr.Zero;
			int Size = 0;

			try
			{
				Size = Marshal.SizeOf(Structure.GetType());
				Buffer = Marshal.AllocHGlobal(Size);
				lpNumberOfBytesRead = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			}
			catch (Exception ex)
			{
				if (lpNumberOfBytesRead != IntPtr.Zero) Marshal.FreeHGlobal(lpNumberOfBytesRead);
				if (Buffer != IntPtr.Zero) Marshal.FreeHGlobal(Buffer);

				return "Data Send (CreatePipe): " + ex.ToString();
			}

			string Error = string.Empty;

			try
			{
				// Cleared before marshalling so padding bytes are sent as zeros.
				NamedPipeHelper.RtlZeroMemory(Buffer, new IntPtr(Size));
				Marshal.StructureToPtr(Structure, Buffer, false);

				bool Res = NamedPipeHelper.WriteFile(Pipe, Buffer, Size, lpNumberOfBytesRead, IntPtr.Zero);
				if (!Res)
				{
					int Err = Marshal.GetLastWin32Error();
					Error = "Data Send (WriteFile): " + Err.ToString();
				}
			}
			catch (Exception ex)
			{
				Error = "Data Send (CreatePipe): " + ex.ToString();
			}

			Marshal.FreeHGlobal(lpNumberOfBytesRead);
			Marshal.FreeHGlobal(Buffer);

			return Error;
		}

		/// <summary>
		/// Releases the pipe now instead of at finalization.
		/// </summary>
		public void Dispose()
		{
			// Flush before disconnect so the client can read pending data before the server end is
			// torn down.
			if (this.Pipe != IntPtr.Zero && this.Pipe.ToInt64() != -1)
			{
				NamedPipeHelper.FlushFileBuffers(Pipe);
				NamedPipeHelper.DisconnectNamedPipe(Pipe);
				NamedPipeHelper.CloseHandle(Pipe);
				Pipe = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		~NamedPipeServer()
		{
			Dispose();
		}
	}
}
