using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace WebServer
{
	public partial class StatusListService
	{
		/// <summary>
		/// How long a request that waits for its completion waits, in milliseconds.
		/// </summary>
		private static readonly int REQUEST_TIMEOUT = 30000;

		/// <summary>
		/// Hands a refresh request to the monitoring service: the request text is written to the
		/// value UPDATE_REQUEST of HKLM\REG_KEY, which the monitoring service reads, carries out and
		/// then deletes. An empty request refreshes every computer. With waitForCompletion the call
		/// returns once the value is gone (true) or after REQUEST_TIMEOUT (false); one request is
		/// handed on at a time.
		/// </summary>
		static private bool RunDBRequest(string request, bool waitForCompletion)
		{
			lock (UPDATE_REQUEST)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
					key.SetValue(UPDATE_REQUEST, request);
				Trace.WriteLine("Update request: '" + request + "'");

				for (int waited = 0; waitForCompletion && waited < REQUEST_TIMEOUT; waited += 500)
				{
					Thread.Sleep(500);
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY))
					{
						if (key == null || key.GetValue(UPDATE_REQUEST) == null)
							return true;
					}
				}
				return !waitForCompletion;
			}
		}
	}
}
