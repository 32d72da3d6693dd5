using System.Windows.Forms;
using PrivaLio;

/// <summary>
/// Edits the share options of the settings (Program.SecondaryContext.FilterText), one text;
/// OK keeps it, Cancel leaves it.
/// </summary>
public sealed class SecurityOptionsForm : FixedDialog
{
    public SecurityOptionsForm()
        : base(Messages.AppTitle(), 360, 200)
    {
        TextBox text = new TextBox();
        text.Multiline = true;
        text.ScrollBars = ScrollBars.Vertical;
        text.SetBounds(12, 12, 336, 140);
        text.Text = Program.SecondaryContext.FilterText;
        Controls.Add(text);
        AddOkCancel("OK", "Cancel", null);
        FormClosed += delegate
        {
            if (DialogResult == DialogResult.OK)
                Program.SecondaryContext.FilterText = text.Text.Trim();
        };
    }
}
