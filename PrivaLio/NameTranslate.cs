using System;
using System.Collections.Generic;

namespace PrivaLio
{
    /// <summary>
    /// Directory names in their two forms: canonical (corp.example.com/Sales/East) and
    /// distinguished (OU=East,OU=Sales,DC=corp,DC=example,DC=com).
    /// </summary>
    public static class NameTranslate
    {
        /// <summary>
        /// The first part is the domain's DNS name, each further part an organizational unit
        /// inside the one before. An empty name gives an empty result.
        /// </summary>
        public static string ConvertCanonicalToDistinguished(string canonicalName)
        {
            string[] parts = (canonicalName ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new List<string>();
            for (int i = parts.Length - 1; i > 0; i--)
                names.Add("OU=" + parts[i]);
            if (parts.Length > 0)
                foreach (string dc in parts[0].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                    names.Add("DC=" + dc);
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// The reverse: DC parts make the domain, OU and CN parts the path inside it.
        /// </summary>
        public static string ConvertDistinguishedToCanonical(string distinguishedName)
        {
            List<string> domain = new List<string>();
            List<string> path = new List<string>();
            foreach (string part in (distinguishedName ?? string.Empty).Split(','))
            {
                string trimmed = part.Trim();
                int eq = trimmed.IndexOf('=');
                if (eq < 0)
                    continue;
                if (trimmed.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                    domain.Add(trimmed.Substring(eq + 1));
                else
                    path.Insert(0, trimmed.Substring(eq + 1));
            }
            path.Insert(0, string.Join(".", domain.ToArray()));
            return string.Join("/", path.ToArray());
        }
    }
}
