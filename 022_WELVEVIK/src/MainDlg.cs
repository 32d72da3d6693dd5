using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using WELVEVIK.Reporting;
using WELVEVIK.Visual;
using PrivaLio;
using PrivaLio.GPO;
using WELVEVIK.Forms;
using System.Security.Principal;
using AgentState = PrivaLio.AgentState;
using DirectoryObjectPicker = PrivaLio.DirectoryObjectPicker;

namespace WELVEVIK
{
    public class MainDlg : Form, ILongTask
    {
        private System.Windows.Forms.CheckBox checkBoxEnableAgent;
        private System.Windows.Forms.Label lbDescr;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.LinkLabel linkText;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button bAddExcludeComp;
        private System.Windows.Forms.Button bRemoveOU_Comp;
        private System.Windows.Forms.RadioButton rbSpecifiedOU;
        private System.Windows.Forms.RadioButton rbAllDomain;
        private System.Windows.Forms.Label lbSetOptions;
        private System.Windows.Forms.CheckBox cbSkipUserComputers;
        private System.Windows.Forms.Button bDoChangeExclusions;
        private System.Windows.Forms.CheckBox cbSpecifiedUsers;
        private System.Windows.Forms.ListView lvExcludeComp;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button bRemoveExcludeComp;
        private System.Windows.Forms.Label lbOrOU;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.TextBox tbWaitTime;
        private System.Windows.Forms.Label lbWaitForUserAnswer;
        private System.Windows.Forms.Label lbTimeTo;
        private System.Windows.Forms.ComboBox cbStandbyActions;
        private System.Windows.Forms.Label lbStandby;
        private System.Windows.Forms.Label lbTimeFrom;
        private System.Windows.Forms.DateTimePicker dtTimeTo;
        private System.Windows.Forms.DateTimePicker dtTimeFrom;
        private System.Windows.Forms.Label lbWorkTime;
        public System.Windows.Forms.TextBox txtBusinessDays;
        private System.Windows.Forms.Button btWeekDays;
        private System.Windows.Forms.CheckBox cbKeepRunningIfUpdates;
        private System.Windows.Forms.Label lbStandbyWait;
        private System.Windows.Forms.CheckBox cbTimeToUsePostpone;
        private System.Windows.Forms.Label lbReg;
        private System.Windows.Forms.TextBox txPathToShare;
        private System.Windows.Forms.Button btnBrowseShare;
        private System.Windows.Forms.Button btBackup;
        private System.Windows.Forms.Button btFinish;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.TextBox txtDomain;
        private PrivaLio.Controls.HelpIcon helpIcon1;
        private System.Windows.Forms.LinkLabel label1;
        private System.Windows.Forms.Label lbConfigExcluded;
        private PrivaLio.Controls.HelpIcon helpIcon2;
        private System.Windows.Forms.CheckBox cbUseWhiteList;
        private System.Windows.Forms.Button bConfigWhiteProgramsList;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Label lblReports;
        private System.Windows.Forms.Label lblCost;
        private System.Windows.Forms.Button btnSendTestMail;
        private System.Windows.Forms.CheckBox cbDaily;
        private System.Windows.Forms.TextBox tbCost;
        private System.Windows.Forms.Label lblCurrency;
        private System.Windows.Forms.Label lblDollar;
        private System.Windows.Forms.ComboBox cbCurrencies;
        private System.Windows.Forms.Button btnArpSend;
        private System.Windows.Forms.Label lbSmtpServer;
        private System.Windows.Forms.TextBox tbSmtpPort;
        private System.Windows.Forms.MaskedTextBox mtbUserFrom;
        private System.Windows.Forms.Label lbSmtpPort;
        private System.Windows.Forms.Label lbSmtpUser;
        private System.Windows.Forms.Label lbSmptUserFrom;
        private System.Windows.Forms.TextBox tbSmtpUsers;
        private System.Windows.Forms.TextBox tbSmtpServer;
        private System.Windows.Forms.Label lbCurrencySymbol;
        private PrivaLio.HLine hLine3;
        private System.Windows.Forms.Label lbRegWhiteList;
        private PrivaLio.HLine hLine2;
        private System.Windows.Forms.Label lblkilowattHourCostLabel;
        private System.Windows.Forms.Button buttonConfigureSSL;
        private ProgressBarF m_progressBar;
        private FolderBrowser folderBrowser;

        private System.ComponentModel.IContainer components = null;

        private string dirUNCShareMsiAgent = string.Empty;

        // Current task settings
        private TaskInfo ti = new TaskInfo();

        private GPOManager gpomanager = null;

        public MainDlg()
        {
            InitializeComponent();

            ti = Program.ti;

            folderBrowser = new FolderBrowser();
            About.AppendSystemMenu(this.Handle.ToInt32());
            this.TopMost = TaskInfo.bTopMost;
            pbLogo.Image = Properties.Resources.GetIcon().ToBitmap();

            // в полной версии ссылка скрыта
            if (Program.m_bFullVersion)
            {
                linkText.Visible = false;
                this.Height -= linkText.Height;
            }

            InitializeDialogBox();

            CSettingsControl();

            PrivaLio.TaskScheduler.CScheduledTaskMaster.SetJobName(Properties.Resources.GetString64());

            Updater updater = new Updater(About.title, About.productCode, About.version, Program.productcode);
            updater.StartUpdate(Program.m_lh, Program.IsSetup);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDlg));
            this.checkBoxEnableAgent = new System.Windows.Forms.CheckBox();
            this.lbDescr = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.linkText = new System.Windows.Forms.LinkLabel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.bAddExcludeComp = new System.Windows.Forms.Button();
            this.bRemoveOU_Comp = new System.Windows.Forms.Button();
            this.rbSpecifiedOU = new System.Windows.Forms.RadioButton();
            this.rbAllDomain = new System.Windows.Forms.RadioButton();
            this.lbSetOptions = new System.Windows.Forms.Label();
            this.cbSkipUserComputers = new System.Windows.Forms.CheckBox();
            this.bDoChangeExclusions = new System.Windows.Forms.Button();
            this.cbSpecifiedUsers = new System.Windows.Forms.CheckBox();
            this.lvExcludeComp = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.bRemoveExcludeComp = new System.Windows.Forms.Button();
            this.lbOrOU = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.helpIcon1 = new PrivaLio.Controls.HelpIcon();
            this.tbWaitTime = new System.Windows.Forms.TextBox();
            this.lbWaitForUserAnswer = new System.Windows.Forms.Label();
            this.lbTimeTo = new System.Windows.Forms.Label();
            this.cbStandbyActions = new System.Windows.Forms.ComboBox();
            this.lbStandby = new System.Windows.Forms.Label();
            this.dtTimeTo = new System.Windows.Forms.DateTimePicker();
            this.dtTimeFrom = new System.Windows.Forms.DateTimePicker();
            this.lbWorkTime = new System.Windows.Forms.Label();
            this.txtBusinessDays = new System.Windows.Forms.TextBox();
            this.btWeekDays = new System.Windows.Forms.Button();
            this.cbKeepRunningIfUpdates = new System.Windows.Forms.CheckBox();
            this.lbStandbyWait = new System.Windows.Forms.Label();
            this.cbTimeToUsePostpone = new System.Windows.Forms.CheckBox();
            this.lbTimeFrom = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.lblkilowattHourCostLabel = new System.Windows.Forms.Label();
            this.buttonConfigureSSL = new System.Windows.Forms.Button();
            this.hLine3 = new PrivaLio.HLine();
            this.lblCost = new System.Windows.Forms.Label();
            this.btnSendTestMail = new System.Windows.Forms.Button();
            this.cbDaily = new System.Windows.Forms.CheckBox();
            this.tbCost = new System.Windows.Forms.TextBox();
            this.lblCurrency = new System.Windows.Forms.Label();
            this.lblDollar = new System.Windows.Forms.Label();
            this.cbCurrencies = new System.Windows.Forms.ComboBox();
            this.btnArpSend = new System.Windows.Forms.Button();
            this.lbSmtpServer = new System.Windows.Forms.Label();
            this.tbSmtpPort = new System.Windows.Forms.TextBox();
            this.mtbUserFrom = new System.Windows.Forms.MaskedTextBox();
            this.lbSmtpPort = new System.Windows.Forms.Label();
            this.lbSmtpUser = new System.Windows.Forms.Label();
            this.lbSmptUserFrom = new System.Windows.Forms.Label();
            this.tbSmtpUsers = new System.Windows.Forms.TextBox();
            this.tbSmtpServer = new System.Windows.Forms.TextBox();
            this.lbCurrencySymbol = new System.Windows.Forms.Label();
            this.lblReports = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.hLine2 = new PrivaLio.HLine();
            this.lbRegWhiteList = new System.Windows.Forms.Label();
            this.bConfigWhiteProgramsList = new System.Windows.Forms.Button();
            this.cbUseWhiteList = new System.Windows.Forms.CheckBox();
            this.helpIcon2 = new PrivaLio.Controls.HelpIcon();
            this.lbConfigExcluded = new System.Windows.Forms.Label();
            this.lbReg = new System.Windows.Forms.Label();
            this.txPathToShare = new System.Windows.Forms.TextBox();
            this.btnBrowseShare = new System.Windows.Forms.Button();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.btBackup = new System.Windows.Forms.Button();
            this.btFinish = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.LinkLabel();

            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();

            // 
            // checkBoxEnableAgent
            // 
            this.checkBoxEnableAgent.AutoSize = true;
            this.checkBoxEnableAgent.Checked = true;
            this.checkBoxEnableAgent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnableAgent.Location = new System.Drawing.Point(12, 57);
            this.checkBoxEnableAgent.Name = "checkBoxEnableAgent";
            this.checkBoxEnableAgent.Size = new System.Drawing.Size(155, 17);
            this.checkBoxEnableAgent.TabIndex = 1;
            this.checkBoxEnableAgent.Text = "Включить энергосбережение";
            this.checkBoxEnableAgent.UseVisualStyleBackColor = true;
            this.checkBoxEnableAgent.CheckedChanged += new System.EventHandler(this.OnEnableAgentChange);

            // 
            // lbDescr
            // 
            this.lbDescr.Location = new System.Drawing.Point(50, 9);
            this.lbDescr.Name = "lbDescr";
            this.lbDescr.Size = new System.Drawing.Size(283, 45);
            this.lbDescr.TabIndex = 0;
            this.lbDescr.Text = "При возвращении рабочей станции из спящего режима актуализирует групповую полити" +
                                                 "ку Windows на ней, гарантируя, что установленные настройки гибернации будут примене" +
                                                 "ны.";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 411);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(94, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Продукты Vendor (http://www.vendor.example)";
            // 
            // pictureBox
            // 
            this.pbLogo.BackColor = System.Drawing.SystemColors.Control;
            this.pbLogo.Location = new System.Drawing.Point(12, 9);
            this.pbLogo.Name = "pictureBox";
            this.pbLogo.Size = new System.Drawing.Size(32, 33);
            this.pbLogo.TabIndex = 31;
            this.pbLogo.TabStop = false;
            // 
            // linkText
            // 
            this.linkText.AutoSize = true;
            this.linkText.Location = new System.Drawing.Point(16, 424);
            this.linkText.Name = "lkURL";
            this.linkText.Size = new System.Drawing.Size(194, 13);
            this.linkText.TabIndex = 8;
            this.linkText.TabStop = true;
            this.linkText.Text = "http://www.vendor.example/power_manager.html";
            this.linkText.Click += delegate(object sender, EventArgs e)
                                       {
                                           try
                                           {
                                               System.Diagnostics.Process.Start("http://www.vendor.example/power_manager.html");
                                           }
                                           catch (Exception ex)
                                           {
                                               string strError = "Не получается запустить обозреватель Интернет для перехода по ссылке" + ex;
                                               System.Diagnostics.Trace.TraceError(strError);
                                           }
                                       };
                                       
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage4);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Location = new System.Drawing.Point(9, 79);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(352, 295);
            this.tabControl.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.txtDomain);
            this.tabPage1.Controls.Add(this.bAddExcludeComp);
            this.tabPage1.Controls.Add(this.bRemoveOU_Comp);
            this.tabPage1.Controls.Add(this.rbSpecifiedOU);
            this.tabPage1.Controls.Add(this.rbAllDomain);
            this.tabPage1.Controls.Add(this.lbSetOptions);
            this.tabPage1.Controls.Add(this.cbSkipUserComputers);
            this.tabPage1.Controls.Add(this.bDoChangeExclusions);
            this.tabPage1.Controls.Add(this.cbSpecifiedUsers);
            this.tabPage1.Controls.Add(this.lvExcludeComp);
            this.tabPage1.Controls.Add(this.bRemoveExcludeComp);
            this.tabPage1.Controls.Add(this.lbOrOU);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(344, 269);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Настройки работы";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(127, 5);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(212, 20);
            this.txtDomain.TabIndex = 1;
            // 
            // bAddExcludeComp
            // 
            this.bAddExcludeComp.Location = new System.Drawing.Point(264, 206);
            this.bAddExcludeComp.Name = "bAddExcludeComp";
            this.bAddExcludeComp.Size = new System.Drawing.Size(75, 23);
            this.bAddExcludeComp.TabIndex = 9;
            this.bAddExcludeComp.Text = "Добавить...";
            this.bAddExcludeComp.UseVisualStyleBackColor = true;
            this.bAddExcludeComp.Click += new System.EventHandler(this.bAddExcludeComp_Click);
            // 
            // bRemoveOU_Comp
            // 
            this.bRemoveOU_Comp.Location = new System.Drawing.Point(264, 87);
            this.bRemoveOU_Comp.Name = "bRemoveOU_Comp";
            this.bRemoveOU_Comp.Size = new System.Drawing.Size(75, 23);
            this.bRemoveOU_Comp.TabIndex = 6;
            this.bRemoveOU_Comp.Text = "Удалить...";
            this.bRemoveOU_Comp.UseVisualStyleBackColor = true;
            this.bRemoveOU_Comp.Click += new System.EventHandler(this.buttonSelectOU_Click);
            // 
            // rbSpecifiedOU
            // 
            this.rbSpecifiedOU.AutoSize = true;
            this.rbSpecifiedOU.Location = new System.Drawing.Point(6, 69);
            this.rbSpecifiedOU.Name = "rbSpecifiedOU";
            this.rbSpecifiedOU.Size = new System.Drawing.Size(260, 17);
            this.rbSpecifiedOU.TabIndex = 4;
            this.rbSpecifiedOU.Text = "Только следующие подразделения организации";
            this.rbSpecifiedOU.UseVisualStyleBackColor = true;
            this.rbSpecifiedOU.CheckedChanged += new System.EventHandler(this.OnEnableScopeLimit);
            // 
            // rbAllDomain
            // 
            this.rbAllDomain.AutoSize = true;
            this.rbAllDomain.Checked = true;
            this.rbAllDomain.Location = new System.Drawing.Point(6, 48);
            this.rbAllDomain.Name = "rbAllDomain";
            this.rbAllDomain.Size = new System.Drawing.Size(146, 17);
            this.rbAllDomain.TabIndex = 3;
            this.rbAllDomain.TabStop = true;
            this.rbAllDomain.Tag = "";
            this.rbAllDomain.Text = "Во всех подразделениях";
            this.rbAllDomain.UseVisualStyleBackColor = true;
            // 
            // lbSetOptions
            // 
            this.lbSetOptions.AutoSize = true;
            this.lbSetOptions.Location = new System.Drawing.Point(60, 28);
            this.lbSetOptions.Name = "lbSetOptions";
            this.lbSetOptions.Size = new System.Drawing.Size(268, 13);
            this.lbSetOptions.TabIndex = 2;
            this.lbSetOptions.Text = "(Формат записи в домене: sales.company.example/Пользователи)";
            // 
            // cbSkipUserComputers
            // 
            this.cbSkipUserComputers.AutoSize = true;
            this.cbSkipUserComputers.Location = new System.Drawing.Point(6, 210);
            this.cbSkipUserComputers.Name = "cbSkipUserComputers";
            this.cbSkipUserComputers.Size = new System.Drawing.Size(174, 17);
            this.cbSkipUserComputers.TabIndex = 8;
            this.cbSkipUserComputers.Text = "Только следующие компьютеры";
            this.cbSkipUserComputers.UseVisualStyleBackColor = true;
            this.cbSkipUserComputers.CheckedChanged += new System.EventHandler(this.cbSkipUserComputers_CheckedChanged);
            // 
            // bDoChangeExclusions
            // 
            this.bDoChangeExclusions.Location = new System.Drawing.Point(264, 235);
            this.bDoChangeExclusions.Name = "bDoChangeExclusions";
            this.bDoChangeExclusions.Size = new System.Drawing.Size(75, 23);
            this.bDoChangeExclusions.TabIndex = 11;
            this.bDoChangeExclusions.Text = "Пользователи...";
            this.bDoChangeExclusions.UseVisualStyleBackColor = true;
            this.bDoChangeExclusions.Click += new System.EventHandler(this.bDoChangeExclusions_Click);
            // 
            // cbSpecifiedUsers
            // 
            this.cbSpecifiedUsers.AutoSize = true;
            this.cbSpecifiedUsers.Location = new System.Drawing.Point(6, 239);
            this.cbSpecifiedUsers.Name = "cbSpecifiedUsers";
            this.cbSpecifiedUsers.Size = new System.Drawing.Size(260, 17);
            this.cbSpecifiedUsers.TabIndex = 10;
            this.cbSpecifiedUsers.Text = "Только следующие пользователи и группы";
            this.cbSpecifiedUsers.UseVisualStyleBackColor = true;
            this.cbSpecifiedUsers.CheckedChanged += new System.EventHandler(this.OnUsersExclChanged);
            // 
            // lvExcludeComp
            // 
            this.lvExcludeComp.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.lvExcludeComp.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvExcludeComp.FullRowSelect = true;
            this.lvExcludeComp.GridLines = true;
            this.lvExcludeComp.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvExcludeComp.HideSelection = false;
            this.lvExcludeComp.Location = new System.Drawing.Point(25, 87);
            this.lvExcludeComp.Name = "lvExcludeComp";
            this.lvExcludeComp.Size = new System.Drawing.Size(233, 117);
            this.lvExcludeComp.TabIndex = 5;
            this.lvExcludeComp.UseCompatibleStateImageBehavior = false;
            this.lvExcludeComp.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Подразделение";
            this.columnHeader2.Width = 191;
            // 
            // bRemoveExcludeComp
            // 
            this.bRemoveExcludeComp.Location = new System.Drawing.Point(264, 116);
            this.bRemoveExcludeComp.Name = "bRemoveExcludeComp";
            this.bRemoveExcludeComp.Size = new System.Drawing.Size(75, 23);
            this.bRemoveExcludeComp.TabIndex = 7;
            this.bRemoveExcludeComp.Text = "Удалить";
            this.bRemoveExcludeComp.UseVisualStyleBackColor = true;
            this.bRemoveExcludeComp.Click += new System.EventHandler(this.OnRemoveOUCompClick);
            // 
            // lbOrOU
            // 
            this.lbOrOU.AutoSize = true;
            this.lbOrOU.Location = new System.Drawing.Point(3, 8);
            this.lbOrOU.Name = "lbOrOU";
            this.lbOrOU.Size = new System.Drawing.Size(122, 13);
            this.lbOrOU.TabIndex = 0;
            this.lbOrOU.Text = "Имя домена Active Directory";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.helpIcon1);
            this.tabPage2.Controls.Add(this.tbWaitTime);
            this.tabPage2.Controls.Add(this.lbWaitForUserAnswer);
            this.tabPage2.Controls.Add(this.lbTimeTo);
            this.tabPage2.Controls.Add(this.cbStandbyActions);
            this.tabPage2.Controls.Add(this.lbStandby);
            this.tabPage2.Controls.Add(this.dtTimeTo);
            this.tabPage2.Controls.Add(this.dtTimeFrom);
            this.tabPage2.Controls.Add(this.lbWorkTime);
            this.tabPage2.Controls.Add(this.txtBusinessDays);
            this.tabPage2.Controls.Add(this.btWeekDays);
            this.tabPage2.Controls.Add(this.cbKeepRunningIfUpdates);
            this.tabPage2.Controls.Add(this.lbStandbyWait);
            this.tabPage2.Controls.Add(this.cbTimeToUsePostpone);
            this.tabPage2.Controls.Add(this.lbTimeFrom);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(344, 269);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Периоды неактивности";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // helpIcon1
            // 
            this.helpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon1.Image")));
            this.helpIcon1.Location = new System.Drawing.Point(264, 120);
            this.helpIcon1.Name = "helpIcon1";
            this.helpIcon1.Size = new System.Drawing.Size(16, 16);
            this.helpIcon1.TabIndex = 13;
            this.helpIcon1.TabStop = false;
            this.helpIcon1.ToolTipText = "В указанное время выявленные рабочие станции будут переведены в выбранное состояни" +
                                                          "е";
            // 
            // tbWaitTime
            // 
            this.tbWaitTime.Location = new System.Drawing.Point(179, 118);
            this.tbWaitTime.Name = "tbWaitTime";
            this.tbWaitTime.Size = new System.Drawing.Size(36, 20);
            this.tbWaitTime.TabIndex = 11;
            this.tbWaitTime.Text = "180";
            this.tbWaitTime.KeyPress += new KeyPressEventHandler(this.OnUserAnswerDigitChanged);
            // 
            // lbWaitForUserAnswer
            // 
            this.lbWaitForUserAnswer.AutoSize = true;
            this.lbWaitForUserAnswer.Location = new System.Drawing.Point(218, 121);
            this.lbWaitForUserAnswer.Name = "lbWaitForUserAnswer";
            this.lbWaitForUserAnswer.Size = new System.Drawing.Size(47, 13);
            this.lbWaitForUserAnswer.TabIndex = 12;
            this.lbWaitForUserAnswer.Text = "секунд.";
            // 
            // lbTimeTo
            // 
            this.lbTimeTo.AutoSize = true;
            this.lbTimeTo.Location = new System.Drawing.Point(21, 121);
            this.lbTimeTo.Name = "lbTimeTo";
            this.lbTimeTo.Size = new System.Drawing.Size(156, 13);
            this.lbTimeTo.TabIndex = 10;
            this.lbTimeTo.Text = "Время ожидания ответа нет более";
            // 
            // cbStandbyActions
            // 
            this.cbStandbyActions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStandbyActions.FormattingEnabled = true;
            this.cbStandbyActions.Location = new System.Drawing.Point(186, 73);
            this.cbStandbyActions.Name = "cbStandbyActions";
            this.cbStandbyActions.Size = new System.Drawing.Size(152, 21);
            this.cbStandbyActions.TabIndex = 8;
            this.cbStandbyActions.SelectedIndexChanged += new System.EventHandler(this.cbStandbyActions_SelectedIndexChanged);
            this.cbStandbyActions.Click += new System.EventHandler(this.cbStandbyActions_SelectedIndexChanged);
            // 
            // lbStandby
            // 
            this.lbStandby.AutoSize = true;
            this.lbStandby.Location = new System.Drawing.Point(3, 29);
            this.lbStandby.Name = "lbStandby";
            this.lbStandby.Size = new System.Drawing.Size(77, 13);
            this.lbStandby.TabIndex = 4;
            this.lbStandby.Text = "Рабочие часы";
            // 
            // dtTimeTo
            // 
            this.dtTimeTo.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dtTimeTo.CustomFormat = "HH:mm";
            this.dtTimeTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtTimeTo.Location = new System.Drawing.Point(269, 5);
            this.dtTimeTo.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtTimeTo.Name = "dtTimeTo";
            this.dtTimeTo.ShowUpDown = true;
            this.dtTimeTo.Size = new System.Drawing.Size(69, 20);
            this.dtTimeTo.TabIndex = 3;
            this.dtTimeTo.Tag = "";
            // 
            // dtTimeFrom
            // 
            this.dtTimeFrom.CustomFormat = "HH:mm";
            this.dtTimeFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtTimeFrom.Location = new System.Drawing.Point(133, 5);
            this.dtTimeFrom.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtTimeFrom.Name = "dtTimeFrom";
            this.dtTimeFrom.ShowUpDown = true;
            this.dtTimeFrom.Size = new System.Drawing.Size(69, 20);
            this.dtTimeFrom.TabIndex = 1;
            // 
            // lbWorkTime
            // 
            this.lbWorkTime.AutoSize = true;
            this.lbWorkTime.Location = new System.Drawing.Point(3, 8);
            this.lbWorkTime.Name = "lbWorkTime";
            this.lbWorkTime.Size = new System.Drawing.Size(124, 13);
            this.lbWorkTime.TabIndex = 0;
            this.lbWorkTime.Text = "Рабочие часы заданы с";
            // 
            // txtBusinessDays
            // 
            this.txtBusinessDays.BackColor = System.Drawing.SystemColors.Control;
            this.txtBusinessDays.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.txtBusinessDays.Location = new System.Drawing.Point(6, 45);
            this.txtBusinessDays.Name = "txtBusinessDays";
            this.txtBusinessDays.ReadOnly = true;
            this.txtBusinessDays.Size = new System.Drawing.Size(251, 21);
            this.txtBusinessDays.TabIndex = 5;
            this.txtBusinessDays.Text = "пн ... пт";
            // 
            // btWeekDays
            // 
            this.btWeekDays.Location = new System.Drawing.Point(264, 43);
            this.btWeekDays.Name = "btWeekDays";
            this.btWeekDays.Size = new System.Drawing.Size(75, 23);
            this.btWeekDays.TabIndex = 6;
            this.btWeekDays.Text = "Выбрать...";
            this.btWeekDays.UseVisualStyleBackColor = true;
            this.btWeekDays.Click += new System.EventHandler(this.btWeekDays_Click);
            // 
            // cbKeepRunningIfUpdates
            // 
            this.cbKeepRunningIfUpdates.Location = new System.Drawing.Point(6, 145);
            this.cbKeepRunningIfUpdates.Name = "cbKeepRunningIfUpdates";
            this.cbKeepRunningIfUpdates.Size = new System.Drawing.Size(332, 38);
            this.cbKeepRunningIfUpdates.TabIndex = 14;
            this.cbKeepRunningIfUpdates.Tag = "KeepRunningIfUpdates";
            this.cbKeepRunningIfUpdates.Text = "Не переводить рабочую станцию в состояние гибернации в рабочие часы если выполняе" +
                                                "тся обновление ОС (до 3 минут)";
            this.cbKeepRunningIfUpdates.UseVisualStyleBackColor = true;
            // 
            // lbStandbyWait
            // 
            this.lbStandbyWait.AutoSize = true;
            this.lbStandbyWait.Location = new System.Drawing.Point(3, 76);
            this.lbStandbyWait.Name = "lbStandbyWait";
            this.lbStandbyWait.Size = new System.Drawing.Size(166, 13);
            this.lbStandbyWait.TabIndex = 7;
            this.lbStandbyWait.Text = "В нерабочее время станция будет";
            // 
            // cbTimeToUsePostpone
            // 
            this.cbTimeToUsePostpone.AutoSize = true;
            this.cbTimeToUsePostpone.Location = new System.Drawing.Point(6, 101);
            this.cbTimeToUsePostpone.Name = "cbTimeToUsePostpone";
            this.cbTimeToUsePostpone.Size = new System.Drawing.Size(300, 17);
            this.cbTimeToUsePostpone.TabIndex = 9;
            this.cbTimeToUsePostpone.Text = "Разрешить выбор задержки энергосбережения пользователю";
            this.cbTimeToUsePostpone.UseVisualStyleBackColor = true;
            this.cbTimeToUsePostpone.CheckedChanged += new System.EventHandler(this.cbTimeToUsePostpone_CheckedChanged);
            // 
            // lbTimeFrom
            // 
            this.lbTimeFrom.AutoSize = true;
            this.lbTimeFrom.Location = new System.Drawing.Point(207, 8);
            this.lbTimeFrom.Name = "lbTimeFrom";
            this.lbTimeFrom.Size = new System.Drawing.Size(56, 13);
            this.lbTimeFrom.TabIndex = 2;
            this.lbTimeFrom.Text = "по местн. :";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.lblkilowattHourCostLabel);
            this.tabPage4.Controls.Add(this.buttonConfigureSSL);
            this.tabPage4.Controls.Add(this.hLine3);
            this.tabPage4.Controls.Add(this.lblCost);
            this.tabPage4.Controls.Add(this.btnSendTestMail);
            this.tabPage4.Controls.Add(this.cbDaily);
            this.tabPage4.Controls.Add(this.tbCost);
            this.tabPage4.Controls.Add(this.lblCurrency);
            this.tabPage4.Controls.Add(this.lblDollar);
            this.tabPage4.Controls.Add(this.cbCurrencies);
            this.tabPage4.Controls.Add(this.btnArpSend);
            this.tabPage4.Controls.Add(this.lbSmtpServer);
            this.tabPage4.Controls.Add(this.tbSmtpPort);
            this.tabPage4.Controls.Add(this.mtbUserFrom);
            this.tabPage4.Controls.Add(this.lbSmtpPort);
            this.tabPage4.Controls.Add(this.lbSmtpUser);
            this.tabPage4.Controls.Add(this.lbSmptUserFrom);
            this.tabPage4.Controls.Add(this.tbSmtpUsers);
            this.tabPage4.Controls.Add(this.tbSmtpServer);
            this.tabPage4.Controls.Add(this.lbCurrencySymbol);
            this.tabPage4.Controls.Add(this.lblReports);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(344, 269);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Email и стоимость";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // lblkilowattHourCostLabel
            // 
            this.lblkilowattHourCostLabel.AutoSize = true;
            this.lblkilowattHourCostLabel.Location = new System.Drawing.Point(17, 221);
            this.lblkilowattHourCostLabel.Name = "lblkilowattHourCostLabel";
            this.lblkilowattHourCostLabel.Size = new System.Drawing.Size(131, 13);
            this.lblkilowattHourCostLabel.TabIndex = 41;
            this.lblkilowattHourCostLabel.Text = "Стоимость 1 КВт электроэн.";
            
            // 
            // buttonConfigureSSL
            // 
            this.buttonConfigureSSL.Location = new System.Drawing.Point(264, 216);
            this.buttonConfigureSSL.Name = "buttonConfigureSSL";
            this.buttonConfigureSSL.Size = new System.Drawing.Size(75, 23);
            this.buttonConfigureSSL.TabIndex = 42;
            this.buttonConfigureSSL.Text = "Настроить...";
            this.buttonConfigureSSL.UseVisualStyleBackColor = true;
            this.buttonConfigureSSL.Click += new System.EventHandler(
                delegate
                    {
                        ConfigureSSL formConfigureSSL = new ConfigureSSL(this.ti);
                        formConfigureSSL.ShowDialog(this);        
                    }
             );
            // 
            // hLine3
            // 
            this.hLine3.Location = new System.Drawing.Point(122, 49);
            this.hLine3.Name = "hLine3";
            this.hLine3.Size = new System.Drawing.Size(211, 2);
            this.hLine3.TabIndex = 40;
            this.hLine3.TabStop = false;
            // 
            // lblCost
            // 
            this.lblCost.AutoSize = true;
            this.lblCost.Location = new System.Drawing.Point(17, 61);
            this.lblCost.Name = "lblCost";
            this.lblCost.Size = new System.Drawing.Size(127, 13);
            this.lblCost.TabIndex = 38;
            this.lblCost.Text = "Стоимость электроэнергии";
            // 
            // btnSendTestMail
            // 
            this.btnSendTestMail.Location = new System.Drawing.Point(264, 56);
            this.btnSendTestMail.Name = "btnSendTestMail";
            this.btnSendTestMail.Size = new System.Drawing.Size(75, 23);
            this.btnSendTestMail.TabIndex = 39;
            this.btnSendTestMail.Text = "Выбрать...";
            this.btnSendTestMail.UseVisualStyleBackColor = true;
            this.btnSendTestMail.Click += new System.EventHandler(this.OnTestMailToAdmilinistrator);
            // 
            // cbDaily
            // 
            this.cbDaily.AutoSize = true;
            this.cbDaily.Checked = true;
            this.cbDaily.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDaily.Location = new System.Drawing.Point(6, 41);
            this.cbDaily.Name = "cbDaily";
            this.cbDaily.Size = new System.Drawing.Size(117, 17);
            this.cbDaily.TabIndex = 23;
            this.cbDaily.Text = "Ежедневные отчеты";
            this.cbDaily.UseVisualStyleBackColor = true;
            this.cbDaily.CheckedChanged += new EventHandler(
                delegate
                    {
                        TaskInfo tiCurrent = this.ti;
                        tiCurrent.dailyReports = this.cbDaily.Checked;
                        BoundEmailControls(cbDaily.Checked);
                    }
                );
            // 
            // tbCost
            // 
            this.tbCost.Location = new System.Drawing.Point(173, 190);
            this.tbCost.Name = "tbCost";
            this.tbCost.Size = new System.Drawing.Size(47, 20);
            this.tbCost.TabIndex = 36;
            this.tbCost.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbCost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnElectroTariffChanged);
            this.tbCost.Validating += new System.ComponentModel.CancelEventHandler(delegate{
                 });
            // 
            // lblCurrency
            // 
            this.lblCurrency.AutoSize = true;
            this.lblCurrency.Location = new System.Drawing.Point(17, 166);
            this.lblCurrency.Name = "lblCurrency";
            this.lblCurrency.Size = new System.Drawing.Size(78, 13);
            this.lblCurrency.TabIndex = 33;
            this.lblCurrency.Text = "Валюта отчета";
            // 
            // lblDollar
            // 
            this.lblDollar.AutoSize = true;
            this.lblDollar.Location = new System.Drawing.Point(17, 193);
            this.lblDollar.Name = "lblDollar";
            this.lblDollar.Size = new System.Drawing.Size(150, 13);
            this.lblDollar.TabIndex = 35;
            this.lblDollar.Text = "Курс вашей валюты по отношению к:";
            // 
            // cbCurrencies
            // 
            this.cbCurrencies.FormattingEnabled = true;
            this.cbCurrencies.Location = new System.Drawing.Point(99, 163);
            this.cbCurrencies.Name = "cbCurrencies";
            this.cbCurrencies.Size = new System.Drawing.Size(121, 21);
            this.cbCurrencies.TabIndex = 34;
            this.cbCurrencies.SelectedIndexChanged += delegate { lbCurrencySymbol.Text = CurrencyHelper.GetSymbolByCurrencyName(cbCurrencies.Text); };
            // 
            // btnArpSend
            // 
            this.btnArpSend.Location = new System.Drawing.Point(264, 134);
            this.btnArpSend.Name = "btnArpSend";
            this.btnArpSend.Size = new System.Drawing.Size(75, 23);
            this.btnArpSend.TabIndex = 32;
            this.btnArpSend.Text = "Отправить";
            this.btnArpSend.UseVisualStyleBackColor = true;
            this.btnArpSend.Click += new System.EventHandler(delegate 
            {
                System.Windows.Forms.Cursor backup = System.Windows.Forms.Cursor.Current;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                string strSenderMail = string.Empty;
                if (!String.IsNullOrEmpty(tbSmtpUsers.Text))
                {
                    strSenderMail += tbSmtpUsers.Text;
                }

                // Тестируем отправку почты
                PrivaLio.VerifyMail.SmartMailVerify(strSenderMail,
                 tbSmtpServer.Text,
                 tbSmtpPort.Text,
                 mtbUserFrom.Text,
                 Program.productname,
                 this.ti.m_strSmtpAuthUser,
                 this.ti.m_strSmtpPass,
                 this.ti.useSMTPAuth,
                 this.ti.useSSL,
                 this.ti.useSSLImplicit
                );
                System.Windows.Forms.Cursor.Current = backup;           
            });
            // 
            // lbSmtpServer
            // 
            this.lbSmtpServer.AutoSize = true;
            this.lbSmtpServer.Location = new System.Drawing.Point(17, 88);
            this.lbSmtpServer.Name = "lbSmtpServer";
            this.lbSmtpServer.Size = new System.Drawing.Size(82, 13);
            this.lbSmtpServer.TabIndex = 24;
            this.lbSmtpServer.Text = "SMTP сервер :";
            // 
            // tbSmtpPort
            // 
            this.tbSmtpPort.Location = new System.Drawing.Point(299, 111);
            this.tbSmtpPort.Name = "tbSmtpPort";
            this.tbSmtpPort.Size = new System.Drawing.Size(40, 20);
            this.tbSmtpPort.TabIndex = 29;
            this.tbSmtpPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(
                 delegate(object sender, KeyPressEventArgs e)
                     {
                         if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true;
                     });
            // 
            // mtbUserFrom
            // 
            this.mtbUserFrom.Location = new System.Drawing.Point(99, 137);
            this.mtbUserFrom.Name = "mtbUserFrom";
            this.mtbUserFrom.Size = new System.Drawing.Size(143, 20);
            this.mtbUserFrom.TabIndex = 31;
            // 
            // lbSmtpPort
            // 
            this.lbSmtpPort.AutoSize = true;
            this.lbSmtpPort.Location = new System.Drawing.Point(264, 114);
            this.lbSmtpPort.Name = "lbSmtpPort";
            this.lbSmtpPort.Size = new System.Drawing.Size(29, 13);
            this.lbSmtpPort.TabIndex = 28;
            this.lbSmtpPort.Text = "Порт";
            // 
            // lbSmtpUser
            // 
            this.lbSmtpUser.AutoSize = true;
            this.lbSmtpUser.Location = new System.Drawing.Point(17, 114);
            this.lbSmtpUser.Name = "lbSmtpUser";
            this.lbSmtpUser.Size = new System.Drawing.Size(74, 13);
            this.lbSmtpUser.TabIndex = 26;
            this.lbSmtpUser.Text = "Email отправителя";
            // 
            // lbSmptUserFrom
            // 
            this.lbSmptUserFrom.AutoSize = true;
            this.lbSmptUserFrom.Location = new System.Drawing.Point(17, 140);
            this.lbSmptUserFrom.Name = "lbSmptUserFrom";
            this.lbSmptUserFrom.Size = new System.Drawing.Size(73, 13);
            this.lbSmptUserFrom.TabIndex = 30;
            this.lbSmptUserFrom.Text = "Email получателя";
            // 
            // tbSmtpUsers
            // 
            this.tbSmtpUsers.Location = new System.Drawing.Point(99, 85);
            this.tbSmtpUsers.Name = "tbSmtpUsers";
            this.tbSmtpUsers.Size = new System.Drawing.Size(240, 20);
            this.tbSmtpUsers.TabIndex = 25;
            // 
            // tbSmtpServer
            // 
            this.tbSmtpServer.Location = new System.Drawing.Point(99, 111);
            this.tbSmtpServer.Name = "tbSmtpServer";
            this.tbSmtpServer.Size = new System.Drawing.Size(143, 20);
            this.tbSmtpServer.TabIndex = 27;
            // 
            // lbCurrencySymbol
            // 
            this.lbCurrencySymbol.AutoSize = true;
            this.lbCurrencySymbol.Location = new System.Drawing.Point(220, 193);
            this.lbCurrencySymbol.Name = "lbReports";
            this.lbCurrencySymbol.Size = new System.Drawing.Size(13, 13);
            this.lbCurrencySymbol.TabIndex = 37;
            this.lbCurrencySymbol.Text = "$";
            // 
            // lblReports
            // 
            this.lblReports.Location = new System.Drawing.Point(3, 8);
            this.lblReports.Name = "lblReports";
            this.lblReports.Size = new System.Drawing.Size(336, 30);
            this.lblReports.TabIndex = 7;
            this.lblReports.Text = "Отчеты об экономии электроэнергии отправляются по электронной почте";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.hLine2);
            this.tabPage3.Controls.Add(this.lbRegWhiteList);
            this.tabPage3.Controls.Add(this.bConfigWhiteProgramsList);
            this.tabPage3.Controls.Add(this.cbUseWhiteList);
            this.tabPage3.Controls.Add(this.helpIcon2);
            this.tabPage3.Controls.Add(this.lbConfigExcluded);
            this.tabPage3.Controls.Add(this.lbReg);
            this.tabPage3.Controls.Add(this.txPathToShare);
            this.tabPage3.Controls.Add(this.btnBrowseShare);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(344, 269);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Исключения";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // hLine2
            // 
            this.hLine2.Location = new System.Drawing.Point(78, 15);
            this.hLine2.Name = "hLine2";
            this.hLine2.Size = new System.Drawing.Size(258, 2);
            this.hLine2.TabIndex = 12;
            this.hLine2.TabStop = false;
            // 
            // lbRegWhiteList
            // 
            this.lbRegWhiteList.AutoSize = true;
            this.lbRegWhiteList.Location = new System.Drawing.Point(3, 8);
            this.lbRegWhiteList.Name = "lbRegWhiteList";
            this.lbRegWhiteList.Size = new System.Drawing.Size(74, 13);
            this.lbRegWhiteList.TabIndex = 11;
            this.lbRegWhiteList.Text = "Зарегистр.ПО";
            // 
            // bConfigWhiteProgramsList
            // 
            this.bConfigWhiteProgramsList.Location = new System.Drawing.Point(264, 243);
            this.bConfigWhiteProgramsList.Name = "bConfigWhiteProgramsList";
            this.bConfigWhiteProgramsList.Size = new System.Drawing.Size(75, 23);
            this.bConfigWhiteProgramsList.TabIndex = 10;
            this.bConfigWhiteProgramsList.Text = "Настроить...";
            this.bConfigWhiteProgramsList.UseVisualStyleBackColor = true;
            this.bConfigWhiteProgramsList.Visible = false;
            this.bConfigWhiteProgramsList.Click += delegate
                                                  {

                                                      TaskInfo tiNew = Program.tiNew;
                                                      ConfigProgramsWhiteList configureWhiteList = new ConfigProgramsWhiteList(tiNew, this);
                                                      configureWhiteList.ShowDialog(this);
                                                       };
            // 
            // cbUseWhiteList
            // 
            this.cbUseWhiteList.AutoSize = true;
            this.cbUseWhiteList.Location = new System.Drawing.Point(6, 247);
            this.cbUseWhiteList.Name = "cbUseWhiteList";
            this.cbUseWhiteList.Size = new System.Drawing.Size(187, 17);
            this.cbUseWhiteList.TabIndex = 6;
            this.cbUseWhiteList.Text = "Проверять наличия списка ПО ...";
            this.cbUseWhiteList.UseVisualStyleBackColor = true;
            this.cbUseWhiteList.Visible = false;
            this.cbUseWhiteList.CheckedChanged += delegate
                                                      {
                                                          this.bConfigWhiteProgramsList.Enabled = this.cbUseWhiteList.Checked;
                                                      };
            // 
            // helpIcon2
            // 
            this.helpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon2.Image")));
            this.helpIcon2.Location = new System.Drawing.Point(218, 31);
            this.helpIcon2.Name = "helpIcon2";
            this.helpIcon2.Size = new System.Drawing.Size(16, 16);
            this.helpIcon2.TabIndex = 1;
            this.helpIcon2.TabStop = false;
            this.helpIcon2.ToolTipText = "Описаны в разделе Настройка->Домен->Настройки работы";
            // 
            // lbConfigExcluded
            // 
            this.lbConfigExcluded.Location = new System.Drawing.Point(6, 72);
            this.lbConfigExcluded.Name = "lbConfigExcluded";
            this.lbConfigExcluded.Size = new System.Drawing.Size(302, 16);
            this.lbConfigExcluded.TabIndex = 4;
            this.lbConfigExcluded.Text = "Исключения Управления Электропитанием";
            this.lbConfigExcluded.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbReg
            // 
            this.lbReg.AutoSize = true;
            this.lbReg.Location = new System.Drawing.Point(3, 33);
            this.lbReg.Name = "lbReg";
            this.lbReg.Size = new System.Drawing.Size(216, 13);
            this.lbReg.TabIndex = 0;
            this.lbReg.Text = "Папка для распространения MSI пакетов :";
            // 
            // txPathToShare
            // 
            this.txPathToShare.AcceptsReturn = true;
            this.txPathToShare.Location = new System.Drawing.Point(6, 49);
            this.txPathToShare.Name = "txPathToShare";
            this.txPathToShare.Size = new System.Drawing.Size(302, 20);
            this.txPathToShare.TabIndex = 2;
            // 
            // btnBrowseShare
            // 
            this.btnBrowseShare.Location = new System.Drawing.Point(314, 47);
            this.btnBrowseShare.Name = "btnBrowseShare";
            this.btnBrowseShare.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseShare.TabIndex = 3;
            this.btnBrowseShare.Text = "...";
            this.btnBrowseShare.UseVisualStyleBackColor = true;
            this.btnBrowseShare.Click += delegate
                                             {
                folderBrowser.Title = Properties.Resources.GetString10();
                folderBrowser.Flags = BrowseFlags.BIF_SHAREABLE;

                if (folderBrowser.ShowDialog(this, CsIdl.CSIDL_NETWORK) == DialogResult.OK)
                {
                    if (folderBrowser.DirectoryPath.Length > 0)
                    {
                        txPathToShare.Text = folderBrowser.DirectoryPath;
                    }
                }
                                             };
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Подразделение";
            this.columnHeader4.Width = 176;

            // 
            // btBackup
            // 
            this.btBackup.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btBackup.Location = new System.Drawing.Point(286, 380);
            this.btBackup.Name = "btBackup";
            this.btBackup.Size = new System.Drawing.Size(75, 23);
            this.btBackup.TabIndex = 5;
            this.btBackup.Text = "О программе";
            this.btBackup.UseVisualStyleBackColor = true;
            this.btBackup.Click += new System.EventHandler(this.btBackup_Click);
            // 
            // btCancel
            // 
            this.btFinish.Location = new System.Drawing.Point(124, 380);
            this.btFinish.Name = "btCancel";
            this.btFinish.Size = new System.Drawing.Size(75, 23);
            this.btFinish.TabIndex = 3;
            this.btFinish.Text = "Готово";
            this.btFinish.UseVisualStyleBackColor = true;
            this.btFinish.Click += new System.EventHandler(this.btnOk_Click);

            // 
            // btApply
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(205, 380);
            this.btCancel.Name = "btApply";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Отмена";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // label7
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(106, 411);
            this.label1.Name = "label7";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 7;
            this.label1.TabStop = true;
            this.label1.Text = "www.vendor.example";
            this.label1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label7_LinkClicked);
            // 
            // FormSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(368, 447);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btBackup);
            this.Controls.Add(this.btFinish);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.linkText);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lbDescr);
            this.Controls.Add(this.checkBoxEnableAgent);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "FormSettings";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "norefreshtime";
            this.Text = "StreamlineTB Settings";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormSettings_Load);
            this.Shown += new EventHandler(delegate { Activate(); });
            this.KeyDown += OnTABKeyDown;
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Loads the dialog from Program.ti. SMTP and cost fields are loaded separately in
        /// FormSettings_Load from ti.
        /// </summary>
        private void InitializeDialogBox()
        {
            txPathToShare.Text = Program.ti.dirUNCShareMsiAgent;
            checkBoxEnableAgent.Checked = Program.ti.bSavePower;
            txtDomain.Text = Program.ti.strDomainName;
            rbSpecifiedOU.Checked = Program.ti.bSavePowerOU;
            
            foreach (string strUsed in Program.ti.savePowerOUs)
            {
                lvExcludeComp.Items.Add(strUsed);
            }

            cbSkipUserComputers.Checked = Program.ti.bExclComp;

            // заполняем комбобокс вариантами действий агента
            FillSleepActionsComboxBox();

            // set "keep awake if updates"
            cbKeepRunningIfUpdates.Checked = Program.ti.keepRunningIfUpdates;

            // Outside the full version, the user filter, sleep action, postponement and wait time
            // keep the control defaults instead of the saved values.
            if (Program.m_bFullVersion)
            {
                cbSpecifiedUsers.Checked = Program.ti.bUseSpecifiedUsers;
                // The user filter cannot stay enabled with an empty user list.
                if (Program.ti.specifiedUsers.Count == 0)
                {
                    cbSpecifiedUsers.Checked = false;
                }

                // устанавливаемся в пункт энергосбережение \ гибернации
                cbStandbyActions.SelectedValue = Program.ti.standbyAction;

                // установка возможности задержки выполнения действий
                cbTimeToUsePostpone.Checked = Program.ti.allowPostpone;

                // установка констант задержки
                tbWaitTime.Text = Program.ti.waitForUserAnswer.ToString();

            }

            dtTimeFrom.Value = Program.ti.businessHoursFrom;
            dtTimeTo.Value = Program.ti.businessHoursTo;
            // Business days are stored as a comma-separated code. A trailing ",0" or ",00" entry
            // is dropped before display. If nothing remains, an italic placeholder text is shown
            // instead.
            var code = Program.ti.businessDays;
            if (code.EndsWith(",0") || code.EndsWith(",00")) code = code.Remove(code.Length - 2);
            if (String.IsNullOrEmpty(code))
            {
                txtBusinessDays.Font = new Font(txtBusinessDays.Font.Name,
                                                                   8.25f, FontStyle.Italic, GraphicsUnit.Point, 0);
                txtBusinessDays.Text = Properties.Resources.GetString05();
            }
            else
                txtBusinessDays.Text = frmBusinessDays.ParseNumsToDays(code);

            bConfigWhiteProgramsList.Enabled = Program.ti.bUseProgramsWhiteList;
        }

        /// <summary>
        /// Заполняем комбобокс вариантами действий агента
        /// </summary>
        private void FillSleepActionsComboxBox()
        {
            cbStandbyActions.Items.Clear();

            List<DataCheckBoxAction> actionList = new List<DataCheckBoxAction>();
            actionList.Add(new DataCheckBoxAction(AgentState.PowerEnum.StandBy,
                                                                       EnumHelper.GetText(
                                                                           AgentState.PowerEnum.StandBy)));
            actionList.Add(new DataCheckBoxAction(AgentState.PowerEnum.Hibernate,
                                                                       EnumHelper.GetText(
                                                                           AgentState.PowerEnum.Hibernate)));
            actionList.Add(new DataCheckBoxAction(AgentState.PowerEnum.Shutdown,
                                                                      EnumHelper.GetText(
                                                                           AgentState.PowerEnum.Shutdown)));
            cbStandbyActions.DataSource = actionList;
            cbStandbyActions.DisplayMember = "display";
            cbStandbyActions.ValueMember = "PowerState";
        }

        private void FormSettings_Load(object sender, EventArgs e)
        {
            tbSmtpServer.Text = ti.m_strSmtpServer;
            mtbUserFrom.Text = ti.m_strSmtpUserFrom;
            tbSmtpPort.Text = ti.m_nSmtpPort.ToString();
            tbSmtpUsers.Text = ti.m_strSmtpUser;
            tbCost.Text = ti.kilowattHourCost.ToString();

            helpIcon1.ToolTipText = Properties.Resources.GetString30();

            cbCurrencies.Items.Clear();
            cbCurrencies.Items.AddRange(CurrencyHelper.GetAllCurrencies());
            cbCurrencies.DropDownStyle = ComboBoxStyle.DropDownList;
            cbCurrencies.SelectedIndex = CurrencyHelper.GetIndexByValue(ti.currentCurrencyName);
            lbCurrencySymbol.Text = CurrencyHelper.GetSymbolByCurrencyName(cbCurrencies.Text);

            // выравнивание активных полей ввода
            dtTimeFrom.Format = DateTimePickerFormat.Time;
            dtTimeTo.Format = DateTimePickerFormat.Time;
            dtTimeFrom.Update();
            dtTimeTo.Update();
            // The format is chosen by probing how the current culture prints the value. If the
            // text contains a space or a dash, a 24-hour "HH:mm" format is used. Otherwise the
            // pickers are narrowed by 18 pixels and switched to "hh:mm tt".
            if ((dtTimeFrom.Value.ToString().Contains(" ")) || (dtTimeFrom.Value.ToString().Contains("-")))
            {
                dtTimeFrom.Format = DateTimePickerFormat.Custom;
                dtTimeFrom.CustomFormat = "HH:mm";
                dtTimeTo.Format = DateTimePickerFormat.Custom;
                dtTimeTo.CustomFormat = "HH:mm";
            }
            else
            {
                dtTimeFrom.Width -= 18;
                lbTimeFrom.Left -= 18;
                dtTimeFrom.Format = DateTimePickerFormat.Custom;
                dtTimeFrom.CustomFormat = "hh:mm tt";
                dtTimeTo.Width -= 18;
                dtTimeTo.Left -= 18;
                dtTimeTo.Format = DateTimePickerFormat.Custom;
                dtTimeTo.CustomFormat = "hh:mm tt";
            }
        }

        /// <summary>
        /// Brings the enabled and checked state of dependent controls in line with the current
        /// values. It runs at startup and again each time the agent check box changes.
        /// </summary>
        private void CSettingsControl()
        {
            BoundControls(checkBoxEnableAgent.Checked);

            if (cbSpecifiedUsers.Checked == false)
            {
                bDoChangeExclusions.Enabled = false;
            }

            if (rbSpecifiedOU.Checked == false)
            {
                bRemoveOU_Comp.Enabled = false;
                bRemoveExcludeComp.Enabled = false;
                lvExcludeComp.Enabled = false;
            }

            if (lvExcludeComp.Items.Count == 0) bRemoveExcludeComp.Enabled = false;
            else
            {
                if (rbSpecifiedOU.Checked) bRemoveExcludeComp.Enabled = true;
            }

            // Checks are cleared when the related lists in Program.tiNew are empty, so an option
            // is never left on without entries.
            if (Program.tiNew.specifiedUsers.Count == 0)
            {
                cbSpecifiedUsers.Checked = false;
            }

            if (cbSkipUserComputers.Checked == false)
            {
                bAddExcludeComp.Enabled = false;
            }

            if (Program.tiNew.exclComps.Count == 0)
            {
                cbSkipUserComputers.Checked = false;
                bAddExcludeComp.Enabled = false;
            }

            if (cbTimeToUsePostpone.Checked == false)
            {
                lbTimeTo.Enabled = tbWaitTime.Enabled = lbWaitForUserAnswer.Enabled = helpIcon1.Enabled = false;
            }
                
            // activation electricity cost group
            cbDaily.Checked = ti.dailyReports;
            cbUseWhiteList.Checked = ti.bUseProgramsWhiteList;
        }

        /// <summary>
        /// Enables or disables every top-level control. The agent check box and the buttons and
        /// links around the tabs are then turned back on, so they always stay usable.
        /// </summary>
        private void BoundControls(bool action)
        {
            // Strongly bound all the fields 
            foreach (Control control in Controls)
            {
                control.Enabled = action;
            }
            // Optamistically enable certain buttons and the checkbox
            checkBoxEnableAgent.Enabled = true;

            btFinish.Enabled = true;
            btCancel.Enabled = true;
            btBackup.Enabled = true;
            pbLogo.Enabled = true;
            lbDescr.Enabled = true;
            linkText.Enabled = true;
            label4.Enabled = true;
            this.label1.Enabled = true;
            btFinish.Select();
        }

        /// <summary>
        /// Creates the savings file with one zero-kilowatt session only when none can be loaded. It
        /// returns true only when the file was created here.
        /// </summary>
        private bool CreateEnergySavedStorage()
        {
            bool created = false;
            EnergySaved<PowerSavingSession> energySaved = EnergySaved<PowerSavingSession>.Load();
            if (energySaved == null)
            {
                created = true;
                PowerSavingSession session = default(PowerSavingSession);
                DateTime now = DateTime.Now;
                session.computersCount = ComputerCountCalculator.CountComputers();
                session.powerState = ti.standbyAction;
                session.kilowattSaved = 0d;
                energySaved = new EnergySaved<PowerSavingSession>();
                energySaved.Add(now, session);
                EnergySaved<PowerSavingSession>.Save(energySaved);
            }
            return created;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure: number ranges, email
        /// fields, domain lookup, unit prefixes, then required fields. When the agent is disabled
        /// every check is skipped and the settings are saved as they are.
        /// </summary>
        public void btnOk_Click(object sender, EventArgs e)
        {
            if (checkBoxEnableAgent.Checked)
            {
                if (!VerifyExcludeTime()) return;
                if (!ConfirmSettings()) return;
                if (!VerifyDomain()) return;
                if (!VerifyOUs()) return;
                if (!VerifySettings()) return;
            }

            // The statistics store is created before the scheduled task starts, so the first
            // report has a baseline session.
            if (CreateEnergySavedStorage())
                Trace.TraceInformation("Energy saving statistics created: " + DateTime.Now);

            ScheduledTask task = new ScheduledTask();
            // Settings are saved and applied only if the scheduled task started. Otherwise the
            // dialog stays open and nothing is written.
            if (task.StartTask())
            {
                SaveSettings();
                System.Windows.Forms.Cursor backup = System.Windows.Forms.Cursor.Current;
                this.Cursor = Cursors.WaitCursor;
                m_progressBar = new ProgressBarF(false, true);
                m_progressBar.syncShowProgress = true;
                m_progressBar.min = 0;
                m_progressBar.max = 100;
                // The progress bar calls back into RunTask, which applies the settings through
                // GPOAndAgentsInstaller. CloseForm later closes the dialog through Invoke, because
                // it may be called off the UI thread.
                m_progressBar.Do(this);
                this.Cursor = backup;
            }
        }

        /// <summary>
        /// Every selected unit must begin with the domain name typed on the first tab, compared
        /// case-insensitively. The unit list must also not be empty when limited scope is chosen.
        /// </summary>
        private bool VerifyOUs()
        {
            if (checkBoxEnableAgent.Checked && rbSpecifiedOU.Checked)
            {
                foreach (ListViewItem li in lvExcludeComp.Items)
                {
                    if (!li.Text.ToLower().StartsWith(txtDomain.Text.ToLower()))
                    {
                        Trace.TraceInformation("Selected OU " + li.Text + " wrong to " + txtDomain.Text);
                        UserShowError(string.Format("Невозможно установить параметры: подразделения " + li.Text + Environment.NewLine + Properties.Resources.GetString03(), txtDomain.Text));
                        return false;
                    }
                }
            }

            if (rbSpecifiedOU.Checked && lvExcludeComp.Items.Count == 0)
            {
                UserShowError(Properties.Resources.GetString18());
                bRemoveOU_Comp.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the dialog state into Program.tiNew, saves it and returns it. Program.ti keeps
        /// the settings applied before; BeginApplySettings replaces them.
        /// </summary>
        private TaskInfo SaveSettings()
        {
            Program.tiNew.savePowerOUs.Clear();
            foreach (ListViewItem li in this.lvExcludeComp.Items)
            {
                Program.tiNew.savePowerOUs.Add(li.Text);
            }

            dirUNCShareMsiAgent = txPathToShare.Text.Trim();
            Program.tiNew.bUseProgramsWhiteList = cbUseWhiteList.Checked;
            Program.tiNew.dirUNCShareMsiAgent = dirUNCShareMsiAgent;
            Program.tiNew.bSavePower = this.checkBoxEnableAgent.Checked;
            Program.tiNew.strDomainName = txtDomain.Text;

            Program.tiNew.bExclComp = cbSkipUserComputers.Checked;
            Program.tiNew.bUseSpecifiedUsers = cbSpecifiedUsers.Checked;

            Program.tiNew.businessHoursFrom = dtTimeFrom.Value;
            Program.tiNew.businessHoursTo = dtTimeTo.Value;

            // Business days are stored as the number code parsed back from the display text, not
            // from the day picker.
            Program.tiNew.businessDays = frmBusinessDays.ParseDaysToNums(this.txtBusinessDays.Text);
            
            Program.tiNew.standbyAction =
                (AgentState.PowerEnum) cbStandbyActions.SelectedValue;

            Program.tiNew.keepRunningIfUpdates = cbKeepRunningIfUpdates.Checked;

            Program.tiNew.allowPostpone = cbTimeToUsePostpone.Checked;

            int time;
            bool bIsNumber = int.TryParse(tbWaitTime.Text, out time);
            // A non-numeric wait time falls back to 180 seconds, the same default as the text box.
            if (!bIsNumber)
                time = 180;

            Program.tiNew.waitForUserAnswer = time;
            double CostFactor;
            bIsNumber = double.TryParse(tbCost.Text, out CostFactor);
            
            // A non-numeric cost falls back to 0.1. That is the lowest value VerifyExcludeTime
            // accepts.
            if (!bIsNumber)
            	CostFactor = 0.1;
            Program.tiNew.kilowattHourCost = CostFactor;
            Program.tiNew.currentCurrencyName = cbCurrencies.Text;
            Program.tiNew.dailyReports = cbDaily.Checked;
            // The SMTP authentication and SSL values come from this.ti, which ConfigureSSL edits.
            // They are not read from any control on this form.
            Program.tiNew.useSMTPAuth = this.ti.useSMTPAuth;
            Program.tiNew.m_strSmtpAuthUser = this.ti.m_strSmtpAuthUser;
            Program.tiNew.m_strSmtpPass = this.ti.m_strSmtpPass;
            Program.tiNew.useSSL = this.ti.useSSL;
            Program.tiNew.useSSLImplicit = this.ti.useSSLImplicit;

            Program.tiNew.m_strSmtpUser = tbSmtpUsers.Text;
            Program.tiNew.m_strSmtpUserFrom = mtbUserFrom.Text;

            bIsNumber = int.TryParse(tbSmtpPort.Text, out time);
            // A non-numeric port falls back to 25.
            if (!bIsNumber)
                time = 25;

            Program.tiNew.m_nSmtpPort= time;
            Program.tiNew.m_strSmtpServer= tbSmtpServer.Text;
            Program.tiNew.bSavePowerOU = rbSpecifiedOU.Checked;
            Program.tiNew.Save();

            return Program.tiNew;
        }

        private bool ConfirmSettings()
        {
            if (!cbDaily.Checked)
            {
                return true;
            }

            if (string.IsNullOrEmpty(tbSmtpUsers.Text))
            {
                MessageBox.Show(Properties.Resources.GetString01(), Properties.Resources.GetString56(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(tbSmtpServer.Text))
            {
                MessageBox.Show(Properties.Resources.GetString61(), Properties.Resources.GetString56(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(mtbUserFrom.Text))
            {
                MessageBox.Show(Properties.Resources.GetString62(), Properties.Resources.GetString56(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        internal void CloseForm(IProgressHandler ph)
        {
           ph.Complete();
           this.Invoke(new CloseCallback(CloseDialog));
        }

        /// <summary>
        /// The domain counts as valid only if Active Directory can resolve it. Any lookup error is
        /// shown to the user as its own message.
        /// </summary>
        private bool VerifyDomain()
        {
            if (string.IsNullOrEmpty(this.txtDomain.Text))
            {
                MessageBox.Show(Properties.Resources.GetString12(), Properties.Resources.GetString67(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                System.DirectoryServices.ActiveDirectory.DirectoryContext Context =
                new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                                System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                                            this.txtDomain.Text);

                System.DirectoryServices.ActiveDirectory.Domain.GetDomain(Context);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.GetString56(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks three number fields. The wait time must be 1 to 65536 seconds, the port 1 to
        /// 65535, and the cost 0.1 to 65536. On failure the matching tab is shown and its field is
        /// selected.
        /// </summary>
        private bool VerifyExcludeTime()
        {
            int W_TIME;
            bool bIsNumber = int.TryParse(tbWaitTime.Text, out W_TIME);


            if ((bIsNumber == true) && (W_TIME >= 1) && (W_TIME <= 65536))
            {
                // OK
            }
            else
            {
                MessageBox.Show(Properties.Resources.GetString14(), Properties.Resources.GetString56(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                OnWrongWaitTimeValue(tabPage2, tbWaitTime);
                return false;
            } 
            
            bIsNumber = int.TryParse(tbSmtpPort.Text, out W_TIME);
            if (!((bIsNumber == true) && (W_TIME >= 1) && (W_TIME <= 65535)))
            {
                MessageBox.Show(Properties.Resources.GetString15(), Properties.Resources.GetString56(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                OnWrongWaitTimeValue(tabPage4, tbSmtpPort);
                return false;
            }
	        double REPORT_COST;
	        // Double.TryParse uses the current culture. The cost box only accepts digits and '.',
	        // so under a comma-decimal culture a value like "0.15" may parse differently or fail.
	        bIsNumber = Double.TryParse(tbCost.Text,out REPORT_COST);
	          if (!((bIsNumber == true) && (REPORT_COST >= 0.1) && (REPORT_COST <= 65536)))
	          {
        		MessageBox.Show(Properties.Resources.GetString24(), Properties.Resources.GetString56(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        		OnWrongWaitTimeValue(tabPage4, tbCost);
        		return false;
        	}
        	return true;
        }

        private void OnWrongWaitTimeValue(TabPage page, TextBoxBase textBox)
        {
            tabControl.SelectTab(page);
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// When the domain name changes, the policy is removed through a manager built for the new
        /// domain name. The step counter records in the log how far the work got before a failure.
        /// A failure is reported as a warning and does not stop the caller.
        /// </summary>
        private void UnlinkGpoOnDomainChange(TaskInfo tiNow, TaskInfo tiNew)
        {
            int step = 0;
            if (tiNow.strDomainName != tiNew.strDomainName)
            {
                step = 1;
                Trace.TraceInformation("Domain name changed, removing the group policy");
                try
                {
                    GPOManager manager = new GPOManager(Program.gpoDisplayName,
                                                        tiNew.strDomainName,
                                                        false,
                                                        Properties.Resources.GetString56(),
                                                        Properties.Resources.GetString28());
                    step = 10;
                    if (manager.gpo != null)
                    {
                        step = 15;
                        Trace.TraceInformation("Unlinking and deleting the group policy");
                        Program.UnlinkAndDeleteGpo(tiNew, manager);
                    }
                    step = 20;
                }
                catch (Exception ex)
                {
                    string message = string.Format(Properties.Resources.GetString29(), tiNew.strDomainName);
                    Trace.TraceInformation(Program.MethodName() + " " + message);
                    Trace.TraceInformation(Program.MethodName() + " step=" + step + Environment.NewLine + ex.Message + ex.StackTrace);
                    UserShowWarning(message);
                }
            }
        }

        /// <summary>
        /// A backup is attempted only for an existing policy and only when backups are not turned
        /// off. A failure is logged and reported as false.
        /// </summary>
        private bool BackupGPO()
        {
            bool backuped = false;
            if (gpomanager.itisNewGPO == false && gpomanager.gpo != null)
            {
                if (Program.ti.bBackupGPO_off == false)
                {
                    try
                    {
                        gpomanager.BackupGPO(true);
                        backuped = true;
                    }
                    catch(Exception ex)
                    {
                        backuped = false;
                        System.Diagnostics.Trace.TraceInformation(Program.MethodName() + ex);
                    }
                }
            }
            return backuped;
        }

        /// <summary>
        /// Builds the list of containers to unlink the policy from. It starts from everything
        /// linked under the old settings: the old domain root plus every old unit. It then removes
        /// whatever the new settings still target. Example: old units A and B with new unit A
        /// leaves the old root and B.
        /// </summary>
        private List<string> getDomainCNforGPOLink(TaskInfo tiNow, TaskInfo tiNew)
        {
            List<string> OUs = new List<string>();

            OUs.Add(ConvertPathOuToCNAME(tiNow.strDomainName));
            Trace.TraceInformation("Previous OU count: " + tiNow.savePowerOUs.Count);

            // добавляем в OUs все прежние подразделения
            foreach (string strChecked in tiNow.savePowerOUs)
            {
                string strChekedOU = strChecked;
                if (strChekedOU.Length > 0)
                {
                    string strPathOUCanonical = ConvertPathOuToCNAME(strChekedOU);
                    OUs.Add(strPathOUCanonical);
                }
            }

            // если установлена конкретная scope OU;
            if (tiNew.bSavePower && tiNew.bSavePowerOU)
            {
                foreach (string strChecked in tiNew.savePowerOUs)
                {
                    string strChekedOU = strChecked;
                    string strPathOUCanonical = ConvertPathOuToCNAME(strChekedOU);
                    // Items are compared only after conversion, so both lists must go through
                    // ConvertPathOuToCNAME for the removal to match.
                    if (OUs.Contains(strPathOUCanonical))
                        OUs.Remove(strPathOUCanonical);
                }
            }
            else
            // весь домен по умолчанию...
                if (tiNew.bSavePower)
            {
                OUs.Remove(ConvertPathOuToCNAME(tiNew.strDomainName));
            }
            return OUs;
        }

        /// <summary>
        /// Returns the containers the policy should be linked to. The list is empty when power
        /// saving is off.
        /// </summary>
        private List<string>  createPathOUs(TaskInfo newTi)
        {
            
            Trace.TraceInformation(Program.MethodName());

            List<string> OUsADPath = new List<string>();

            if (newTi.bSavePower)
            {
                if (newTi.bSavePowerOU)
                {
                    Trace.TraceInformation("NEW TASK ON SPECIFIC OU(s)");
                    foreach (string strChecked in newTi.savePowerOUs)
                    {
                        string strChekedOU = strChecked;
                        string strPathOUCanonical = ConvertPathOuToCNAME(strChekedOU);
                        OUsADPath.Add(strPathOUCanonical);
                    }
                }
                else
                {    
                    Trace.TraceInformation("NEW TASK ON DOMAIN");
                    OUsADPath.Add(ConvertPathOuToCNAME(newTi.strDomainName));

                }
            }
            Trace.TraceInformation(Program.MethodName() + " RETURNING OU DEST");
            return OUsADPath;
        }

        /// <summary>
        /// Преобразует каноническое имя подразделения (domain.local/OU1/OU2) в различающееся имя
        /// </summary>
        public static string ConvertPathOuToCNAME(string OUsDN)
        {
            string convertPath = string.Empty;

            try
            {
                string names = OUsDN;
                // Empty segments are dropped, so a leading, trailing or doubled slash does not
                // produce an empty "OU=" entry.
                string[] parts = names.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                for (int i = parts.Length - 1; i >= 0; --i)
                {
                    string part = parts[i];
                    if (i > 0)
                        convertPath += ("OU=" + part + ",");

                    if (i == 0)
                    {
                        string[] dnsParts = part.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < dnsParts.Length; ++j)
                        {
                            string dnsPart = dnsParts[j];
                            convertPath += ("DC=" + dnsPart + ",");

                        }
                    }
                }
                // Drops the trailing comma. For an empty or all-slash input nothing is appended
                // and the result stays empty.
                if (convertPath.Length > 1) convertPath = convertPath.Remove(convertPath.Length - 1);

            }
            catch (Exception ex)
            {
                if (convertPath == null) convertPath = string.Empty;
                Trace.TraceWarning("конвертер" + convertPath + Environment.NewLine + ex.ToString());
                // On any failure the input is returned unchanged, so callers may get a canonical
                // path instead of a distinguished name.
                convertPath = OUsDN;
            }

            return convertPath;
        }

        private bool VerifySettings()
        {
            bool brk = false;

            if (this.txPathToShare.Text.Length == 0)
            {
                brk = true;
                UserShowError(Properties.Resources.GetString22());
            }
            if (txtDomain.Text.Length == 0)
            {
                brk = true;
                UserShowError(Properties.Resources.GetString12());
            }
            if (tbWaitTime.Text.Length == 0)
            {
                brk = true;
                UserShowError(Properties.Resources.GetString23());
            }
            else
            {
                if (Program.m_bFullVersion && rbSpecifiedOU.Checked && lvExcludeComp.Items.Count == 0)
                {
                    brk = true;
                    UserShowError(Properties.Resources.GetString18());
                    bRemoveOU_Comp.Focus();
                }
            }

            return !brk;
        }

        public static void UserShowError(string text)
        {
            DialogResult dialogResult =
                MessageBox.Show(
                        text,
                        Properties.Resources.GetString67(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                        );
        }
        public static void UserShowInfo(string text)
        {
            DialogResult dialogResult = 
               MessageBox.Show(
                       text,
                       Properties.Resources.GetString67(),
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Information
                       );
        }

        public static void UserShowWarning(string text)
        {
            DialogResult dialogResult= 
                 MessageBox.Show(
                       text,
                       Properties.Resources.GetString67(),
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning
                       );
        }

        public void OnTABKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue != (int)Keys.F1)
            {
                return;
            }
            btBackup_Click(null, null);
        }

        private void btBackup_Click(object sender, System.EventArgs e)
        {
           
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/power_manager_help.html");
            }
            catch (Exception ex)
            {
                string strError = "Не получается запустить обозреватель Интернет для перехода по ссылке" + ex;
                System.Diagnostics.Trace.TraceInformation(strError);
            }
        }

        private void buttonSelectOU_Click(object sender, System.EventArgs e)
        {
            try
            {
                string domain_name = string.Empty;
                string strDomainPartCN = string.Empty;
                PrivaLio.SelectOUChild myManager = null;
                bool isCreated = false;

                try
                {
                    PrivaLio.AD_Utils.GetDomainParameters(txtDomain.Text, ref domain_name, ref strDomainPartCN);
                    myManager = new PrivaLio.SelectOUChild(lvExcludeComp, false, "LDAP://" + strDomainPartCN, Properties.Resources.GetString56());
                    isCreated = true;
                }
                catch (Exception ex)
                {
                    isCreated = false;
                    Trace.TraceInformation(Program.MethodName() + " " + ex.Message + ex.StackTrace);
                    UserShowError(ex.Message);
                }

                if (!isCreated) return;

                myManager.Icon = Properties.Resources.GetIcon();
                myManager.ShowDialog(this);
                // Units outside the typed domain are removed. So are units whose distinguished
                // name is empty or does not start with "OU=", which is how a domain root or
                // container is rejected.
                foreach (ListViewItem li in lvExcludeComp.Items) 
                {
                    String strOU_DN = PrivaLio.NameTranslate.ConvertCanonicalToDistinguished(li.Text.ToLower());
                    if ((li.Text.ToLower().StartsWith(txtDomain.Text.ToLower()) == false) || (strOU_DN.Length == 0) || (strOU_DN.StartsWith("OU=") == false))
                    {
                        Trace.TraceInformation("Selected OU " + li.Text + " wrong to " + txtDomain.Text);
                        UserShowError(string.Format("Невозможно установить параметры: подразделения " + li.Text + Environment.NewLine + Properties.Resources.GetString03(), txtDomain.Text));
                        li.Remove();
                    }
                }
                if (lvExcludeComp.Items.Count > 0) bRemoveExcludeComp.Enabled = true;
            }
            catch (Exception ex)
            {
                UserShowError(ex.Message);
                Trace.TraceError(ex.ToString());
            }
        }

        private void OnRemoveOUCompClick(object sender, System.EventArgs e)
        {
            // Always removes the first selected item. Removing items shifts the indexes, so the
            // loop runs until nothing is selected.
            while (lvExcludeComp.SelectedItems.Count > 0)
            {
                lvExcludeComp.Items.Remove(lvExcludeComp.SelectedItems[0]);
            }

            if (lvExcludeComp.Items.Count > 0)
            {
                lvExcludeComp.Items[0].Selected = true;
            }

            if (lvExcludeComp.Items.Count == 0) bRemoveExcludeComp.Enabled = false;
            lvExcludeComp.Select();
        }

        protected override void WndProc(ref Message lBang)
        {
            try
            {
                base.WndProc(ref lBang);

                // 0x112 is the system-command message. The id 775 matches the About entry added to
                // the system menu in the constructor.
                if (lBang.Msg == 0x112)
                {
                    if (lBang.WParam.ToInt32() == 775)
                    {
                        About.Show();
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning("WndProc " + e);
            }
        }

        private void btWeekDays_Click(object sender, EventArgs e)
        {
            frmBusinessDays businessDaysSelector = new frmBusinessDays(this);
            businessDaysSelector.ShowDialog(this);
        }

        private void OnEnableAgentChange(object sender, EventArgs e)
        {
            Program.tiNew.bSavePower = checkBoxEnableAgent.Checked;
            CSettingsControl();
        }

        private void cbTimeToUsePostpone_CheckedChanged(object sender, EventArgs e)
        {
            DialogRequested(sender, e);
            BoundUserAsnwerControls(cbTimeToUsePostpone.Checked);
        }

        private void OnUsersExclChanged(object sender, EventArgs e)
        {
            DialogRequested(sender, e);
            bDoChangeExclusions.Enabled = cbSpecifiedUsers.Checked;
        }

        private void BoundUserAsnwerControls(bool value)
        {
            lbTimeTo.Enabled =
                lbWaitForUserAnswer.Enabled =
                tbWaitTime.Enabled = value;
            helpIcon1.Enabled = value;
        }

        /// <summary>
        /// Only outside the full version: it warns, turns off and disables the control that was
        /// used, then locks every full-version control. Check boxes react only when they are being
        /// turned on.
        /// </summary>
        private void DialogRequested(object sender, EventArgs e)
        {
            if (Program.m_bFullVersion) return;

            string message = Properties.Resources.GetString54();

            if (sender.GetType() == typeof(CheckBox))
            {
                CheckBox checkBox = (CheckBox)sender;
                if (checkBox.Checked)
                {
                    UserShowWarning(message);
                    checkBox.Checked = false;
                    checkBox.Enabled = false;
                }
            }
            else if (sender.GetType() == typeof(RadioButton))
            {
                UserShowWarning(message);
                RadioButton radioButton = (RadioButton)sender;
                radioButton.Checked = false;
                radioButton.Enabled = false;
            }
            else if (sender.GetType() == typeof(TextBox))
            {
                UserShowWarning(message);
                TextBox textBox = (TextBox)sender;
                if (textBox.Name == tbWaitTime.Name)
                {
                    cbTimeToUsePostpone_CheckedChanged(cbTimeToUsePostpone, e);
                }
                textBox.Enabled = false;
            }
            else if (sender.GetType() == typeof(ComboBox))
            {
                UserShowWarning(message);
                ComboBox comboBox = (ComboBox)sender;
                comboBox.Enabled = false;
            }
            else if (sender.GetType() == typeof(DateTimePicker))
            {
                UserShowWarning(message);
                DateTimePicker picker = (DateTimePicker)sender;
                picker.Enabled = false;
            }

            DisableFullVersionControls();
        }

        /// <summary>
        /// Leaves only the basic settings editable. It forces whole-domain scope, no user filter
        /// and the StandBy action.
        /// </summary>
        private void DisableFullVersionControls()
        {
            BoundControls(false);
            bool action = true;

            tabControl.Enabled = action;
            // Domain
            lbOrOU.Enabled = action;
            txtDomain.Enabled = action;
            lbSetOptions.Enabled = action;
            rbAllDomain.Enabled = action;
            cbSkipUserComputers.Enabled = action;
            lbReg.Enabled = action;
            txPathToShare.Enabled = action;
            btnBrowseShare.Enabled = action;

            // Various
            lbWorkTime.Enabled = action;
            lbStandby.Enabled = action;
            lbTimeFrom.Enabled = action;
            dtTimeFrom.Enabled = action;
            dtTimeTo.Enabled = action;
            txtBusinessDays.Enabled = action;
            btWeekDays.Enabled = action;

            rbSpecifiedOU.Checked = rbSpecifiedOU.Enabled = false;
            cbSpecifiedUsers.Checked = cbSpecifiedUsers.Enabled = bDoChangeExclusions.Enabled = false;

            // Sleep
            lbStandbyWait.Enabled = false;
            cbStandbyActions.SelectedValue = AgentState.PowerEnum.StandBy;
            cbStandbyActions.Enabled = false;
            cbTimeToUsePostpone.Enabled = false;
        }

        /// <summary>
        /// Returns the account name for a SID. On any error the SID string itself is returned, so
        /// callers always get a value.
        /// </summary>
        public static string GetNTAccountBySid(string sid)
        {
            string ntAccount = string.Empty;
            try
            {
                string strSid = sid;
                SecurityIdentifier SecID = new SecurityIdentifier(strSid);
                Trace.TraceInformation("SIDD" + SecID);
                var ntAccountObtained = SecID.Translate(typeof(NTAccount)) as NTAccount;
                Trace.TraceInformation("GetNTAccountBySIDGetNTAccountBySID" + ntAccountObtained.Value);
                ntAccount = ntAccountObtained.Value;
            }
            catch (Exception ex)
            {
                ntAccount = sid;
                Trace.TraceWarning(Program.MethodName() + ex);
            }
            return ntAccount;
        }

        private void bAddExcludeComp_Click(object sender, System.EventArgs e)
        {
            TaskInfo tiNew = Program.tiNew;
            // The picker edits a copy of the list. The stored exclusions are replaced only after
            // the dialog returns, so an exception before that leaves the old list in place.
            List<string> selectedComputers = new List<string>(tiNew.exclComps);
            try
            {
                using (GroupSelectionDialog myManager = new GroupSelectionDialog(selectedComputers,
                                               DirectoryObjectPicker.SelectionDialogType.COMPUTERS,
                                               Properties.Resources.GetString08(),
                                               Properties.Resources.GetString07(),
                                               true))
                {
                    myManager.MessageBoxTitle = Properties.Resources.GetString67();
                    myManager.Icon = Properties.Resources.GetIcon();
                    myManager.ShowDialog(this);

                    tiNew.exclComps.Clear();
                    tiNew.exclCompsNames.Clear();
                    foreach (string sid in selectedComputers)
                    {
                        Trace.TraceInformation("Excluded computer: " + sid);
                        tiNew.exclComps.Add(sid);
                        try
                        {
                            // One SID that cannot be translated does not stop the loop. Because
                            // GetNTAccountBySid falls back to the SID, the names list stays the
                            // same length as the SID list.
                            tiNew.exclCompsNames.Add(GetNTAccountBySid(sid));
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("Excluded computer name error: " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Исключения пользователей" + ex.ToString());
            }
            if (tiNew.exclComps.Count == 0)
            {
                cbSkipUserComputers.Checked = false;
            }
        }

        private void cbSkipUserComputers_CheckedChanged(object sender, EventArgs e)
        {
            bAddExcludeComp.Enabled = cbSkipUserComputers.Checked;
        }

        private void OnEnableScopeLimit(object sender, EventArgs e)
        {
            if (rbSpecifiedOU.Checked)
            {
                DialogRequested(sender, e);
            }

            if (Program.m_bFullVersion)
            {
                bRemoveOU_Comp.Enabled = rbSpecifiedOU.Checked;
                bRemoveExcludeComp.Enabled = rbSpecifiedOU.Checked;
                lvExcludeComp.Enabled = rbSpecifiedOU.Checked;
            }
            else
            {
                rbAllDomain.Checked = true;
            }

            if (lvExcludeComp.Items.Count == 0) bRemoveExcludeComp.Enabled = false;
        }

        private void bDoChangeExclusions_Click(object sender, System.EventArgs e)
        {
            TaskInfo tiNew = Program.tiNew;
            try
            {
                using (GroupSelectionDialog myManager =
                           new GroupSelectionDialog(tiNew.specifiedUsers, 
                               (DirectoryObjectPicker.SelectionDialogType)
                               (                                   DirectoryObjectPicker.SelectionDialogType.USERS |
                                   DirectoryObjectPicker.SelectionDialogType.WELL_KNOWN_PRINCIPALS |
                                   DirectoryObjectPicker.SelectionDialogType.GROUPS),
                               Properties.Resources.GetString66(), 
                               Properties.Resources.GetString65()))
                {
                    myManager.Icon = Properties.Resources.GetIcon();
                    myManager.ShowDialog(this);

                    // The picker edits specifiedUsers in place. The names list is rebuilt from it
                    // on every close, cancel included.
                    tiNew.specifiedUsersNames.Clear();
                    foreach (string sid in tiNew.specifiedUsers)
                    {                    
                        tiNew.specifiedUsersNames.Add(GetNTAccountBySid(sid));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Исключения пользователей" + ex.ToString());
            }
            if (tiNew.specifiedUsers.Count == 0)
            {
                cbSpecifiedUsers.Checked = false;
            }
        }

        /// <summary>
        /// Outside the full version only StandBy may be chosen. Any other choice is reset after a
        /// warning. The type checks skip events raised while the data source is still binding.
        /// </summary>
        private void cbStandbyActions_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // ограничение действует только в бесплатной версии
                if (Program.m_bFullVersion) return;

                // смотрим выбранный элемент можно ли его выбрать, если нельзя то переключаемся обратно на StandBy
                if (cbStandbyActions.SelectedValue == null) return;
                if (cbStandbyActions.SelectedValue is AgentState.PowerEnum == false) return;

                if ((AgentState.PowerEnum) cbStandbyActions.SelectedValue !=
                    AgentState.PowerEnum.StandBy)
                {
                    DialogRequested(sender, e);
                    // Setting the value again fires this handler once more. That call returns
                    // right away because the value is already StandBy.
                    cbStandbyActions.SelectedValue = AgentState.PowerEnum.StandBy;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("cbStandbyActions_SelectedIndexChanged: " + ex);
            }

        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BoundEmailControls(bool toAgree)
        {
            buttonConfigureSSL.Enabled =
            lblkilowattHourCostLabel.Enabled =
            lbCurrencySymbol.Enabled =
            tbCost.Enabled =
            lblDollar.Enabled =
            cbCurrencies.Enabled =
            lblCurrency.Enabled =
            btnArpSend.Enabled =
            mtbUserFrom.Enabled =
            lbSmptUserFrom.Enabled =
            tbSmtpPort.Enabled =
            lbSmtpPort.Enabled =
            tbSmtpServer.Enabled =
            lbSmtpUser.Enabled =
            tbSmtpUsers.Enabled =
            lbSmtpServer.Enabled =
            btnSendTestMail.Enabled =
            lblCost.Enabled = toAgree;
        }

        private void label7_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (Exception ex)
            {
                string strError = "Не получается запустить обозреватель Интернет для перехода по ссылке" + ex;
                System.Diagnostics.Trace.TraceError(strError);
            }
        }

        private void OnUserAnswerDigitChanged(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void OnElectroTariffChanged(object sender, KeyPressEventArgs e)
        {
            // Allows digits, control keys and '.'. Pasted text and several dots still get through,
            // which is why VerifyExcludeTime parses the value again.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
            }
        }

        internal void SetProgramsWhiteList(TaskInfo tiNew)
        {
            Program.tiNew = tiNew;
            // The whitelist option is turned off when the returned list is empty.
            if (Program.tiNew.GetProgramsWhiteList().Count == 0)
            {
                cbUseWhiteList.Checked = false;
            }
        }

        private void OnTestMailToAdmilinistrator(object sender, EventArgs e)
        {
            bool shown = PrivaLio.TaskScheduler.CScheduledTaskMaster.ShowPages();
            if (!shown)
            {
                MessageBox.Show(Properties.Resources.GetString25(), Program.productcode, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #region ILongTask Members

        public void CancelTask()
        {
        }

        public void RunTask()
        {
            GPOAndAgentsInstaller installer = new GPOAndAgentsInstaller(Program.tiNew);
            installer.BeginApplySettings(m_progressBar, this, false);
        }
        #endregion

        private void CloseDialog()
        {
            Close();
        }

        internal delegate void CloseCallback();
    }
}
