/*
 * A fixed-size dialog telling the user a newer version is available. Clicking its link label hands
 * the Resources.UpdateWELVEVIK string to Process.Start.
 */
using System.Diagnostics;
using System.Windows.Forms;

using WELVEVIK.Properties;

namespace WELVEVIK
{
    public class DlgUpdUB : Form
    {
        private System.ComponentModel.IContainer components = null;

        public DlgUpdUB()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // No code here assigns components, so it stays null and only the base Dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Button cmd_Set;
        private System.Windows.Forms.LinkLabel LinkLbl_Download;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgUpdUB));
            this.cmd_Set = new System.Windows.Forms.Button();
            this.LinkLbl_Download = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // cmd_Set
            // 
            this.cmd_Set.Location = new System.Drawing.Point(77, 83);
            this.cmd_Set.Name = "cmd_Set";
            this.cmd_Set.Size = new System.Drawing.Size(75, 23);
            this.cmd_Set.TabIndex = 0;
            this.cmd_Set.Text = "Ok";
            this.cmd_Set.UseVisualStyleBackColor = true;
            // 
            // LinkLbl_Download
            // 
            this.LinkLbl_Download.AutoSize = true;
            this.LinkLbl_Download.LinkArea = new System.Windows.Forms.LinkArea(184, 15);
            this.LinkLbl_Download.Location = new System.Drawing.Point(12, 9);
            this.LinkLbl_Download.Name = "LinkLbl_Download";
            this.LinkLbl_Download.Size = new System.Drawing.Size(220, 67);
            this.LinkLbl_Download.TabIndex = 1;
            this.LinkLbl_Download.TabStop = true;
            this.LinkLbl_Download.Text = "The new version of WELVEVIK is available.\r\n\r\nClick if you wish to open the WELVEVIK down" +
                "load page \r\nand download the latest version. ";
            this.LinkLbl_Download.UseCompatibleTextRendering = true;
            this.LinkLbl_Download.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLbl_Download_LinkClicked);
            // 
            // DlgUpdUB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(239, 116);
            this.Controls.Add(this.LinkLbl_Download);
            this.Controls.Add(this.cmd_Set);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DlgUpdUB";
            this.Text = "Information";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        /// <summary>
        /// The resource string goes straight to Process.Start, so its value alone decides what
        /// opens; the clicked link area is not read.
        /// </summary>
        private void LinkLbl_Download_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(Resources.UpdateWELVEVIK);
        }
    }
}
