/*
 * A topmost dialog takes a code from the user, sends it to AppStartup.unlockClient.CheckPassword,
 * writes most outcomes to AuditInfo.ai.SetAudit and reports each one in a message box. btnOK_Click
 * first runs a fixed progress animation on the UI thread while MainTimer.UpdateGP5s runs on its
 * own thread, then refreshes the agent and recomputes AppStartup.isFullVersion before it checks
 * the code. The isTDA field links the OK handler to the closing path: once it is set,
 * PasswordForm_FormClosing asks for confirmation, then calls RequestTemporaryAccess and offers
 * retries while that call returns a non-empty string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using UBSharedLibrary;
using System.Runtime.Remoting;
using System.Threading;
using PrivaLio;
using TelraLia;
using AuditEvents;

public sealed class PasswordForm : Form
{
    private Label label1;
    private Button btnCancel;
    private Button btnOK;
    private Label label2;
    private TextBox textBox1;
    private PictureBox pictureBox1;
    private LinkLabel linkLabel3;
    private Label label3;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel label5;
    private ToolStripProgressBar progressBar1;
    /// <summary>
    /// Read only while the OK loop has not finished; btnOK_Click sets it to null once HasExited is
    /// true, so later clicks skip the check.
    /// </summary>
    private Process proc;
    private System.ComponentModel.IContainer components = null;
    private bool isTDA = false;    // Temporary Device Access is validated
    private string eventSource = AppStartup.productEventSource;
    private System.Timers.Timer timer1 = new System.Timers.Timer();

    /// <summary>
    /// The full version hides the link and shrinks the form by the link's height, which leaves no
    /// blank strip above the status bar.
    /// </summary>
    public PasswordForm()
    {
        InitializeComponent();
        // Adds an entry to the window's system menu; WndProc opens About when system command 775
        // arrives.
        About.AppendSystemMenu(this.Handle.ToInt32());
        
        pictureBox1.Image = (Image)LocalizedStrings.GetAppIcon().ToBitmap();
        label5.Text = LocalizedStrings.GetMessage07();

        if (AppStartup.isFullVersion)
        {
            linkLabel3.Visible = false;
            this.Height -= linkLabel3.Height;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a 295x164 fixed dialog with OK as AcceptButton and Cancel as CancelButton, so Enter
    /// and Escape trigger them, and hooks FormClosing.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordForm));
        this.label1 = new Label();
        this.btnCancel = new Button();
        this.btnOK = new Button();
        this.label2 = new Label();
        this.textBox1 = new TextBox();
        this.pictureBox1 = new PictureBox();
        this.linkLabel3 = new LinkLabel();
        this.label3 = new Label();
        this.statusStrip1 = new StatusStrip();
        this.label5 = new ToolStripStatusLabel();
        this.progressBar1 = new ToolStripProgressBar();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.statusStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.Location = new Point(50, 9);
        this.label1.Name = StringDecoder.DecodeString(-1459643312);
        this.label1.Size = new Size(233, 40);
        this.label1.TabIndex = 13;
        this.label1.Text = StringDecoder.DecodeString(-1459643299);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(208, 78);
        this.btnCancel.Name = StringDecoder.DecodeString(-1459643224);
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 17;
        this.btnCancel.Text = StringDecoder.DecodeString(-1459643205);
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        // 
        // btnOK
        // 
        this.btnOK.Location = new Point(127, 78);
        this.btnOK.Name = StringDecoder.DecodeString(-1459643195);
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 16;
        this.btnOK.Text = StringDecoder.DecodeString(-1459643184);
        this.btnOK.UseVisualStyleBackColor = true;
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(9, 55);
        this.label2.Name = StringDecoder.DecodeString(-1459643170);
        this.label2.Size = new Size(84, 13);
        this.label2.TabIndex = 14;
        this.label2.Text = StringDecoder.DecodeString(-1459643157);
        // 
        // textBox1
        // 
        this.textBox1.Location = new Point(98, 52);
        this.textBox1.Name = StringDecoder.DecodeString(-1459643134);
        this.textBox1.PasswordChar = '*';
        this.textBox1.Size = new Size(185, 20);
        this.textBox1.TabIndex = 15;
        // 
        // pictureBox1
        // 
        this.pictureBox1.BackColor = SystemColors.Control;
        this.pictureBox1.Location = new Point(12, 12);
        this.pictureBox1.Name = StringDecoder.DecodeString(-1459643121);
        this.pictureBox1.Size = new Size(32, 32);
        this.pictureBox1.TabIndex = 32;
        this.pictureBox1.TabStop = false;
        // 
        // linkLabel3
        // 
        this.linkLabel3.AutoSize = true;
        this.linkLabel3.Location = new Point(9, 120);
        this.linkLabel3.Name = StringDecoder.DecodeString(-1459643108);
        this.linkLabel3.Size = new Size(194, 13);
        this.linkLabel3.TabIndex = 34;
        this.linkLabel3.TabStop = true;
        this.linkLabel3.Text = StringDecoder.DecodeString(-1459643082);
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new Point(9, 106);
        this.label3.Name = StringDecoder.DecodeString(-1459643038);
        this.label3.Size = new Size(188, 13);
        this.label3.TabIndex = 33;
        this.label3.Text = StringDecoder.DecodeString(-1459643028);
        // 
        // statusStrip1
        // 
        this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.label5,
            this.progressBar1});
        this.statusStrip1.Location = new Point(0, 142);
        this.statusStrip1.Name = StringDecoder.DecodeString(-1459642981);
        this.statusStrip1.Size = new Size(295, 22);
        this.statusStrip1.TabIndex = 35;
        this.statusStrip1.Text = StringDecoder.DecodeString(-1459642981);
        // 
        // label5
        // 
        this.label5.Font = new Font(StringDecoder.DecodeString(-1459642962), 8.25f);
        this.label5.Name = StringDecoder.DecodeString(-1459642939);
        this.label5.Size = new Size(54, 17);
        this.label5.Text = StringDecoder.DecodeString(-1459642911);
        // 
        // progressBar1
        // 
        this.progressBar1.Name = StringDecoder.DecodeString(-1459642890);
        this.progressBar1.Overflow = ToolStripItemOverflow.Never;
        this.progressBar1.Size = new Size(100, 16);
        this.progressBar1.Style = ProgressBarStyle.Continuous;
        // 
        // PasswordForm
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(295, 164);
        this.Controls.Add(this.statusStrip1);
        this.Controls.Add(this.linkLabel3);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.textBox1);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Icon = (Icon)resources.GetObject(StringDecoder.DecodeString(-1459643885));
        this.MaximizeBox = false;
        this.Name = StringDecoder.DecodeString(-1459643872);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringDecoder.DecodeString(-1459643852);
        this.TopMost = true;
        this.FormClosing += new FormClosingEventHandler(this.PasswordForm_FormClosing);
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.statusStrip1.ResumeLayout(false);
        this.statusStrip1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Close raises FormClosing, so Cancel goes through the same confirmation and access request as
    /// closing from the title bar.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Returns Yes without a prompt while no code has been accepted; otherwise the user must confirm
    /// with Yes.
    /// </summary>
    private DialogResult isClosingQuestion()
    {
        DialogResult result = DialogResult.Yes;

        if (true == isTDA)
        {
            result = ShowYesNo(LocalizedStrings.GetMessage02());
        }

        return result;
    }

    /// <summary>
    /// The static helpers all use UBAgent.productname as the caption; only ShowYesNo and
    /// ShowRetryCancel return the button the user chose.
    /// </summary>
    public static DialogResult ShowYesNo(String message)
    {                        
        DialogResult result= MessageBox.Show(message, UBSharedLibrary.InterfaceUB.UBAgent.productname,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        return result;
    }

    public static DialogResult ShowRetryCancel(String message)
    {
        DialogResult result = MessageBox.Show(message, UBSharedLibrary.InterfaceUB.UBAgent.productname,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Question);

        return result;
    }

    public static void ShowError(String text)
    {
        MessageBox.Show(text, UBSharedLibrary.InterfaceUB.UBAgent.productname,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);            
    }

    public static void ShowInfo(String text)
    {
        MessageBox.Show(text, UBSharedLibrary.InterfaceUB.UBAgent.productname,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static void ShowWarning(String text)
    {
        MessageBox.Show(text, UBSharedLibrary.InterfaceUB.UBAgent.productname,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }           

    /// <summary>
    /// The base handler runs first, then the system-menu check; an exception from either step is
    /// swallowed and does not leave the message handler.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        try
        {
            base.WndProc(ref m);

            if (m.Msg == 0x0112)                      // WM_SYSCOMMAND
            {
                if (m.WParam.ToInt32() == 775)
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
    /// Blocks the UI thread for the whole animation: with no exited process every step sleeps
    /// loop+32 ms, which adds up to 5050+3200 = 8250 ms over 100 steps.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        bool finished = false;
        progressBar1.Value = 0;

        // The thread starts while the loop animates, and the method never waits for it to end.
        Thread t = new Thread(MainTimer.UpdateGP5s);
            
        t.Start();

        for (int loop = 1; loop <= 100; ++loop)
        {
            progressBar1.Value = loop;
            if (finished)
            {
                System.Threading.Thread.Sleep(20);
            }
            else
            {
                // After the process is seen to have exited, each remaining step sleeps a fixed 20
                // ms, so an exit seen at step 50 leaves about 50 x 20 = 1000 ms.
                if (null != proc && true == proc.HasExited)
                {
                    finished = true;
                    proc = null;
                }
                System.Threading.Thread.Sleep(loop + 32);
            }
        }

        Trace.WriteLine(StringDecoder.DecodeString(-1459643819));

        // The agent is refreshed before the licence check, so isFullVersion is read again on each
        // click and not only at startup.
        UBSharedLibrary.InterfaceUB.UBAgent.Update();          
        
        // Update configuration on the agent (Update ubTi)
        InterfaceUBAgent.ubTi = new UBTaskInfoAgent(true, true);
        Trace.WriteLine(StringDecoder.DecodeString(-1459643804));

        AppStartup.isFullVersion = AD_Utils.IsFullVersion(AppStartup.productCode,
                                        UBSharedLibrary.InterfaceUB.UBAgent.pathLicenseTargetHKLM);            
        
        try
        {
            // Without a full version the method audits and returns before it looks at the code, so
            // the clearing step is skipped and the entry stays in the box.
            if (!AppStartup.isFullVersion)
            {
                AuditInfo.ai.SetAudit(
                    eventSource,
                    EventLogEntryType.Warning,
                    AuditMessageId.ERR_NO_FULL_VERSION,
                    AuditTaskCategory.CATEGORY_NULL);
                PasswordForm.ShowWarning(LocalizedStrings.GetMessage09());
                return;
            }
            else if (textBox1.Text.Length == 0)
            {
                // An empty entry only warns; no audit record is written and isTDA keeps its
                // earlier value.
                PasswordForm.ShowWarning(LocalizedStrings.GetMessage10());
            }
            else
            {
                // If CheckPassword throws, the reset on the next line is skipped; the reset at the
                // end of the method restores the cursor after either catch handler.
                Cursor.Current = Cursors.WaitCursor;
                System.Threading.Thread.Sleep(100);
                bool accepted = AppStartup.unlockClient.CheckPassword(textBox1.Text);
                Cursor.Current = Cursors.Default;
               
                if (accepted == true)
                {                        
                    // isTDA set to true makes a close ask for confirmation, since a close now
                    // withdraws an access the user holds.
                    isTDA = true;
                    label5.Text = LocalizedStrings.GetMessage08();
                    AuditInfo.ai.SetAudit(
                                    eventSource,
                                    EventLogEntryType.Information,
                                    AuditMessageId.ERR_ACCESS_APPROVED,
                                    AuditTaskCategory.CATEGORY_NULL);
                    PasswordForm.ShowInfo(LocalizedStrings.GetMessage01());
                    // After success the dialog is minimized, not closed, so the access stays in
                    // place until the form is closed.
                    WindowState = FormWindowState.Minimized;
                }
                else
                {
                    isTDA = false;
                    label5.Text = LocalizedStrings.GetMessage07();
                    AuditInfo.ai.SetAudit(
                                    eventSource,
                                    EventLogEntryType.Warning,
                                    AuditMessageId.ERR_ACCESS_NO_APPROVED,
                                    AuditTaskCategory.CATEGORY_NULL);
                    PasswordForm.ShowWarning(LocalizedStrings.GetMessage11());
                }

                // Cleared after both acceptance and rejection, so the code does not stay in the
                // control.
                textBox1.Text = String.Empty;
            }
        }
        catch (RemotingException ex)
        {
            // Any failure reaching the agent counts as not validated, so a close will not ask for
            // confirmation.
            isTDA = false;
            label5.Text = LocalizedStrings.GetMessage07();
            Trace.TraceInformation(ex.ToString());
            // Logs only the length of the entry, not its text.
            Trace.TraceInformation(StringDecoder.DecodeString(-1459643780) + textBox1.Text.Length.ToString());

            String msg = String.Empty;
            
            // The message prefix decides between a not-connected text that names the suite event
            // source and a generic text with the exception message appended, each with its own
            // audit id.
            if(ex.Message.StartsWith(StringDecoder.DecodeString(-1459643750)))
            {
                msg = string.Format(LocalizedStrings.GetMessage03(), AgentProduct.suiteEventSource);
                AuditInfo.ai.SetAudit(
                                eventSource,
                                EventLogEntryType.Error,
                                AuditMessageId.ERR_AGENT_NOT_CONNECTED,
                                AuditTaskCategory.CATEGORY_NULL,
                                AppStartup.productName);                    
            }
            else
            {
                msg = LocalizedStrings.GetMessage05() + ex.Message;
                AuditInfo.ai.SetAudit(
                                eventSource,
                                EventLogEntryType.Error,
                                AuditMessageId.ERR_OTHER_AGENT,
                                AuditTaskCategory.CATEGORY_NULL,
                                ex.Message);
            }
            
            PasswordForm.ShowError(msg);
        }
        catch (Exception ex)
        {
            // Any other failure is audited and shown with its raw message, and the status text
            // goes back to its initial value.
            isTDA = false;
            label5.Text = LocalizedStrings.GetMessage07();
            AuditInfo.ai.SetAudit(
                            eventSource,
                            EventLogEntryType.Error,
                            AuditMessageId.ERR_OTHER_AGENT,
                            AuditTaskCategory.CATEGORY_NULL,
                            ex.Message);
            Trace.TraceInformation(ex.ToString());
            PasswordForm.ShowError(ex.Message);
        }
       
        // Reached on every path except the early return for a version that is not full.
        Cursor.Current = Cursors.Default;
    }        

    /// <summary>
    /// Any answer other than Yes cancels the close and leaves the current access as it is.
    /// </summary>
    private void PasswordForm_FormClosing(object sender, FormClosingEventArgs e)
    {            
        // Closing is confirmed only once a code has been accepted; before acceptance
        // isClosingQuestion returns Yes without asking, and the access is withdrawn on every
        // confirmed close.
        if (isClosingQuestion() != DialogResult.Yes)
        {
            e.Cancel = true;
            return;
        }

        try
        {
            DialogResult dr     = DialogResult.Cancel;
            string verResStr    = String.Empty;

            // dr starts as Cancel, so an empty result on the first call ends the loop at once; a
            // non-empty result repeats only while the user picks Retry, and Cancel lets the form
            // close anyway.
            do
            {
                Cursor.Current = Cursors.WaitCursor;
                System.Threading.Thread.Sleep(100);
                verResStr = AppStartup.unlockClient.RequestTemporaryAccess();
                Cursor.Current = Cursors.Default;
                
                if (verResStr.Length > 0)
                {
                    Trace.TraceInformation(AppStartup.BuildCallerTag() + verResStr);
                    // The result string goes only to the trace; the user sees a fixed message that
                    // names the executable.
                    dr = PasswordForm.ShowRetryCancel(string.Format(LocalizedStrings.GetMessage12(),"temporary_device_access.exe"));
                }
            }
            while (dr == DialogResult.Retry && verResStr.Length > 0);
        }
        catch (RemotingException ex)
        {
            // A remoting failure is traced and the close goes ahead; only RemotingException is
            // caught here, so other exceptions leave the handler.
            isTDA = false;
            Cursor.Current = Cursors.Default;
            Trace.TraceInformation(ex.ToString());         
        }   
    }             

    /// <summary>
    /// Advances the bar one step per tick until Maximum; while proc runs, the interval is 1 +
    /// Value/2 ms in integer division, so Value 41 gives 21 ms, and once proc has exited it drops
    /// to 10 ms.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
        if (progressBar1.Value >= progressBar1.Maximum)
        {
            return;
        }

        if (proc.HasExited)
        {
            progressBar1.Value += 1; // быстрый финиш
            timer1.Interval = 10;
        }
        else
        {
            ++progressBar1.Value;
            timer1.Interval = 1 + progressBar1.Value / 2;
        }

        // Re-enabled on every tick that has not returned early, so the bar keeps moving until it
        // reaches Maximum.
        timer1.Enabled = true;
    }
}
