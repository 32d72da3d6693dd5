using System;
using System.Windows.Forms;
using PrivaLio;

/// <summary>
/// Picks the excluded device types (Program.SecondaryContext.ExcludedEntries) among the types of
/// the ini file (LoadedEntries). OK keeps the checked ones and shows them in the owner's
/// ComputerListBox, as the owner shows them when it opens.
/// </summary>
public sealed class ItemPickerForm : FixedDialog
{
    private readonly CheckedListBox types = new CheckedListBox();

    public ItemPickerForm(GpoSetupForm owner)
        : base(Messages.AppTitle(), 320, 300)
    {
        RegistrySettings settings = Program.SecondaryContext;
        types.SetBounds(12, 12, 296, 240);
        types.CheckOnClick = true;
        foreach (AliasRule rule in settings.LoadedEntries)
        {
            bool excluded = settings.ExcludedEntries.Exists(delegate(AliasRule item) { return item.Name == rule.Name; });
            types.Items.Add(rule.Value, excluded);
        }
        Controls.Add(types);
        AddOkCancel("OK", "Cancel", null);
        FormClosed += delegate
        {
            if (DialogResult != DialogResult.OK)
                return;
            settings.ExcludedEntries.Clear();
            foreach (int index in types.CheckedIndices)
            {
                AliasRule rule = settings.LoadedEntries[index];
                settings.ExcludedEntries.Add(new AliasRule(rule.Name, rule.Value));
            }
            string text = string.Empty;
            if (settings.LoadedEntries.Count == settings.ExcludedEntries.Count)
                text = RegistrySettings.IniValue;
            else
                text = string.Join(Environment.NewLine, settings.ExcludedEntries.ConvertAll(delegate(AliasRule item) { return item.DN; }).ToArray());
            owner.ComputerListBox.Text = text;
        };
    }
}
