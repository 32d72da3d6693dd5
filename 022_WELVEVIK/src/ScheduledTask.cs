/*
 * Registers the program as a Windows Task Scheduler task that runs under an account the user
 * enters. StartTask shows a credential dialog and, on OK, passes the name and password to
 * EditScheduledTask. EditScheduledTask packs them with the task name, executable path and
 * arguments into a TaskRegistration and calls AddJob. AddJob opens the named task or creates it,
 * sets its program, working directory, parameters and account, adds a daily trigger when the task
 * has none, and saves it. Failures reach the user through message boxes rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PrivaLio;
using PrivaLio.TaskScheduler;
using WELVEVIK;

namespace WELVEVIK
{
    /// <summary>
    /// Задача в планировщике
    /// </summary>
    class ScheduledTask
    {
        /// <summary>
        /// Creates a new instance of the ScheduledTask class
        /// </summary>
        public ScheduledTask()
        {
        }

        /// <summary>
        /// Starts scheduled task
        /// </summary>
        /// <returns>True if succeded, false otherwise</returns>
        public bool StartTask()
        {
            using (CredentialFormOnePass cf = new CredentialFormOnePass(ResourceStrings.GetString(537415851),
                                                                        ResourceStrings.GetString(537416025)))
            {
                cf.AcceptWrongCreds = false;
                // Returns true whenever the dialog is confirmed, even when registration fails;
                // returns false only when the dialog is not confirmed.
                if (cf.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    int iRes = EditScheduledTask(cf.ctrlUserName.Text, cf.ctrlPasswd.Text);
                    // Only -1, which comes from an exception outside AddJob, is reported here.
                    // AddJob shows its own message box and returns 1 for its own failures, and
                    // that value passes through with no further message.
                    if (iRes == -1)
                    {
                        string strMsg = string
                            .Format(Properties.Resources.GetString21(), ResourceStrings.GetString(537416155));

                        Trace.TraceError(strMsg);

                        MessageBoxForText(strMsg);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void MessageBoxForText(string strMsg)
        {
            System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show(strMsg, Properties.Resources.GetString26(),
                                                                                          MessageBoxButtons.OK,
                                                                                          MessageBoxIcon.Error);
        }

        /// <summary>
        /// DTO for scheduled task
        /// </summary>
        private sealed class TaskRegistration
        {
            public string userName = string.Empty;
            public string password = string.Empty;
            public string taskName = string.Empty;
            public string applicationPath = string.Empty;
            public string arguments = string.Empty;
            /// <summary>
            /// Defaults to adding a trigger; even so, AddJob adds one only when the task has no
            /// triggers yet.
            /// </summary>
            public bool addDailyTrigger = true;
        };

        /// <summary>
        /// Edits scheduled task
        /// </summary>
        /// <param name="strUserName">User account name</param>
        /// <param name="strPassword">Password</param>
        /// <returns>-1 if failed, other - on success</returns>
        private int EditScheduledTask(string strUserName, string strPassword)
        {
            try
            {
                TaskRegistration dtoSchedule = new TaskRegistration { taskName = ResourceStrings.GetString(537416101), userName = strUserName,
                    password = strPassword, applicationPath = Program.exePath, 
                    arguments = ResourceStrings.GetString(537419383), addDailyTrigger = true };

                return AddJob(dtoSchedule);
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show("Error on configurating scheduled task. The job will be editted manually. Error: " + exc.Message);
                return -1;
            }
        }

        /// <summary>
        /// Adds job into the schedule
        /// </summary>
        /// <param name="dtoSchedule">Schedule DTO</param>
        /// <returns>1 if failed, 0 on success</returns>
        private int AddJob(TaskRegistration dtoSchedule)
        {
            try
            {
                ScheduledTasks taskScheduler = new ScheduledTasks();

                // A task with the same name is reused and its settings overwritten, so repeated
                // runs update one task instead of creating another.
                Task wpmtask = taskScheduler.OpenTask(dtoSchedule.taskName);

                if (wpmtask == null)
                {
                    wpmtask = taskScheduler.CreateTask(dtoSchedule.taskName);
                }

                wpmtask.ApplicationName = dtoSchedule.applicationPath;
                // The working directory is the path up to the last backslash, e.g. C:\App\tool.exe
                // gives C:\App. A path with no backslash makes Remove throw, and the catch below
                // turns that into a return of 1.
                wpmtask.WorkingDirectory = dtoSchedule.applicationPath.Remove(dtoSchedule.applicationPath.LastIndexOf("\\"));
                wpmtask.Parameters = dtoSchedule.arguments;
                wpmtask.SetAccountInformation(dtoSchedule.userName, dtoSchedule.password);
                if (dtoSchedule.addDailyTrigger)
                {
                    // Existing triggers are kept, so a schedule changed by the user survives
                    // re-registration; a task without triggers gets one daily trigger built with
                    // hour 9, minute 0.
                    if (wpmtask.Triggers.Count == 0)
                    {
                        wpmtask.Triggers.Add(new DailyTrigger(9, 0));
                    }
                }

                wpmtask.Save();

                return 0;
            }
            catch(Exception exc)
            {
                System.Windows.Forms.MessageBox.Show("Error on scheduled task creation. The job will be created manually.\nError: " + exc.Message, ResourceStrings.GetString(537419307), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
        }

        /// <summary>
        /// Deletes scheduled task
        /// </summary>
        /// <param name="strName">Task name</param>
        /// <returns>Always 0</returns>
        private int DelScheduledTask(string strName)
        {
            try
            {
                ScheduledTasks taskScheduler = new ScheduledTasks();
                // Exceptions from deletion are swallowed and the boolean result of DeleteTask is
                // discarded.
                bool boolResult = taskScheduler.DeleteTask(strName);
            }
            catch
            {
            }

            return 0;
        }
    }
}
