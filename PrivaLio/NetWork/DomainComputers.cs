using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace PrivaLio.NetWork
{
    /// <summary>
    /// The computer accounts of a domain or of some of its organizational units, read from the
    /// directory, and helpers that compare computer names in their different forms (NAME,
    /// name.domain.com, DOMAIN\NAME$).
    /// </summary>
    public static class DomainComputers
    {
        /// <summary>
        /// Computers of the domain (the computer's own one when empty). fullNames gives their DNS
        /// names (name.domain.com) where the directory holds one, else their short names.
        /// </summary>
        public static IEnumerable<string> GetDomainComputers(string domain, bool fullNames = false)
        {
            List<string> computers = new List<string>();
            using (DirectoryEntry root = string.IsNullOrEmpty(domain) ? new DirectoryEntry() : new DirectoryEntry("LDAP://" + domain))
                AddComputers(root, fullNames, computers);
            return computers;
        }

        /// <summary>
        /// Computers in the organizational units, given by canonical name (domain.com/Unit/Sub),
        /// and in the units below them; each computer once.
        /// </summary>
        public static IEnumerable<string> GetOUsComputers(List<string> canonicalOUs, bool fullNames = false)
        {
            List<string> computers = new List<string>();
            foreach (string ou in canonicalOUs)
            {
                if (ou.Trim().Length == 0)
                    continue;
                string domain = ou.Split('/')[0];
                using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domain + "/" + NameTranslate.ConvertCanonicalToDistinguished(ou)))
                    AddComputers(root, fullNames, computers);
            }
            return computers;
        }

        /// <summary>
        /// The computers less the excluded ones; names match whatever form either list uses.
        /// </summary>
        public static IEnumerable<string> FilterComputers(IEnumerable<string> computers, IEnumerable<string> excluded)
        {
            System.Collections.Generic.HashSet<string> skip = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in excluded)
                skip.Add(ShortName(name));
            List<string> result = new List<string>();
            foreach (string name in computers)
                if (!skip.Contains(ShortName(name)))
                    result.Add(name);
            return result;
        }

        /// <summary>
        /// The names without their DNS domain: name.domain.com becomes name.
        /// </summary>
        public static IEnumerable<string> RemoveDomainSuffixes(IEnumerable<string> computers)
        {
            List<string> result = new List<string>();
            foreach (string name in computers)
            {
                int dot = name.IndexOf('.');
                result.Add(dot < 0 ? name : name.Substring(0, dot));
            }
            return result;
        }

        private static string ShortName(string name)
        {
            string shortName = name.Substring(name.LastIndexOf('\\') + 1).TrimEnd('$');
            int dot = shortName.IndexOf('.');
            return dot < 0 ? shortName : shortName.Substring(0, dot);
        }

        private static void AddComputers(DirectoryEntry root, bool fullNames, List<string> computers)
        {
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=computer)", new[] { "cn", "dNSHostName" }, SearchScope.Subtree))
            {
                searcher.PageSize = 1000;
                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        string name = fullNames && result.Properties["dNSHostName"].Count > 0
                            ? (string)result.Properties["dNSHostName"][0]
                            : (string)result.Properties["cn"][0];
                        if (!computers.Contains(name))
                            computers.Add(name);
                    }
                }
            }
        }
    }
}
