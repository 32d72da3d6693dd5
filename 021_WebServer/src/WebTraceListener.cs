/*
 * Appends Trace output to a numbered file in a logs folder under the parent of the application's
 * base directory, flushing after each write. The file opens once per AppDomain.
 */
using System;
using System.Web.Hosting;
using System.Diagnostics;
using System.IO;

namespace WebServer
{
	public class WebTraceListener : TraceListener
	{
		static readonly StreamWriter webWriter;
		static bool added = false;

		static WebTraceListener()
		{
			added = false;
			var logFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\logs";
			if (!Directory.Exists(logFolder))
				Directory.CreateDirectory(logFolder);

			// Tries WebServices_0 to WebServices_9 in turn and keeps the first that opens; if none
			// do, writes are skipped.
			for (int i = 0; i < 10; ++i)
			{
				try
				{
					webWriter = new StreamWriter((logFolder + "\\WebServices_" + i.ToString() + "log.txt"),true );
					break;
				}
				catch 
				{
				}
			}

			if (webWriter != null)
				webWriter.AutoFlush = true;
		}

		public WebTraceListener()
			: base()
		{
			// The nested new WebTraceListener runs this constructor again, but added is already
			// true, so it stops there.
			if (!added)
			{
				added = true;
				int listenerId = Trace.Listeners.Add(new WebTraceListener()); 
				Trace.AutoFlush = true;
			}
		}

		public override void Write(string message)
		{
			if (webWriter != null)
			{
				webWriter.Write(message);
				webWriter.Flush();
			}
		}

		public override void WriteLine(string message)
		{
			if (webWriter != null)
			{
				webWriter.WriteLine(message);
				webWriter.Flush();
			}
		}

		public override void Flush()
		{
			if (webWriter != null)
				webWriter.Flush();
		}
	}
}
