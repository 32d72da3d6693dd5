using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using DBManager;
using Microsoft.Win32;
using PrivaLio;

/// <summary>
/// The monitoring service. At its start it opens the database (DBManager) and creates the
/// computer list (ComputerSynchronizer) and the state checker; then it carries out the refresh
/// requests of the web services (021 StatusListService.RunDBRequest), which come as the value
/// UpdateRequest of HKLM\Software\EllaVan\USBBlocker and are deleted once done: a request naming
/// IDs ("... WHERE ID=-1 OR ID=n") checks those stored computers; any other ("SELECT * FROM
/// COMPUTER", or empty for all) checks every computer of the domain and drops the others.
/// </summary>
internal sealed class MonitoringService : ServiceBase
{
    private const string RequestKey = "Software\\EllaVan\\USBBlocker";
    private const string RequestValue = "UpdateRequest";

    private ComputerStateChecker checker;
    private Thread requests;
    private volatile bool stopping;

    private static void Main()
    {
        ServiceBase.Run(new MonitoringService());
    }

    public MonitoringService()
    {
        ServiceName = "USBBlockerMonitoring";
    }

    protected override void OnStart(string[] args)
    {
        TraceHelper.InitTracing();
        try
        {
            checker = new ComputerStateChecker(new ComputerSynchronizer(new DatabaseInstance()), 10, 50);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("The service can't start: " + ex);
            throw;
        }
        stopping = false;
        requests = new Thread(HandleRequests);
        requests.Start();
    }

    protected override void OnStop()
    {
        stopping = true;
        requests.Join();
    }

    private void HandleRequests()
    {
        while (!stopping)
        {
            string request;
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RequestKey))
                request = key == null ? null : key.GetValue(RequestValue) as string;
            if (request != null)
            {
                try
                {
                    Run(request);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Update request '" + request + "' failed: " + ex);
                }
                // A request that came in meanwhile stays for the next round.
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RequestKey, true))
                {
                    if (key != null && request == key.GetValue(RequestValue) as string)
                        key.DeleteValue(RequestValue, false);
                }
            }
            Thread.Sleep(1000);
        }
    }

    private void Run(string request)
    {
        if (request.Contains("WHERE"))
            checker.RefreshComputersById(Regex.Matches(request, @"ID=(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList());
        else
            checker.RefreshComputers(DomainComputers());
    }

    /// <summary>The names of the computer accounts of this computer's domain.</summary>
    private static List<string> DomainComputers()
    {
        List<string> names = new List<string>();
        using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(), "(objectCategory=computer)", new string[] { "name" }))
        using (SearchResultCollection results = searcher.FindAll())
        {
            foreach (SearchResult result in results)
                names.Add((string)result.Properties["name"][0]);
        }
        return names;
    }
}
