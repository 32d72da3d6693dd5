/*
 * Deploys agents to domain computers. InstallAgents prepares the agent libraries from a remote
 * path, then walks the names yielded by GetCompList, calling AgentInstaller.RemoteInstall on each
 * and advancing the progress handler. Names come from the configured OUs or from the whole domain,
 * minus exclusions, with the domain suffix added where it is missing. A static StringBuilder is
 * passed to every RemoteInstall call and logged after the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaLio.NetWork;
using PrivaLio;
using System.Windows.Forms;
using System.Text;


namespace WELVEVIK
{
    class AgnetsInstaller
    {
        /// <summary>
        /// Progress units split evenly over all computers; e.g. 10 computers give a step of 3.0.
        /// </summary>
        static readonly double maxValProgrBar = 30.0;
        /// <summary>
        /// Static, so every instance shares it; nothing in this class clears it.
        /// </summary>
        static StringBuilder errInfo = new StringBuilder();

        readonly TaskInfo ptinfo;
        IProgressHandler ciProgress;

        double step_progr = 0.0;

        double current_progr = 0.0;

        internal AgnetsInstaller(TaskInfo ti, IProgressHandler prh)
        {
            this.ptinfo = ti;
            ciProgress = prh;
        }

        internal void InstallAgents()
        {

            if (this.ptinfo != null)
            {
                Trace.TraceInformation(ResourceStrings.GetString(537423137));

                CopyAgentsLibs(TaskInfo.remotePathToInstallAgents);

                // Progress continues from the handler's current value. With a start of 40 and a
                // step of 3.0 it shows 40, 43 and 46 before each install, and the (int) cast turns
                // a 2.5 step into 40, 42 and 45.
                if (ciProgress != null)
                    current_progr = ciProgress.current;

                // GetCompList is an iterator, so its body runs on the first MoveNext. That
                // includes the step calculation, which is therefore done before the first addition
                // below.
                foreach (string cmpName in GetCompList())
                {
                    Trace.TraceInformation(ResourceStrings.GetString(537423352) + cmpName.ToString());
                    UpdateStats(ciProgress, (int)current_progr);

                    InstallOneAgent(cmpName);

                    current_progr += step_progr;
                }
                Trace.TraceInformation($"{ResourceStrings.GetString(537423325)}{errInfo}");
            }
            else
                Trace.TraceInformation(ResourceStrings.GetString(537423307));

            Trace.TraceInformation(ResourceStrings.GetString(537422452));
        }


        void CopyAgentsLibs(string remoteAgentLibPath)
        {
            string dir = ResourceStrings.GetString(537422430);
            Trace.TraceInformation(dir + remoteAgentLibPath + ResourceStrings.GetString(537422382));
            var res = AgentInstaller.Initialize(remoteAgentLibPath, false, true);
        }


        IEnumerable<string> GetCompList()
        {
            IEnumerable<string> tempListComps;
            if (this.ptinfo.bSavePowerOU)
            {
                Trace.WriteLine(ResourceStrings.GetString(537415918));
                tempListComps = DomainComputers.GetOUsComputers(ptinfo.savePowerOUs, true);
            }
            else
            {
                Trace.WriteLine(ResourceStrings.GetString(537415896));
                tempListComps = DomainComputers.GetDomainComputers(ptinfo.strDomainName, true);
            }

            try
            {
                // If the result is not an ICollection<string>, the cast gives null and Count
                // throws, which leaves a zero step. An empty list divides to infinity but yields
                // no names. The count is taken before exclusions are removed.
                step_progr = maxValProgrBar / (tempListComps as ICollection<string>).Count;
            }
            catch (Exception e)
            {
                Trace.TraceError($"{ResourceStrings.GetString(537423205)}{e}");
                step_progr = 0.0;
            }

            tempListComps = DomainComputers.FilterComputers(tempListComps, ptinfo.exclCompsNames);

            foreach (var cmpName in tempListComps)
            {
                // Names that already end in the separator plus the domain, in any case, pass
                // unchanged; all others get it appended.
                if (cmpName.EndsWith(ResourceStrings.GetString(537417892) + ptinfo.strDomainName, StringComparison.OrdinalIgnoreCase))
                    yield return cmpName;
                else
                    yield return cmpName + ResourceStrings.GetString(537417892) + ptinfo.strDomainName;
            }
        }

        bool InstallOneAgent(string computerName)
        {
            string errorString = AgentInstaller.RemoteInstall(computerName, errInfo);

            // A null or empty error string means success; both branches report the same progress
            // value.
            if (String.IsNullOrEmpty(errorString))
            {
                UpdateStats(ciProgress, (int)current_progr);
                Trace.TraceInformation(ResourceStrings.GetString(537422358));
                return true;
            }
            else
            {
                UpdateStats(ciProgress, (int)current_progr);
                Trace.TraceInformation(ResourceStrings.GetString(537422590) + errorString);
                return false;
            }
        }
        private void UpdateStats(IProgressHandler ciProgress, int percent)
        {
            if (ciProgress != null)
                ciProgress.ShowProgress(percent);
        }
    }
}
