/*
 * Talks to a remote USBBlocker.Unlocker over an IPC client channel. The constructor registers the
 * channel and the well-known client type. After that, each new Unlocker is a proxy to the service.
 * Each method makes a fresh proxy for one call, traces a creation failure with the caller tag and
 * rethrows it.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

#pragma warning disable 1591


public sealed class UsbUnlockClient
{
	public UsbUnlockClient()
	{
		BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
		IDictionary props = new Hashtable();
		props[StringDecoder.DecodeString(-1459642874)] = true;
		props[StringDecoder.DecodeString(-1459642861)] = TokenImpersonationLevel.Impersonation;
		IpcClientChannel chan = new IpcClientChannel(props, clientProvider);

		// Passing true asks remoting to secure the channel, and the impersonation level above is
		// applied to calls.
		ChannelServices.RegisterChannel(chan, true);
		Type remType = typeof(USBBlocker.Unlocker);
		RemotingConfiguration.RegisterWellKnownClientType(remType, StringDecoder.DecodeString(-1459642835));
	}

	public bool CheckPassword(string pass)
	{
		bool isTrue;
		USBBlocker.Unlocker un;
		try
		{
            un = new USBBlocker.Unlocker();
		}
		catch (Exception e)
		{
			Trace.TraceInformation(AppStartup.BuildCallerTag() + e.ToString());
			throw;
		}

		// Only whether the password matched is traced; the password itself is not logged.
		isTrue = un.PasswordIsTrue(pass);
        
		if (isTrue)
			Trace.TraceInformation(StringDecoder.DecodeString(-1459642793));
		else
		    Trace.TraceInformation(StringDecoder.DecodeString(-1459642761));
		un = null;
		return isTrue;
	}

    
	public string RequestTemporaryAccess()
	{
		USBBlocker.Unlocker un;
		try
		{
            un = new USBBlocker.Unlocker();
		}
		catch (Exception e)
		{
			Trace.TraceInformation(AppStartup.BuildCallerTag() + e.ToString());
			throw;
		}

		// The service's reply is returned to the caller unchanged.
		string sResult = un.BreakTemporaryAccess();

		un = null;

		return sResult;
	}
}
