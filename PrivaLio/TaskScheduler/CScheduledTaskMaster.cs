using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PrivaLio.TaskScheduler
{
    /// <summary>
    /// The program's own scheduled task (its job, named by SetJobName) and its settings page.
    /// </summary>
    public static class CScheduledTaskMaster
    {
        private static string jobName = string.Empty;

        public static void SetJobName(string name)
        {
            jobName = name;
        }

        /// <summary>
        /// Shows the job's program and daily start time; a time changed there is given to the
        /// scheduler. False when the job doesn't exist (yet).
        /// </summary>
        public static bool ShowPages()
        {
            Task task = new ScheduledTasks().OpenTask(jobName);
            if (task == null)
                return false;
            DailyTrigger daily = task.Triggers.OfType<DailyTrigger>().FirstOrDefault();
            using (FixedDialog form = new FixedDialog(jobName, 400, 120))
            {
                form.Controls.Add(new Label { Text = task.ApplicationName + " " + task.Parameters, Location = new Point(12, 12), Size = new Size(376, 36) });
                form.Controls.Add(new Label { Text = "Daily at:", Location = new Point(12, 54), AutoSize = true });
                DateTimePicker time = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, Location = new Point(90, 50), Width = 80 };
                time.Value = DateTime.Today.AddHours(daily != null ? daily.StartHour : 9).AddMinutes(daily != null ? daily.StartMinute : 0);
                form.Controls.Add(time);
                form.AddOkCancel("OK", "Cancel", null);
                if (form.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    ScheduledTasks.Run("/change /tn " + ScheduledTasks.Quote(jobName) + " /st " + time.Value.ToString("HH:mm"), true);
            }
            return true;
        }
    }
}
