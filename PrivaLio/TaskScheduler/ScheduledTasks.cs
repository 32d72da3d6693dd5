using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PrivaLio.TaskScheduler
{
    /// <summary>
    /// The computer's scheduled tasks, kept by Windows' Task Scheduler and reached through its
    /// command-line tool schtasks (query, create from the task's XML, change, delete). A task is
    /// named by its path in the scheduler's root folder.
    /// </summary>
    public class ScheduledTasks
    {
        internal static readonly XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        public string[] GetTaskNames()
        {
            List<string> names = new List<string>();
            foreach (string line in Run("/query /fo csv /nh", true).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("\""))
                    continue;
                string name = line.Substring(1, line.IndexOf('"', 1) - 1).TrimStart('\\');
                if (name != "TaskName" && !names.Contains(name))
                    names.Add(name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// The task, or null when there is none of that name.
        /// </summary>
        public Task OpenTask(string name)
        {
            string xml;
            try
            {
                xml = Run("/query /tn " + Quote(name) + " /xml", true);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            return new Task(name, XDocument.Parse(xml.Substring(xml.IndexOf('<'))));
        }

        /// <summary>
        /// A new task; it is registered when it is saved.
        /// </summary>
        public Task CreateTask(string name)
        {
            return new Task(name, null);
        }

        public bool DeleteTask(string name)
        {
            try
            {
                Run("/delete /tn " + Quote(name) + " /f", true);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        internal static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        /// <summary>
        /// Runs schtasks and gives its output; a non-zero exit throws InvalidOperationException
        /// with the tool's message. The arguments are left out of the trace when they hold a
        /// password (traced false).
        /// </summary>
        internal static string Run(string arguments, bool traced)
        {
            ProcessStartInfo start = new ProcessStartInfo("schtasks", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Trace.TraceInformation("schtasks " + (traced ? arguments : arguments.Split(' ')[0]) + ": exit " + process.ExitCode);
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(error.Trim().Length > 0 ? error.Trim() : output.Trim());
                return output;
            }
        }
    }

    /// <summary>
    /// One scheduled task: the program it starts, with what arguments and in which folder, the
    /// account it runs under, and its triggers. Changes are kept until Save.
    /// </summary>
    public class Task
    {
        private readonly string name;
        private readonly XDocument definition;
        private string userName;
        private string password;

        public string ApplicationName;
        public string Parameters;
        public string WorkingDirectory;
        public readonly List<Trigger> Triggers = new List<Trigger>();

        internal Task(string name, XDocument definition)
        {
            this.name = name;
            this.definition = definition;
            XNamespace ns = ScheduledTasks.ns;
            XElement exec = definition == null ? null : definition.Descendants(ns + "Exec").FirstOrDefault();
            if (exec != null)
            {
                ApplicationName = (string)exec.Element(ns + "Command");
                Parameters = (string)exec.Element(ns + "Arguments");
                WorkingDirectory = (string)exec.Element(ns + "WorkingDirectory");
            }
            if (definition != null)
                foreach (XElement trigger in definition.Descendants(ns + "Triggers").Elements())
                    Triggers.Add(Trigger.FromXml(trigger));
        }

        public string Name
        {
            get { return name; }
        }

        public void SetAccountInformation(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        /// <summary>
        /// Registers the task (replacing one of the same name) under the account set.
        /// </summary>
        public void Save()
        {
            XNamespace ns = ScheduledTasks.ns;
            XElement exec = new XElement(ns + "Exec", new XElement(ns + "Command", ApplicationName));
            if (!string.IsNullOrEmpty(Parameters))
                exec.Add(new XElement(ns + "Arguments", Parameters));
            if (!string.IsNullOrEmpty(WorkingDirectory))
                exec.Add(new XElement(ns + "WorkingDirectory", WorkingDirectory));
            XElement task = new XElement(ns + "Task", new XAttribute("version", "1.2"),
                new XElement(ns + "Triggers", Triggers.Select(trigger => trigger.ToXml())),
                new XElement(ns + "Actions", exec));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, new XDeclaration("1.0", "UTF-16", null) + Environment.NewLine + task, Encoding.Unicode);
            try
            {
                string account = string.IsNullOrEmpty(userName) ? string.Empty
                    : " /ru " + ScheduledTasks.Quote(userName) + (string.IsNullOrEmpty(password) ? string.Empty : " /rp " + ScheduledTasks.Quote(password));
                ScheduledTasks.Run("/create /tn " + ScheduledTasks.Quote(name) + " /xml " + ScheduledTasks.Quote(file) + " /f" + account, account.Length == 0);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public void Delete()
        {
            ScheduledTasks.Run("/delete /tn " + ScheduledTasks.Quote(name) + " /f", true);
        }
    }

    /// <summary>
    /// When a task starts. Triggers of kinds the suite doesn't set are kept as they are.
    /// </summary>
    public class Trigger
    {
        private readonly XElement xml;

        protected Trigger()
        {
        }

        private Trigger(XElement xml)
        {
            this.xml = xml;
        }

        internal virtual XElement ToXml()
        {
            return xml;
        }

        internal static Trigger FromXml(XElement trigger)
        {
            XNamespace ns = ScheduledTasks.ns;
            DateTime start;
            if (trigger.Name == ns + "CalendarTrigger" && trigger.Element(ns + "ScheduleByDay") != null
                && DateTime.TryParse((string)trigger.Element(ns + "StartBoundary"), out start))
                return new DailyTrigger((short)start.Hour, (short)start.Minute);
            return new Trigger(trigger);
        }
    }

    /// <summary>
    /// Every day at the given time.
    /// </summary>
    public class DailyTrigger : Trigger
    {
        public short StartHour;
        public short StartMinute;

        public DailyTrigger(short hour, short minute)
        {
            StartHour = hour;
            StartMinute = minute;
        }

        internal override XElement ToXml()
        {
            XNamespace ns = ScheduledTasks.ns;
            return new XElement(ns + "CalendarTrigger",
                new XElement(ns + "StartBoundary", new DateTime(2001, 1, 1, StartHour, StartMinute, 0).ToString("s")),
                new XElement(ns + "ScheduleByDay", new XElement(ns + "DaysInterval", 1)));
        }
    }
}
