using System;
using System.Diagnostics;
using System.IO.Pipes;

namespace UBSharedLibrary
{
	/// <summary>
	/// Pipe to the blocker's program in the user's session. ShowBalloonStatic asks that program
	/// to show the block message; when nothing listens on the pipe, the request is dropped.
	/// </summary>
	public class UBUserActionsPipe
	{
		public static string PipeName = "UBUserActions";
		public const byte ShowBalloon = 1;

		public static void ShowBalloonStatic()
		{
			try
			{
				using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
				{
					pipe.Connect(1000);
					pipe.WriteByte(ShowBalloon);
				}
			}
			catch (Exception x)
			{
				Trace.WriteLine("Block message not shown: " + x.Message);
			}
		}
	}
}
