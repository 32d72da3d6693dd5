/*
 * Shows a topmost shutdown countdown dialog in the bottom-right corner of the screen, where the
 * user can either shut down now or postpone. The constructor loads the start value from
 * Program.settings into the static counter and starts timerShutdown. Each tick lowers the counter
 * by one, and once it falls below zero the tick handler calls InternalCompOff. InternalCompOff
 * adjusts the shutdown privilege and asks the service through Program.ipcClient. The Postpone
 * button instead sends the selected combo value through RequestPostpone. The static fields are
 * shared by the constructor, the timer and the button handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Windows.Forms;

using PrivaLio;
using static TelraLia.InterfaceWELVEVIK;
using AgentState = PrivaLio.AgentState;
using WELVEVIK;

/// <summary>
/// Shutdown message with a countdown, a postpone interval and the shutdown/postpone buttons.
/// The countdown, the postpone option and the power state come from the command line
/// (/time, /post, /state).
/// </summary>
public sealed class PostponeForm : Form
{
  /// <summary>
  /// Item type bound to comboBoxTime; it pairs a minute count with its display text.
  /// </summary>
  public class DataCboxPostpone
  {
    private int _Minutes;
    private string _sPostpone;
    public DataCboxPostpone(int minutes, string sPostpone)
    {
      this._Minutes = minutes;
      this._sPostpone = sPostpone;
    }

    public int minutes
    {
      get { return _Minutes; }
    }

    public string sPostpone
    {
      get { return _sPostpone; }
    }
  }


  #region Fields permission

  private IContainer components;

  private Timer timerShutdown;
  private Panel panelIntro;

  private Label labelMsgIntro;

  private Panel panelInteractive;

  private Button buttonShutdown;
  private Button buttonPostpone;
  private PictureBox pictureBoxFinger;
  private ComboBox comboBoxTime;
  private TextBox textBoxSecondsToPostpone;
  private Label labelSecondsToPostpone;
  private Label labelPostponeShutDownTimeInterval;
  private Label labelPlease;
  private PictureBox pictureBoxWELVEVIKIcon;

  /// <summary>
  /// The three User32 imports below are used only by FormStyleMessageBox.
  /// </summary>
  [DllImport("User32")]
  private extern static int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

  [DllImport("User32")]
  private extern static int GetMenuItemCount(IntPtr hWnd);

  [DllImport("User32")]
  private extern static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

  /// <summary>
  /// Countdown value shown in textBoxSecondsToPostpone. For example, a start value of 180 is still
  /// displayed at 0, and the tick after that makes it -1, which triggers the shutdown.
  /// </summary>
  private static int SecondsToPrecoveryMessagingEnd = 0;
  /// <summary>
  /// True while a current user token exists. When it is false, the timer checks again on ticks
  /// where the counter is divisible by 10, and shutdown errors are only logged instead of shown.
  /// </summary>
  private static bool PersistInteractive = true;
  /// <summary>
  /// Set by PreviewKeyDown on buttonShutdown, so the next Click that follows a key press is
  /// swallowed once and the flag is reset; only a click with no preceding key runs the shutdown.
  /// </summary>
  private static bool isButtonDefaultAccepted = false;
  #endregion

  #region Constructor

  /// <summary>
  /// Creates the form in message box style and fills the About information.
  /// </summary>
  public PostponeForm()
  {
    try
    {
      // Must run first, because every later line touches the controls it creates.
      InitializeComponent();
      pictureBoxWELVEVIKIcon.Image = AppResources.GetIcon().ToBitmap();

      FormStyleMessageBox();

      TopMost = true;

      DefineAboutInfo();

      // Adds the About entry that WndProc reacts to.
      About.AppendSystemMenu(this.Handle.ToInt32());
      // For any state other than PowerOff, the intro text takes the seconds label's colour instead
      // of the designer's black.
      if (Program.settings.powerState != AgentState.PowerEnum.PowerOff)
      {
        labelMsgIntro.ForeColor = labelSecondsToPostpone.ForeColor;
      }

      // The data source must be bound before SelectedIndex is set; the call after that starts the
      // timer.
      InitComboAndTimerVariables();
      comboBoxTime.SelectedIndex = 0;
      InitDialogWELVEVIKByStartupVaraibles();

      buttonShutdown.Select();

      // Places the form at the bottom-right of the primary working area, 4 px from its edges.
      this.Left = Screen.PrimaryScreen.WorkingArea.Width - this.Width - 4;
      this.Top = Screen.PrimaryScreen.WorkingArea.Height - this.Height - 4;

      PersistInteractive = PersistInteractiveInCurrentUserSession();

      Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] PersistInteractive: " + PersistInteractive.ToString());
    }
    catch (Exception exErrors)
    {
      Trace.TraceWarning("[WELVEVIKGuiPostponeShutDownMsg] Problems in a constructor: " + exErrors.ToString());
      // Rethrows after logging, so a failed construction still reaches the caller.
      throw;
    }
    this.labelMsgIntro.BackColor = Color.Transparent;
  }

  #endregion

  #region Disposal

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      if (components != null)
      {
        components.Dispose();
      }
    }
    base.Dispose(disposing);
  }

  #endregion

  #region VS Designer Helper methods

  /// <summary>
  /// Required method for Designer support 
  /// </summary>
  private void InitializeComponent()
  {
    this.components = new System.ComponentModel.Container();
    ComponentResourceManager resources = new ComponentResourceManager(typeof(PostponeForm));
    this.timerShutdown = new System.Windows.Forms.Timer(this.components);
    this.panelIntro = new System.Windows.Forms.Panel();
    this.pictureBoxWELVEVIKIcon = new System.Windows.Forms.PictureBox();
    this.labelMsgIntro = new System.Windows.Forms.Label();
    this.panelInteractive = new System.Windows.Forms.Panel();
    this.labelPlease = new System.Windows.Forms.Label();
    this.comboBoxTime = new System.Windows.Forms.ComboBox();
    this.textBoxSecondsToPostpone = new System.Windows.Forms.TextBox();
    this.labelSecondsToPostpone = new System.Windows.Forms.Label();
    this.labelPostponeShutDownTimeInterval = new System.Windows.Forms.Label();
    this.buttonShutdown = new System.Windows.Forms.Button();
    this.buttonPostpone = new System.Windows.Forms.Button();
    this.pictureBoxFinger = new System.Windows.Forms.PictureBox();

    this.panelIntro.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWELVEVIKIcon)).BeginInit();
    this.panelInteractive.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFinger)).BeginInit();
    this.SuspendLayout();
    // 
    // timerShutdown
    // 
    this.timerShutdown.Tick += new System.EventHandler((_, __) =>
                                                         {
                                                           SecondsToPrecoveryMessagingEnd = SecondsToPrecoveryMessagingEnd - timerShutdown.Interval / 1000;
                                                           if (!PersistInteractive && SecondsToPrecoveryMessagingEnd % 10 == 0)
                                                           {
                                                             PersistInteractive = PersistInteractiveInCurrentUserSession();
                                                             if (PersistInteractive)
                                                             {
                                                               Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] User logged off, close the dialog for audit purpose ");
                                                               Close();
                                                             }
                                                           }
                                                           if (SecondsToPrecoveryMessagingEnd >= 0)
                                                           {
                                                             textBoxSecondsToPostpone.Text = SecondsToPrecoveryMessagingEnd.ToString();
                                                             return;
                                                           }

                                                           Cursor = Cursors.WaitCursor;
                                                           timerShutdown.Enabled = false;

                                                           Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] Time is out ");

                                                           string errors = InternalCompOff(); // after that the program will be terminated

                                                           Cursor = Cursors.Default;
                                                           if (errors.Length > 0)
                                                           {
                                                             if (PersistInteractive)
                                                             {
                                                               Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] Shutdown errors: " + errors);
                                                               ShowError(errors);
                                                             }
                                                             else
                                                             {
                                                               Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] Shutdown errors, no interactive user: " + errors);
                                                             }
                                                           }

                                                           Close();
                                                           Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] Dialog close for audit purpose");
                                                         });
    // 
    // panelIntro
    // 
    this.panelIntro.AutoSize = true;
    this.panelIntro.BackgroundImage = AppResources.GetBackgroundImage();
    this.panelIntro.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
    this.panelIntro.Controls.Add(this.pictureBoxWELVEVIKIcon);
    this.panelIntro.Controls.Add(this.labelMsgIntro);
    this.panelIntro.Location = new System.Drawing.Point(0, 0);
    this.panelIntro.Margin = new System.Windows.Forms.Padding(0);
    this.panelIntro.Name = "panelIntro";
    this.panelIntro.Size = new System.Drawing.Size(404, 53);
    this.panelIntro.TabIndex = 0;
    // 
    // pictureBoxWELVEVIKIcon
    // 
    this.pictureBoxWELVEVIKIcon.BackColor = System.Drawing.Color.Transparent;
    this.pictureBoxWELVEVIKIcon.Location = new System.Drawing.Point(6, 6);
    this.pictureBoxWELVEVIKIcon.Name = "pictureBoxWELVEVIKIcon";
    this.pictureBoxWELVEVIKIcon.Size = new System.Drawing.Size(32, 33);
    this.pictureBoxWELVEVIKIcon.TabIndex = 41;
    this.pictureBoxWELVEVIKIcon.TabStop = false;
    // 
    // labelMsgIntro
    // 
    this.labelMsgIntro.BackColor = System.Drawing.Color.Transparent;
    this.labelMsgIntro.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
    this.labelMsgIntro.ForeColor = System.Drawing.Color.Black;
    this.labelMsgIntro.Location = new System.Drawing.Point(44, 1);
    this.labelMsgIntro.Name = "labelMsgIntro";
    this.labelMsgIntro.Size = new System.Drawing.Size(336, 38);
    this.labelMsgIntro.TabIndex = 40;
    this.labelMsgIntro.Text = "@_WELVEVIK_MsgIntroRestart";
    this.labelMsgIntro.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
    // 
    // panelInteractive
    // 
    this.panelInteractive.AutoSize = true;
    this.panelInteractive.BackColor = System.Drawing.Color.White;
    this.panelInteractive.Controls.Add(this.labelPlease);
    this.panelInteractive.Controls.Add(this.comboBoxTime);
    this.panelInteractive.Controls.Add(this.textBoxSecondsToPostpone);
    this.panelInteractive.Controls.Add(this.labelSecondsToPostpone);
    this.panelInteractive.Controls.Add(this.labelPostponeShutDownTimeInterval);
    this.panelInteractive.Location = new System.Drawing.Point(0, 53);
    this.panelInteractive.Name = "panelInteractive";
    this.panelInteractive.Size = new System.Drawing.Size(404, 109);
    this.panelInteractive.TabIndex = 39;
    // 
    // labelPlease
    // 
    this.labelPlease.BackColor = System.Drawing.Color.Transparent;
    this.labelPlease.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
    this.labelPlease.ForeColor = System.Drawing.Color.Black;
    this.labelPlease.Location = new System.Drawing.Point(45, 8);
    this.labelPlease.Name = "labelPlease";
    this.labelPlease.Size = new System.Drawing.Size(335, 42);
    this.labelPlease.TabIndex = 41;
    this.labelPlease.Text = "@_WELVEVIK_Msg_Wait_Or_Select_Postpone";
    // 
    // comboBoxTime
    // 
    this.comboBoxTime.BackColor = System.Drawing.Color.White;
    this.comboBoxTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
    this.comboBoxTime.FormattingEnabled = true;
    this.comboBoxTime.Location = new System.Drawing.Point(285, 76);
    this.comboBoxTime.Name = "comboBoxTime";
    this.comboBoxTime.Size = new System.Drawing.Size(87, 21);
    this.comboBoxTime.TabIndex = 8;
    // 
    // textBoxSecondsToPostpone
    // 
    this.textBoxSecondsToPostpone.BackColor = System.Drawing.Color.White;
    this.textBoxSecondsToPostpone.Enabled = false;
    this.textBoxSecondsToPostpone.Location = new System.Drawing.Point(285, 50);
    this.textBoxSecondsToPostpone.Name = "textBoxSecondsToPostpone";
    this.textBoxSecondsToPostpone.Size = new System.Drawing.Size(87, 20);
    this.textBoxSecondsToPostpone.TabIndex = 6;
    this.textBoxSecondsToPostpone.Text = "@SecondsToPrecoveryMessagingEnd";
    // 
    // labelSecondsToPostpone
    // 
    this.labelSecondsToPostpone.AutoSize = true;
    this.labelSecondsToPostpone.Location = new System.Drawing.Point(99, 53);
    this.labelSecondsToPostpone.Name = "labelSecondsToPostpone";
    this.labelSecondsToPostpone.Size = new System.Drawing.Size(180, 13);
    this.labelSecondsToPostpone.TabIndex = 5;
    this.labelSecondsToPostpone.Text = "@_WELVEVIK_MsgSecondsUntilShutdown";
    // 
    // labelPostponeShutDownTimeInterval
    // 
    this.labelPostponeShutDownTimeInterval.AutoSize = true;
    this.labelPostponeShutDownTimeInterval.Location = new System.Drawing.Point(163, 79);
    this.labelPostponeShutDownTimeInterval.Name = "labelPostponeShutDownTimeInterval";
    this.labelPostponeShutDownTimeInterval.Size = new System.Drawing.Size(116, 13);
    this.labelPostponeShutDownTimeInterval.TabIndex = 7;
    this.labelPostponeShutDownTimeInterval.Text = "@_WELVEVIK_MsgPostponeTime";
    // 
    // buttonShutdown
    // 
    this.buttonShutdown.DialogResult = System.Windows.Forms.DialogResult.OK;
    this.buttonShutdown.Location = new System.Drawing.Point(180, 170);
    this.buttonShutdown.Name = "buttonShutdown";
    this.buttonShutdown.Size = new System.Drawing.Size(94, 23);
    this.buttonShutdown.TabIndex = 5;
    this.buttonShutdown.Text = "@_WELVEVIK_MsgShutdown";
    this.buttonShutdown.UseVisualStyleBackColor = true;
    this.buttonShutdown.Click +=
    new System.EventHandler((_, __) =>
    {
      if (isButtonDefaultAccepted)
      {
        isButtonDefaultAccepted = false;
      }
      else
      {
        Cursor = Cursors.WaitCursor;
        Trace.TraceInformation("[WELVEVIKGuiPostponeShutDownMsg] The 'Shutdown' button clicked");
        string errors = InternalCompOff();
        Cursor = Cursors.Default;
        if (errors.Length > 0)
        {
          ShowError(errors);
        }
        Close();
      }
    });
    this.buttonShutdown.PreviewKeyDown +=
      new System.Windows.Forms.PreviewKeyDownEventHandler((_, e) =>
                                                            {
                                                              if (e.KeyValue < 0)
                                                              {
                                                                isButtonDefaultAccepted = false;
                                                              }
                                                              else
                                                              {
                                                                isButtonDefaultAccepted = true;
                                                              }
                                                            });

    // 
    // buttonPostpone
    // 
    this.buttonPostpone.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.buttonPostpone.Location = new System.Drawing.Point(280, 170);
    this.buttonPostpone.Name = "buttonPostpone";
    this.buttonPostpone.Size = new System.Drawing.Size(94, 23);
    this.buttonPostpone.TabIndex = 6;
    this.buttonPostpone.Text = "@_WELVEVIK_MsgPostpone";
    this.buttonPostpone.UseVisualStyleBackColor = true;
    this.buttonPostpone.Click +=
    new System.EventHandler((s, ea) =>
                            {
                              int num = 0;
                              if (comboBoxTime.SelectedValue == null)
                              {
                                comboBoxTime.SelectedIndex = 0;
                                num = 0;
                              }
                              else
                              {
                                num = (Int32)comboBoxTime.SelectedValue;
                              }

                              int result = Program.ipcClient.RequestPostpone(num);
                              if (result == -2)
                              {
                                ShowError(AppResources.GetFailureMessage());
                              }
                              Close();
                            });
    // 
    // pictureBoxFinger
    // 
    this.pictureBoxFinger.BackColor = SystemColors.Control;
    this.pictureBoxFinger.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxFinger.Image")));
    this.pictureBoxFinger.Location = new System.Drawing.Point(12, 173);
    this.pictureBoxFinger.Name = "pictureBoxFinger";
    this.pictureBoxFinger.Size = new System.Drawing.Size(16, 16);
    this.pictureBoxFinger.TabIndex = 38;
    this.pictureBoxFinger.TabStop = false;
    // 
    // PostponeForm
    // 
    this.AcceptButton = this.buttonShutdown;
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(403, 201);
    this.Controls.Add(this.pictureBoxFinger);
    this.Controls.Add(this.buttonPostpone);
    this.Controls.Add(this.buttonShutdown);
    this.Controls.Add(this.panelIntro);
    this.Controls.Add(this.panelInteractive);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.KeyPreview = true;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "WELVEVIKGuiPostponeShutDownMsg";
    this.ShowInTaskbar = false;
    this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
    this.Text = "@_WELVEVIK_Title";
    this.TopMost = true;
    this.KeyDown += new System.Windows.Forms.KeyEventHandler((s, e) =>
                                                             {
                                                               if (e.Alt && e.KeyCode == Keys.F4 || e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
                                                               {
                                                                 e.Handled = true;
                                                               }
                                                             });
    this.panelIntro.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWELVEVIKIcon)).EndInit();
    this.panelInteractive.ResumeLayout(false);
    this.panelInteractive.PerformLayout();
    ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFinger)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  #endregion

  #region Internal methods

  private void FormStyleMessageBox()
  {
    IntPtr hMenu = GetSystemMenu(Handle, false);
    int nCnt = GetMenuItemCount(hMenu);
    // Removes the last system menu entry by position; with an empty menu the position would be -1.
    RemoveMenu(hMenu, nCnt - 1, 1024); //MF_BYPOSITION
  }

  private void DefineAboutInfo()
  {
    About.SetProductInfoByAssembly();

    About.title = WELVEVIKAgent.productname;

    // Product name with version number.
    About.productVersion = About.title + " v." + About.version;

    About.iconImage = AppResources.GetIcon().ToBitmap();

    About.SetProductTypeAndStatus(WELVEVIKAgent.m_lh);

    About.SetUrlsDefault("ellavan");

    About.SetTechSupportDefault();

    About.bShowChangeLicenseButton = false;

    About.SetCheckLicenseInfo(WELVEVIKAgent.m_lh);
  }

  /// <summary>
  /// Overriden WndPorc() to get event on clicking about item in the system menu
  /// </summary>
  /// <param name="m"></param>
  protected override void WndProc(ref Message m)
  {
    try
    {
      base.WndProc(ref m);

      // A WM_SYSCOMMAND whose WParam is 0x307 opens About; any exception is swallowed so message
      // handling does not throw.
      if (m.Msg == 0x112) // WM_SYSCOMMAND
      {
        if (m.WParam.ToInt32() == 0x307) // About..
        {
          About.Show();
        }
      }
    }
    catch (Exception)
    {
    }
  }

  /// <summary>
  /// Index 0 (10 minutes) is the default selection.
  /// </summary>
  private void InitComboAndTimerVariables()
  {
    comboBoxTime.Items.Clear();
    List<DataCboxPostpone> dataCboxPostpones = new List<DataCboxPostpone>();
    dataCboxPostpones.Add(new DataCboxPostpone(10, "@POSTPONE_10_MINUTES"));
    dataCboxPostpones.Add(new DataCboxPostpone(30, "@POSTPONE_30_MINUTES"));
    dataCboxPostpones.Add(new DataCboxPostpone(60, "@POSTPONE_1_HOUR"));
    dataCboxPostpones.Add(new DataCboxPostpone(120, "@POSTPONE_2_HOURS"));
    dataCboxPostpones.Add(new DataCboxPostpone(240, "@POSTPONE_4_HOURS"));
    dataCboxPostpones.Add(new DataCboxPostpone(480, "@POSTPONE_8_HOURS"));
    dataCboxPostpones.Add(new DataCboxPostpone(720, "@POSTPONE_12_HOURS"));
    comboBoxTime.DataSource = dataCboxPostpones;
    comboBoxTime.DisplayMember = "sPostpone";
    comboBoxTime.ValueMember = "Minutes";
  }

  /// <summary>
  /// Starts the countdown in “timerShutdown” with the seconds given on the command line
  /// and enables the postpone controls when postponing is allowed.
  /// </summary>
  private void InitDialogWELVEVIKByStartupVaraibles()
  {
    AgentSettings MyUserPrefs = Program.settings;

    // Comes from /time, or is 180 when that argument is absent or cannot be parsed.
    SecondsToPrecoveryMessagingEnd =
      MyUserPrefs
        .postponeMinutes; // set the value of the SecondsToPrecoveryMessagingEnd from the command line

    textBoxSecondsToPostpone.Text = SecondsToPrecoveryMessagingEnd.ToString();
    // With a 1000 ms interval, each tick subtracts exactly 1 from the counter.
    timerShutdown.Interval = 1000;
    timerShutdown.Enabled = true;

    // postponeEnabled is false unless /post parses to true, and in that case the postpone controls
    // stay disabled.
    if (MyUserPrefs.postponeEnabled)
    {
      labelPostponeShutDownTimeInterval.Enabled = true;
      comboBoxTime.Enabled = true;
      buttonPostpone.Enabled = true;
    }
    else
    {
      labelPostponeShutDownTimeInterval.Enabled = false;
      comboBoxTime.Enabled = false;
      buttonPostpone.Enabled = false;
    }
    comboBoxTime.SelectedIndex = 0;
  }

  private bool PersistInteractiveInCurrentUserSession()
  {
    bool PersistInteractive = false;
    // A zero token is treated as meaning that no interactive user session exists.
    IntPtr currentUserToken = ProcessStarter.GetCurrentUserToken();

    if (currentUserToken != IntPtr.Zero)
    {
      PersistInteractive = true;
    }

    return PersistInteractive;
  }

  private string InternalCompOff()
  {
    try
    {
      // A failure here is only traced; the completion request is still sent.
      int atspResult = ExitWindows.AdjustShutdownTokenPriveleges();
      Trace.TraceInformation(Program.GetCallerName() + " AdjustShutdownTokenPriveleges() = " + atspResult.ToString());
    }
    catch (Exception ex)
    {
      Trace.TraceInformation(Program.GetCallerName() + " failed to AdjustShutdownTokenPriveleges()" + System.Environment.NewLine + ex.ToString());
    }
    // Callers treat a non-empty result as error text. A RemotingException from the client is not
    // caught here.
    return Program.ipcClient.RequestCompletion();
  }
  #endregion
  #region Internal static methods
  public static void

  ShowError(string msg)
  {
    // Shows a modal box with the Hand icon and the product name as its caption; the
    // ShowInformation and ShowWarning methods below differ only in the icon.
    DialogResult dr = MessageBox.Show(msg, WELVEVIKAgent.productname, MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
  public static void
    ShowInformation(string msg)
  {
    DialogResult dr = MessageBox.Show(msg, WELVEVIKAgent.productname, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
  }
  public static void
    ShowWarning(string msg)
  {
    DialogResult dr = MessageBox.Show(msg, WELVEVIKAgent.productname, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
  }
  #endregion

}
