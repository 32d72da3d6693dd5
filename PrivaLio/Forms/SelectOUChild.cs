using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// Picks organizational units of a domain from a tree read from the directory at ldapPath
    /// (the computer's own domain when empty): the domain at the top, each unit under its parent.
    /// OK adds the chosen units' canonical names (domain.com/Unit/Sub) to the list view, each
    /// once. singleSelection picks one unit (the selected node) instead of the checked ones.
    /// </summary>
    public class SelectOUChild : FixedDialog
    {
        private readonly ListView target;
        private readonly bool singleSelection;
        private readonly TreeView tree = new TreeView();

        public SelectOUChild(ListView target, bool singleSelection, string ldapPath, string title = null)
            : base(title ?? "Organizational units", 360, 380)
        {
            this.target = target;
            this.singleSelection = singleSelection;
            tree.SetBounds(12, 12, 336, 322);
            tree.CheckBoxes = !singleSelection;
            tree.HideSelection = false;
            Controls.Add(tree);
            AddOkCancel("OK", "Cancel", null);
            LoadUnits(ldapPath);
            FormClosed += delegate
            {
                if (DialogResult == DialogResult.OK)
                    AddChosen(tree.Nodes);
            };
        }

        private void LoadUnits(string ldapPath)
        {
            using (DirectoryEntry root = string.IsNullOrEmpty(ldapPath) ? new DirectoryEntry() : new DirectoryEntry(ldapPath))
            {
                string rootDn = (string)root.Properties["distinguishedName"].Value;
                TreeNode top = new TreeNode(NameTranslate.ConvertDistinguishedToCanonical(rootDn)) { Tag = rootDn };
                tree.Nodes.Add(top);
                Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
                nodes[rootDn] = top;
                List<string> units = new List<string>();
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=organizationalUnit)", new[] { "distinguishedName" }, SearchScope.Subtree))
                using (SearchResultCollection results = searcher.FindAll())
                    foreach (SearchResult result in results)
                        units.Add((string)result.Properties["distinguishedName"][0]);
                // Parents have shorter names, so they are placed before their children.
                units.Sort((a, b) => a.Length.CompareTo(b.Length));
                foreach (string dn in units)
                {
                    TreeNode parent;
                    if (!nodes.TryGetValue(dn.Substring(dn.IndexOf(',') + 1), out parent))
                        parent = top;
                    TreeNode node = new TreeNode(dn.Substring(3, dn.IndexOf(',') - 3)) { Tag = dn };
                    parent.Nodes.Add(node);
                    nodes[dn] = node;
                }
                top.Expand();
            }
        }

        private void AddChosen(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (singleSelection ? node == tree.SelectedNode : node.Checked)
                {
                    string canonical = NameTranslate.ConvertDistinguishedToCanonical((string)node.Tag);
                    bool present = false;
                    foreach (ListViewItem item in target.Items)
                        present |= string.Equals(item.Text, canonical, StringComparison.OrdinalIgnoreCase);
                    if (!present)
                        target.Items.Add(canonical);
                }
                AddChosen(node.Nodes);
            }
        }
    }

    /// <summary>
    /// Picks one container of the computer's own domain; path becomes its LDAP path.
    /// Returns the dialog's result as an int.
    /// </summary>
    public static class DsBrowseForContainer
    {
        public static int ShowDialog(IWin32Window owner, ref string path)
        {
            using (ListView chosen = new ListView())
            using (SelectOUChild picker = new SelectOUChild(chosen, true, string.Empty))
            {
                DialogResult result = picker.ShowDialog(owner);
                if (result == DialogResult.OK && chosen.Items.Count > 0)
                    path = "LDAP://" + NameTranslate.ConvertCanonicalToDistinguished(chosen.Items[0].Text);
                return (int)result;
            }
        }
    }
}
