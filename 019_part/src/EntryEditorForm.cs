/*
 * A Windows Forms dialog that adds a row to, or edits a row of, a ListView owned by an
 * ItemListForm. Each row holds a name in column 0, three identifier fields in columns 1 to 3 and a
 * description in column 4. Four radio buttons choose whether the row matches on field 3 alone,
 * field 2 alone, field 1 alone or all three, and every field that is not chosen is saved as
 * AnyValue. Browse compares two device snapshots, matches the new devices against the primary
 * context's alias rules and fills the fields from the matched device. OK validates the fields,
 * skips saving when an equal row already exists, and otherwise appends a new row or overwrites the
 * edited one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

public sealed class EntryEditorForm : System.Windows.Forms.Form
{
//------------------------------------------------------------------------

private Label Label1;
private Button btnOK;
private Button btnBrowse;
private Button btnCancel;
private TextBox tbDescription;
private Label lblDescription;
private TextBox tbAllField1;
private Label lblAllField1;
private TextBox tbAllField2;
private Label lblAllField2;
private TextBox tbAllField3;
private Label lblAllField3;
/// <summary>
/// The four radio buttons share optChecked_CheckedChanged; optField3 is checked by the designer, so
/// a new dialog starts in field-3 mode.
/// </summary>
private RadioButton optField3;
private RadioButton optField2;
private RadioButton optField1;
private RadioButton optAllFields;
private TextBox tbField1;
private Label lblField1;
private TextBox tbField2;
private Label lblField2;
private TextBox tbField3;
private Label lblField3;
private Label lblMatchBy;

/// <summary>
/// The owner supplies both PrimaryList and SecondaryList; SelectTargetList picks one of them.
/// </summary>
ItemListForm owner;
ListKind listKind;
/// <summary>
/// Add appends a new row; every other mode edits the row found at selectedIndex.
/// </summary>
DialogMode mode;
/// <summary>
/// Stays null until the Load event runs SelectTargetList, so nothing may read it before then.
/// </summary>
private ListView targetList;

//------------------------------------------------------------------------

private System.ComponentModel.IContainer components = null;

/// <summary>
/// -1 means no row; in a non-Add mode SaveEntry then neither compares nor writes anything.
/// </summary>
private int selectedIndex = -1;
/// <summary>
/// Becomes column 0 of an added row: the edited row's text, or the matched rule's Key after Browse,
/// and empty if neither happened.
/// </summary>
private string itemName = string.Empty;
/// <summary>
/// Overwritten by every Browse with the devices found only in the second snapshot.
/// </summary>
private List<DeviceNode> newDevices = new List<DeviceNode>();

public EntryEditorForm(ItemListForm owner, ListKind listKind, DialogMode mode)
{
	// isDebug is static, so each new dialog re-reads the registry and the result applies to all
	// instances.
	CheckDebug();
	InitializeComponent();
	
	this.owner = owner;
	this.listKind = listKind;        
	this.mode = mode;
	
	// The designer sets optField3.Checked before it attaches this handler, so the event never
	// fired for that state; calling the handler here leaves only tbField3 enabled.
	optChecked_CheckedChanged(null, null);
	
	// Runs after InitializeComponent because it fills the designer-created boxes.
	InitControls();
	
}//Initialization

/// <summary>
/// Gates every Trace.WriteLineIf diagnostic line in DetectNewDevice.
/// </summary>
static bool isDebug = false;

//------------------------------------------------------------------------

/// <summary>
/// Value that stands for "any" in an identifier field
/// </summary>
private static string AnyValue
{
	// Fetched on each access and compared with == when a row is loaded.
	get { return EmbeddedStrings.GetString(-1869982689); }
}//AnyValue

//------------------------------------------------------------------------

private static void CheckDebug()
{

	// Registry failures are only written to Trace, and isDebug then keeps its previous value.
	try
	{        
		RegistryKey rk_loc = Registry.LocalMachine.OpenSubKey(Program.ProductPath + EmbeddedStrings.GetString(-1869985403));
		if (rk_loc != null)
		{                    
			// Only the presence of the value matters, not its content.
			isDebug = (rk_loc.GetValue(EmbeddedStrings.GetString(-1869985388)) != null);
		}//- key exists
	}//try
	catch(Exception exc)
	{
		Trace.WriteLine(EmbeddedStrings.GetString(-1869985306) + Environment.NewLine + exc.Message);
	}//catch
	
}//CheckDebug

//------------------------------------------------------------------------

/// <summary>
/// Inits the GUI controls to default state
/// </summary>
private void InitControls()
{
	//Textboxes	
	if (tbAllField3.Text.Length == 0) tbAllField3.Text = AnyValue;        
	// Only empty boxes get AnyValue and typed text is never overwritten, so this can be called
	// again after loading or before saving to fill gaps. Both box sets are filled whichever radio
	// is checked.
	if (tbAllField2.Text.Length == 0) tbAllField2.Text = AnyValue;        
	if (tbAllField1.Text.Length == 0) tbAllField1.Text = AnyValue;
	if (this.tbField3.Text.Length == 0) this.tbField3.Text = AnyValue;
	if (this.tbField2.Text.Length == 0) this.tbField2.Text = AnyValue;
	if (this.tbField1.Text.Length == 0) this.tbField1.Text = AnyValue;

}//InitControls

//------------------------------------------------------------------------

/// <summary>
/// Inits dialog controls based on selected entry
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void EntryEditorForm_Load(object sender, System.EventArgs e)
{
	// Must run before LoadSelectedEntry, which reads targetList.
	SelectTargetList();

	// In Add mode the boxes keep AnyValue and optField3 stays checked.
	if (this.mode != DialogMode.Add)
	{
		LoadSelectedEntry();
	}//- editing
}//EntryEditorForm_Load

//------------------------------------------------------------------------

/// <summary>
/// Picks the list the entry belongs to
/// </summary>
private void SelectTargetList()
{
	// Any listKind other than Secondary uses the primary list.
	if (listKind != ListKind.Secondary)
	{
		targetList = owner.PrimaryList;
	}
	else
	{            
		targetList = owner.SecondaryList;
	}//- else
	
}//SelectTargetList

//------------------------------------------------------------------------

/// <summary>
/// Fills the editing fields from the selected list entry
/// </summary>
private void LoadSelectedEntry()
{
	selectedIndex = -1;

	// The focused row wins over the first selected row, because a row can have focus without being
	// selected.
	if (targetList.FocusedItem != null)
	{
		selectedIndex = targetList.FocusedItem.Index;
	}
	else if (targetList.SelectedItems.Count > 0)
	{
		selectedIndex = targetList.SelectedItems[0].Index;
	}//- else

	if (selectedIndex == -1)
	{
		MessageBox.Show(Messages.NoItemSelected(), Messages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		// Closing from Load dismisses the dialog before the user sees any fields.
		Close();
		return;
	}//- nothing selected

	ListViewItem item = targetList.Items[selectedIndex];
	itemName = item.Text;

	// Assumes the row has at least five subitems; both the single-field boxes and the all-fields
	// boxes get the same values.
	tbField1.Text = tbAllField1.Text = item.SubItems[1].Text;
	tbField2.Text = tbAllField2.Text = item.SubItems[2].Text;
	tbField3.Text = tbAllField3.Text = item.SubItems[3].Text;
	tbDescription.Text = item.SubItems[4].Text;

	// The radio is chosen by which two fields hold AnyValue. For example, fields 1 and 2 equal to
	// AnyValue with field 3 "X" selects optField3. When all three are AnyValue, this first branch
	// wins. Setting Checked fires the handler, which enables the matching boxes.
	if (tbField1.Text == AnyValue && tbField2.Text == AnyValue)
	{
		optField3.Checked = true;
	}
	else if (tbField1.Text == AnyValue && tbField3.Text == AnyValue)
	{
		optField2.Checked = true;
	}
	else if (tbField3.Text == AnyValue && tbField2.Text == AnyValue)
	{
		optField1.Checked = true;
	}
	else
	{
		optAllFields.Checked = true;
	}//- else

	// Refills any box that an empty subitem left blank.
	InitControls();

}//LoadSelectedEntry

//------------------------------------------------------------------------

/// <summary>
/// Browse button handler
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void btnBrowse_Click(object sender, System.EventArgs e)
{
	DetectNewDevice();
}//btnBrowse_Click

//------------------------------------------------------------------------

/// <summary>
/// Asks the user to attach a device and fills the fields from the newly attached one
/// </summary>
private void DetectNewDevice()
{
	Trace.TraceInformation(Environment.NewLine + EmbeddedStrings.GetString(-1869985325) + Messages.ConnectDevicePrompt());

	// The first EntrySet is created before the prompt and the second only after the user presses
	// OK; FindNewDevices keeps the entries of the second whose devInst is absent from the first.
	EntrySet before = new EntrySet();

	if (MessageBox.Show(Messages.ConnectDevicePrompt(), Messages.Caption(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
	{
		// Cancelling leaves every field as it was.
		return;
	}//- cancelled

	Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985759));
	EntrySet after = new EntrySet();
	Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985737));

	newDevices = FindNewDevices(before, after);
	Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985787));

	DeviceNode device = null;
	string ruleTitle = string.Empty;
	string ruleKey = string.Empty;
	bool found = false;

	Trace.TraceInformation(Environment.NewLine + EmbeddedStrings.GetString(-1869985765) + newDevices.Count);

	if (newDevices.Count > 0)
	{
		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985694));

		// The first new device that matches any rule wins. The inner break stops the rule scan,
		// and the found check ends the outer loop, so device still refers to the matched node.
		for (int i = 0; i < newDevices.Count; i++)
		{
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985680));
			device = newDevices[i];

			foreach (AliasRule rule in Program.PrimaryContext.AliasRules)
			{
				Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985722));
				Trace.WriteLineIf(isDebug, rule.Key);
				Trace.WriteLineIf(isDebug, device.enumeratorName);
				Trace.WriteLineIf(isDebug, device.deviceClass);
				Trace.WriteLineIf(isDebug, device.classGuid);

				// A case-insensitive match of the rule Key against the device's enumerator name,
				// device class or class GUID.
				if (rule.Key.ToUpper() == device.enumeratorName.ToUpper() ||
					rule.Key.ToUpper() == device.deviceClass.ToUpper() ||
					rule.Key.ToUpper() == device.classGuid.ToUpper())
				{
					Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985708));
					Trace.WriteLineIf(isDebug, rule.Title);
					Trace.WriteLineIf(isDebug, rule.Key);

					ruleTitle = rule.Title;
					ruleKey = rule.Key;
					found = true;

					Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985622));
					break;
				}//- rule matches

				Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985608));
			}//- foreach

			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985650));
			Trace.TraceInformation(device.GetDiagnosticReport() + Environment.NewLine);
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985636));

			if (found)
			{
				Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985646));
				break;
			}//- found

			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985568));
		}//- for

		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985546));
	}//- new devices

	Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985596));

	if (found)
	{
		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869985574));
		Trace.WriteLineIf(isDebug, device.friendlyName);

		// Captured before device may be swapped for a removable one, so the description uses the
		// matched device's name.
		string friendlyName = device.friendlyName;
		// Set even when no removable device is found afterwards, so a later Add uses this rule's
		// key.
		itemName = ruleKey;

		if (!device.isRemovable)
		{
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983960));
			// Searches newDevices for a removable device related to the match; a null result leads
			// to the no-device message below.
			device = EntrySet.FindRemovableDevice(device, newDevices);
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983938));
		}//- not removable

		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983988));

		if (device == null)
		{
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983998));
			MessageBox.Show(Messages.NoNewDevice(), Messages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983984));
		}
		else
		{
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983898));
			// Field 3 comes from a prefix of the driver number, field 2 from pid and field 1 from
			// VendorId. Both box sets are filled, so whichever radio is active shows the values.
			string instancePrefix = ReportBuilder.ExtractPrefix(device.driverDetails.number);
			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983884));

			tbField3.Text = instancePrefix;
			tbField2.Text = device.driverDetails.pid;
			tbField1.Text = device.driverDetails.VendorId;
			tbAllField3.Text = instancePrefix;
			tbAllField2.Text = device.driverDetails.pid;
			tbAllField1.Text = device.driverDetails.VendorId;
			// Falls back to the rule title when the friendly name is null or empty.
			tbDescription.Text = string.IsNullOrEmpty(friendlyName) ? ruleTitle : friendlyName;

			Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983926));
		}//- else
	}
	else
	{
		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983912));
		// InitControls only fills empty boxes, so text already present stays; only the description
		// is cleared.
		InitControls();
		tbDescription.Text = string.Empty;
		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983826));

		// New devices with no matching rule give a different message from finding no new device at
		// all.
		if (newDevices.Count > 0)
		{
			MessageBox.Show(Messages.UnknownDevice(), Messages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		else
		{
			MessageBox.Show(Messages.NoNewDevice(), Messages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}//- else

		Trace.WriteLineIf(isDebug, EmbeddedStrings.GetString(-1869983812));
	}//- else

}//DetectNewDevice

//------------------------------------------------------------------------

/// <summary>
/// Returns the devices present in the second set but not in the first one
/// </summary>
private List<DeviceNode> FindNewDevices(EntrySet before, EntrySet after)
{
	List<DeviceNode> result = new List<DeviceNode>();

	// Compares by devInst only, which is O(after × before); other DeviceNode data is ignored.
	foreach (DeviceNode candidate in after.Devices)
	{
		int devInst = candidate.devInst;
		bool existed = false;

		foreach (DeviceNode old in before.Devices)
		{
			if (devInst == old.devInst)
			{
				existed = true;
				break;
			}
		}//- foreach

		if (!existed)
		{
			result.Add(candidate);
			Trace.TraceInformation(EmbeddedStrings.GetString(-1869983822) + candidate.devInst.ToString());
		}//- new one
	}//- foreach

	return result;

}//FindNewDevices

//------------------------------------------------------------------------

/// <summary>
/// Cancel button handler
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void btnCancel_Click(object sender, System.EventArgs e)
{
	// btnCancel also carries DialogResult.Cancel, so a modal caller sees Cancel.
	Close();
}//btnCancel_Click

//------------------------------------------------------------------------

/// <summary>
/// OK button handler
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void btnOK_Click(object sender, System.EventArgs e)
{
	// Nothing is saved and the dialog stays open until the chosen fields pass IsAllOK.
	if (!IsAllOK())
	{
		MessageBox.Show(Messages.IncompleteEntry(), Messages.Caption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		return;
	}//- not filled

	// In all-fields mode only one box must pass validation, so empty boxes left beside it are
	// saved as AnyValue instead of "".
	InitControls();
	SaveEntry(listKind);
	Close();
	
}//btnOK_Click

//------------------------------------------------------------------------

/// <summary>
/// Adds the entry to the list or updates the edited one
/// </summary>
private void SaveEntry(ListKind kind)
{
	// true means an equal row is already in the list, and SaveEntry then writes nothing.
	bool exists = false;

	if (mode == DialogMode.Add)
	{
		// Clears all selection first, so that only a duplicate, if any, ends up selected.
		for(int i = 0; i < this.targetList.Items.Count; i++)
		{
			this.targetList.Items[i].Selected = false;
		}//- for

		for(int i = 0; i < this.targetList.Items.Count; i++)
		{
			// Duplicates are judged on the chosen field or fields plus the description, not on the
			// name column.
			exists = IsSameEntry(targetList, i);
			if (exists)
			{
				targetList.Items[i].Selected = true;
				break;
			}
		}//- for
	}
	else if (selectedIndex > -1)
	{
		ListViewItem.ListViewSubItemCollection sub = targetList.Items[selectedIndex].SubItems;
		// An unchanged edited row is only reselected and not rewritten.
		exists = sub[1].Text == GetField1Value() && sub[2].Text == GetField2Value() && sub[3].Text == GetField3Value() && sub[4].Text == tbDescription.Text;
		targetList.Items[selectedIndex].Selected = true;
	}//- editing

	if (exists) return;

	targetList.LabelEdit = false;
	targetList.LabelWrap = true;

	if (mode == DialogMode.Add)
	{
		// Subitems are appended in the column order 1 to 4 that LoadSelectedEntry reads; the new
		// row is checked, selected and focused.
		targetList.Items.Add(itemName);
		int index = targetList.Items.Count - 1;
		targetList.Items[index].Checked = true;
		targetList.Items[index].SubItems.Add(GetField1Value());
		targetList.Items[index].SubItems.Add(GetField2Value());
		targetList.Items[index].SubItems.Add(GetField3Value());
		targetList.Items[index].SubItems.Add(tbDescription.Text);
		targetList.Items[index].Selected = true;
		targetList.Items[index].Focused = true;
	}
	else if (selectedIndex > -1)
	{
		// The name in column 0 is kept; only columns 1 to 4 are overwritten.
		int index = selectedIndex;
		targetList.Items[index].SubItems[1].Text = GetField1Value();
		targetList.Items[index].SubItems[2].Text = GetField2Value();
		targetList.Items[index].SubItems[3].Text = GetField3Value();
		targetList.Items[index].SubItems[4].Text = tbDescription.Text;
	}//- editing

}//SaveEntry

//------------------------------------------------------------------------

private string GetField1Value()
{
	// Example: with optField2 checked, the three getters return AnyValue, tbField2.Text and
	// AnyValue, in field order 1, 2, 3.
	if (optAllFields.Checked) return tbAllField1.Text;
	if (optField1.Checked) return tbField1.Text;
	return AnyValue;
}//GetField1Value

//------------------------------------------------------------------------

private string GetField2Value()
{
	if (optAllFields.Checked) return tbAllField2.Text;
	if (optField2.Checked) return tbField2.Text;
	return AnyValue;
}//GetField2Value

//------------------------------------------------------------------------

private string GetField3Value()
{
	if (optAllFields.Checked) return tbAllField3.Text;
	if (optField3.Checked) return tbField3.Text;
	return AnyValue;
}//GetField3Value

//------------------------------------------------------------------------

/// <summary>
/// Checks whether the list entry equals the entry being edited
/// </summary>
private bool IsSameEntry(ListView list, int index)
{
	ListViewItem.ListViewSubItemCollection sub = list.Items[index].SubItems;

	// In single-field modes only that field and the description are compared. For example, with
	// field 3 "X" and description "D", any row holding "X" in column 3 and "D" in column 4 counts
	// as equal, whatever columns 1 and 2 hold.
	if (optAllFields.Checked && sub[1].Text == tbAllField1.Text && sub[2].Text == tbAllField2.Text && sub[3].Text == tbAllField3.Text && sub[4].Text == tbDescription.Text)
		return true;

	if (optField3.Checked && sub[3].Text == tbField3.Text && sub[4].Text == tbDescription.Text)
		return true;

	if (optField2.Checked && sub[2].Text == tbField2.Text && sub[4].Text == tbDescription.Text)
		return true;

	if (optField1.Checked && sub[1].Text == tbField1.Text && sub[4].Text == tbDescription.Text)
		return true;

	return false;

}//IsSameEntry

//------------------------------------------------------------------------

private bool IsAllOK()
{
	// A field needs at least two characters, so "5" fails and "05" passes. In all-fields mode one
	// box of the three is enough.
	if (optField3.Checked && tbField3.Text.Length > 1) return true;
	if (optField2.Checked && tbField2.Text.Length > 1) return true;
	if (optField1.Checked && tbField1.Text.Length > 1) return true;

	return optAllFields.Checked && (tbAllField3.Text.Length > 1 || tbAllField2.Text.Length > 1 || tbAllField1.Text.Length > 1);
	
}//IsAllOK

//------------------------------------------------------------------------

private void optChecked_CheckedChanged(object sender, System.EventArgs e)
{
	// All boxes are disabled first and then only the chosen mode's boxes are enabled. The event
	// fires for both the unchecked and the newly checked radio, and each call ends in the same
	// state.
	tbAllField3.Enabled = false;
	tbAllField2.Enabled = false;
	tbAllField1.Enabled = false;
	tbField3.Enabled = false;
	tbField2.Enabled = false;
	tbField1.Enabled = false;

	if (optField3.Checked)
	{
		tbField3.Enabled = true;
	}
	else if (optField2.Checked)
	{
		tbField2.Enabled = true;
	}
	else if (optField1.Checked)
	{
		tbField1.Enabled = true;
	}
	else if (optAllFields.Checked)
	{
		tbAllField3.Enabled = true;
		tbAllField2.Enabled = true;
		tbAllField1.Enabled = true;
	}//- else

}//optChecked_CheckedChanged

//------------------------------------------------------------------------

protected override void Dispose( bool disposing )
{
	// components is only disposed on an explicit Dispose, not when called from a finalizer.
	if( disposing )
	{
		if (components != null) 
		{
			components.Dispose();
		}
	}
	base.Dispose( disposing );
}//Dispose

#region Windows Form Designer generated code
/// <summary>
/// Required method for Designer support - do not modify
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
{
	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EntryEditorForm));
	
	this.Label1 = new System.Windows.Forms.Label();
	this.btnOK = new System.Windows.Forms.Button();
	this.btnBrowse = new System.Windows.Forms.Button();
	this.btnCancel = new System.Windows.Forms.Button();
	this.tbDescription = new System.Windows.Forms.TextBox();
	this.lblDescription = new System.Windows.Forms.Label();
	this.tbAllField1 = new System.Windows.Forms.TextBox();
	this.lblAllField1 = new System.Windows.Forms.Label();
	this.tbAllField2 = new System.Windows.Forms.TextBox();
	this.lblAllField2 = new System.Windows.Forms.Label();
	this.tbAllField3 = new System.Windows.Forms.TextBox();
	this.lblAllField3 = new System.Windows.Forms.Label();
	this.optField3 = new System.Windows.Forms.RadioButton();
	this.optField2 = new System.Windows.Forms.RadioButton();
	this.optField1 = new System.Windows.Forms.RadioButton();
	this.optAllFields = new System.Windows.Forms.RadioButton();
	this.tbField1 = new System.Windows.Forms.TextBox();
	this.lblField1 = new System.Windows.Forms.Label();
	this.tbField2 = new System.Windows.Forms.TextBox();
	this.lblField2 = new System.Windows.Forms.Label();
	this.tbField3 = new System.Windows.Forms.TextBox();
	this.lblField3 = new System.Windows.Forms.Label();
	this.lblMatchBy = new System.Windows.Forms.Label();
	this.SuspendLayout();
	// 
	// Label1
	// 
	this.Label1.Location = new System.Drawing.Point(12, 9);
	this.Label1.Name = EmbeddedStrings.GetString(-1869982488);
	this.Label1.Size = new System.Drawing.Size(293, 28);
	this.Label1.TabIndex = 0;
	this.Label1.Text = EmbeddedStrings.GetString(-1869982467);
	// 
	// btnOK
	// 
	this.btnOK.Location = new System.Drawing.Point(149, 341);
	this.btnOK.Name = EmbeddedStrings.GetString(-1869981821);
	this.btnOK.Size = new System.Drawing.Size(75, 23);
	this.btnOK.TabIndex = 20;
	this.btnOK.Text = EmbeddedStrings.GetString(-1869981802);
	this.btnOK.UseVisualStyleBackColor = true;
	this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
	// 
	// btnBrowse
	// 
	this.btnBrowse.Location = new System.Drawing.Point(230, 40);
	this.btnBrowse.Name = EmbeddedStrings.GetString(-1869985023);
	this.btnBrowse.Size = new System.Drawing.Size(75, 23);
	this.btnBrowse.TabIndex = 1;
	this.btnBrowse.Text = EmbeddedStrings.GetString(-1869985002);
	this.btnBrowse.UseVisualStyleBackColor = true;
	this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
	// 
	// btnCancel
	// 
	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	this.btnCancel.Location = new System.Drawing.Point(230, 341);
	this.btnCancel.Name = EmbeddedStrings.GetString(-1869982167);
	this.btnCancel.Size = new System.Drawing.Size(75, 23);
	this.btnCancel.TabIndex = 21;
	this.btnCancel.Text = EmbeddedStrings.GetString(-1869982152);
	this.btnCancel.UseVisualStyleBackColor = true;
	this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
	// 
	// tbDescription
	// 
	this.tbDescription.Location = new System.Drawing.Point(99, 69);
	this.tbDescription.Name = EmbeddedStrings.GetString(-1869984923);
	this.tbDescription.Size = new System.Drawing.Size(206, 20);
	this.tbDescription.TabIndex = 19;
	// 
	// lblDescription
	// 
	this.lblDescription.AutoSize = true;
	this.lblDescription.Location = new System.Drawing.Point(12, 72);
	this.lblDescription.Name = EmbeddedStrings.GetString(-1869984906);
	this.lblDescription.Size = new System.Drawing.Size(54, 13);
	this.lblDescription.TabIndex = 18;
	this.lblDescription.Text = EmbeddedStrings.GetString(-1869984949);
	// 
	// tbAllField1
	// 
	this.tbAllField1.Location = new System.Drawing.Point(99, 263);
	this.tbAllField1.Name = EmbeddedStrings.GetString(-1869984933);
	this.tbAllField1.Size = new System.Drawing.Size(206, 20);
	this.tbAllField1.TabIndex = 13;
	// 
	// lblAllField1
	// 
	this.lblAllField1.AutoSize = true;
	this.lblAllField1.Location = new System.Drawing.Point(32, 266);
	this.lblAllField1.Name = EmbeddedStrings.GetString(-1869984863);
	this.lblAllField1.Size = new System.Drawing.Size(58, 13);
	this.lblAllField1.TabIndex = 12;
	this.lblAllField1.Text = EmbeddedStrings.GetString(-1869984842);
	// 
	// tbAllField2
	// 
	this.tbAllField2.Location = new System.Drawing.Point(99, 289);
	this.tbAllField2.Name = EmbeddedStrings.GetString(-1869984896);
	this.tbAllField2.Size = new System.Drawing.Size(206, 20);
	this.tbAllField2.TabIndex = 15;
	// 
	// lblAllField2
	// 
	this.lblAllField2.AutoSize = true;
	this.lblAllField2.Location = new System.Drawing.Point(32, 292);
	this.lblAllField2.Name = EmbeddedStrings.GetString(-1869984785);
	this.lblAllField2.Size = new System.Drawing.Size(61, 13);
	this.lblAllField2.TabIndex = 14;
	this.lblAllField2.Text = EmbeddedStrings.GetString(-1869984772);
	// 
	// tbAllField3
	// 
	this.tbAllField3.Location = new System.Drawing.Point(99, 315);
	this.tbAllField3.Name = EmbeddedStrings.GetString(-1869984817);
	this.tbAllField3.Size = new System.Drawing.Size(206, 20);
	this.tbAllField3.TabIndex = 17;
	// 
	// lblAllField3
	// 
	this.lblAllField3.AutoSize = true;
	this.lblAllField3.Location = new System.Drawing.Point(32, 318);
	this.lblAllField3.Name = EmbeddedStrings.GetString(-1869984811);
	this.lblAllField3.Size = new System.Drawing.Size(58, 13);
	this.lblAllField3.TabIndex = 16;
	this.lblAllField3.Text = EmbeddedStrings.GetString(-1869985238);
	// 
	// optField3
	// 
	this.optField3.AutoSize = true;
	this.optField3.Checked = true;
	this.optField3.Location = new System.Drawing.Point(15, 93);
	this.optField3.Name = EmbeddedStrings.GetString(-1869985221);
	this.optField3.Size = new System.Drawing.Size(100, 17);
	this.optField3.TabIndex = 2;
	this.optField3.TabStop = true;
	this.optField3.Text = EmbeddedStrings.GetString(-1869985265);
	this.optField3.UseVisualStyleBackColor = true;
	this.optField3.CheckedChanged += new System.EventHandler(this.optChecked_CheckedChanged);
	// 
	// optField2
	// 
	this.optField2.AutoSize = true;
	this.optField2.Location = new System.Drawing.Point(15, 142);
	this.optField2.Name = EmbeddedStrings.GetString(-1869985258);
	this.optField2.Size = new System.Drawing.Size(138, 17);
	this.optField2.TabIndex = 5;
	this.optField2.Text = EmbeddedStrings.GetString(-1869985180);
	this.optField2.UseVisualStyleBackColor = true;
	this.optField2.CheckedChanged += new System.EventHandler(this.optChecked_CheckedChanged);
	// 
	// optField1
	// 
	this.optField1.AutoSize = true;
	this.optField1.Location = new System.Drawing.Point(15, 191);
	this.optField1.Name = EmbeddedStrings.GetString(-1869985212);
	this.optField1.Size = new System.Drawing.Size(143, 17);
	this.optField1.TabIndex = 8;
	this.optField1.Text = EmbeddedStrings.GetString(-1869985189);
	this.optField1.UseVisualStyleBackColor = true;
	this.optField1.CheckedChanged += new System.EventHandler(this.optChecked_CheckedChanged);
	// 
	// optAllFields
	// 
	this.optAllFields.AutoSize = true;
	this.optAllFields.Location = new System.Drawing.Point(15, 240);
	this.optAllFields.Name = EmbeddedStrings.GetString(-1869985100);
	this.optAllFields.Size = new System.Drawing.Size(135, 17);
	this.optAllFields.TabIndex = 11;
	this.optAllFields.Text = EmbeddedStrings.GetString(-1869985141);
	this.optAllFields.UseVisualStyleBackColor = true;
	this.optAllFields.CheckedChanged += new System.EventHandler(this.optChecked_CheckedChanged);
	// 
	// tbField1
	// 
	this.tbField1.Location = new System.Drawing.Point(99, 214);
	this.tbField1.Name = EmbeddedStrings.GetString(-1869985055);
	this.tbField1.Size = new System.Drawing.Size(206, 20);
	this.tbField1.TabIndex = 10;
	// 
	// lblField1
	// 
	this.lblField1.AutoSize = true;
	this.lblField1.Location = new System.Drawing.Point(32, 217);
	this.lblField1.Name = EmbeddedStrings.GetString(-1869981976);
	this.lblField1.Size = new System.Drawing.Size(58, 13);
	this.lblField1.TabIndex = 9;
	this.lblField1.Text = EmbeddedStrings.GetString(-1869985073);
	// 
	// tbField2
	// 
	this.tbField2.Location = new System.Drawing.Point(99, 165);
	this.tbField2.Name = EmbeddedStrings.GetString(-1869985063);
	this.tbField2.Size = new System.Drawing.Size(206, 20);
	this.tbField2.TabIndex = 7;
	// 
	// lblField2
	// 
	this.lblField2.AutoSize = true;
	this.lblField2.Location = new System.Drawing.Point(32, 168);
	this.lblField2.Name = EmbeddedStrings.GetString(-1869985500);
	this.lblField2.Size = new System.Drawing.Size(61, 13);
	this.lblField2.TabIndex = 6;
	this.lblField2.Text = EmbeddedStrings.GetString(-1869985479);
	// 
	// tbField3
	// 
	this.tbField3.Location = new System.Drawing.Point(99, 116);
	this.tbField3.Name = EmbeddedStrings.GetString(-1869985532);
	this.tbField3.Size = new System.Drawing.Size(206, 20);
	this.tbField3.TabIndex = 4;
	// 
	// lblField3
	// 
	this.lblField3.AutoSize = true;
	this.lblField3.Location = new System.Drawing.Point(32, 119);
	this.lblField3.Name = EmbeddedStrings.GetString(-1869985513);
	this.lblField3.Size = new System.Drawing.Size(58, 13);
	this.lblField3.TabIndex = 3;
	this.lblField3.Text = EmbeddedStrings.GetString(-1869985238);
	// 
	// lblMatchBy
	// 
	this.lblMatchBy.AutoSize = true;
	this.lblMatchBy.Location = new System.Drawing.Point(12, 45);
	this.lblMatchBy.Name = EmbeddedStrings.GetString(-1869985436);
	this.lblMatchBy.Size = new System.Drawing.Size(105, 13);
	this.lblMatchBy.TabIndex = 22;
	this.lblMatchBy.Text = EmbeddedStrings.GetString(-1869985415);
	// 
	// EntryEditorForm
	// 
	this.AcceptButton = this.btnOK;
	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	this.CancelButton = this.btnCancel;
	this.ClientSize = new System.Drawing.Size(317, 375);
	this.Controls.Add(this.lblMatchBy);
	this.Controls.Add(this.tbField3);
	this.Controls.Add(this.lblField3);
	this.Controls.Add(this.tbField2);
	this.Controls.Add(this.lblField2);
	this.Controls.Add(this.tbField1);
	this.Controls.Add(this.lblField1);
	this.Controls.Add(this.optAllFields);
	this.Controls.Add(this.optField1);
	this.Controls.Add(this.optField2);
	this.Controls.Add(this.optField3);
	this.Controls.Add(this.tbAllField3);
	this.Controls.Add(this.lblAllField3);
	this.Controls.Add(this.tbAllField2);
	this.Controls.Add(this.lblAllField2);
	this.Controls.Add(this.tbAllField1);
	this.Controls.Add(this.lblAllField1);
	this.Controls.Add(this.tbDescription);
	this.Controls.Add(this.lblDescription);
	this.Controls.Add(this.btnCancel);
	this.Controls.Add(this.btnBrowse);
	this.Controls.Add(this.btnOK);
	this.Controls.Add(this.Label1);
	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
	this.Icon = ((System.Drawing.Icon)(resources.GetObject(EmbeddedStrings.GetString(-1869982217))));
	this.MaximizeBox = false;
	this.MinimizeBox = false;
	this.Name = EmbeddedStrings.GetString(-1869985443);
	this.ShowIcon = false;
	this.ShowInTaskbar = false;
	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
	this.Text = EmbeddedStrings.GetString(-1869985347);
	this.Load += new System.EventHandler(this.EntryEditorForm_Load);
	this.ResumeLayout(false);
	this.PerformLayout();
}
#endregion
}
