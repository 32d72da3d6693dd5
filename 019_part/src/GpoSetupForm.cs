using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using PrivaLio;
using PrivaLio.GPO;
using PrivaLio.DirectoryObjectPicker;


public sealed partial class GpoSetupForm : System.Windows.Forms.Form {
    Button btNext;
    Button btCancel;
    CheckBox chbCreateGPO;
    TextBox tbDomain;
    Label Label1;
    Label Label2;
    Label Label3;
    PictureBox PictureBox1;
    Button btHelp;
    LinkLabel lbModify;
    ListView lvObjects;
    Button btAddObject;
    Button btDeleteObject;
    ColumnHeader columnHeader1;
    Button btShares;
    Button btComputerSecuirty;
    Label label5;
    Label label7;
    Button btReadSecuirty;
    CheckBox chbWriteSecuirty;
    CheckBox chbReadSecurity;
    public System.Windows.Forms.TextBox ComputerListBox;
    CheckBox chbModifyShares;
    private Button buttonBrowse;
    private Button btnEditSecuritySettings;
    private CheckBox cbIUse;
    private Label lbDomainHint;
    private RadioButton rbSearchWithoutNW;
    private RadioButton rbSearchWithNW;
    private Label label4;
    private PrivaLio.HLine hLine1;
    private PrivaLio.HLine hLine2;
    private Label lbTasks;
    private Label lbLaunchConfig;
    private Button btLaunchConfig;
    private CheckBox chbAutoClose;
    private Button btBrowseLogPath;
    private Label lbLogPath;
    private Label lbLogPathNote;
    private TextBox tbLogPath;
    private FolderBrowser folderBrowser;
    private IContainer components = null;
    private GPOManager rbkGPO = null;
    private bool isAllowedToRestoreGPO = true;
    private bool isCreatedGPO = false;
    private GPOManager gpoPrevState = null; //gpo state before any changes

    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_ABOUT = 775;

    public GpoSetupForm() {
        InitializeComponent();
        this.folderBrowser = new FolderBrowser();
        PrivaLio.About.AppendSystemMenu(this.Handle.ToInt32());
        this.TopMost = RegistrySettings.IsInitialized;
        this.PictureBox1.Image = Messages.AppIcon().ToBitmap();
        if (Program.IsFullVersion) {
            this.lbModify.Visible = false;
            this.Height -= lbModify.Height;
        }
        this.tbLogPath.Text = Program.PrimaryContext.LogPath;
        this.chbCreateGPO.Checked = Program.PrimaryContext.UseLocalCopy;
        this.tbDomain.Text = Program.PrimaryContext.UserDomain;
        this.rbSearchWithNW.Checked = Program.PrimaryContext.ShowTimestamps;
        this.chbReadSecurity.Checked = Program.PrimaryContext.ShowDetails;
        this.chbWriteSecuirty.Checked = Program.PrimaryContext.ForceOverwrite;
        this.chbModifyShares.Checked = Program.PrimaryContext.RunAtStartup;
        this.cbIUse.Checked = Program.PrimaryContext.CheckUpdates;
        this.chbAutoClose.Checked = Program.PrimaryContext.AutoClose;
        foreach (var item in Program.PrimaryContext.ClientNames) {
            this.lvObjects.Items.Add(item);
        }
        string listDNGPLinks = String.Empty;
        // When every loaded entry is excluded, the stored value is shown as it is. Otherwise one
        // DN is listed per line.
        if (Program.PrimaryContext.LoadedEntries.Count == Program.PrimaryContext.ExcludedEntries.Count) {
            listDNGPLinks = RegistrySettings.IniValue;
        }
        else {
            foreach (var item in Program.PrimaryContext.ExcludedEntries) {
                listDNGPLinks += item.DN + Environment.NewLine;
            }
        }
        // This removes exactly two characters, which matches Environment.NewLine as "\r\n" on
        // Windows. It leaves the text box without a trailing empty line.
        if (listDNGPLinks.EndsWith(Environment.NewLine))
            listDNGPLinks = listDNGPLinks.Remove(listDNGPLinks.Length - 2);
        this.ComputerListBox.Text = listDNGPLinks;

        UpdateControlStates(chbCreateGPO.Checked);

        PrivaLio.Updater updater = new PrivaLio.Updater(PrivaLio.About.title, PrivaLio.About.productCode, PrivaLio.About.version, Program.ProductName);
        updater.StartUpdate(Program.License, Program.IsSilentMode);
    }
    
    static string newLine = Environment.NewLine;
    protected override void Dispose(bool disposing) {
        if(disposing) {
            if(components != null) {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GpoSetupForm));
        this.btNext = new System.Windows.Forms.Button();
        this.btCancel = new System.Windows.Forms.Button();
        this.chbCreateGPO = new System.Windows.Forms.CheckBox();
        this.tbDomain = new System.Windows.Forms.TextBox();
        this.Label1 = new System.Windows.Forms.Label();
        this.Label2 = new System.Windows.Forms.Label();
        this.Label3 = new System.Windows.Forms.Label();
        this.PictureBox1 = new System.Windows.Forms.PictureBox();
        this.btHelp = new System.Windows.Forms.Button();
        this.lbModify = new System.Windows.Forms.LinkLabel();
        this.lvObjects = new System.Windows.Forms.ListView();
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.btAddObject = new System.Windows.Forms.Button();
        this.btDeleteObject = new System.Windows.Forms.Button();
        this.chbWriteSecuirty = new System.Windows.Forms.CheckBox();
        this.btShares = new System.Windows.Forms.Button();
        this.btComputerSecuirty = new System.Windows.Forms.Button();
        this.label5 = new System.Windows.Forms.Label();
        this.label7 = new System.Windows.Forms.Label();
        this.chbReadSecurity = new System.Windows.Forms.CheckBox();
        this.btReadSecuirty = new System.Windows.Forms.Button();
        this.ComputerListBox = new System.Windows.Forms.TextBox();
        this.chbModifyShares = new System.Windows.Forms.CheckBox();
        this.buttonBrowse = new System.Windows.Forms.Button();
        this.btnEditSecuritySettings = new System.Windows.Forms.Button();
        this.cbIUse = new System.Windows.Forms.CheckBox();
        this.lbDomainHint = new System.Windows.Forms.Label();
        this.rbSearchWithoutNW = new System.Windows.Forms.RadioButton();
        this.rbSearchWithNW = new System.Windows.Forms.RadioButton();
        this.label4 = new System.Windows.Forms.Label();
        this.hLine1 = new PrivaLio.HLine();
        this.hLine2 = new PrivaLio.HLine();
        this.lbTasks = new System.Windows.Forms.Label();
        this.lbLaunchConfig = new System.Windows.Forms.Label();
        this.btLaunchConfig = new System.Windows.Forms.Button();
        this.chbAutoClose = new System.Windows.Forms.CheckBox();
        this.btBrowseLogPath = new System.Windows.Forms.Button();
        this.lbLogPath = new System.Windows.Forms.Label();
        this.lbLogPathNote = new System.Windows.Forms.Label();
        this.tbLogPath = new System.Windows.Forms.TextBox();
        ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // btNext
        // 
        this.btNext.Location = new System.Drawing.Point(108, 638);
        this.btNext.Name = "btNext";
        this.btNext.Size = new System.Drawing.Size(75, 23);
        this.btNext.TabIndex = 32;
        this.btNext.Text = "OK";
        this.btNext.UseVisualStyleBackColor = true;
        this.btNext.Click += new System.EventHandler(this.btNext_Click);
        this.btNext.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        // 
        // btCancel
        // 
        this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btCancel.Location = new System.Drawing.Point(189, 638);
        this.btCancel.Name = "btCancel";
        this.btCancel.Size = new System.Drawing.Size(75, 23);
        this.btCancel.TabIndex = 33;
        this.btCancel.Text = "Cancel";
        this.btCancel.UseVisualStyleBackColor = true;
        this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
        this.btCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        // 
        // chbCreateGPO
        // 
        this.chbCreateGPO.AutoSize = true;
        this.chbCreateGPO.Location = new System.Drawing.Point(12, 55);
        this.chbCreateGPO.Name = "chbCreateGPO";
        this.chbCreateGPO.Size = new System.Drawing.Size(118, 17);
        this.chbCreateGPO.TabIndex = 1;
        this.chbCreateGPO.Text = "Create and link a GPO to the following organizational unit:";
        this.chbCreateGPO.UseVisualStyleBackColor = true;
        this.chbCreateGPO.CheckedChanged += new System.EventHandler(this.cbSelected_CheckedChanged);
        this.chbCreateGPO.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        // 
        // tbDomain
        // 
        this.tbDomain.Location = new System.Drawing.Point(170, 95);
        this.tbDomain.Name = "tbDomain";
        this.tbDomain.Size = new System.Drawing.Size(177, 20);
        this.tbDomain.TabIndex = 5;
        this.tbDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        // 
        // Label1
        // 
        this.Label1.AutoSize = true;
        this.Label1.Location = new System.Drawing.Point(42, 98);
        this.Label1.Name = "Label1";
        this.Label1.Size = new System.Drawing.Size(122, 13);
        this.Label1.TabIndex = 4;
        this.Label1.Text = "DN of the OU:";
        // 
        // Label2
        // 
        this.Label2.Location = new System.Drawing.Point(50, 9);
        this.Label2.Name = "Label2";
        this.Label2.Size = new System.Drawing.Size(283, 43);
        this.Label2.TabIndex = 0;
        this.Label2.Text = "This wizard helps to create and configure settings to deploy agent";
        // 
        // Label3
        // 
        this.Label3.AutoSize = true;
        this.Label3.Location = new System.Drawing.Point(9, 667);
        this.Label3.Name = "Label3";
        this.Label3.Size = new System.Drawing.Size(192, 13);
        this.Label3.TabIndex = 35;
        this.Label3.Text = "Build 25.063.2020, Version v3.1";
        this.Label3.Click += new System.EventHandler(this.Label3_Click);
        // 
        // PictureBox1
        // 
        this.PictureBox1.BackColor = System.Drawing.SystemColors.Control;
        this.PictureBox1.Location = new System.Drawing.Point(12, 12);
        this.PictureBox1.Name = "PictureBox1";
        this.PictureBox1.Size = new System.Drawing.Size(32, 32);
        this.PictureBox1.TabIndex = 31;
        this.PictureBox1.TabStop = false;
        // 
        // btHelp
        // 
        this.btHelp.Location = new System.Drawing.Point(272, 638);
        this.btHelp.Name = EmbeddedStrings.GetString(-1869984040);
        this.btHelp.Size = new System.Drawing.Size(75, 23);
        this.btHelp.TabIndex = 34;
        this.btHelp.Text = EmbeddedStrings.GetString(-1869984467);
        this.btHelp.UseVisualStyleBackColor = true;
        this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
        this.btHelp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        // 
        // lbModify
        // 
        this.lbModify.AutoSize = true;
        this.lbModify.Location = new System.Drawing.Point(9, 682);
        this.lbModify.Name = "lbModify";
        this.lbModify.Size = new System.Drawing.Size(194, 13);
        this.lbModify.TabIndex = 36;
        this.lbModify.TabStop = true;
        this.lbModify.Tag = "";
        this.lbModify.Text = "Built by Jane Doe (EllaVan LLC, Switzerland)";
        this.lbModify.Click += new System.EventHandler(this.lbModify_Click);
        // 
        // lvObjects
        // 
        this.lvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.columnHeader1});
        this.lvObjects.FullRowSelect = true;
        this.lvObjects.GridLines = true;
        this.lvObjects.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.lvObjects.HideSelection = false;
        this.lvObjects.Location = new System.Drawing.Point(67, 182);
        this.lvObjects.Name = "lvObjects";
        this.lvObjects.Size = new System.Drawing.Size(201, 117);
        this.lvObjects.TabIndex = 9;
        this.lvObjects.UseCompatibleStateImageBehavior = false;
        this.lvObjects.View = System.Windows.Forms.View.Details;
        this.lvObjects.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvObjects_AfterLabelEdit);
        // 
        // columnHeader1
        // 
        this.columnHeader1.Text = "Canonical Name";
        this.columnHeader1.Width = 176;
        // 
        // btAddObject
        // 
        this.btAddObject.Location = new System.Drawing.Point(272, 182);
        this.btAddObject.Name = "btAddObject";
        this.btAddObject.Size = new System.Drawing.Size(75, 23);
        this.btAddObject.TabIndex = 10;
        this.btAddObject.Text = "Add...";
        this.btAddObject.UseVisualStyleBackColor = true;
        this.btAddObject.Click += new System.EventHandler(this.btAddObject_Click);
        // 
        // btDeleteObject
        // 
        this.btDeleteObject.Location = new System.Drawing.Point(272, 211);
        this.btDeleteObject.Name = "btDeleteObject";
        this.btDeleteObject.Size = new System.Drawing.Size(75, 23);
        this.btDeleteObject.TabIndex = 11;
        this.btDeleteObject.Text = "Remove";
        this.btDeleteObject.UseVisualStyleBackColor = true;
        this.btDeleteObject.Click += new System.EventHandler(this.btDeleteObject_Click);
        // 
        // chbWriteSecuirty
        // 
        this.chbWriteSecuirty.AutoSize = true;
        this.chbWriteSecuirty.Location = new System.Drawing.Point(45, 613);
        this.chbWriteSecuirty.Name = "chbWriteSecuirty";
        this.chbWriteSecuirty.Size = new System.Drawing.Size(189, 17);
        this.chbWriteSecuirty.TabIndex = 30;
        this.chbWriteSecuirty.Text = "Configure security on the log files folder";
        this.chbWriteSecuirty.UseVisualStyleBackColor = true;
        this.chbWriteSecuirty.CheckedChanged += new System.EventHandler(this.cbWrite_CheckedChanged);
        // 
        // btShares
        // 
        this.btShares.Location = new System.Drawing.Point(272, 609);
        this.btShares.Name = "btShares";
        this.btShares.Size = new System.Drawing.Size(75, 23);
        this.btShares.TabIndex = 31;
        this.btShares.Text = "Shares...";
        this.btShares.UseVisualStyleBackColor = true;
        this.btShares.Click += new System.EventHandler(this.btFilesAndFolders_Click);
        // 
        // btComputerSecuirty
        // 
        this.btComputerSecuirty.Location = new System.Drawing.Point(272, 556);
        this.btComputerSecuirty.Name = "btComputerSecuirty";
        this.btComputerSecuirty.Size = new System.Drawing.Size(75, 23);
        this.btComputerSecuirty.TabIndex = 28;
        this.btComputerSecuirty.Text = "Security...";
        this.btComputerSecuirty.UseVisualStyleBackColor = true;
        this.btComputerSecuirty.Click += new System.EventHandler(this.btComputerSecuirty_Click);
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(42, 484);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(109, 13);
        this.label5.TabIndex = 22;
        this.label5.Text = "Domain Computer Group";
        // 
        // label7
        // 
        this.label7.Location = new System.Drawing.Point(62, 582);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(265, 28);
        this.label7.TabIndex = 29;
        this.label7.Text = "The account that is used for data collection will be granted local administrative" +
" permissions on all computers that are searched by EllaVan Change Notifier";
        // 
        // chbReadSecurity
        // 
        this.chbReadSecurity.AutoSize = true;
        this.chbReadSecurity.Location = new System.Drawing.Point(45, 560);
        this.chbReadSecurity.Name = EmbeddedStrings.GetString(-1869984614);
        this.chbReadSecurity.Size = new System.Drawing.Size(201, 17);
        this.chbReadSecurity.TabIndex = 27;
        this.chbReadSecurity.Text = EmbeddedStrings.GetString(-1869984535);
        this.chbReadSecurity.UseVisualStyleBackColor = true;
        this.chbReadSecurity.CheckedChanged += new System.EventHandler(this.cbRead_CheckedChanged);
        // 
        // btReadSecuirty
        // 
        this.btReadSecuirty.Location = new System.Drawing.Point(272, 498);
        this.btReadSecuirty.Name = EmbeddedStrings.GetString(-1869984552);
        this.btReadSecuirty.Size = new System.Drawing.Size(75, 23);
        this.btReadSecuirty.TabIndex = 24;
        this.btReadSecuirty.Text = EmbeddedStrings.GetString(-1869987037);
        this.btReadSecuirty.UseVisualStyleBackColor = true;
        this.btReadSecuirty.Click += new System.EventHandler(this.btReadSecuirty_Click);
        // 
        // ComputerListBox
        // 
        this.ComputerListBox.BackColor = System.Drawing.SystemColors.Control;
        this.ComputerListBox.Location = new System.Drawing.Point(65, 500);
        this.ComputerListBox.Name = EmbeddedStrings.GetString(-1869987057);
        this.ComputerListBox.ReadOnly = true;
        this.ComputerListBox.Size = new System.Drawing.Size(201, 20);
        this.ComputerListBox.TabIndex = 23;
        // 
        // chbModifyShares
        // 
        this.chbModifyShares.AutoSize = true;
        this.chbModifyShares.Location = new System.Drawing.Point(45, 531);
        this.chbModifyShares.Name = EmbeddedStrings.GetString(-1869987047);
        this.chbModifyShares.Size = new System.Drawing.Size(229, 17);
        this.chbModifyShares.TabIndex = 25;
        this.chbModifyShares.Text = EmbeddedStrings.GetString(-1869986969);
        this.chbModifyShares.UseVisualStyleBackColor = true;
        this.chbModifyShares.CheckedChanged += new System.EventHandler(this.cbShare_CheckedChanged);
        // 
        // buttonBrowse
        // 
        this.buttonBrowse.Location = new System.Drawing.Point(272, 527);
        this.buttonBrowse.Name = EmbeddedStrings.GetString(-1869986990);
        this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
        this.buttonBrowse.TabIndex = 26;
        this.buttonBrowse.Text = EmbeddedStrings.GetString(-1869986896);
        this.buttonBrowse.UseVisualStyleBackColor = true;
        this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
        // 
        // btnEditSecuritySettings
        // 
        this.btnEditSecuritySettings.Location = new System.Drawing.Point(272, 302);
        this.btnEditSecuritySettings.Name = "btnEditSecuritySettings";
        this.btnEditSecuritySettings.Size = new System.Drawing.Size(75, 23);
        this.btnEditSecuritySettings.TabIndex = 13;
        this.btnEditSecuritySettings.Text = "Settings...";
        this.btnEditSecuritySettings.UseVisualStyleBackColor = true;
        this.btnEditSecuritySettings.Click += new System.EventHandler(this.btnEditSecuritySettings_Click);
        // 
        // cbIUse
        // 
        this.cbIUse.AutoSize = true;
        this.cbIUse.Location = new System.Drawing.Point(45, 306);
        this.cbIUse.Name = "cbIUse";
        this.cbIUse.Size = new System.Drawing.Size(206, 17);
        this.cbIUse.TabIndex = 12;
        this.cbIUse.Text = "Use options from IUSE";
        this.cbIUse.UseVisualStyleBackColor = true;
        this.cbIUse.CheckedChanged += new System.EventHandler(this.cbIUSE_CheckedChanged);
        // 
        // lbDomainHint
        // 
        this.lbDomainHint.AutoSize = true;
        this.lbDomainHint.Location = new System.Drawing.Point(103, 118);
        this.lbDomainHint.Name = EmbeddedStrings.GetString(-1869984906);
        this.lbDomainHint.Size = new System.Drawing.Size(244, 13);
        this.lbDomainHint.TabIndex = 6;
        this.lbDomainHint.Text = EmbeddedStrings.GetString(-1869987313);
        // 
        // rbSearchWithoutNW
        // 
        this.rbSearchWithoutNW.AutoSize = true;
        this.rbSearchWithoutNW.Checked = true;
        this.rbSearchWithoutNW.Location = new System.Drawing.Point(45, 136);
        this.rbSearchWithoutNW.Name = "rbSearchWithoutNW";
        this.rbSearchWithoutNW.Size = new System.Drawing.Size(125, 17);
        this.rbSearchWithoutNW.TabIndex = 7;
        this.rbSearchWithoutNW.TabStop = true;
        this.rbSearchWithoutNW.Text = "Search OU from options provided below (Range Selection)";
        this.rbSearchWithoutNW.UseVisualStyleBackColor = true;
        // 
        // rbSearchWithNW
        // 
        this.rbSearchWithNW.AutoSize = true;
        this.rbSearchWithNW.Location = new System.Drawing.Point(45, 159);
        this.rbSearchWithNW.Name = "rbUseDirectoryObjectPicker";
        this.rbSearchWithNW.Size = new System.Drawing.Size(170, 17);
        this.rbSearchWithNW.TabIndex = 8;
        this.rbSearchWithNW.Text = "Search OU from options provided below (LDAP)";
        this.rbSearchWithNW.UseVisualStyleBackColor = true;
        this.rbSearchWithNW.CheckedChanged += new System.EventHandler(this.rbSearchWithNW_CheckedChanged);
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(28, 75);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(105, 13);
        this.label4.TabIndex = 2;
        this.label4.Text = "Select OU to target by";
        // 
        // hLine1
        // 
        this.hLine1.Location = new System.Drawing.Point(138, 82);
        this.hLine1.Name = "hLine1";
        this.hLine1.Size = new System.Drawing.Size(165, 2);
        this.hLine1.TabIndex = 100;
        // 
        // hLine2
        // 
        this.hLine2.Location = new System.Drawing.Point(150, 471);
        this.hLine2.Name = "hLine2";
        this.hLine2.Size = new System.Drawing.Size(153, 2);
        this.hLine2.TabIndex = 100;
        // 
        // lbTasks
        // 
        this.lbTasks.AutoSize = true;
        this.lbTasks.Location = new System.Drawing.Point(28, 464);
        this.lbTasks.Name = "lbTasks";
        this.lbTasks.Size = new System.Drawing.Size(121, 13);
        this.lbTasks.TabIndex = 21;
        this.lbTasks.Text = "Additional Actions";
        // 
        // lbLaunchConfig
        // 
        this.lbLaunchConfig.AutoSize = true;
        this.lbLaunchConfig.Location = new System.Drawing.Point(42, 355);
        this.lbLaunchConfig.Name = EmbeddedStrings.GetString(-1869984863);
        this.lbLaunchConfig.Size = new System.Drawing.Size(187, 13);
        this.lbLaunchConfig.TabIndex = 15;
        this.lbLaunchConfig.Text = EmbeddedStrings.GetString(-1869987527);
        // 
        // btLaunchConfig
        // 
        this.btLaunchConfig.Location = new System.Drawing.Point(272, 350);
        this.btLaunchConfig.Name = EmbeddedStrings.GetString(-1869987475);
        this.btLaunchConfig.Size = new System.Drawing.Size(75, 23);
        this.btLaunchConfig.TabIndex = 16;
        this.btLaunchConfig.Text = EmbeddedStrings.GetString(-1869987458);
        this.btLaunchConfig.UseVisualStyleBackColor = true;
        this.btLaunchConfig.Click += new System.EventHandler(this.cbLaunchRBK_Click);
        // 
        // chbAutoClose
        // 
        this.chbAutoClose.AutoSize = true;
        this.chbAutoClose.Location = new System.Drawing.Point(45, 329);
        this.chbAutoClose.Name = EmbeddedStrings.GetString(-1869987472);
        this.chbAutoClose.Size = new System.Drawing.Size(195, 17);
        this.chbAutoClose.TabIndex = 14;
        this.chbAutoClose.Text = EmbeddedStrings.GetString(-1869987518);
        this.chbAutoClose.UseVisualStyleBackColor = true;
        this.chbAutoClose.CheckedChanged += new System.EventHandler(this.chbAutoClose_CheckedChanged);
        // 
        // btBrowseLogPath
        // 
        this.btBrowseLogPath.Location = new System.Drawing.Point(322, 397);
        this.btBrowseLogPath.Name = EmbeddedStrings.GetString(-1869987403);
        this.btBrowseLogPath.Size = new System.Drawing.Size(25, 20);
        this.btBrowseLogPath.TabIndex = 19;
        this.btBrowseLogPath.Text = EmbeddedStrings.GetString(-1869987452);
        this.btBrowseLogPath.UseVisualStyleBackColor = true;
        this.btBrowseLogPath.Click += new System.EventHandler(this.btBrowseLogPath_Click);
        // 
        // lbLogPath
        // 
        this.lbLogPath.AutoSize = true;
        this.lbLogPath.Location = new System.Drawing.Point(42, 381);
        this.lbLogPath.Name = EmbeddedStrings.GetString(-1869987425);
        this.lbLogPath.Size = new System.Drawing.Size(216, 13);
        this.lbLogPath.TabIndex = 17;
        this.lbLogPath.Text = EmbeddedStrings.GetString(-1869987351);
        // 
        // lbLogPathNote
        // 
        this.lbLogPathNote.Location = new System.Drawing.Point(65, 421);
        this.lbLogPathNote.Name = EmbeddedStrings.GetString(-1869987367);
        this.lbLogPathNote.Size = new System.Drawing.Size(285, 39);
        this.lbLogPathNote.TabIndex = 20;
        this.lbLogPathNote.Text = EmbeddedStrings.GetString(-1869987804);
        // 
        // tbLogPath
        // 
        this.tbLogPath.AcceptsReturn = true;
        this.tbLogPath.Location = new System.Drawing.Point(45, 397);
        this.tbLogPath.Name = EmbeddedStrings.GetString(-1869987682);
        this.tbLogPath.Size = new System.Drawing.Size(271, 20);
        this.tbLogPath.TabIndex = 18;
        // 
        // GpoSetupForm
        // 
        this.AcceptButton = this.btNext;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.CancelButton = this.btCancel;
        this.ClientSize = new System.Drawing.Size(360, 704);
        this.Controls.Add(this.lbLogPath);
        this.Controls.Add(this.lbLogPathNote);
        this.Controls.Add(this.tbLogPath);
        this.Controls.Add(this.btBrowseLogPath);
        this.Controls.Add(this.btShares);
        this.Controls.Add(this.chbAutoClose);
        this.Controls.Add(this.btLaunchConfig);
        this.Controls.Add(this.lbLaunchConfig);
        this.Controls.Add(this.lbTasks);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.hLine2);
        this.Controls.Add(this.hLine1);
        this.Controls.Add(this.rbSearchWithNW);
        this.Controls.Add(this.rbSearchWithoutNW);
        this.Controls.Add(this.lbDomainHint);
        this.Controls.Add(this.btnEditSecuritySettings);
        this.Controls.Add(this.cbIUse);
        this.Controls.Add(this.buttonBrowse);
        this.Controls.Add(this.chbModifyShares);
        this.Controls.Add(this.ComputerListBox);
        this.Controls.Add(this.btReadSecuirty);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.chbReadSecurity);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.btComputerSecuirty);
        this.Controls.Add(this.chbWriteSecuirty);
        this.Controls.Add(this.lvObjects);
        this.Controls.Add(this.btDeleteObject);
        this.Controls.Add(this.btAddObject);
        this.Controls.Add(this.lbModify);
        this.Controls.Add(this.btHelp);
        this.Controls.Add(this.PictureBox1);
        this.Controls.Add(this.Label3);
        this.Controls.Add(this.Label2);
        this.Controls.Add(this.tbDomain);
        this.Controls.Add(this.Label1);
        this.Controls.Add(this.chbCreateGPO);
        this.Controls.Add(this.btNext);
        this.Controls.Add(this.btCancel);
        this.Cursor = System.Windows.Forms.Cursors.Default;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.Name = "Form1";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Tag = "CreateObjects";
        this.Text = "EllaVan Event Log Manager Setup: Deployment variables are the settings that NetW" +
"rix Event Log Manager will deploy to the computers that are in specified OU(s).";
        this.TopMost = true;
        this.Shown += new System.EventHandler(this.Form1_Shown);
        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsManager_KeyDown);
        ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

    #region Settings And States For Control Elements
    /// <summary>
    /// Besides enabling controls, this clears any option whose backing list is empty, so an option
    /// can never stay checked with nothing configured behind it.
    /// </summary>
    protected void UpdateControlStates(bool enabled) {
        SetScopeStates(ScopeMode.All, enabled);
        btComputerSecuirty.Enabled = enabled && chbReadSecurity.Checked;
        btShares.Enabled = enabled && chbWriteSecuirty.Checked;
        buttonBrowse.Enabled = enabled && chbModifyShares.Checked;
        bool listEnabled = enabled && rbSearchWithNW.Checked;
        btAddObject.Enabled = listEnabled;
        btDeleteObject.Enabled = listEnabled;
        lvObjects.Enabled = listEnabled;
        // The remove button stays disabled while the list is empty, whatever the targeting mode.
        if (lvObjects.Items.Count == 0)
            btDeleteObject.Enabled = false;
        if (Program.SecondaryContext.ErrorRecords.Count == 0 && Program.SecondaryContext.WarningRecords.Count == 0) {
            chbReadSecurity.Checked = false;
        }
        if (Program.SecondaryContext.FilterText.Length == 0) {
            chbWriteSecuirty.Checked = false;
        }
        if (Program.SecondaryContext.IncludedNames.Count == 0) {
            chbModifyShares.Checked = false;
        }
        if (Program.SecondaryContext.SkipNames.Count == 0) {
            cbIUse.Checked = false;
            btnEditSecuritySettings.Enabled = false;
        }
    }

    /// <summary>
    /// Features covers the optional controls only. All also covers the domain, log path and
    /// targeting controls. In the restricted version, disabling moves focus back to the main
    /// checkbox.
    /// </summary>
    private void SetScopeStates(ScopeMode mode, bool enabled) {
        if (mode == ScopeMode.Features || mode == ScopeMode.All) {
            chbModifyShares.Enabled = enabled;
            buttonBrowse.Enabled = enabled;
            rbSearchWithNW.Enabled = enabled;
            lvObjects.Enabled = enabled;
            chbReadSecurity.Enabled = enabled;
            chbWriteSecuirty.Enabled = enabled;
            btComputerSecuirty.Enabled = enabled;
            btReadSecuirty.Enabled = enabled;
            btShares.Enabled = enabled;
            label7.Enabled = enabled;
            label5.Enabled = enabled;
            ComputerListBox.Enabled = enabled;
            chbAutoClose.Enabled = enabled;
            if (!enabled) {
                this.ComputerListBox.BackColor = System.Drawing.SystemColors.Control;
            }
            else {
                this.ComputerListBox.BackColor = System.Drawing.SystemColors.Control;
            }
            if (!Program.IsFullVersion && !enabled) {
                chbCreateGPO.Select();
            }
        }
        if (mode == ScopeMode.All) {
            Label1.Enabled = enabled;
            tbLogPath.Enabled = enabled;
            lbLogPath.Enabled = enabled;
            lbLogPathNote.Enabled = enabled;
            btBrowseLogPath.Enabled = enabled;
            tbDomain.Enabled = enabled;
            lbDomainHint.Enabled = enabled;
            label4.Enabled = enabled;
            lbTasks.Enabled = enabled;
            lbLaunchConfig.Enabled = enabled;
            btLaunchConfig.Enabled = enabled;
            rbSearchWithoutNW.Enabled = enabled;
            rbSearchWithNW.Enabled = enabled;
            cbIUse.Enabled = enabled;
            btnEditSecuritySettings.Enabled = enabled;
            chbModifyShares.Enabled = enabled;
            buttonBrowse.Enabled = enabled;
            chbAutoClose.Enabled = enabled;
        }
    }
   
    #endregion

    #region Handlers For Controls' Events
   
    /// <summary>
    /// Handles CheckedChanged-event for the chbCreateGPO.
    /// 
    /// Sets states for all the controls.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cbSelected_CheckedChanged(object sender, EventArgs e) {
        UpdateControlStates(chbCreateGPO.Checked);
    }
    /// <summary>
    /// Handles Click-event for the btCancel.
    /// 
    /// Closes the form.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btCancel_Click(object sender, EventArgs e) {
        Close();
    }

    /// <summary>
    /// Handles Click-event for the btNext.
    /// 
    /// Saves the options provided by the user, creates and links the GPO
    /// and deploys the distributive.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btNext_Click(object sender, EventArgs e) {
        if (this.chbCreateGPO.Checked && !ValidateDN()) {
            return;
        }
        if (this.chbCreateGPO.Checked && this.rbSearchWithNW.Checked) {
            foreach (ListViewItem item in lvObjects.Items) {
                // Every OU in the list must start with the domain text, ignoring case. The first
                // one that does not aborts the whole run, before any settings are saved.
                if (!item.Text.ToLower().StartsWith(this.tbDomain.Text.ToLower())) {
                    Trace.TraceInformation(EmbeddedStrings.GetString(-1869986008) + item.Text + EmbeddedStrings.GetString(-1869986040) + this.tbDomain.Text);
                    ShowError(String.Format(EmbeddedStrings.GetString(-1869986045) + item.Text + Environment.NewLine + Messages.OuNotChildFormat(), this.tbDomain.Text));
                    return;
                }
            }
        }
        String logPath = this.tbLogPath.Text.Trim();
        // A path other than the default must pass the share check before anything is saved or
        // changed in the directory.
        if (logPath.ToLower() != RegistrySettings.DefaultLogPath.ToLower()) {
            try {
                ShareHelper.CheckShare(logPath);
            }
            catch (Exception exShare) {
                if (exShare.Source == ShareException.ShareOperation.CheckExistsShare.ToString())
                    ShowWarning(String.Format(Messages.ShareAlreadyExistsFormat(), logPath, logPath));
                else
                    ShowWarning(exShare.Message);
                return;
            }
        }
        RegistrySettings previousOptions = Program.PrimaryContext;
        RegistrySettings actualOptions = Program.SecondaryContext;
        actualOptions.LogPath = logPath;
        actualOptions.UseLocalCopy = this.chbCreateGPO.Checked;
        actualOptions.UserDomain = this.tbDomain.Text.Trim();
        actualOptions.ShowTimestamps = this.rbSearchWithNW.Checked;
        actualOptions.ShowDetails = this.chbReadSecurity.Checked;
        actualOptions.ForceOverwrite = this.chbWriteSecuirty.Checked;
        actualOptions.RunAtStartup = this.chbModifyShares.Checked;
        actualOptions.CheckUpdates = this.cbIUse.Checked;
        actualOptions.AutoClose = this.chbAutoClose.Checked;
        actualOptions.ClientNames.Clear();
        // The list is rebuilt from the list view, so items removed in the dialog are no longer
        // targeted.
        foreach (ListViewItem item in lvObjects.Items) {
            Program.SecondaryContext.ClientNames.Add(item.Text);
        }

        Cursor oldCursor = System.Windows.Forms.Cursor.Current;
        int flagError = 0;
        try {
            // processing dip settings, gp-object creation and linking
            this.Cursor = Cursors.WaitCursor;
            rbkGPO = new GPOManager(Program.GpoName, actualOptions.UserDomain);
            flagError = 3;
            // The backup is taken only on the first attempt and only while the domain is
            // unchanged. A later retry in the same dialog must not overwrite the state saved
            // before the first change.
            if (isAllowedToRestoreGPO && actualOptions.UserDomain == previousOptions.UserDomain) {
                isCreatedGPO = BackupGpo();
                gpoPrevState = rbkGPO;
                isAllowedToRestoreGPO = false;
            }
            flagError = 6;
            actualOptions.Persist();
            flagError = 10;
            flagError = 15;
            DeployStatus status = DeployStatus.Success;
            String messageToShow = UpdateAgentContent(out status);
            flagError = 20;
            if (messageToShow.Length > 0) {
                if (status == DeployStatus.Warning)
                    ShowWarning(messageToShow);
                else if (status == DeployStatus.Error)
                    ShowError(messageToShow);
                else ShowInfo(messageToShow);
            }
            flagError = 25;
            var processAdd = ProcessAddOU(actualOptions);
            flagError = 30;
            var processDel = ProcessDelOU(previousOptions, actualOptions);
            flagError = 40;
            rbkGPO.GpoLinkAndUnlinkOUs(processAdd, processDel);
            flagError = 50;
            try {
                //processing Domain Computer Group
                if (actualOptions.CheckUpdates)
                    rbkGPO.ChangeComputerSecurityPermissions(actualOptions.SkipNames);
                else
                    rbkGPO.ChangeComputerSecurityPermissions(new List<String>());
            }
            catch (Exception ex1) {
                // A failure to change computer group permissions only downgrades the status. The
                // links already made are kept.
                if (status == DeployStatus.Success)
                    status = DeployStatus.Warning;
                ShowWarning(ex1.Message);
            }
            flagError = 60;
            RemovePreviousGpo(actualOptions, previousOptions);
            
            flagError = 70;
            this.Cursor = oldCursor;
            bool flRunApp = false;
            // The prompt to run the configuration appears only when the result is Success or Info.
            if (status == DeployStatus.Success || status == DeployStatus.Info) {
                if (!this.rbSearchWithNW.Checked)
                    flRunApp = (MessageBox.Show(Messages.RunConfigPrompt(),
                        Messages.AppTitle(),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes);
                else
                    flRunApp = (MessageBox.Show(Messages.RunConfigForSelectedPrompt(),
                        Messages.AppTitle(),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes);
            }
            if (flRunApp) cbLaunchRBK_Click(null, null);
            try {
                string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                exePath = exePath.Remove(exePath.LastIndexOf(EmbeddedStrings.GetString(-1869979886)));
                exePath += EmbeddedStrings.GetString(-1869985941);
                exePath = exePath.Replace(EmbeddedStrings.GetString(-1869985978), EmbeddedStrings.GetString(-1869979886));
                Trace.WriteLine(EmbeddedStrings.GetString(-1869985953) + exePath);
                Process.Start(exePath, EmbeddedStrings.GetString(-1869985883));
            }
            catch (Exception exc) {
                Trace.WriteLine(EmbeddedStrings.GetString(-1869985872) + exc);
            }
            int resCount = ComputerListing.ListComputers();
            // Only the restricted version warns, and only when more than 50 computers are listed.
            if (!Program.IsFullVersion && resCount > 50) {
                MessageBox.Show(String.Format(Messages.TooManyComputersFormat(), resCount), Messages.AppTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            Close();
        }
        catch (Exception ex) {
            // The rollback depends on how far the stages got. Below 3 nothing has been changed
            // yet. From 10 on, the previous options are written back. From 15 on, the policy is
            // restored from backup, or the new one is unlinked and deleted. From 40 on, the OU
            // links are also reversed.
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869985812) + flagError + Environment.NewLine + ex.ToString());
            // A failure before stage 3 happened while the GPOManager was being built. Only when
            // the exception carries the specific Data marker does the dialog close silently;
            // otherwise the error is shown.
            if (flagError < 3) {
                if (ex.Data.Contains(EmbeddedStrings.GetString(-1869985824)) && ex.Data[EmbeddedStrings.GetString(-1869985824)].ToString() == EmbeddedStrings.GetString(-1869985797)) {
                    this.Close();
                    return;
                }
            }
            else if (flagError >= 10) {
                try { previousOptions.Persist(); } catch (Exception exRBK) { Trace.TraceInformation(EmbeddedStrings.GetString(-1869985847) + exRBK.ToString()); }
                // The policy can only be restored if BackupGpo succeeded. Without a backup, the
                // policy is treated as newly created and is removed completely.
                if (flagError >= 15) {
                    try {
                        if (isCreatedGPO) {
                            gpoPrevState.RestoreGPO(true);
                            // Links were only changed at stage 40, so before that they need no
                            // reversal. The roles swap here: the previous targets are linked again
                            // and the new ones are unlinked.
                            if (flagError >= 40) {
                                List<string> gpoRelinkOUs = ProcessAddOU(previousOptions);
                                List<string> gpoUnLinkOUs = ProcessDelOU(actualOptions, previousOptions);
                                rbkGPO.GpoLinkAndUnlinkOUs(gpoRelinkOUs, gpoUnLinkOUs);
                            }
                        }
                        else
                            Program.UnlinkAndDeleteGpo(actualOptions, rbkGPO);
                    }
                    catch (Exception exRest) { Trace.TraceInformation(EmbeddedStrings.GetString(-1869985833) + exRest.ToString()); }
                }
            }
            this.Cursor = oldCursor;
            String error = Messages.ErrorOccurred() + Environment.NewLine + Environment.NewLine + ex.Message;
            ShowError(error);
        }
    }

    /// <summary><para>Unlinks and deletes the GPO of the previously used OU when the OU has changed</para></summary>
    /// <param name="options"></param>
    /// <param name="previousOptions"></param>
    void RemovePreviousGpo(RegistrySettings options, RegistrySettings previousOptions) {
        int flagError = 0;
        if (options.UserDomain != previousOptions.UserDomain) {
            flagError = 1;
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869986241));
            try {
                GPOManager previousGpo = new GPOManager(Program.GpoName, previousOptions.UserDomain, false);
                flagError = 10;
                // A null policy means there was none for the previous domain, so there is nothing
                // to unlink.
                if (previousGpo.gpo != null) {
                    flagError = 15;
                    Trace.TraceInformation(EmbeddedStrings.GetString(-1869986275));
                    Program.UnlinkAndDeleteGpo(previousOptions, previousGpo);
                }
                flagError = 20;
            }
            catch (Exception exc) {
                String msgExc = String.Format(Messages.UnlinkFailedFormat(), previousOptions.UserDomain);
                Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869986201) + msgExc);
                Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869985812) + flagError + Environment.NewLine + exc.Message + exc.StackTrace);
                ShowWarning(msgExc);
            }
        }
    }

    private bool BackupGpo() {
        bool result = false;
        // No backup is taken when the policy was just created, when none was found, or while
        // tracing is enabled. In those cases the result stays false, and a rollback deletes the
        // policy instead of restoring it.
        bool skipBackup = rbkGPO.itisNewGPO || rbkGPO.gpo == null || Program.PrimaryContext.TraceEnabled;
        if (!skipBackup) {
            try {
                rbkGPO.BackupGPO(true);
                result = true;
            }
            catch (Exception exc) {
                result = false;
                Trace.TraceInformation(Program.GetCallerPrefix() + exc.ToString());
            }
        }
        return result;
    }

    /// <summary><para>Prepares the distributive share and deploys the package with the GPO</para></summary>
    /// <param name="status"></param>
    /// <returns>Message after operate</returns>
    String UpdateAgentContent(out DeployStatus status) {
        bool restoreShareSecurity = false;
        String serverName = String.Empty;
        String shareName = String.Empty;
        String shareSecurity = String.Empty;
        GpoSoftwareDeployer deployer = new GpoSoftwareDeployer(rbkGPO);
        deployer.RunPolicyUpdate();
        RegistrySettings options = Program.SecondaryContext;
        String sourceMsi = Path.Combine(RegistrySettings.CommonProgramsFolder, RegistrySettings.LogFileNameSuffix);
        String targetMsi = Path.Combine(options.LogPath, RegistrySettings.LogFileNameSuffix);
        String message = String.Empty;
        status = DeployStatus.Success;
        try {
            try {
                if (!File.Exists(sourceMsi)) {
                    Trace.TraceWarning(EmbeddedStrings.GetString(-1869986234) + sourceMsi);
                    AgentDistributiveException missingSource = new AgentDistributiveException(EmbeddedStrings.GetString(-1869986150));
                    missingSource.Source = AgentDistributiveException.Sources.SourceFileNotFound.ToString();
                    throw missingSource;
                }
                SetMsiProperty(sourceMsi);
                ParseSharePath(options.LogPath, ref serverName, ref shareName);
                // The default log path gets default share permissions. A failure to set
                // permissions there is only a warning, while any other share error aborts the
                // deployment.
                if (options.LogPath.ToLower() == RegistrySettings.DefaultLogPath.ToLower()) {
                    try {
                        ShareHelper.SetDefaultSharePermissions(EmbeddedStrings.GetString(-1869986052));
                    }
                    catch (ShareException exShare) {
                        if (exShare.Source == ShareException.ShareOperation.SetPermission.ToString()) {
                            status = DeployStatus.Warning;
                            Trace.TraceWarning(EmbeddedStrings.GetString(-1869986105) + exShare.Source + EmbeddedStrings.GetString(-1869986520) + exShare.ToString());
                            message = String.Format(Messages.SharePermissionFailedFormat(), options.LogPath, options.LogPath);
                        }
                        else {
                            throw;
                        }
                    }
                }
                else {
                    // A custom share must already pass CheckShare. If reading or applying its
                    // security fails, that is only a warning and the deployment continues.
                    ShareHelper.CheckShare(options.LogPath);
                    try {
                        shareSecurity = ShareHelper.ReadShareSecurity(serverName, shareName);
                        ShareHelper.ApplyShareSecurity(shareSecurity);
                    }
                    catch (ShareException exShare) {
                        status = DeployStatus.Warning;
                        Trace.TraceWarning(EmbeddedStrings.GetString(-1869986528) + exShare.Source + newLine + exShare.ToString());
                        message = String.Format(Messages.SharePermissionWarningFormat(), options.LogPath);
                    }
                    catch (Exception exc) {
                        status = DeployStatus.Warning;
                        message = exc.Message;
                        Trace.TraceWarning(EmbeddedStrings.GetString(-1869986532) + exc.ToString());
                    }
                    AgentDistributive distributive = new AgentDistributive(rbkGPO.domain, rbkGPO.domainController, RegistrySettings.CommonProgramsFolder, options.LogPath, RegistrySettings.LogFileNameSuffix);
                    bool filesAreDifferent = false;
                    bool compareFailed = false;
                    try {
                        filesAreDifferent = AgentDistributive.MsiFilesAreDifferent(distributive.pathSrc, distributive.pathDest);
                    }
                    catch (AgentDistributiveException exDistrib) {
                        status = DeployStatus.Warning;
                        compareFailed = true;
                        if (exDistrib.Source == AgentDistributiveException.Sources.CompareMsiFiles.ToString()) {
                            Trace.TraceWarning(EmbeddedStrings.GetString(-1869986445) + exDistrib.Source + EmbeddedStrings.GetString(-1869986520) + exDistrib.ToString());
                            message = String.Format(Messages.MsiCompareFailedFormat(),
                                RegistrySettings.LogFileNameSuffix, RegistrySettings.CommonProgramsFolder, options.LogPath,
                                RegistrySettings.CommonProgramsFolder, options.LogPath, RegistrySettings.LogFileNameSuffix);
                        }
                        else throw;
                    }
                    // Files are refreshed only when the comparison positively found a difference.
                    // A failed comparison leaves the target as it is and reports a warning.
                    if (filesAreDifferent && !compareFailed) {
                        try {
                            // Writes a file with a unique name to check that the share is
                            // writable. If that fails, the share security is temporarily replaced,
                            // and the finally block puts the security read earlier back.
                            String testFileName = Guid.NewGuid().ToString();
                            FileStream testFile = File.Create(options.LogPath + EmbeddedStrings.GetString(-1869979886) + testFileName);
                            testFile.Close();
                            // The pause lets the share release the new file before it is deleted.
                            Thread.Sleep(400);
                            File.Delete(options.LogPath + EmbeddedStrings.GetString(-1869979886) + testFileName);
                        }
                        catch (Exception exc) {
                            Trace.TraceInformation(EmbeddedStrings.GetString(-1869986387) + exc.Message);
                            try {
                                ShareHelper.WriteShareSecurity(serverName, shareName, EmbeddedStrings.GetString(-1869986336));
                                restoreShareSecurity = true;
                            }
                            catch (Exception exPerm) {
                                Trace.TraceInformation(EmbeddedStrings.GetString(-1869986355) + exPerm.ToString());
                            }
                        }
                        try {
                            if (File.Exists(targetMsi)) {
                                FileAccessHelper.GrantFileAccess(targetMsi, WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, false);
                            }
                        }
                        catch (Exception exc) {
                            Trace.TraceWarning(EmbeddedStrings.GetString(-1869986759) + targetMsi + exc.ToString());
                        }
                        distributive.RefreshDistributiveStorage();
                    }
                    // These grants run whether or not the file was refreshed. SYSTEM gets full
                    // control and everyone gets read and execute, so that computers installing
                    // through the policy can read the package.
                    try {
                        FileAccessHelper.GrantFileAccess(targetMsi, new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), FileSystemRights.FullControl, false);
                        FileAccessHelper.GrantFileAccess(targetMsi, new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, true);
                    }
                    catch (AccessException exAccess) {
                        status = DeployStatus.Warning;
                        Trace.TraceWarning(EmbeddedStrings.GetString(-1869986707) + exAccess.ToString());
                        message = String.Format(Messages.FilePermissionFailedFormat(), targetMsi);
                    }
                }
                // The package is deployed after all share and file preparation, even when that
                // preparation ended with a warning.
                deployer.DeployPackage(targetMsi, sourceMsi, GPOConfiguration.Computer);
                ConfigureLogShare(serverName, shareName, ref message, ref status);
            }
            catch (ShareException exShare) {
                status = DeployStatus.Error;
                Trace.TraceError(EmbeddedStrings.GetString(-1869986737) + exShare.Source + newLine + exShare.ToString());
                if (exShare.Source == ShareException.ShareOperation.CreateDefaultShare.ToString() || exShare.Source == ShareException.ShareOperation.CreateShare.ToString()) {
                    message = String.Format(Messages.DefaultShareFailedFormat(), RegistrySettings.DefaultSubKey, RegistrySettings.CommonProgramsFolder, RegistrySettings.DefaultSubKey);
                }
                else if (exShare.Source == ShareException.ShareOperation.CheckExistsShare.ToString()) {
                    message = String.Format(Messages.ShareAlreadyExistsFormat(), options.LogPath, options.LogPath);
                }
                else if (message.Length == 0) {
                    message = exShare.Message;
                }
            }
            catch (AgentDistributiveException exDistrib) {
                status = DeployStatus.Error;
                Trace.TraceError(EmbeddedStrings.GetString(-1869986646) + exDistrib.Source + newLine + exDistrib.ToString());
                if (exDistrib.Source == AgentDistributiveException.Sources.CopyMsiFile.ToString()) {
                    message = String.Format(Messages.MsiCopyFailedFormat(), targetMsi, RegistrySettings.CommonProgramsFolder, options.LogPath, targetMsi);
                }
                else if (exDistrib.Source == AgentDistributiveException.Sources.ReadSourceFile.ToString() || exDistrib.Source == AgentDistributiveException.Sources.SourceFileNotFound.ToString()) {
                    message = String.Format(Messages.MsiSourceMissingFormat(), Path.Combine(RegistrySettings.CommonProgramsFolder, RegistrySettings.LogFileNameSuffix));
                }
                else if (message.Length == 0) {
                    message = exDistrib.Message;
                }
            }
            catch (DeploymentException exDeploy) {
                Trace.TraceError(EmbeddedStrings.GetString(-1869986658) + exDeploy.Source + newLine + exDeploy.ToString());
                status = DeployStatus.Error;
                message = String.Format(Messages.DeploymentFailedFormat(), RegistrySettings.LogFileNameSuffix, options.LogPath);
            }
            catch (Exception exc) {
                status = DeployStatus.Error;
                message = exc.Message;
                Trace.TraceWarning(EmbeddedStrings.GetString(-1869986611) + exc.ToString());
            }
        }
        finally {
            try {
                if (restoreShareSecurity) {
                    ShareHelper.WriteShareSecurity(serverName, shareName, shareSecurity);
                }
            }
            catch (Exception exc) {
                Trace.TraceWarning(EmbeddedStrings.GetString(-1869986594) + exc.ToString());
            }
        }
        return message;
    }

    /// <summary>
    /// Returns the folder security it read. Failures only turn the status into Warning and replace
    /// the message, so they never stop the caller.
    /// </summary>
    private static String ConfigureLogShare(String serverName, String shareName, ref String message, ref DeployStatus status) {
        String folderSecurity = String.Empty;
        try {
            folderSecurity = ShareHelper.ReadFolderSecurity(serverName, shareName);
            ShareHelper.ApplyFolderSecurity(folderSecurity);
        }
        catch (ShareException exShare) {
            status = DeployStatus.Warning;
            Trace.TraceWarning(EmbeddedStrings.GetString(-1869972681) + exShare.Source + newLine + exShare.ToString());
            message = String.Format(Messages.LogShareWarningFormat(), Program.SecondaryContext.LogPath);
        }
        catch (Exception exc) {
            status = DeployStatus.Warning;
            message = exc.Message;
            Trace.TraceWarning(EmbeddedStrings.GetString(-1869972635) + exc.ToString());
        }
        return folderSecurity;
    }

    /// <summary>
    /// Splits a UNC path on backslashes, ignoring empty parts. For example, \\srv\logs\sub gives
    /// server "srv" and share "logs". An empty path leaves both values unchanged.
    /// </summary>
    private void ParseSharePath(String path, ref String serverName, ref String shareName) {
        if (path.Length == 0)
            return;
        String[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 1) serverName = parts[0];
        if (parts.Length >= 2) shareName = parts[1];
    }

    /// <summary>
    /// Writes the property only when the read succeeded (result 0 or 259) and the value differs.
    /// Any other read result skips the write, and all failures are only traced, so deployment goes
    /// on either way.
    /// </summary>
    private void SetMsiProperty(String msiPath) {
        uint readResult = 0;
        uint writeResult = 0;
        try {
            String propertyValue = String.Empty;
            readResult = GPOSoftwareInstallation.ReadMSIProperty(msiPath, String.Empty, EmbeddedStrings.GetString(-1869972654), out propertyValue);
            bool skipWrite = (readResult == 0 || readResult == 259) ? propertyValue == EmbeddedStrings.GetString(-1869980056) : true;
            if (!skipWrite) {
                writeResult = GPOSoftwareInstallation.WriteMSIProperty(msiPath, EmbeddedStrings.GetString(-1869972654), EmbeddedStrings.GetString(-1869980056));
                if (writeResult != 0) {
                    Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869972549) + writeResult + EmbeddedStrings.GetString(-1869972509) + readResult);
                }
            }
            else Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869972495) + readResult);
        }
        catch (Exception exc) {
            Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869972948) + readResult + EmbeddedStrings.GetString(-1869972980) + writeResult + exc.ToString());
        }
    }

    /// <summary>
    /// Each check shows its own message, so several errors can appear in a row. A non-empty OU list
    /// is required only in the full version with per-OU targeting.
    /// </summary>
    bool ValidateDN() {
        bool isValid = true;
        if (this.tbLogPath.Text.Length == 0) {
            isValid = false;
            ShowError(Messages.LogPathRequired());
        }
        if (this.tbDomain.Text.Length == 0) {
            isValid = false;
            ShowError(Messages.DomainRequired());
        }
        else if (Program.IsFullVersion && rbSearchWithNW.Checked && lvObjects.Items.Count == 0) {
            isValid = false;
            ShowError(Messages.OuListRequired());
            btAddObject.Focus();
        }
        return isValid;
    }

    private void btAddObject_Click(object sender, EventArgs e) {
        try {
            String domainName = String.Empty, exceptionForest = String.Empty;
            SelectOUChild searchOUForm = null;
            bool isOpenForm = false;
            try {
                PrivaLio.AD_Utils.GetDomainParameters(this.tbDomain.Text, ref domainName, ref exceptionForest);
                searchOUForm = new SelectOUChild(lvObjects, false, "LDAP://RootDSE" + exceptionForest);
                isOpenForm = true;
            }
            catch(Exception exc) {
                isOpenForm = false;
                Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869973062) + exc.Message + exc.StackTrace);
                ShowError(exc.Message);
            }
            if(!isOpenForm)
                return;
            searchOUForm.ShowDialog(this);
            // Items added by the picker are checked afterwards. Any item outside the domain, or
            // whose DN does not start with OU=, is removed with an error.
            foreach(ListViewItem item in lvObjects.Items) {
                String tmp = PrivaLio.NameTranslate.ConvertCanonicalToDistinguished(item.Text.ToLower());
                if(!(item.Text.ToLower().StartsWith(this.tbDomain.Text.ToLower()) && tmp.Length != 0 && tmp.StartsWith("OU="))) {
                    Trace.TraceInformation(EmbeddedStrings.GetString(-1869986008) + item.Text + EmbeddedStrings.GetString(-1869986040) + this.tbDomain.Text);
                    ShowError(String.Format(EmbeddedStrings.GetString(-1869986045) + item.Text + Environment.NewLine + Messages.OuNotChildFormat(), this.tbDomain.Text));
                    item.Remove();
                }
            }
            if(lvObjects.Items.Count > 0)
                btDeleteObject.Enabled = true;
        }
        catch(Exception exc) {
            ShowError(exc.Message);
            Trace.TraceError(exc.ToString());
        }
    }

    private void btDeleteObject_Click(object sender, EventArgs e) {
        if(this.lvObjects.SelectedItems.Count > 0)
            this.lvObjects.Items.Remove(this.lvObjects.SelectedItems[0]);
        if(lvObjects.Items.Count > 0) {
            lvObjects.Items[0].Selected = true;                
        }
        if(lvObjects.Items.Count == 0)
            btDeleteObject.Enabled = false;
        lvObjects.Select();
        
    }

    /// <summary>
    /// In the full version this does nothing. Otherwise it unchecks the sender when it is a
    /// checkbox, shows the warning and disables the optional controls. Non-checkbox senders always
    /// get the warning.
    /// </summary>
    private void RequireFullVersion(object sender, EventArgs e) {
        if (Program.IsFullVersion)
            return;
        CheckBox concreatedSender = null;
        if (sender.GetType() == typeof(CheckBox))
            concreatedSender = (CheckBox)sender;
        if (concreatedSender == null || concreatedSender.Checked) {
            if (concreatedSender != null)
                concreatedSender.Checked = false;
            ShowWarning(Messages.FullVersionRequired());
            SetScopeStates(ScopeMode.Features, false);
        }
    }

    // Event Handler for chbReadSecurity
    private void cbRead_CheckedChanged(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            btComputerSecuirty.Enabled = chbReadSecurity.Checked;
        }
    }
    // Event Handler for chbWriteSecuirty
    private void cbWrite_CheckedChanged(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            btShares.Enabled = chbWriteSecuirty.Checked;
        }
    }
    // Event Handler for chbModifyShares
    private void cbShare_CheckedChanged(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            buttonBrowse.Enabled = chbModifyShares.Checked;
        }
    }
    // Event Handler for chbAutoClose
    private void chbAutoClose_CheckedChanged(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
    }

    private void btComputerSecuirty_Click(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            ItemListForm form = new ItemListForm(this);
            form.ShowDialog(this);
            if (Program.SecondaryContext.ErrorRecords.Count == 0 && Program.SecondaryContext.WarningRecords.Count == 0) {
                chbReadSecurity.Checked = false;
            }
        }
    }

    private void btReadSecuirty_Click(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            ItemPickerForm form = new ItemPickerForm(this);
            form.ShowDialog(this);
        }
    }

    private void btFilesAndFolders_Click(object sender, EventArgs e) {
        RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            SecurityOptionsForm form = new SecurityOptionsForm();
            form.ShowDialog(this);
            if (Program.SecondaryContext.FilterText.Length == 0) {
                chbWriteSecuirty.Checked = false;
            }
        }
    }

    /// <summary>
    /// A failed launch is only traced, so a missing configuration tool never interrupts the setup
    /// run that called this.
    /// </summary>
    private void cbLaunchRBK_Click(object sender, EventArgs e) {
        try {
            Process.Start(Program.PrimaryContext.ConfigPath);
        }
        catch(System.ComponentModel.Win32Exception exc) {
            Trace.TraceError(Program.GetCallerPrefix() +
                exc.Message +
                Environment.NewLine +
                exc.StackTrace);
        }
        catch(Exception exc) {
            Trace.TraceError(Program.GetCallerPrefix() +
                exc.Message +
                Environment.NewLine +
                exc.StackTrace);
        }
    }

    // Event Handle for "NTFY-link"
    private void lbModify_Click(object sender, EventArgs e) {
        try {
            Process.Start(EmbeddedStrings.GetString(-1869973135));
        }
        catch(Exception) { }
    }

    private void btHelp_Click(object sender, EventArgs e) {
        try {
            Process.Start(EmbeddedStrings.GetString(-1869972774));
        }
        catch(Exception exc) {
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973231) + Environment.NewLine + exc.ToString());
        }
    }

    /// <summary>
    /// F1 opens help from any control wired to this handler.
    /// </summary>
    private void SettingsManager_KeyDown(object sender, KeyEventArgs e) {
        if (e.KeyValue == (int)Keys.F1)
            btHelp_Click(null, null);
    }

    public static void ShowError(String message) {
        MessageBox.Show(message, Messages.AppTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
    public static void ShowInfo(String message) {
        MessageBox.Show(message, Messages.AppTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }
    public static void ShowWarning(String message) {
        MessageBox.Show(message, Messages.AppTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
    }

    private void lvObjects_AfterLabelEdit(object sender, LabelEditEventArgs e) {
        String label = e.Label;
        if (label != null) {
            bool isCorrect = true;
            int indBackSign = label.IndexOf('.');
            int indSlash = label.IndexOf('/');
            // A valid label has a dot before the first slash and starts with the domain text. For
            // example, "corp.example/Sales" passes for domain "corp.example".
            if (indBackSign == -1 || indBackSign > indSlash || !label.StartsWith(tbDomain.Text))
                isCorrect = false;
            if (label.Length == 0 || !isCorrect) {
                ShowError(!isCorrect ? String.Format(Messages.OuNotChildFormat(), tbDomain.Text) : Messages.OuNameEmpty());
                e.CancelEdit = true;
                // Canceling the edit would leave a new, still-empty item in the list, so that item
                // is removed.
                if (lvObjects.Items[e.Item].Text.Length == 0) {
                    lvObjects.Items[e.Item].Remove();
                }
            }
            else {
                foreach (ListViewItem item in lvObjects.Items) {
                    if (item.Index != e.Item) {
                        // Rejects nesting in either direction. For example, "d.com/A" conflicts
                        // with "d.com/A/B", but not with "d.com/AB", because the character after
                        // the shorter name must be a slash.
                        if ((label.Length > item.Text.Length && label.StartsWith(item.Text) && label[item.Text.Length] == '/') ||
                        (label.Length < item.Text.Length && item.Text.StartsWith(label) && item.Text[label.Length] == '/')) {
                            ShowError(Messages.OuNestedConflict());
                            e.CancelEdit = true;
                            if (lvObjects.Items[e.Item].Text.Length == 0) {
                                lvObjects.Items[e.Item].Remove();
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    private void btBrowseLogPath_Click(object sender, EventArgs e) {
        // selecting the log files folder
        this.folderBrowser.Title = Messages.SelectLogFolderTitle();
        this.folderBrowser.Flags = BrowseFlags.Shareable;
        if (folderBrowser.ShowDialog(this, CsIdl.Network) == DialogResult.OK) {
            if (folderBrowser.DirectoryPath.Length > 0) {
                tbLogPath.Text = folderBrowser.DirectoryPath;
            }
        }
    }

    private void buttonBrowse_Click(object sender, EventArgs e) {
        RegistrySettings options = Program.SecondaryContext;
        try {
            GroupSelectionDialog selectionDialog = new GroupSelectionDialog(options.IncludedNames, SelectionDialogType.Groups,
                Messages.IncludedNamesDescription(), Messages.IncludedNamesTitle());
            selectionDialog.Icon = Messages.AppIcon();
            selectionDialog.ShowDialog(this);
            // ExcludedNames is rebuilt to match IncludedNames, one account name per SID. A SID
            // that cannot be translated is kept as it is.
            options.ExcludedNames.Clear();
            foreach (String name in options.IncludedNames) {
                options.ExcludedNames.Add(TranslateSidToAccount(name));
            }
        }
        catch (Exception exc) {
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973504) + exc.ToString());
        }
        if (options.IncludedNames.Count == 0) {
            chbModifyShares.Checked = false;
        }
    }

    private void btnEditSecuritySettings_Click(object sender, EventArgs e) {
        RegistrySettings options = Program.SecondaryContext;
        // The dialog edits a copy. SkipNames and SkipPaths are then rebuilt together, so both stay
        // the same length, because translation failures fall back to the SID.
        List<string> selectedNames = new List<string>(options.SkipNames);
        try {
            GroupSelectionDialog computerSecurity = new GroupSelectionDialog(selectedNames, SelectionDialogType.Netbios,
                Messages.SkipNamesDescription(), Messages.SkipNamesTitle());
            computerSecurity.Icon = Messages.AppIcon();
            computerSecurity.ShowDialog(this);
            options.SkipNames.Clear();
            options.SkipPaths.Clear();
            foreach (String name in selectedNames) {
                Trace.TraceInformation(EmbeddedStrings.GetString(-1869971606) + name);
                options.SkipNames.Add(name);
                try {
                    options.SkipPaths.Add(TranslateSidToAccount(name));
                }
                catch (Exception exc) {
                    Trace.TraceInformation(EmbeddedStrings.GetString(-1869971592) + exc.ToString());
                }
            }
        }
        catch (Exception exc) {
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973504) + exc.ToString());
        }
        if (options.SkipNames.Count == 0) {
            cbIUse.Checked = false;
        }
    }

    private void Form1_FormClosed(object sender, FormClosedEventArgs e) {
    }

    private void Label3_Click(object sender, EventArgs e) {
    }

    private void rbSearchWithNW_CheckedChanged(object sender, EventArgs e) {
        // The restricted version cannot use per-OU targeting, so the other radio button is
        // selected again.
        if (this.rbSearchWithNW.Checked)
            RequireFullVersion(sender, e);
        if (Program.IsFullVersion) {
            btAddObject.Enabled = this.rbSearchWithNW.Checked;
            btDeleteObject.Enabled = this.rbSearchWithNW.Checked;
            lvObjects.Enabled = this.rbSearchWithNW.Checked;
        }
        else {
            rbSearchWithoutNW.Checked = true;
        }
        if (lvObjects.Items.Count == 0)
            btDeleteObject.Enabled = false;
    }

    private void Form1_Shown(object sender, EventArgs e) {
        Activate();
    }

    private void cbIUSE_CheckedChanged(object sender, EventArgs e) {
        if (cbIUse.Checked)
            btnEditSecuritySettings.Enabled = true;
        else
            btnEditSecuritySettings.Enabled = false;
    }

    #endregion

    /// <summary>
    /// Returns the link targets: the list of client OUs when per-OU targeting is on, otherwise the
    /// single domain path. It returns an empty list when UseLocalCopy is off.
    /// </summary>
    List<string> ProcessAddOU(RegistrySettings options) {
        Trace.TraceInformation(Program.GetCallerPrefix());
        var lstAddOU = new List<string>();
        if (options.UseLocalCopy) {
            if (options.ShowTimestamps) {
                Trace.TraceInformation(EmbeddedStrings.GetString(-1869972887));
                foreach (var item in options.ClientNames) {
                    lstAddOU.Add(ConvertDnToPath(item));
                }
            }
            else {
                Trace.TraceInformation(EmbeddedStrings.GetString(-1869972873));
                lstAddOU.Add(ConvertDnToPath(options.UserDomain));
            }
        }
        Trace.TraceInformation(Program.GetCallerPrefix() + EmbeddedStrings.GetString(-1869972903));
        return lstAddOU;
    }
    /// <summary>
    /// Builds the list of paths to unlink: the old domain path plus every non-empty old client
    /// name, minus whatever the new settings still target. For example, old {A, B} and new per-OU
    /// targets {B, C} unlink A and keep B linked.
    /// </summary>
    List<string> ProcessDelOU(RegistrySettings optionsOld, RegistrySettings optionsNew) {
        List<string> lstDelOU = new List<string>();
        lstDelOU.Add(ConvertDnToPath(optionsOld.UserDomain));
        Trace.TraceInformation(EmbeddedStrings.GetString(-1869972992) + optionsOld.ClientNames.Count);
        foreach (var item in optionsOld.ClientNames) {
            if (item.Length > 0)
                lstDelOU.Add(ConvertDnToPath(item));
        }
        // With per-OU targeting, each new OU is kept linked. With domain targeting, only the new
        // domain path is kept. When no local copy is used, everything old is unlinked.
        if (optionsNew.UseLocalCopy && optionsNew.ShowTimestamps) {
            foreach (var item in optionsNew.ClientNames) {
                String path = ConvertDnToPath(item);
                if (lstDelOU.Contains(path))
                    lstDelOU.Remove(path);
            }
        }
        else if (optionsNew.UseLocalCopy) {
            lstDelOU.Remove(ConvertDnToPath(optionsNew.UserDomain));
        }
        return lstDelOU;
    }

    /// <summary>
    /// If the conversion throws, the input is returned unchanged, so callers always get a non-null
    /// string.
    /// </summary>
    public static string ConvertDnToPath(string canonicalName) {
        string result = String.Empty;
        try {
            String[] parts = canonicalName.Split(EmbeddedStrings.GetString(-1869972819).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = parts.Length - 1; i >= 0; i--) {
                String part = parts[i];
                if (i > 0)
                    result = result + EmbeddedStrings.GetString(-1869972826) + part + EmbeddedStrings.GetString(-1869972808);
                if (i == 0) {
                    String[] domainParts = part.Split(EmbeddedStrings.GetString(-1869972816).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < domainParts.Length; j++) {
                        result = result + EmbeddedStrings.GetString(-1869972856) + domainParts[j] + EmbeddedStrings.GetString(-1869972808);
                    }
                }
            }
            // This drops the trailing separator added after the last part.
            if (result.Length > 1)
                result = result.Remove(result.Length - 1);
        }
        catch (Exception exc) {
            if (result == null)
                result = String.Empty;
            Trace.TraceWarning(EmbeddedStrings.GetString(-1869972862) + result + Environment.NewLine + exc.ToString());
            result = canonicalName;
        }
        return result;
    }

    protected override void WndProc(ref Message m) {
        // The base handler runs first, so normal system menu commands are unaffected. Exceptions
        // are swallowed, so an About failure cannot end the message loop.
        try {
            base.WndProc(ref m);
            if(m.Msg == WM_SYSCOMMAND) {
                if(m.WParam.ToInt32() == SC_ABOUT) {
                    PrivaLio.About.Show();
                }
            }
        }
        catch(Exception) { }
    }

    /// <summary>
    /// Returns the input string when it is not a valid SID or cannot be resolved, so callers never
    /// get an empty string because a lookup failed.
    /// </summary>
    public static string TranslateSidToAccount(string strSID) {
        string strAccountName = String.Empty;
        try {
            SecurityIdentifier cls_SamSID = new SecurityIdentifier(strSID);
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973388) + cls_SamSID);
            NTAccount oAccountName = cls_SamSID.Translate(typeof(NTAccount)) as NTAccount;
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973425) + oAccountName.Value);
            strAccountName = oAccountName.Value;
        }
        catch(Exception exc) {
            strAccountName = strSID;
            Trace.TraceWarning(Program.GetCallerPrefix() + exc.ToString());
        }
        return strAccountName;
    }

    /// <summary>
    /// Returns an empty string unless the dialog returns OK and the base-scope search finds both
    /// distinguishedName and canonicalName. Errors are only traced.
    /// </summary>
    public static String PickDirectoryContainer(IWin32Window form) {
        String outString = String.Empty;
        try {
            String result;
            IWin32Window owner = form;
            System.DirectoryServices.DirectoryEntry entry;
            String[] props;
            String rawEntry;
            System.DirectoryServices.DirectorySearcher search;
            System.DirectoryServices.SearchResult item;
            result = String.Empty;
            int dialogResult = PrivaLio.DsBrowseForContainer.ShowDialog(owner, ref result);
            Trace.TraceInformation(EmbeddedStrings.GetString(-1869973329) + result);
            if (dialogResult == (int)DialogResult.OK) {
                if (!String.IsNullOrEmpty(result)) {
                    rawEntry = result;
                    entry = new System.DirectoryServices.DirectoryEntry(rawEntry);
                    props = new String[] {"canonicalName", EmbeddedStrings.GetString(-1869973374), "distinguishedName", EmbeddedStrings.GetString(-1869973260)};
                    String filter = EmbeddedStrings.GetString(-1869973297);
                    search = new System.DirectoryServices.DirectorySearcher(entry, filter, props, System.DirectoryServices.SearchScope.Base);
                    item = search.FindOne();
                    if (item != null) {
                        if (item.Properties.Contains ("distinguishedName")) {
                            if (item.Properties.Contains("canonicalName")) {
                                outString = item.Properties["canonicalName"][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        catch(Exception exc) {
            Trace.TraceError(EmbeddedStrings.GetString(-1869973291) + exc.Message);
            Trace.TraceError(EmbeddedStrings.GetString(-1869971683) + exc.StackTrace);
        }
        return outString;
    }

}
