using System;
using System.Resources;

namespace WELVEVIK
{
	public class frmBusinessDays : System.Windows.Forms.Form
	{
		private static string space = ResourceStrings.GetString(537416615);
		private System.Windows.Forms.CheckedListBox clstDays;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblHelp;
		private MainDlg parent;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListBox listBox1 = new System.Windows.Forms.ListBox();
		public static string ParseDaysToNums(string days)
		{
			string returnStr;
			returnStr = string.Empty;
			string days2;
			days2 = days.Trim();
			string[] splittedDays;
			splittedDays = days2.Split(new char[2]
			{
				',',
				' '
			}, System.StringSplitOptions.RemoveEmptyEntries);

			string dayss0;
			string[] enumerator0;
			enumerator0 = splittedDays;

			for (int index0 = 0; index0 < enumerator0.Length; index0 = index0 + 1)
			{

				dayss0 = enumerator0[index0];
				try
				{
					returnStr = ((returnStr) + System.Array.IndexOf(TaskInfo.lstDays, (dayss0).Trim()).ToString()) + ((space));
				}
				catch (System.Exception ex0)
				{
					string[] temp_array0 = new string[9];
					temp_array0[0] = "frmBusinessDays-fn(Days-->Nums): taskXml.Append error in '";
					temp_array0[1] = returnStr;
					temp_array0[2] = "'. Parsing element '";
					temp_array0[3] = dayss0;
					temp_array0[4] = "', ParseDays='";
					temp_array0[5] = days;
					temp_array0[6] = System.Environment.NewLine;
					temp_array0[7] = ex0.Message;
					temp_array0[8] = ex0.StackTrace;
					System.Diagnostics.Trace.TraceWarning(string.Concat(temp_array0));
				}
			}
			if (returnStr.EndsWith((space)))
				returnStr = returnStr.Remove(returnStr.Length - space.Length).Trim();
			string result;
			result = returnStr;
			return result;
		}
		public static string ParseNumsToDays(string nums)
		{
			string returnStr;
			returnStr = string.Empty;
			string nums2;
			nums2 = nums.Trim();
			string[] splittedDays;
			splittedDays = nums2.Split(new char[2]
			{
				',',
				' '
			}, System.StringSplitOptions.RemoveEmptyEntries);

			string dayNums0;
			string[] enumerator0;
			enumerator0 = splittedDays;
			for (int index0 = 0; index0 < enumerator0.Length; index0 = index0 + 1)
			{
				dayNums0 = enumerator0[index0];
				try
				{
					int iNum;
					iNum = int.Parse((dayNums0).Trim());
					returnStr = ((returnStr) + TaskInfo.lstDays[iNum]) + ((space));
				}
				catch (System.Exception ex0)
				{
					string[] temp_array0 = new string[9];
					temp_array0[0] = "frmBusinessDays-fn(Nums-->Days): taskXml.Append error in '";
					temp_array0[1] = returnStr;
					temp_array0[2] = "'. Parsing element '";
					temp_array0[3] = dayNums0;
					temp_array0[4] = "', ParseNums='";
					temp_array0[5] = nums;
					temp_array0[6] = System.Environment.NewLine;
					temp_array0[7] = ex0.Message;
					temp_array0[8] = ex0.StackTrace;
					System.Diagnostics.Trace.TraceWarning(string.Concat(temp_array0));
				}
			}
			if (returnStr.EndsWith((space)))
				returnStr = returnStr.Remove(returnStr.Length - space.Length).Trim();
			string result;
			result = returnStr;
			return result;
		}

		public frmBusinessDays(MainDlg parentForm)
		{
			// The InitializeComponent() call is required for Windows Forms designer support.
			this.InitializeComponent();
			this.parent = parentForm;
			this.clstDays.Items.Clear();
			string[] enumerator0 = TaskInfo.lstDays;
			for (int index0 = 0; index0 < enumerator0.Length; index0 = index0 + 1)
			{
				string day0;
				day0 = enumerator0[index0];
				this.clstDays.Items.Add(this.fnGetFullDayNameByShortName(day0));
				if (this.parent.txtBusinessDays.Text.Contains(day0))
				{
					this.clstDays.SetItemChecked(this.clstDays.Items.Count - 1, true);
				}
			}
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources;
			resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBusinessDays));

			this.clstDays = new System.Windows.Forms.CheckedListBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblHelp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// clstDays
			// 
			this.clstDays.CheckOnClick = true;
			this.clstDays.FormattingEnabled = true;
			this.clstDays.Location = new System.Drawing.Point(12, 43);
			this.clstDays.Name = "clstDays";
			this.clstDays.Size = new System.Drawing.Size(267, 109);
			this.clstDays.TabIndex = 54;
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(124, 158);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 55;
			this.btnSave.Text = "&Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(delegate (object view, System.EventArgs e)
			{
				string days = string.Empty;
				for (int i = 0; i < clstDays.Items.Count; i++)
				{
					object item = this.clstDays.Items[i];
					if (this.clstDays.GetItemChecked(i))
					{
						days = ((days) + this.fnGetShortDayNameByFullName(item.ToString())) + ((space));
					}
				}
				if (string.IsNullOrEmpty(days))
				{
					parent.txtBusinessDays.Font = new System.Drawing.Font(parent.txtBusinessDays.Font.Name, 8.25f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, (byte) 0);
					parent.txtBusinessDays.Text = WELVEVIK.Properties.Resources.GetString05();
				}
				else
				{
					parent.txtBusinessDays.Font = new System.Drawing.Font(parent.txtBusinessDays.Font.Name, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
					if (days.EndsWith((space)))
						days = days.Remove(days.Length - space.Length);
					parent.txtBusinessDays.Text = days;
				}
				parent.txtBusinessDays.Update();
				Close();
				return;
			});
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 158);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 56;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblHelp
			// 
			this.lblHelp.Location = new System.Drawing.Point(9, 9);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(279, 31);
			this.lblHelp.TabIndex = 0;
			this.lblHelp.Text = "Choose Business Days . Business Hours to determine when the mapping tasks can run" +
				".";
			// 
			// frmBusinessDays
			// 
			this.AcceptButton = this.btnSave;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 193);
			this.Controls.Add(this.lblHelp);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.clstDays);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBusinessDays";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Business Days";
			this.ResumeLayout(false);
		}
		#endregion

		private string fnGetFullDayNameByShortName(string name)
		{
			if (name == ResourceStrings.GetString(537416390)) return ResourceStrings.GetString(537416332);
			if (name == ResourceStrings.GetString(537416392)) return ResourceStrings.GetString(537416561);
			if (name == ResourceStrings.GetString(537416370)) return ResourceStrings.GetString(537416550);
			if (name == ResourceStrings.GetString(537416356)) return ResourceStrings.GetString(537416532);
			if (name == ResourceStrings.GetString(537416366)) return ResourceStrings.GetString(537416516);
			if (name == ResourceStrings.GetString(537416336)) return ResourceStrings.GetString(537416523);
			if (name == ResourceStrings.GetString(537416346)) return ResourceStrings.GetString(537416504);
			return name;
		}
		private string fnGetShortDayNameByFullName(string name)
		{
			if (name == ResourceStrings.GetString(537416332)) return ResourceStrings.GetString(537416390);
			if (name == ResourceStrings.GetString(537416561)) return ResourceStrings.GetString(537416392);
			if (name == ResourceStrings.GetString(537416550)) return ResourceStrings.GetString(537416370);
			if (name == ResourceStrings.GetString(537416532)) return ResourceStrings.GetString(537416356);
			if (name == ResourceStrings.GetString(537416516)) return ResourceStrings.GetString(537416366);
			if (name == ResourceStrings.GetString(537416523)) return ResourceStrings.GetString(537416336);
			if (name == ResourceStrings.GetString(537416504)) return ResourceStrings.GetString(537416346);
			return name;
		}
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
