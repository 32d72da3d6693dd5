/*
 * Checks the agent state of a list of machines and records one status per machine through the
 * synchronizer model. RefreshComputers and RefreshComputersById pass machines to
 * StartMonitoringMachines. That method queues one thread-pool work item per machine copy, then
 * blocks until a shared counter of finished items equals the number queued. Each work item (Task)
 * runs a chain of checks: file access, file existence, share reachability, XML well-formedness,
 * state parsing, agent version against this assembly's version, and age of the monitoring
 * timestamp. Most outcomes set the status fields and save them, and some run the installer and
 * update a persisted list of machine names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using DBManager.DatabaseElements;
using Microsoft.Win32;
using PrivaLio.AgentState;

/// <summary>
/// One instance holds the model reference and the completion counter. StartMonitoringMachines
/// resets that counter, so refresh calls on one instance must run one at a time.
/// </summary>
internal sealed class ComputerStateChecker
{
    /// <summary>
    /// Chooses the trace format string in DisplayTypeOperation; the explicit values run from 0 to
    /// 8.
    /// </summary>
    internal enum LogCategory
    {
        StartStop = 0,
        RemoveMachine = 1,
        RebootMachine = 2,
        RestartWmiService = 3,
        RestartSkAgent = 4,
        DeploySkAgentScript = 5,
        AgentQueueingFailed = 6,
        RefreshAll = 7,
        DeployScript = 8
    }

    /// <summary>
    /// Set once by the static constructor. When true, Task adds step-by-step detail to the
    /// per-machine trace text; the lines added outside DEBUG checks are written either way.
    /// </summary>
    private static readonly bool DEBUG;

    /// <summary>
    /// Set once by the static constructor. It only decides whether the stale-state branch in Task
    /// copies a per-machine debug file into the trace text.
    /// </summary>
    private static readonly bool DEBUG_MODE;

    /// <summary>
    /// Built once by placing a decoded per-machine path format into the state path template. Task
    /// formats the result with the machine name to get the state file path. Task also formats the
    /// same decoded value on its own for the share directory probe, so both use one root.
    /// </summary>
    private static readonly string m_sPathTemplate = string.Format(StateOfAgent.statePathTemplate, StringDecoder.Decode(-1224109676));

    /// <summary>
    /// Target of every status save. SaveComputer is called from many pool threads at the same time.
    /// </summary>
    private readonly ComputerSynchronizer model;

    /// <summary>
    /// Worker threads increment it with Interlocked in Task's finally block, and
    /// StartMonitoringMachines polls it. It is volatile so the polling loop sees each increment.
    /// </summary>
    private volatile int completedTasks;

    #region Static Initialization

    /// <summary>
    /// Reads the two debug flags from one subkey under HKEY_LOCAL_MACHINE. The two try blocks are
    /// separate, so a failure reading the first flag does not stop the second. A flag whose read
    /// throws keeps its default of false.
    /// </summary>
    static ComputerStateChecker()
    {
        try
        {
            RegistryKey subkey1 = Registry.LocalMachine;
            RegistryKey subkey2 = subkey1.OpenSubKey(StringDecoder.Decode(-1224109693));
            // Only the presence of the value counts; its content is ignored. A missing subkey
            // gives false without an exception.
            DEBUG = subkey2 != null && subkey2.GetValue(StringDecoder.Decode(-1224109609)) != null;
        }
        catch (Exception exc)
        {
            // Registry errors are only traced, so a failed read never stops the type from loading.
            Trace.WriteLine(StringDecoder.Decode(-1224109625) + Environment.NewLine + exc.Message);
        }

        try
        {
            RegistryKey subkey = Registry.LocalMachine.OpenSubKey(StringDecoder.Decode(-1224109693));
            // Same presence test as DEBUG, against a second value name in the same subkey.
            DEBUG_MODE = subkey != null && subkey.GetValue(StringDecoder.Decode(-1224110062)) != null;
        }
        catch (Exception exc)
        {
            Trace.WriteLine(StringDecoder.Decode(-1224109625) + Environment.NewLine + exc.Message);
        }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Changes thread pool limits for the whole process, not just this checker, so every other pool
    /// user in the process is affected too.
    /// </summary>
    public ComputerStateChecker(ComputerSynchronizer model, int nMinThreads, int nMaxThreads)
    {
        this.model = model;

        // Uses the same count for worker and I/O completion threads. SetMinThreads returns false
        // and changes nothing when the value is above the current maximum, and the return values
        // of both calls are ignored here.
        ThreadPool.SetMinThreads(nMinThreads, nMinThreads);
        ThreadPool.SetMaxThreads(nMaxThreads, nMaxThreads);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Logs the refresh, removes stored computers whose names are not in machines, then checks
    /// every listed name. The same sequence goes to RemoveUnlisted and then to the Select below.
    /// </summary>
    public void RefreshComputers(IEnumerable<string> machines)
    {
        // A null name argument is formatted by string.Format as an empty string.
        DisplayTypeOperation(LogCategory.RefreshAll, null);

        ICollection<Computer> allMachines = model.GetAllComputers();
        model.RemoveUnlisted(machines, allMachines);

        // Each Computer here has only Name set; ID and the status fields keep their default values
        // until Task fills them.
        StartMonitoringMachines
        (
            machines.Select(m => new Computer { Name = m })
        );
    }

    /// <summary>
    /// Checks only computers already stored under the given IDs, without the pruning that
    /// RefreshComputers does.
    /// </summary>
    public void RefreshComputersById(IEnumerable<int> ids)
    {
        IEnumerable<Computer> workingMachines = model.GetComputersByIds(ids);

        // A null lookup result is logged under the RemoveMachine category and nothing is checked.
        // An empty, non-null result still goes through StartMonitoringMachines, which returns at
        // once with zero tasks.
        if (workingMachines == null)
        {
            DisplayTypeOperation(LogCategory.RemoveMachine, string.Empty);
            return;
        }

        StartMonitoringMachines(workingMachines);
    }

    /// <summary>
    /// Blocks the caller until every work item it managed to queue has finished. The counter is
    /// reset first, so a new batch never counts completions from an earlier one.
    /// </summary>
    private void StartMonitoringMachines(IEnumerable<Computer> machines)
    {
        completedTasks = 0;
        int tasks = 0;

        foreach (Computer computer in machines)
        {
            // Each worker gets its own copy, so the status fields Task writes never touch the
            // caller's objects. It also means no two threads share one Computer instance.
            Computer machine = new Computer(computer.ID, computer.Name, computer.CurrentStatus, computer.CurrentStatusString, computer.HasBlockedDevice, computer.AdditionalInfo);

            // A failed queue attempt is logged and not counted in tasks, so the wait below does
            // not wait for an item that will never run.
            if (!ThreadPool.QueueUserWorkItem(Task, machine))
            {
                DisplayTypeOperation(LogCategory.AgentQueueingFailed, computer.Name);
            }
            else
            {
                ++tasks;
            }
        }

        // Polls with a doubling sleep of 1, 2, 4, 8 ms and so on. For example, after ten polls the
        // next sleep is 1024 ms. With zero queued tasks the condition is false at once and no
        // sleep happens.
        for (int i = 1; tasks != completedTasks; i *= 2)
        {
            Thread.Sleep(i);
        }
        // Reached only after the count of finished items equals the count queued.
        Trace.WriteLine(StringDecoder.Decode(-1224110078));
    }

    // thread start function
    private void Task(object machine)
    {
        // Collects every message for this one machine and writes them in a single Trace.Write in
        // the finally block. This keeps lines from parallel workers from mixing together.
        StringBuilder strbDebugMessage = new StringBuilder();
        if (DEBUG)
        {
            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109953));
        }

        try
        {
            // A state object that is not a Computer gives null here rather than an exception.
            Computer c = machine as Computer;

            if (c == null)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110015));
                // This early return still passes through finally, so the completion counter is
                // incremented and the waiting caller is not held up.
                return;
            }

            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109919) + c.Name + StringDecoder.Decode(-1224109945));

            // For example, machine "PC01" gives the template formatted with "PC01" as the state
            // file path.
            string strStateFile = String.Format(m_sPathTemplate, c.Name);

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109837) + strStateFile);
            }

            // usbBlocker stays null unless the state file is parsed. xmlContent keeps the raw file
            // text for later traces and for AdditionalInfo on success.
            USBBlockerState usbBlocker = null;
            string xmlContent = string.Empty;

            // Exceptions from the file checks, reads and installer calls in this block go to the
            // two catch blocks below. Both of those save a status.
            try
            {
                // Opens and closes the file only to find out whether access is denied. Any other
                // failure, such as a missing file, is swallowed so the existence check below
                // decides what to do.
                try
                {
                    FileStream probeStream = File.OpenRead(strStateFile);
                    probeStream.Close();
                }
                catch (UnauthorizedAccessException)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109855) + Environment.UserDomainName + StringDecoder.Decode(-1224106406) + Environment.UserName);
                    // The status text names the running account as domain and user joined by a
                    // decoded separator, so an operator knows which account lacks rights.
                    c.CurrentStatusString = c.AdditionalInfo = string.Format(StatusMessages.GetAdministrativeRightsRequired(), Environment.UserDomainName + StringDecoder.Decode(-1224106406) + Environment.UserName);
                    c.CurrentStatus = Computer.Status.Unspecified;
                    c.HasBlockedDevice = false;

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109863) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                    }
                    model.SaveComputer(c);

                    return;
                }
                catch
                {
                }

                // A denied directory can also make File.Exists return false, but a denial was
                // already handled by the probe above.
                bool stateFileExists = File.Exists(strStateFile);

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(strStateFile + StringDecoder.Decode(-1224109279) + stateFileExists.ToString());
                }

                // Missing state file: the steps below look at the machine's share and may run the
                // installer. Only a successful install whose state file then appears falls through
                // to the reading code after this block.
                if (!stateFileExists)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109306));
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109200) + c.Name + StringDecoder.Decode(-1224109132));
                    }

                    /* shared folder is Accessible */
                    bool isDirectoryAccessible = Directory.Exists(String.Format(StringDecoder.Decode(-1224109676), c.Name));

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(String.Format(StringDecoder.Decode(-1224109676), c.Name) + StringDecoder.Decode(-1224109124) + isDirectoryAccessible.ToString());
                    }

                    if (!isDirectoryAccessible)
                    {
                        // Attempts an explicit network connection with a timeout argument of 1000
                        // and reports the failure reason through the out parameter.
                        NetworkPathResolver resolver = new NetworkPathResolver();
                        bool bConnected = resolver.Connect(c.Name, 1000, out string failureReason);

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109164) + failureReason);
                        }

                        if (!bConnected)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109183));
                            c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetFailedToConnectString();
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.HasBlockedDevice = false;

                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109109) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }

                            model.SaveComputer(c);
                            return;
                        }

                        // A successful connection still ends this pass: the machine is recorded as
                        // needing administrative rights for the current account and is not checked
                        // further.
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109526));
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109855) + Environment.UserName);
                        }

                        c.CurrentStatusString = c.AdditionalInfo = string.Format(StatusMessages.GetAdministrativeRightsRequired(), Environment.UserDomainName + StringDecoder.Decode(-1224106406) + Environment.UserName);
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.HasBlockedDevice = false;

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109447) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                        }

                        model.SaveComputer(c);
                        return;
                    }

                    // A second per-machine directory probe. When it exists, the machine is marked
                    // for reinstallation and the installer is not run.
                    bool bRightsMissed = Directory.Exists(String.Format(StringDecoder.Decode(-1224109480), c.Name));
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(String.Format(StringDecoder.Decode(-1224109480), c.Name) + StringDecoder.Decode(-1224109124) + bRightsMissed.ToString());
                    }

                    if (Directory.Exists(String.Format(StringDecoder.Decode(-1224109480), c.Name)))
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109419));

                        c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.HasBlockedDevice = false;
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109335) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                        }
                        model.SaveComputer(c);

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109368));
                            Trace.WriteLine(strbDebugMessage.ToString());
                        }

                        return;
                    }

                    /* agent is installed with some problem */
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110828));

                    // This reinstall status is set before the deployment choice below. It is what
                    // gets saved on the non-empty deployment path, unless the name is in the
                    // persisted list.
                    c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                    c.CurrentStatus = Computer.Status.Unspecified;
                    c.HasBlockedDevice = false;

                    // An empty deployment setting means this checker runs the installer itself.
                    // Any other value goes to the else branch, which only records the status.
                    if (ProfileSettings.GetDeploymentSetting().Length == 0)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110767));
                        // Either value being null stops the install. The name is then added to the
                        // persisted list and the failure text is saved.
                        string installerPath = ScriptRunner.GetInstallerPath();
                        string installerArguments = ScriptRunner.GetInstallerArguments();

                        if (installerPath == null)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                            // Single and double quotes in the stored message are replaced with
                            // spaces.
                            c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerPathMissing()).Replace('\'', ' ').Replace('"', ' ');
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.HasBlockedDevice = false;
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110611) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            // Recording the name keeps later passes on the non-empty deployment
                            // path from overwriting this stored failure.
                            PersistedList.AddItem(c.Name);
                            return;
                        }

                        if (installerArguments == null)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                            c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerArgumentsMissing();
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.HasBlockedDevice = false;
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111072) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            PersistedList.AddItem(c.Name);
                            return;
                        }

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111101) + installerPath);
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110985) + installerArguments);
                        }

                        // Runs the installer against the named machine. Failure is judged only by
                        // a non-empty installError; the output text is traced only under DEBUG.
                        string installOutput = ScriptRunner.Run(installerPath, string.Empty, installerArguments, c.Name, out bool installed, out string installError);
                        if (!string.IsNullOrEmpty(installError))
                        {
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(installOutput);
                            }
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + installError).Replace('\'', ' ').Replace('"', ' ');
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110983) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            PersistedList.AddItem(c.Name);
                            return;
                        }

                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111016));
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                        }
                        // A successful run takes the name off the persisted list before the state
                        // file is checked again.
                        PersistedList.RemoveMatching(c.Name);

                        // If the installer ran but the state file has still not appeared, the
                        // machine stays marked for reinstallation and its name is recorded. If the
                        // file is now there, control leaves this block and the file is read below.
                        if (!File.Exists(strStateFile))
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110947));
                            c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.HasBlockedDevice = false;
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110858) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            PersistedList.AddItem(c.Name);
                            return;
                        }
                    }
                    else
                    {
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110871));
                        }
                        // Names on the persisted list are not saved here, so the record stored by
                        // the earlier install attempt is kept. The method returns either way.
                        if (!PersistedList.ContainsItem(c.Name))
                        {
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110900));
                            }
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110289) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                        }
                        return;
                    }
                }

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110322));
                }

                // Created before the read because the same manager parses the text below once the
                // XML proves well-formed.
                StateManager<StateOfAgent> stateMgr = new StateManager<StateOfAgent>(new StateOfAgent());
                // The whole file is read into a string once. The text is then parsed twice from
                // memory and reused for traces and for AdditionalInfo.
                FileStream stateStream = File.OpenRead(strStateFile);
                StreamReader stateReader = new StreamReader(stateStream);
                xmlContent = stateReader.ReadToEnd();
                stateReader.Close();
                stateStream.Close();

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(xmlContent);
                }

                // Separates two failures. Text that is not well-formed XML leads to the
                // invalid-state-file status. Well-formed XML that the state manager cannot read
                // leads to the reinstall path.
                bool bValidState = true;
                try
                {
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110216));
                    }

                    XmlDocument stateDocument = new XmlDocument();
                    // With no resolver, external resources referenced from the document are not
                    // fetched during Load.
                    stateDocument.XmlResolver = null;
                    // Encoding.ASCII turns every non-ASCII character into '?', so the text is
                    // checked as ASCII, not in its on-disk encoding.
                    stateDocument.Load(new MemoryStream(Encoding.ASCII.GetBytes(xmlContent)));

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110245));
                    }
                }
                catch (Exception exc)
                {
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110155) + exc.ToString());
                    }

                    bValidState = false;
                }

                if (bValidState)
                {
                    try
                    {
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110161));
                        }

                        // The parse reads from a fresh stream over the same ASCII bytes. A state
                        // without a blocker section leaves usbBlocker null, which is handled after
                        // the try blocks.
                        StateOfAgent agentState = stateMgr.ReadState(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(xmlContent))));
                        usbBlocker = agentState.USBBlockerState;

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                        }
                    }
                    catch
                    {
                        // An unreadable but well-formed state goes through the same install steps
                        // as a missing file. After a successful install, though, the file is not
                        // checked again: the name is added to the persisted list and the reinstall
                        // status is saved.
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110202));
                        c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.HasBlockedDevice = false;

                        if (ProfileSettings.GetDeploymentSetting().Length == 0)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110767));
                            string installerPath = ScriptRunner.GetInstallerPath();
                            string installerArguments = ScriptRunner.GetInstallerArguments();

                            if (installerPath == null)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                                c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerPathMissing()).Replace('\'', ' ').Replace('"', ' ');
                                c.CurrentStatus = Computer.Status.Unspecified;
                                c.HasBlockedDevice = false;
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110117) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                                }
                                model.SaveComputer(c);
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                                }
                                PersistedList.AddItem(c.Name);
                                return;
                            }

                            if (installerArguments == null)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                                c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerArgumentsMissing();
                                c.CurrentStatus = Computer.Status.Unspecified;
                                c.HasBlockedDevice = false;
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110534) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                                }
                                model.SaveComputer(c);
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                                }
                                PersistedList.AddItem(c.Name);
                                return;
                            }

                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111101) + installerPath);
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110985) + installerArguments);
                            }

                            string installOutput = ScriptRunner.Run(installerPath, string.Empty, installerArguments, c.Name, out bool installed, out string installError);
                            if (!string.IsNullOrEmpty(installError))
                            {
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(installOutput);
                                }
                                c.CurrentStatus = Computer.Status.Unspecified;
                                c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + installError).Replace('\'', ' ').Replace('"', ' ');
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110563) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                                }
                                model.SaveComputer(c);
                                if (DEBUG)
                                {
                                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                                }
                                PersistedList.AddItem(c.Name);
                                return;
                            }

                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110468));
                            // Only AdditionalInfo is set here; CurrentStatusString already holds
                            // the reinstall text set when this catch began.
                            c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                            c.CurrentStatus = Computer.Status.Unspecified;
                            c.HasBlockedDevice = false;
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110522) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                            }
                            PersistedList.AddItem(c.Name);
                            return;
                        }

                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110871));
                        }
                        // Non-empty deployment setting: as with the missing-file case, names
                        // already on the persisted list are not saved again.
                        if (!PersistedList.ContainsItem(c.Name))
                        {
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110900));
                            }
                            if (DEBUG)
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110407) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                            }
                            model.SaveComputer(c);
                        }
                        return;
                    }
                }
                else
                {
                    // Ill-formed XML is never sent to the installer; only the invalid-state-file
                    // status is saved.
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110440));
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110357) + xmlContent);
                    }

                    c.CurrentStatusString = StatusMessages.GetInvalidStateFile();
                    c.CurrentStatus = Computer.Status.Unspecified;
                    c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetInvalidStateFile();
                    c.HasBlockedDevice = false;

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110397) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                    }
                    model.SaveComputer(c);
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                }
                PersistedList.RemoveMatching(c.Name);

                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109855) + Environment.UserDomainName + StringDecoder.Decode(-1224106406) + Environment.UserName);
                c.AdditionalInfo = string.Format(StatusMessages.GetAdministrativeRightsRequired(), Environment.UserDomainName + StringDecoder.Decode(-1224106406) + Environment.UserName);
                c.CurrentStatus = Computer.Status.Unspecified;
                c.HasBlockedDevice = false;

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111838) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                }
                model.SaveComputer(c);
                return;
            }
            catch (Exception exc)
            {
                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                }
                PersistedList.RemoveMatching(c.Name);

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111867) + exc.ToString());
                }

                c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetGenericError() + StringDecoder.Decode(-1224111751) + exc.Message;
                c.CurrentStatus = Computer.Status.Unspecified;
                c.HasBlockedDevice = false;

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111775) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString + c.AdditionalInfo);
                }
                model.SaveComputer(c);
                return;
            }

            // Reached when the state parsed but had no blocker section. The raw XML goes only into
            // the trace.
            if (usbBlocker == null)
            {
                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                }
                PersistedList.RemoveMatching(c.Name);

                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111808) + c.Name);
                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110357) + xmlContent);
                }

                c.CurrentStatusString = StatusMessages.GetInvalidStateFile();
                c.CurrentStatus = Computer.Status.Unspecified;
                c.HasBlockedDevice = false;

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111739) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                }
                model.SaveComputer(c);
                return;
            }

            // An update is needed when the version text is null, empty, cannot be parsed, or is
            // lower than this assembly's version. For example, "abc" throws in the Version
            // constructor and ends in the catch.
            bool bNeedUpdate = false;
            if (usbBlocker.Version.Version == null)
            {
                bNeedUpdate = true;
            }
            else if (usbBlocker.Version.Version == string.Empty)
            {
                bNeedUpdate = true;
            }
            else
            {
                try
                {
                    Version stateVersion = new Version(usbBlocker.Version.Version);

                    if (stateVersion.CompareTo(Assembly.GetExecutingAssembly().GetName().Version) < 0)
                    {
                        bNeedUpdate = true;
                    }
                }
                catch
                {
                    bNeedUpdate = true;
                }
            }

            // Same install steps as for a missing file. The difference is that a successful run
            // removes the name from the list and saves the reinstall status without reading the
            // state file again.
            if (bNeedUpdate)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111644) + usbBlocker.Version.Version + StringDecoder.Decode(-1224111662));
                c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                c.CurrentStatus = Computer.Status.Unspecified;
                c.HasBlockedDevice = false;

                if (ProfileSettings.GetDeploymentSetting().Length == 0)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110767));
                    string installerPath = ScriptRunner.GetInstallerPath();
                    string installerArguments = ScriptRunner.GetInstallerArguments();

                    if (installerPath == null)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                        // Only AdditionalInfo changes; CurrentStatusString keeps the reinstall
                        // text set at the start of this branch.
                        c.AdditionalInfo = StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerPathMissing();
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.HasBlockedDevice = false;
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111666) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                        }
                        model.SaveComputer(c);
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                        }
                        PersistedList.AddItem(c.Name);
                        return;
                    }

                    if (installerArguments == null)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110679));
                        c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + StatusMessages.GetInstallerArgumentsMissing()).Replace('\'', ' ').Replace('"', ' ');
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.HasBlockedDevice = false;
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224112095) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                        }
                        model.SaveComputer(c);
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                        }
                        PersistedList.AddItem(c.Name);
                        return;
                    }

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111101) + installerPath);
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110985) + installerArguments);
                    }

                    string installOutput = ScriptRunner.Run(installerPath, string.Empty, installerArguments, c.Name, out bool installed, out string installError);
                    if (!string.IsNullOrEmpty(installError))
                    {
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(installOutput);
                        }
                        c.CurrentStatus = Computer.Status.Unspecified;
                        c.CurrentStatusString = c.AdditionalInfo = (StatusMessages.GetInstallationFailed() + installError).Replace('\'', ' ').Replace('"', ' ');
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224112128) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                        }
                        model.SaveComputer(c);
                        if (DEBUG)
                        {
                            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110644));
                        }
                        PersistedList.AddItem(c.Name);
                        return;
                    }

                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111016));
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
                    }
                    PersistedList.RemoveMatching(c.Name);

                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110947));
                    c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetAgentReinstallationRequired();
                    c.CurrentStatus = Computer.Status.Unspecified;
                    c.HasBlockedDevice = false;
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224112029) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                    }
                    model.SaveComputer(c);
                    return;
                }

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110871));
                }
                // With a non-empty deployment setting, the reinstall status is saved only for
                // names not on the persisted list. Listed names keep the record from the earlier
                // attempt.
                if (!PersistedList.ContainsItem(c.Name))
                {
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110900));
                    }
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224112062) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                    }
                    model.SaveComputer(c);
                }
                return;
            }

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224110915));
            }
            // A current agent version clears any install record for the machine.
            PersistedList.RemoveMatching(c.Name);

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111963));
            }

            // Ok status, with the full state XML kept in AdditionalInfo so it can be shown later.
            c.CurrentStatus = Computer.Status.Ok;
            c.AdditionalInfo = xmlContent;
            c.CurrentStatusString = StatusMessages.AtMachineOk();

            // ORs the Blocked flag of every device, starting from false. An empty device list
            // gives false; flags false, true, false give true.
            c.HasBlockedDevice = usbBlocker.Environ.Devices.Aggregate(
                seed: false,
                func: (current, next) =>
                {
                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111984) + next.DeviceID + StringDecoder.Decode(-1224111998) + next.Blocked.ToString());
                    }

                    return current |= next.Blocked;
                }
            );

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111885));
            }

            DateTime dtMonitoring;
            // Parses the timestamp in one exact format with culture-independent format info. Text
            // that does not match skips to the invalid-state-file status at the end.
            if (DateTime.TryParseExact(usbBlocker.Monitoring.Time, XSGlobals.sDateFormat, new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal, out dtMonitoring))
            {
                // With AssumeUniversal alone the parsed value comes back as local time, so it is
                // converted back to UTC before the age is measured.
                dtMonitoring = dtMonitoring.ToUniversalTime();
                // A state older than 40 minutes is treated as not updated. For example, a
                // timestamp of 10:00 UTC checked at 10:41 is 41 minutes old, which is stale;
                // checked at 10:40 it is exactly 40 and still counts as fresh.
                if ((DateTime.Now.ToUniversalTime() - dtMonitoring).TotalMinutes > 40.0)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111891));

                    // Tries the first per-machine debug file path, then a second one. It reads the
                    // first that exists, with FileShare.ReadWrite so a file another process is
                    // writing can still be opened.
                    if (DEBUG_MODE)
                    {
                        try
                        {
                            string strDebugFileName = String.Format(StringDecoder.Decode(-1224111310), c.Name);
                            if (!File.Exists(strDebugFileName))
                            {
                                strDebugFileName = String.Format(StringDecoder.Decode(-1224111256), c.Name);
                            }

                            if (!File.Exists(strDebugFileName))
                            {
                                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111228));
                            }
                            else
                            {
                                Stream stream = File.Open(strDebugFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                StreamReader reader = new StreamReader(stream);
                                string strContentFile = reader.ReadToEnd();
                                strbDebugMessage.AppendLine(strContentFile);
                            }
                        }
                        catch (Exception exc)
                        {
                            strbDebugMessage.AppendLine(exc.ToString());
                        }
                    }

                    // Replaces the raw XML in AdditionalInfo with the not-updated message.
                    // HasBlockedDevice keeps the value computed from the devices.
                    c.AdditionalInfo = c.CurrentStatusString = StatusMessages.GetNotAnUpdatedState();
                    c.CurrentStatus = Computer.Status.Unspecified;

                    if (DEBUG)
                    {
                        strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111110) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                    }

                    model.SaveComputer(c);
                    return;
                }

                if (DEBUG)
                {
                    strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111588) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
                }

                // Fresh state: saves the Ok status, device flag and raw XML set above.
                model.SaveComputer(c);

                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109919) + c.Name + StringDecoder.Decode(-1224111489));
                return;
            }

            // Reached only when the monitoring time failed to parse.
            strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111139));
            c.CurrentStatusString = c.AdditionalInfo = StatusMessages.GetInvalidStateFile();
            c.CurrentStatus = Computer.Status.Unspecified;

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111555) + c.AdditionalInfo + StringDecoder.Decode(-1224109256) + c.CurrentStatusString);
            }

            model.SaveComputer(c);
        }
        catch (Exception exc)
        {
            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111867) + exc.ToString());
            }
            else
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111529));
            }
        }
        finally
        {
            // Runs on every exit from Task, including each early return.
            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224111539) + completedTasks.ToString());
            }

            // Counting every exit keeps StartMonitoringMachines' wait loop in step with the number
            // of items queued.
            Interlocked.Increment(ref completedTasks);

            if (DEBUG)
            {
                strbDebugMessage.AppendLine(StringDecoder.Decode(-1224109368));
            }

            // Write, not WriteLine, because every line in the builder already ends with a line
            // break.
            Trace.Write(strbDebugMessage.ToString());
        }
    }

    /// <summary>
    /// Picks a format string by category and fills its first placeholder with strName.
    /// AgentQueueingFailed has no case, so it uses the default format.
    /// </summary>
    private static void DisplayTypeOperation(LogCategory taskType, string strName)
    {
        string fmtStringName;

        switch (taskType)
        {
            case LogCategory.StartStop:
                fmtStringName = StringDecoder.Decode(-1224111456);
                break;

            case LogCategory.RestartWmiService:
                fmtStringName = StringDecoder.Decode(-1224111374);
                break;

            case LogCategory.RestartSkAgent:
                fmtStringName = StringDecoder.Decode(-1224112846);
                break;

            case LogCategory.RebootMachine:
                fmtStringName = StringDecoder.Decode(-1224112781);
                break;

            case LogCategory.RemoveMachine:
                fmtStringName = StringDecoder.Decode(-1224112824);
                break;

            case LogCategory.DeploySkAgentScript:
                fmtStringName = StringDecoder.Decode(-1224112756);
                break;

            case LogCategory.RefreshAll:
                fmtStringName = StringDecoder.Decode(-1224112657);
                break;

            case LogCategory.DeployScript:
                fmtStringName = StringDecoder.Decode(-1224112696);
                break;

            default:
                fmtStringName = StringDecoder.Decode(-1224113122);
                break;
        }

        Trace.WriteLine(string.Format(fmtStringName, strName));
    }

    #endregion
}
