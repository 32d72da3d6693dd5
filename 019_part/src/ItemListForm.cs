using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

/// <summary>
/// Dialog that edits the two entry lists in Program.SecondaryContext. The lists are filled on open
/// and written back only when OK is clicked.
/// </summary>
public sealed class ItemListForm : System.Windows.Forms.Form
{
	public ItemListForm(GpoSetupForm owner)
	{
		this.InitializeComponent();
		this.setupForm = owner;
		// LoadList indexes rows from 0, so each list must still be empty when it is loaded.
		this.LoadList(ListKind.Primary);
		this.LoadList(ListKind.Secondary);
		// Edit and Remove stay disabled while a list has no rows. The Add handlers turn them back
		// on and the Remove handlers turn them off again.
		bool isEmpty = this.PrimaryList.Items.Count == 0;
		if (isEmpty)
		{
			this.editPrimaryButton.Enabled = false;
			this.removePrimaryButton.Enabled = false;
		}
		isEmpty = (this.SecondaryList.Items.Count == 0);
		if (isEmpty)
		{
			this.editSecondaryButton.Enabled = false;
			this.removeSecondaryButton.Enabled = false;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemListForm));
		this.okButton = new System.Windows.Forms.Button();
		this.PrimaryList = new System.Windows.Forms.ListView();
		this.primaryCheckColumn = new System.Windows.Forms.ColumnHeader();
		this.primaryColumn1 = new System.Windows.Forms.ColumnHeader();
		this.primaryColumn2 = new System.Windows.Forms.ColumnHeader();
		this.primaryColumn3 = new System.Windows.Forms.ColumnHeader();
		this.primaryColumn4 = new System.Windows.Forms.ColumnHeader();
		this.cancelButton = new System.Windows.Forms.Button();
		this.removePrimaryButton = new System.Windows.Forms.Button();
		this.addPrimaryButton = new System.Windows.Forms.Button();
		this.primaryLabel = new System.Windows.Forms.Label();
		this.secondaryLabel = new System.Windows.Forms.Label();
		this.removeSecondaryButton = new System.Windows.Forms.Button();
		this.addSecondaryButton = new System.Windows.Forms.Button();
		this.SecondaryList = new System.Windows.Forms.ListView();
		this.secondaryCheckColumn = new System.Windows.Forms.ColumnHeader();
		this.secondaryColumn1 = new System.Windows.Forms.ColumnHeader();
		this.secondaryColumn2 = new System.Windows.Forms.ColumnHeader();
		this.secondaryColumn3 = new System.Windows.Forms.ColumnHeader();
		this.secondaryColumn4 = new System.Windows.Forms.ColumnHeader();
		this.editSecondaryButton = new System.Windows.Forms.Button();
		this.editPrimaryButton = new System.Windows.Forms.Button();
		this.SuspendLayout();
		this.okButton.Location = new System.Drawing.Point(537, 306);
		this.okButton.Name = EmbeddedStrings.GetString(-1869981821);
		this.okButton.Size = new System.Drawing.Size(75, 23);
		this.okButton.TabIndex = 10;
		this.okButton.Text = EmbeddedStrings.GetString(-1869981802);
		this.okButton.UseVisualStyleBackColor = true;
		this.okButton.Click += new System.EventHandler(delegate(object sender, System.EventArgs e)
		{
			this.SaveList(ListKind.Primary);
			this.SaveList(ListKind.Secondary);
			this.Close();
		});
		this.PrimaryList.CheckBoxes = true;
		System.Windows.Forms.ListView.ColumnHeaderCollection primaryColumns = this.PrimaryList.Columns;
		System.Windows.Forms.ColumnHeader[] headers = new System.Windows.Forms.ColumnHeader[]
		{
			this.primaryCheckColumn,
			this.primaryColumn1,
			this.primaryColumn2,
			this.primaryColumn3,
			this.primaryColumn4
		};
		primaryColumns.AddRange(headers);
		this.PrimaryList.FullRowSelect = true;
		this.PrimaryList.GridLines = true;
		this.PrimaryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
		this.PrimaryList.HideSelection = false;
		this.PrimaryList.Location = new System.Drawing.Point(12, 31);
		this.PrimaryList.Name = EmbeddedStrings.GetString(-1869981720);
		this.PrimaryList.Size = new System.Drawing.Size(600, 117);
		this.PrimaryList.TabIndex = 1;
		this.PrimaryList.UseCompatibleStateImageBehavior = false;
		this.PrimaryList.View = System.Windows.Forms.View.Details;
		this.primaryCheckColumn.Text = string.Empty;
		this.primaryCheckColumn.Width = 25;
		this.primaryColumn1.Text = EmbeddedStrings.GetString(-1869981704);
		this.primaryColumn1.Width = 125;
		this.primaryColumn2.Text = EmbeddedStrings.GetString(-1869981752);
		this.primaryColumn2.Width = 125;
		this.primaryColumn3.Text = EmbeddedStrings.GetString(-1869981735);
		this.primaryColumn3.Width = 125;
		this.primaryColumn4.Text = EmbeddedStrings.GetString(-1869981047);
		this.primaryColumn4.Width = 175;
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(618, 306);
		this.cancelButton.Name = EmbeddedStrings.GetString(-1869982167);
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 11;
		this.cancelButton.Text = EmbeddedStrings.GetString(-1869982152);
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
		this.removePrimaryButton.Location = new System.Drawing.Point(618, 89);
		this.removePrimaryButton.Name = EmbeddedStrings.GetString(-1869982194);
		this.removePrimaryButton.Size = new System.Drawing.Size(75, 23);
		this.removePrimaryButton.TabIndex = 4;
		this.removePrimaryButton.Text = EmbeddedStrings.GetString(-1869982178);
		this.removePrimaryButton.UseVisualStyleBackColor = true;
		this.removePrimaryButton.Click += new System.EventHandler(delegate(object sender, System.EventArgs e)
		{
			this.RemoveSelectedItems(this.PrimaryList);
			if (this.PrimaryList.Items.Count == 0)
			{
				this.editPrimaryButton.Enabled = false;
				this.removePrimaryButton.Enabled = false;
			}
		});
		this.addPrimaryButton.Location = new System.Drawing.Point(618, 31);
		this.addPrimaryButton.Name = EmbeddedStrings.GetString(-1869982100);
		this.addPrimaryButton.Size = new System.Drawing.Size(75, 23);
		this.addPrimaryButton.TabIndex = 2;
		this.addPrimaryButton.Text = EmbeddedStrings.GetString(-1869982111);
		this.addPrimaryButton.UseVisualStyleBackColor = true;
		this.addPrimaryButton.Click += new System.EventHandler(this.AddPrimaryButton_Click);
		this.primaryLabel.AutoSize = true;
		this.primaryLabel.Location = new System.Drawing.Point(9, 12);
		this.primaryLabel.Name = EmbeddedStrings.GetString(-1869982089);
		this.primaryLabel.Size = new System.Drawing.Size(392, 13);
		this.primaryLabel.TabIndex = 0;
		this.primaryLabel.Text = EmbeddedStrings.GetString(-1869982140);
		this.secondaryLabel.AutoSize = true;
		this.secondaryLabel.Location = new System.Drawing.Point(9, 161);
		this.secondaryLabel.Name = EmbeddedStrings.GetString(-1869981976);
		this.secondaryLabel.Size = new System.Drawing.Size(578, 13);
		this.secondaryLabel.TabIndex = 5;
		this.secondaryLabel.Text = EmbeddedStrings.GetString(-1869981955);
		this.removeSecondaryButton.Location = new System.Drawing.Point(618, 235);
		this.removeSecondaryButton.Name = EmbeddedStrings.GetString(-1869982342);
		this.removeSecondaryButton.Size = new System.Drawing.Size(75, 23);
		this.removeSecondaryButton.TabIndex = 9;
		this.removeSecondaryButton.Text = EmbeddedStrings.GetString(-1869982390);
		this.removeSecondaryButton.UseVisualStyleBackColor = true;
		this.removeSecondaryButton.Click += new System.EventHandler(delegate(object sender, System.EventArgs e)
		{
			this.RemoveSelectedItems(this.SecondaryList);
			if (this.SecondaryList.Items.Count == 0)
			{
				this.editSecondaryButton.Enabled = false;
				this.removeSecondaryButton.Enabled = false;
			}
		});
		this.addSecondaryButton.Location = new System.Drawing.Point(618, 177);
		this.addSecondaryButton.Name = EmbeddedStrings.GetString(-1869982375);
		this.addSecondaryButton.Size = new System.Drawing.Size(75, 23);
		this.addSecondaryButton.TabIndex = 7;
		this.addSecondaryButton.Text = EmbeddedStrings.GetString(-1869982290);
		this.addSecondaryButton.UseVisualStyleBackColor = true;
		this.addSecondaryButton.Click += new System.EventHandler(this.AddSecondaryButton_Click);
		this.SecondaryList.CheckBoxes = true;
		System.Windows.Forms.ListView.ColumnHeaderCollection secondaryColumns = this.SecondaryList.Columns;
		headers = new System.Windows.Forms.ColumnHeader[]
		{
			this.secondaryCheckColumn,
			this.secondaryColumn1,
			this.secondaryColumn2,
			this.secondaryColumn3,
			this.secondaryColumn4
		};
		secondaryColumns.AddRange(headers);
		this.SecondaryList.FullRowSelect = true;
		this.SecondaryList.GridLines = true;
		this.SecondaryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
		this.SecondaryList.HideSelection = false;
		this.SecondaryList.Location = new System.Drawing.Point(12, 177);
		this.SecondaryList.Name = EmbeddedStrings.GetString(-1869982276);
		this.SecondaryList.Size = new System.Drawing.Size(600, 117);
		this.SecondaryList.TabIndex = 6;
		this.SecondaryList.UseCompatibleStateImageBehavior = false;
		this.SecondaryList.View = System.Windows.Forms.View.Details;
		this.secondaryCheckColumn.Text = string.Empty;
		this.secondaryCheckColumn.Width = 25;
		this.secondaryColumn1.Text = EmbeddedStrings.GetString(-1869981704);
		this.secondaryColumn1.Width = 125;
		this.secondaryColumn2.Text = EmbeddedStrings.GetString(-1869981752);
		this.secondaryColumn2.Width = 125;
		this.secondaryColumn3.Text = EmbeddedStrings.GetString(-1869981735);
		this.secondaryColumn3.Width = 125;
		this.secondaryColumn4.Text = EmbeddedStrings.GetString(-1869981047);
		this.secondaryColumn4.Width = 175;
		this.editSecondaryButton.Location = new System.Drawing.Point(618, 206);
		this.editSecondaryButton.Name = EmbeddedStrings.GetString(-1869982323);
		this.editSecondaryButton.Size = new System.Drawing.Size(75, 23);
		this.editSecondaryButton.TabIndex = 8;
		this.editSecondaryButton.Text = EmbeddedStrings.GetString(-1869982333);
		this.editSecondaryButton.UseVisualStyleBackColor = true;
		this.editSecondaryButton.Click += new System.EventHandler(this.EditSecondaryButton_Click);
		this.editPrimaryButton.Location = new System.Drawing.Point(618, 60);
		this.editPrimaryButton.Name = EmbeddedStrings.GetString(-1869982318);
		this.editPrimaryButton.Size = new System.Drawing.Size(75, 23);
		this.editPrimaryButton.TabIndex = 3;
		this.editPrimaryButton.Text = EmbeddedStrings.GetString(-1869982240);
		this.editPrimaryButton.UseVisualStyleBackColor = true;
		this.editPrimaryButton.Click += new System.EventHandler(delegate(object sender, System.EventArgs e)
		{
			if (!this.HasSelection(this.PrimaryList))
			{
				return;
			}
			new EntryEditorForm(this, ListKind.Primary, DialogMode.Edit).ShowDialog(this);
		});
		this.AcceptButton = this.okButton;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.cancelButton;
		base.ClientSize = new System.Drawing.Size(702, 338);
		base.Controls.Add(this.editPrimaryButton);
		base.Controls.Add(this.editSecondaryButton);
		base.Controls.Add(this.secondaryLabel);
		base.Controls.Add(this.removeSecondaryButton);
		base.Controls.Add(this.addSecondaryButton);
		base.Controls.Add(this.SecondaryList);
		base.Controls.Add(this.primaryLabel);
		base.Controls.Add(this.removePrimaryButton);
		base.Controls.Add(this.addPrimaryButton);
		base.Controls.Add(this.cancelButton);
		base.Controls.Add(this.PrimaryList);
		base.Controls.Add(this.okButton);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.Icon = (System.Drawing.Icon)resources.GetObject(EmbeddedStrings.GetString(-1869982217));
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = EmbeddedStrings.GetString(-1869982272);
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = EmbeddedStrings.GetString(-1869982678);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Copies one shared entry list into its ListView. Sub-items 1 to 4 hold FirstValue,
	/// SecondValue, ThirdValue and Description, the same order SaveList reads back.
	/// </summary>
	private void LoadList(ListKind kind)
	{
		bool isSecondary = kind == ListKind.Secondary;
		System.Windows.Forms.ListView list;
		System.Collections.Generic.List<ListEntry> entries;
		if (isSecondary)
		{
			list = this.SecondaryList;
			entries = Program.SecondaryContext.SecondaryEntries;
		}
		else
		{
			list = this.PrimaryList;
			entries = Program.SecondaryContext.PrimaryEntries;
		}
		for (int index = 0; index < entries.Count; index++)
		{
			ListEntry entry = entries[index];
			// Empty fields become placeholder text so blank cells are visible. This changes the
			// shared entry itself, not a copy.
			this.ReplaceFieldValues(entry, string.Empty, EmbeddedStrings.GetString(-1869982689));
			// The item starts with the description as its text. Its text is replaced by the name
			// three lines below.
			list.Items.Add(entry.Description);
			list.Items[index].Checked = entry.Enabled;
			string name = entry.Name;
			list.Items[index].Text = name;
			list.Items[index].SubItems.Add(entry.FirstValue);
			list.Items[index].SubItems.Add(entry.SecondValue);
			list.Items[index].SubItems.Add(entry.ThirdValue);
			list.Items[index].SubItems.Add(entry.Description);
		}
	}

	/// <summary>
	/// Replaces each of the four fields only when it equals oldValue exactly, using ordinal string
	/// equality. Fields that differ are left unchanged.
	/// </summary>
	private void ReplaceFieldValues(ListEntry entry, string oldValue, string newValue)
	{
		bool differs = entry.FirstValue != oldValue;
		if (!differs)
		{
			entry.FirstValue = newValue;
		}
		differs = (entry.SecondValue != oldValue);
		if (!differs)
		{
			entry.SecondValue = newValue;
		}
		differs = (entry.ThirdValue != oldValue);
		if (!differs)
		{
			entry.ThirdValue = newValue;
		}
		differs = (entry.Description != oldValue);
		if (!differs)
		{
			entry.Description = newValue;
		}
	}

	private void AddPrimaryButton_Click(object sender, System.EventArgs e)
	{
		// ShowDialog blocks until the editor closes, so the row count checked below already
		// includes any row it added.
		new EntryEditorForm(this, ListKind.Primary, DialogMode.Add).ShowDialog(this);
		if (this.PrimaryList.Items.Count > 0)
		{
			this.editPrimaryButton.Enabled = true;
			this.removePrimaryButton.Enabled = true;
		}
	}

	private void AddSecondaryButton_Click(object sender, System.EventArgs e)
	{
		new EntryEditorForm(this, ListKind.Secondary, DialogMode.Add).ShowDialog(this);
		if (this.SecondaryList.Items.Count > 0)
		{
			this.editSecondaryButton.Enabled = true;
			this.removeSecondaryButton.Enabled = true;
		}
	}

	/// <summary>
	/// Appends a checked row with an empty name and eight filled sub-items. SaveList reads only
	/// sub-items 1 to 4 of each row.
	/// </summary>
	public void AddNewRow(ListKind kind)
	{
		System.Windows.Forms.ListView list;
		try
		{
			if (kind == ListKind.Primary)
			{
				list = this.PrimaryList;
			}
			else
			{
				list = this.SecondaryList;
			}
			list.LabelEdit = false;
			list.LabelWrap = true;
			list.Items.Add(string.Empty);
			int lastIndex = list.Items.Count - 1;
			list.Items[lastIndex].Checked = true;
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982697));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982622));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982607));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982650));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982634));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982556));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982539));
			list.Items[lastIndex].SubItems.Add(EmbeddedStrings.GetString(-1869982582));
		}
		catch (System.Exception ex)
		{
			System.Windows.Forms.MessageBox.Show(ex.ToString(), EmbeddedStrings.GetString(-1869982568));
		}
	}

	/// <summary>
	/// Each removal shrinks SelectedItems, so taking element 0 each time empties the selection.
	/// </summary>
	private void RemoveSelectedItems(System.Windows.Forms.ListView list)
	{
		while (list.SelectedItems.Count > 0)
		{
			list.Items.Remove(list.SelectedItems[0]);
		}
		// Reselecting the first remaining row gives Edit a target without a new click.
		if (list.Items.Count > 0)
		{
			list.Items[0].Selected = true;
		}
		list.Select();
	}

	/// <summary>
	/// Rebuilds the shared list from the rows, replacing its old contents. Row order is kept and
	/// the checkbox becomes Enabled.
	/// </summary>
	private void SaveList(ListKind kind)
	{
		System.Windows.Forms.ListView list;
		System.Collections.Generic.List<ListEntry> entries;
		if (kind == ListKind.Secondary)
		{
			list = this.SecondaryList;
			entries = Program.SecondaryContext.SecondaryEntries;
		}
		else
		{
			list = this.PrimaryList;
			entries = Program.SecondaryContext.PrimaryEntries;
		}
		// Clearing first stops a saved row from appearing twice. With no rows, the shared list
		// ends up empty.
		entries.Clear();
		for (int index = 0; index < list.Items.Count; index++)
		{
			ListEntry entry = new ListEntry();
			entry.Enabled = list.Items[index].Checked;
			entry.Name = list.Items[index].Text;
			entry.FirstValue = list.Items[index].SubItems[1].Text;
			entry.SecondValue = list.Items[index].SubItems[2].Text;
			entry.ThirdValue = list.Items[index].SubItems[3].Text;
			entry.Description = list.Items[index].SubItems[4].Text;
			// Turns placeholder text back into empty strings. A value typed to match the
			// placeholder is also stored as empty.
			this.ReplaceFieldValues(entry, EmbeddedStrings.GetString(-1869982689), string.Empty);
			entries.Add(entry);
		}
	}

	private void CancelButton_Click(object sender, System.EventArgs e)
	{
		this.Close();
	}

	private void EditSecondaryButton_Click(object sender, System.EventArgs e)
	{
		if (!this.HasSelection(this.SecondaryList))
		{
			return;
		}
		new EntryEditorForm(this, ListKind.Secondary, DialogMode.Edit).ShowDialog(this);
	}

	private bool HasSelection(System.Windows.Forms.ListView list)
	{
		// A focused row counts as a selection even when nothing is selected.
		bool hasSelection = list.FocusedItem != null || list.SelectedItems.Count != 0;
		if (!hasSelection)
		{
			System.Windows.Forms.MessageBox.Show(Messages.NoSelectionText(), Messages.InformationCaption(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			return false;
		}
		return true;
	}

	private IContainer components = null;

	private System.Windows.Forms.Button okButton;

	private System.Windows.Forms.ColumnHeader primaryColumn3;

	private System.Windows.Forms.ColumnHeader primaryColumn1;

	private System.Windows.Forms.ColumnHeader primaryColumn2;

	private System.Windows.Forms.Button cancelButton;

	private System.Windows.Forms.Button removePrimaryButton;

	private System.Windows.Forms.Button addPrimaryButton;

	private System.Windows.Forms.Label primaryLabel;

	private System.Windows.Forms.Label secondaryLabel;

	private System.Windows.Forms.Button removeSecondaryButton;

	private System.Windows.Forms.Button addSecondaryButton;

	private System.Windows.Forms.ColumnHeader secondaryColumn1;

	private System.Windows.Forms.ColumnHeader secondaryColumn2;

	private System.Windows.Forms.ColumnHeader secondaryColumn3;

	private System.Windows.Forms.Button editSecondaryButton;

	private System.Windows.Forms.Button editPrimaryButton;

	private System.Windows.Forms.ColumnHeader primaryCheckColumn;

	public System.Windows.Forms.ListView PrimaryList;

	public System.Windows.Forms.ListView SecondaryList;

	private System.Windows.Forms.ColumnHeader secondaryCheckColumn;

	private System.Windows.Forms.ColumnHeader primaryColumn4;

	private System.Windows.Forms.ColumnHeader secondaryColumn4;

	private GpoSetupForm setupForm;
}
