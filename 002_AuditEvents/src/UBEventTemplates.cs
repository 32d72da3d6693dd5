using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace AuditEvents
{
    /// <summary>
    /// The message templates of the audit events, from the LocalizedStrings keys event_NNNN.
    /// An event without a template gets an empty message.
    /// </summary>
    public class UBEventTemplates
    {
        /// <summary>
        /// Path of an audit event file: {0} is the Windows folder, {1} the file's number (1 or 2).
        /// </summary>
        public static string adevtPathTemplate = @"{0}\UBAudit{1}.adevt";

        private readonly Dictionary<int, string> templates = new Dictionary<int, string>();

        public UBEventTemplates()
        {
            Regex key = new Regex(@"(?<=^event_0*)\d+$");
            foreach (DictionaryEntry entry in LocalizedStrings.GetResourceManager().GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                Match m = key.Match(entry.Key.ToString());
                if (m.Success)
                    templates[int.Parse(m.Value)] = entry.Value.ToString();
            }
        }

        public string this[int eventId]
        {
            get
            {
                string template;
                return templates.TryGetValue(eventId, out template) ? template : string.Empty;
            }
        }
    }
}
