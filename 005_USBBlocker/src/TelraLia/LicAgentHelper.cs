using System.Collections.Generic;
using System.Diagnostics;
using PrivaLio;

namespace TelraLia
{
    /// <summary>Who checked a licence.</summary>
    public enum LicTesterEnum { LogicModule }

    /// <summary>
    /// Licence checks of the agents. Whether a product is the full version is whether a licence is
    /// stored for it (AD_Utils.IsFullVersion); whether it is licensed is its LicenseHelper's check,
    /// which no licence passes here (none ships and none is made): every check answers unlicensed.
    /// </summary>
    public static class LicAgentHelper
    {
        public class LicenseInfoQuery
        {
            public AgentProduct Product;
            public bool ShowGUI;
            public bool CopyLicenseFromPolicy;
        }

        /// <summary>
        /// Sets the product's full-version flag and licence helper, and answers the helper's check.
        /// A licence is not copied from the policy: the flag is accepted and nothing is copied.
        /// </summary>
        public static bool CheckLicenseOfAgent(AgentProduct product, bool showGui, bool copyLicenseFromPolicy)
        {
            product.m_bFullVersion = AD_Utils.IsFullVersion(product.productcode, product.pathLicenseTargetHKLM);
            product.m_lh = new LicenseHelper(product.productcode, product.productname, product.productshortcode, showGui, product.m_bFullVersion, 4, 0);
            bool licensed = product.m_lh.CheckLicense();
            Trace.TraceInformation(product.productname + " licensed: " + licensed);
            return licensed;
        }

        /// <summary>
        /// One line for each product that the check finds licensed; empty when none is.
        /// </summary>
        public static string GetNewLicenseInfo(List<LicenseInfoQuery> queries)
        {
            string info = string.Empty;
            foreach (LicenseInfoQuery query in queries)
            {
                if (CheckLicenseOfAgent(query.Product, query.ShowGUI, query.CopyLicenseFromPolicy))
                    info += query.Product.productname + ": licensed" + System.Environment.NewLine;
            }
            return info;
        }

        /// <summary>
        /// Audits a failed licence check (licence event 1043).
        /// </summary>
        public static void AuditLic(AgentProduct product, bool licensed, LicTesterEnum tester)
        {
            Trace.TraceInformation(tester + ": " + product.productname + " licensed: " + licensed);
            try
            {
                if (!licensed)
                    AuditEvents.AuditInfo.ai.SetAudit(product.productEventSource, EventLogEntryType.Warning, 1043, 0, product.productname);
            }
            catch (System.Exception e)
            {
                // Never thrown to the caller, whose licence check must not end in its exception path.
                Trace.TraceError("Licence audit: " + e.Message);
            }
        }
    }
}
