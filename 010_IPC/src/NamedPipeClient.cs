using System;
using System.Runtime.InteropServices;

namespace IPC
{
	/// <summary>
	/// Provides access to a named pipe.
	/// </summary>
	public sealed class NamedPipeClient : IDisposable
	{
		private IntPtr Pipe = IntPtr.Zero;
		private int BufferSize = 1024;
		private string Error = string.Empty;

		/// <summary>
		/// Creates a new instance of the NamedPipeClient class.
		/// </summary>
		///
		/// <param name="Name">Pipe name.</param>
		/// <param name="BufferSize">Buffer size (default - 1024 bytes).</param>
		public NamedPipeClient(string Name, int BufferSize)
		{
			if (BufferSize > 0) this.BufferSize = BufferSize;

			IntPtr lpModeFlag = IntPtr.Zero;
			try
			{
				lpModeFlag = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			}
			catch (Exception ex)
			{
				Error = "Init (CreatePipe): " + ex.ToString();
			}

			try
			{
				// GENERIC_READ | GENERIC_WRITE, OPEN_EXISTING
				Pipe = NamedPipeHelper.CreateFile(Name, -1073741824, 0, IntPtr.Zero, 3, 0, IntPtr.Zero);
				// CreateFile reports failure as INVALID_HANDLE_VALUE (-1), not zero; on that path
				// Pipe keeps -1, which the finalizer skips.
				if (Pipe.ToInt64() == -1)
				{
					int Error = Marshal.GetLastWin32Error();
					this.Error = "Init (CreateFile): " + Error.ToString();
				}
				else
				{
					// PIPE_READMODE_MESSAGE
					Marshal.WriteInt32(lpModeFlag, 2);
					// The server writes in message mode, so the client handle is switched to
					// message read mode to match.
					bool Res = NamedPipeHelper.SetNamedPipeHandleState(Pipe, lpModeFlag, IntPtr.Zero, IntPtr.Zero);
					if (!Res)
					{
						int Error = Marshal.GetLastWin32Error();
						this.Error = "Init (ConnectNamedPipe): " + Error.ToString();

						// Closing here and zeroing Pipe keeps the finalizer from flushing or
						// closing a handle that is already gone.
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

			// The mode flag is only needed for the SetNamedPipeHandleState call, so it is freed
			// whatever the outcome.
			if (lpModeFlag != IntPtr.Zero) Marshal.FreeHGlobal(lpModeFlag);
		}

		/// <summary>
		/// Gets initialization processs error message.
		/// </summary>
		public string InitializationError
		{
			get { return Error; }
		}

		/// <summary>
		/// Sends a structure in binary form to server.
		/// </summary>
		///
		/// <param name="Structure">Structure to send it to server.</param>
		///
		/// <returns>Typically returns a string.Empty in case of success or an error message (exception string) in case of failure.</returns>
		public string Send(object Structure)
		{
			// Any initialization error disables the instance; Send then never touches the pipe.
			if (!string.IsNullOrEmpty(this.Error)) return "Instance Error";

			IntPtr Buffer = IntPtr.Zero;
			IntPtr lpNumberOfBytesRead = IntPtr.Zero;
			int Size = 0;

			try
			{
				// Size comes from the marshalled layout of the runtime type, so the value should
				// be a sequential or explicit layout struct; a null value throws here and is
				// returned as text.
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
				// Zeroing first keeps padding bytes between fields from carrying stale heap
				// contents onto the pipe.
				NamedPipeHelper.RtlZeroMemory(Buffer, new IntPtr(Size));
				Marshal.StructureToPtr(Structure, Buffer, false);

				// Synchronous write of exactly Size bytes; in message mode the reader gets one
				// record per message.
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

			// Both blocks were allocated successfully to reach here, so they are freed without
			// checks.
			Marshal.FreeHGlobal(lpNumberOfBytesRead);
			Marshal.FreeHGlobal(Buffer);

			return Error;
		}

		/// <summary>
		/// Releases the pipe now instead of at finalization.
		/// </summary>
		public void Dispose()
		{
			// Both zero and -1 mean no open handle, so flush and close run only on a real one.
			if (this.Pipe != IntPtr.Zero && this.Pipe.ToInt64() != -1)
			{
				NamedPipeHelper.FlushFileBuffers(Pipe);
				NamedPipeHelper.CloseHandle(Pipe);
				Pipe = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		~NamedPipeClient()
		{
			Dispose();
		}
	}
}
