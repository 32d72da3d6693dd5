using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Windows.Forms;

using PrivaLio;
using static TelraLia.InterfaceWELVEVIK;
using AgentState = PrivaLio.AgentState;
using WELVEVIK;

using System.Security.Principal;

public sealed class AgentSettings
{
  #region Fields

  /// <summary>
  /// False unless /post parses as a boolean, so postponing is off by default.
  /// </summary>
  public bool postponeEnabled;

  /// <summary>
  /// Default countdown used when /time is absent or does not parse as an integer.
  /// </summary>
  public int postponeMinutes = 180; //prestartupDelay from server wpmguids

  /// <summary>
  /// Default power state when /state is absent or not an integer.
  /// </summary>
  public AgentState.PowerEnum powerState = AgentState.PowerEnum.CancelAll;

  #endregion

  #region Constructors

  public AgentSettings(string[] args)
  {
    // With no arguments every field keeps its default.
    if (args.Length > 0)
    {
      string string_PostponeTime = string.Empty;
      string string_ShowPostpone = string.Empty;
      string string_PowerState = string.Empty;

      foreach (string arg in args)
      {
        // Matching is case-insensitive and by prefix, so "/TIME 60" and "/time60" both give "60";
        // a later argument of the same kind overrides an earlier one.
        if (arg.ToLower().StartsWith("/time"))
        {
          // Replace removes every occurrence of the switch text, not only the prefix.
          string_PostponeTime = arg.ToLower().Replace("/time", string.Empty).Trim();
        }
        else if (arg.ToLower().StartsWith("/post"))
        {
          string_ShowPostpone = arg.ToLower().Replace("/post", string.Empty).Trim();
        }
        else if (arg.ToLower().StartsWith("/state"))
        {
          string_PowerState = arg.ToLower().Replace("/state", string.Empty).Trim();
        }
      }
      // Each value is parsed in its own try so one bad argument resets only its own field to the
      // default.
      try
      {
        if (string_PostponeTime.Length > 0)
        {
          // Negative or zero values pass through; with zero the first tick drops below zero and
          // shuts down.
          postponeMinutes = Int32.Parse(string_PostponeTime);
        }
      }
      catch (Exception ex)
      {
        postponeMinutes = 180;
        Trace.TraceInformation("[UserPreferences]  Can't parse string_PostponeTime: " + string_PostponeTime + NewLine + ex.ToString());
      }
      try
      {
        if (string_ShowPostpone.Length > 0)
        {
          // Boolean.Parse accepts only "true" or "false" in any case; "1" or "yes" fail and leave
          // postponing off.
          postponeEnabled = Boolean.Parse(string_ShowPostpone);
        }
      }
      catch (Exception ex)
      {
        postponeEnabled = false;
        Trace.TraceInformation("[UserPreferences]  Can't parse string_ShowPostpone: " + string_ShowPostpone + NewLine + ex.ToString());
      }
      try
      {
        if (string_PowerState.Length > 0)
        {
          // Any integer is cast to the enum, including values with no named member.
          powerState = (AgentState.PowerEnum)Int32.Parse(string_PowerState);
        }
      }
      catch (Exception ex)
      {
        powerState = AgentState.PowerEnum.CancelAll;

        Trace.TraceInformation("[UserPreferences]  Can't parse string_PowerOff: " + string_PowerState + NewLine + ex.ToString());
      }
    }
  }
  /// <summary>
  /// Static field read in the catch blocks above; it is initialised before any constructor runs.
  /// </summary>
  private static string NewLine = System.Environment.NewLine;
  #endregion

}

/// <summary>
/// Strongly typed access to the resources of this project.
/// </summary>
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class AppResources
{
  private static global::System.Resources.ResourceManager resourceMan;
  private static global::System.Globalization.CultureInfo resourceCulture;

  [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
  internal AppResources()
  {
  }

  /// <summary>
  /// Returns the cached ResourceManager instance used by this class.
  /// </summary>
  internal static global::System.Resources.ResourceManager GetResourceManager()
  {
    // Created lazily on first use and then reused; not guarded against concurrent first calls.
    if (object.ReferenceEquals(resourceMan, null))
    {
      global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelsaFen.Resource", typeof(AppResources).Assembly);
      resourceMan = temp;
    }
    return resourceMan;
  }

  /// <summary>
  /// Returns the culture used for all resource lookups of this class.
  /// </summary>
  internal static global::System.Globalization.CultureInfo GetCulture()
  {
    return resourceCulture;
  }

  /// <summary>
  /// Overrides the current thread's CurrentUICulture property for all
  /// resource lookups using this strongly typed resource class.
  /// </summary>
  internal static void SetCulture(global::System.Globalization.CultureInfo value)
  {
    resourceCulture = value;
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap GetBackgroundImage()
  {
    object obj = GetResourceManager().GetObject("backgroundtop", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
  }

  internal static string GetPrimaryText()
  {
    return GetResourceManager().GetString("PrimaryText", resourceCulture);
  }

  internal static string GetSecondaryText()
  {
    return GetResourceManager().GetString("SecondaryText", resourceCulture);
  }

  internal static string GetFailureMessage()
  {
    return GetResourceManager().GetString("PostponeClickIncorrectReturnValue", resourceCulture);
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Icon.
  /// </summary>
  internal static System.Drawing.Icon GetIcon()
  {
    object obj = GetResourceManager().GetObject("ellavan", resourceCulture);
    return ((System.Drawing.Icon)(obj));
  }
}

/// <summary>
/// Client IPC channel to the agent service.
/// </summary>
public sealed class IpcClient
{
  public IpcClient()
  {
    //
    //1. Create a client (dataclient) binding for IPC, and an interface to the management methods (iChannel). 
    //
    BinaryClientFormatterSinkProvider provider = new BinaryClientFormatterSinkProvider();

    IDictionary props = new Hashtable();
    // Secure channel with impersonation, so the agent service can act as the signed-in user.
    props["secure"] = true;
    props["impersonationLevel"] = TokenImpersonationLevel.Impersonation;
    IpcClientChannel dataclient = new IpcClientChannel(props, provider);

    ChannelServices.RegisterChannel(dataclient, true);
    // Registers WelvevikGuiIPC as a remote type, so "new WelvevikGuiIPC()" below returns a proxy to the
    // service; this constructor must run only once per process, since a channel can be registered
    // only once.
    RemotingConfiguration.RegisterWellKnownClientType(typeof(WelvevikGuiIPC), "ipc://EllaVanWelvevikGuiIPC/EllaVanWelvevikGuiIPC");
  }

  public int RequestPostpone(int SecondsToPostpone)
  {
    WelvevikGuiIPC dataation = null;
    try
    {
      dataation = new WelvevikGuiIPC(); // method on new WelvevikGuiIPC(); forces an Activation of the remote object
    }
    catch (Exception ex)
    {
      System.Diagnostics.Trace.TraceInformation(Program.GetCallerName() + ex.ToString());
      throw;
    }
    System.Diagnostics.Trace.TraceInformation(Program.GetCallerName());
    // Returns the agent's result unchanged; the form treats -2 as a failure.
    int dataResultInt = dataation.PostponeClick(SecondsToPostpone);
    System.Diagnostics.Trace.TraceInformation(Program.GetCallerName() + " dataResultInt=" + dataResultInt);

    return dataResultInt;
  }

  public string RequestCompletion()
  {
    WelvevikGuiIPC dataation = null;
    try
    {
      dataation = new WelvevikGuiIPC(); // method on new WelvevikGuiIPC(); forces an Activation of the remote object
    }
    catch (Exception ex)
    {
      System.Diagnostics.Trace.TraceInformation(Program.GetCallerName() + ex.ToString());
      throw;
    }
    string dataResult = string.Empty;
    try
    {
      System.Diagnostics.Trace.TraceInformation(Program.GetCallerName());

      // Only RemotingException is caught and rethrown after tracing; other exceptions pass through
      // untraced.
      dataResult = dataation.CompOff();
      System.Diagnostics.Trace.TraceInformation(Program.GetCallerName() + " dataResult");
    }
    catch (RemotingException ex)
    {
      System.Diagnostics.Trace.TraceInformation(Program.GetCallerName() + " System.Runtime.Remoting.RemotingException: " + ex.ToString());
      throw;
    }

    return dataResult;
  }
}
