using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using UBSharedLibrary;

using AuditEvents;
using TelraLia;
using PrivaLio;
using PrivaLio.AgentState;
using WELVEVIK;

/// <summary>
/// Form which refreshes the power saving state and starts
/// the countdown helper when a power action is due.
/// </summary>
public sealed class PowerPromptForm : System.Windows.Forms.Form
{
#region Static Members

/// <summary>
/// True until the helper process has been started once.
/// </summary>
private static bool bAssistantWindowIsNotDisplayed = true;

#endregion

private System.ComponentModel.IContainer components = null;

public PowerPromptForm()
{
    InitializeComponent();
}

protected override void Dispose(bool disposing)
{
    if (disposing && (components != null))
    {
        components.Dispose();
    }
    base.Dispose(disposing);
}

#region Static Methods

      private void InitializeComponent()
      {
          this.SuspendLayout();
          // 
          // PowerPromptForm
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(304, 146);
          this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
          this.MaximizeBox = false;
          this.Name = StringResources.GetString(787215160);
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
          this.Text = StringResources.GetString(787215115);
          this.ResumeLayout(false);

      }

/// <summary>
/// Refreshes the power saving state and, when a power action may be applied,
/// starts the countdown helper unless updates are running.
/// </summary>	
internal void CheckPowerState()
{
  PowerSavingState savestate = InterfaceWELVEVIK.stateWELVEVIK;
  try
  {
    // Nothing to do while the helper process is running.
    if (ExceedStartApp())
      return;

    // A fresh task info is created on every check so that the settings read below are current.
    InterfaceWELVEVIK.welvevikTi = new WELVEVIKTaskInfo();
    StateInfoCommon.StateEnvironUsers(typeof(PowerSavingState));
    // Without a completed license check the method stops before any state reset or audit is done.
    if (!WELVEVIKTaskInfo.licChecked)
      return;

    // The state is reset before CanApplyPowerAction runs, so the Reason that method writes is not
    // overwritten.
    DefaultStateStandBy();

    bool bUpdatesRunning = false;
    if (PowerActionService.CanApplyPowerAction())
    {
      // When updates are running the countdown is not started; the Reason and update state are
      // recorded instead, and the action is retried on a later check.
      bUpdatesRunning = PowerUtilities.IsWindowsUpdateRunning();
      Trace.TraceInformation(StringResources.GetString(787215202) + bUpdatesRunning);

      if (!bUpdatesRunning)
      {
        savestate.Environ.Power.IsCountdown = true;
        savestate.Environ.Power.UpdateRunningState = WURunningEnum.NotRunning;
        AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                          EventLogEntryType.Information,
                          1022,
                          0);

        // Called only after IsCountdown is set, so the state shows the countdown even if starting
        // the helper fails.
        CallHelperProcess();
      }
      else
      {
        savestate.Environ.Power.IsCountdown = false;
        savestate.Environ.Power.Reason = Resources2.GetText21();
        savestate.Environ.Power.UpdateRunningState = WURunningEnum.Running;
        AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                          EventLogEntryType.Information,
                          1023,
                          0);
      }
    }
  }
  catch (Exception ex)
  {
    // Any failure is reported as an audit error and a trace, never rethrown to the caller.
    AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource,
                EventLogEntryType.Error,
                1024,
                0,
                ex.Message);

    Trace.TraceError(AgentIdentity.DescribeCallerException(ex));
  }
}

/// <summary>
/// Starts the helper process which informs the user
/// about the pending power action.
/// </summary>
private void CallHelperProcess()
{
  WELVEVIKTaskInfo welveVikState = InterfaceWELVEVIK.welvevikTi;

  ProcessStarter runner = new ProcessStarter();
  runner.ProcessPath = AgentIdentity.AgentFolder + StringResources.GetString(787215179);
  runner.ProcessName = StringResources.GetString(787215279);
  // The action is passed as its integer enum value, followed by the answer-wait and postpone
  // settings.
  runner.Arguments = StringResources.GetString(787215288) +
    ((int)welveVikState.standbyAction).ToString() +
    StringResources.GetString(787215246) + welveVikState.waitForUserAnswer +
    StringResources.GetString(787215235) + welveVikState.allowPostpone;

  runner.RunAsCurrentUser(bAssistantWindowIsNotDisplayed);
  // Cleared after the first call whether or not the launch succeeded.
  bAssistantWindowIsNotDisplayed = false;

}

/// <summary>
/// Checks whether the helper process is already running.
/// </summary>
/// <returns>True if at least one helper process exists.</returns>
private static bool ExceedStartApp()
{
  bool bExceed = false;
  // Matches the process by name only, so any process with that name, including one from another
  // session, blocks a new launch.
  Process[] procs = Process.GetProcessesByName(StringResources.GetString(787215279));
  if (procs.Length > 0)
    bExceed = true;
  return bExceed;
}

/// <summary>
/// Fills in power saving state.
/// </summary>
private void DefaultStateStandBy()
{
  // default state is "Stand By"
  PowerSavingState savestate = InterfaceWELVEVIK.stateWELVEVIK;
  savestate.Environ.Power.Id = (int)PowerEnum.StandBy;
  savestate.Environ.Power.Desc = EnumHelper.GetText(PowerEnum.StandBy);
  savestate.Environ.Power.Success = true;

  savestate.Environ.Power.Reason = string.Empty;
  savestate.Environ.Power.IsCountdown = false;
  savestate.Environ.Power.UpdateRunningState = WURunningEnum.Unknown;
  savestate.Environ.Power.PostponeBegin = PostponeWindow.Begin.ToString(XSGlobals.sDateFormat);
  savestate.Environ.Power.PostponeEnd = PostponeWindow.End.ToString(XSGlobals.sDateFormat);

  // -1 marks the update state as unknown until a later step sets it.
  savestate.Environ.WindowsUpdate.Id = -1;
  savestate.Environ.WindowsUpdate.Desc = EnumHelper.GetText(WURunningEnum.Unknown);
  savestate.Environ.WindowsUpdate.Reason = string.Empty;
}

#endregion
} //class
