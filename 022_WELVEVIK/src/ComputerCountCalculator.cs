/*
 * Returns 0 when Program.ti.bSavePower is false. Otherwise it takes the OU or whole-domain
 * computer list, strips domain suffixes, drops excluded names and counts the rest, tracing each
 * counted name on one line.
 */
#region using region
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaLio.NetWork;

#endregion

namespace WELVEVIK
{
	static class ComputerCountCalculator
	{
		public static int CountComputers()
		{
			var ptinfo = WELVEVIK.Program.ti;

			if (!ptinfo.bSavePower)
				return 0;

			IEnumerable<string> listComps;

			if (ptinfo.bSavePowerOU)
			{
				Trace.TraceInformation(ResourceStrings.GetString(537415918));
				listComps = DomainComputers.GetOUsComputers(ptinfo.savePowerOUs, true);
			}
			else
			{
				Trace.TraceInformation(ResourceStrings.GetString(537415896));
				listComps = DomainComputers.GetDomainComputers(ptinfo.strDomainName, true);
			}

			// Both the list and the exclusions go through RemoveDomainSuffixes, so the filter
			// compares names in the same form.
			listComps = DomainComputers.RemoveDomainSuffixes(listComps);

			if (ptinfo.bExclComp)
				listComps = DomainComputers.FilterComputers(listComps, DomainComputers.RemoveDomainSuffixes(ptinfo.exclCompsNames));

			var count = 0;
			Trace.Write(ResourceStrings.GetString(537415861));
			foreach(string cmp in listComps)
			{
				Trace.Write(cmp + ResourceStrings.GetString(537415843));
				count++;
			}
			Trace.WriteLine(String.Empty);
				return count;
		}
	}
}
