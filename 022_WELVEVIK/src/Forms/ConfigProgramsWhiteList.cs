using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WELVEVIK.Forms
{
    /// <summary>
    /// The list of registered programs (the white list): OK gives the edited list to the new
    /// settings and hands them to the main window.
    /// </summary>
    public class ConfigProgramsWhiteList : PrivaLio.FixedDialog
    {
        private readonly TaskInfo tiNew;
        private readonly MainDlg owner;
        private readonly ListBox lbPrograms = new ListBox();
        private readonly TextBox tbProgram = new TextBox();

        public ConfigProgramsWhiteList(TaskInfo tiNew, MainDlg owner)
            : base("Зарегистрированное ПО", 360, 300)
        {
            this.tiNew = tiNew;
            this.owner = owner;

            lbPrograms.SetBounds(12, 12, 250, 220);
            lbPrograms.SelectionMode = SelectionMode.MultiExtended;
            foreach (string program in tiNew.GetProgramsWhiteList())
                lbPrograms.Items.Add(program);
            tbProgram.SetBounds(12, 240, 250, 20);
            Button add = new Button { Text = "Добавить", Location = new Point(272, 238), Width = 76 };
            Button remove = new Button { Text = "Удалить", Location = new Point(272, 12), Width = 76 };
            add.Click += delegate
            {
                string program = tbProgram.Text.Trim();
                if (program.Length > 0 && !lbPrograms.Items.Contains(program))
                    lbPrograms.Items.Add(program);
                tbProgram.Clear();
            };
            remove.Click += delegate
            {
                while (lbPrograms.SelectedItems.Count > 0)
                    lbPrograms.Items.Remove(lbPrograms.SelectedItems[0]);
            };
            Controls.AddRange(new Control[] { lbPrograms, tbProgram, add, remove });
            AddOkCancel("OK", "Отмена", OnOk);
        }

        private void OnOk(object sender, EventArgs e)
        {
            List<string> programs = new List<string>();
            foreach (string program in lbPrograms.Items)
                programs.Add(program);
            tiNew.SetProgramsWhiteList(programs);
            owner.SetProgramsWhiteList(tiNew);
            DialogResult = DialogResult.OK;
        }
    }
}
