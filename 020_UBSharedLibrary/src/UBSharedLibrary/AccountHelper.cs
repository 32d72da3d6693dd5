using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace UBSharedLibrary
{
	/// <summary>
	/// Users of this computer and the user lists of the agent's settings. A list holds SIDs or
	/// names separated by ';'.
	/// </summary>
	public static class AccountHelper
	{
		[DllImport("wtsapi32.dll", SetLastError = true)]
		static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr handle);

		static bool InList(string list, string value)
		{
			if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(value))
				return false;
			foreach (string entry in list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (string.Compare(entry.Trim(), value, true) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when the user's SID is in the SID list or the user's name is in the name list.
		/// </summary>
		public static bool IsUserInLists(bool trace, string sids, string names, string sid, string name)
		{
			bool found = InList(sids, sid) || InList(names, name);
			if (trace)
				Trace.WriteLine("user " + name + " (" + sid + ") in list: " + found);
			return found;
		}

		/// <summary>
		/// True when the user, or a group the user belongs to, is in the list.
		/// </summary>
		public static bool UserinList(WindowsIdentity user, string list)
		{
			if (InList(list, user.User.Value) || InList(list, user.Name))
				return true;
			foreach (IdentityReference group in user.Groups ?? new IdentityReferenceCollection())
			{
				if (InList(list, group.Value))
					return true;
			}
			return false;
		}

		/// <summary>
		/// With the user list in use, true when a user logged on to this computer is not in the
		/// list (the power action then waits); false without the list or without such a user.
		/// </summary>
		public static bool IsUnlistedUserLoggedOn(bool useSpecified, string users)
		{
			if (!useSpecified)
				return false;
			foreach (WindowsIdentity user in GetUsersOnServer())
			{
				if (!UserinList(user, users))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The users logged on to this computer, one per session, from their sessions' tokens
		/// (the agent runs as a service, which may ask for them).
		/// </summary>
		public static List<WindowsIdentity> GetUsersOnServer()
		{
			List<WindowsIdentity> users = new List<WindowsIdentity>();
			foreach (SessionManager.Session session in SessionManager.SessionManager.GetSessions())
			{
				IntPtr token;
				if (!WTSQueryUserToken(session.SessionID, out token))
				{
					Trace.WriteLine("No token of session " + session.SessionID + ": error " + Marshal.GetLastWin32Error());
					continue;
				}
				try
				{
					users.Add(new WindowsIdentity(token));
				}
				finally
				{
					CloseHandle(token);
				}
			}
			return users;
		}

		/// <summary>
		/// DOMAIN\user of a SID, or an empty string when the SID can't be resolved.
		/// </summary>
		public static string GetAccountName(string sid)
		{
			try
			{
				return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
			}
			catch (Exception e)
			{
				Trace.WriteLine("No account of " + sid + ": " + e.Message);
				return string.Empty;
			}
		}
	}
}
