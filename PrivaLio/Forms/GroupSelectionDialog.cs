using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

namespace PrivaLio.DirectoryObjectPicker
{
    /// <summary>
    /// Which directory objects a selection dialog offers. Computers, users, groups and well-known
    /// principals are kept as SIDs; Netbios offers computers kept by their account name (NAME$).
    /// Groups is the short name of GROUPS.
    /// </summary>
    [Flags]
    public enum SelectionDialogType
    {
        COMPUTERS = 1,
        USERS = 2,
        GROUPS = 4,
        WELL_KNOWN_PRINCIPALS = 8,
        Netbios = 16,
        Groups = GROUPS
    }
}

namespace PrivaLio
{
    using PrivaLio.DirectoryObjectPicker;

    /// <summary>
    /// Edits a list of directory objects (SIDs, or computer account names for Netbios): the list
    /// shows them by account name; Add... finds objects of the dialog's kinds in the directory of
    /// the computer's domain by name. OK writes the list back into the caller's list, Cancel
    /// leaves it. With showErrors a failed search is shown in a message box titled
    /// MessageBoxTitle; else it is only traced.
    /// </summary>
    public class GroupSelectionDialog : FixedDialog
    {
        public string MessageBoxTitle;

        private readonly List<string> selection;
        private readonly SelectionDialogType type;
        private readonly bool showErrors;
        private readonly ListView list = new ListView();

        public GroupSelectionDialog(List<string> selection, SelectionDialogType type, string description, string title, bool showErrors = false)
            : base(title, 420, 320)
        {
            this.selection = selection;
            this.type = type;
            this.showErrors = showErrors;
            MessageBoxTitle = title;
            Controls.Add(new Label { Text = description, Location = new Point(12, 9), Size = new Size(396, 32) });
            list.SetBounds(12, 44, 300, 230);
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HeaderStyle = ColumnHeaderStyle.None;
            list.Columns.Add(string.Empty, 280);
            foreach (string entry in selection)
                list.Items.Add(new ListViewItem(DisplayName(entry)) { Tag = entry });
            Controls.Add(list);
            Button add = new Button { Text = "Add...", Location = new Point(324, 44), Width = 84 };
            Button remove = new Button { Text = "Remove", Location = new Point(324, 74), Width = 84 };
            add.Click += delegate { AddObjects(); };
            remove.Click += delegate
            {
                while (list.SelectedItems.Count > 0)
                    list.Items.Remove(list.SelectedItems[0]);
            };
            Controls.AddRange(new Control[] { add, remove });
            AddOkCancel("OK", "Cancel", null);
            FormClosed += delegate
            {
                if (DialogResult != DialogResult.OK)
                    return;
                selection.Clear();
                foreach (ListViewItem item in list.Items)
                    selection.Add((string)item.Tag);
            };
        }

        private static string DisplayName(string entry)
        {
            try
            {
                return new SecurityIdentifier(entry).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return entry;
            }
        }

        private void AddObjects()
        {
            string name = Prompt();
            if (name == null)
                return;
            try
            {
                foreach (KeyValuePair<string, string> found in Find(name))
                {
                    bool present = false;
                    foreach (ListViewItem item in list.Items)
                        present |= string.Equals((string)item.Tag, found.Value, StringComparison.OrdinalIgnoreCase);
                    if (!present)
                        list.Items.Add(new ListViewItem(found.Key) { Tag = found.Value });
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Directory search for '" + name + "' failed: " + e);
                if (showErrors)
                    MessageBox.Show(this, e.Message, MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The objects whose name contains the text: display name and the value kept for it.
        /// </summary>
        private List<KeyValuePair<string, string>> Find(string name)
        {
            List<KeyValuePair<string, string>> found = new List<KeyValuePair<string, string>>();
            if ((type & SelectionDialogType.WELL_KNOWN_PRINCIPALS) != 0)
                foreach (WellKnownSidType known in new[] { WellKnownSidType.WorldSid, WellKnownSidType.AuthenticatedUserSid, WellKnownSidType.InteractiveSid, WellKnownSidType.LocalSystemSid })
                    if (known.ToString().IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        found.Add(new KeyValuePair<string, string>(known.ToString(), new SecurityIdentifier(known, null).Value));
            string classes = string.Empty;
            if ((type & (SelectionDialogType.COMPUTERS | SelectionDialogType.Netbios)) != 0)
                classes += "(objectClass=computer)";
            if ((type & SelectionDialogType.USERS) != 0)
                classes += "(&(objectClass=user)(!(objectClass=computer)))";
            if ((type & SelectionDialogType.GROUPS) != 0)
                classes += "(objectClass=group)";
            if (classes.Length == 0)
                return found;
            string filter = "(&(|" + classes + ")(|(cn=*" + name + "*)(sAMAccountName=*" + name + "*)))";
            using (DirectoryEntry root = new DirectoryEntry())
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter, new[] { "cn", "sAMAccountName", "objectSid" }))
            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    string cn = (string)result.Properties["cn"][0];
                    string account = result.Properties["sAMAccountName"].Count > 0 ? (string)result.Properties["sAMAccountName"][0] : cn + "$";
                    if (type == SelectionDialogType.Netbios)
                        found.Add(new KeyValuePair<string, string>(account, account));
                    else if (result.Properties["objectSid"].Count > 0)
                        found.Add(new KeyValuePair<string, string>(account, new SecurityIdentifier((byte[])result.Properties["objectSid"][0], 0).Value));
                }
            }
            return found;
        }

        private string Prompt()
        {
            using (FixedDialog form = new FixedDialog(Text, 320, 84))
            {
                form.Controls.Add(new Label { Text = "Name (or part of it):", Location = new Point(12, 9), AutoSize = true });
                TextBox name = new TextBox { Location = new Point(12, 28), Width = 296 };
                form.Controls.Add(name);
                form.AddOkCancel("OK", "Cancel", null);
                return form.ShowDialog(this) == DialogResult.OK && name.Text.Trim().Length > 0 ? name.Text.Trim() : null;
            }
        }
    }
}
