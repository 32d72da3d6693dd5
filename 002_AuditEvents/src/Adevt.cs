using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AuditEvents
{
    /// <summary>
    /// One audit event as the event files keep it: the event's own strings, not its message.
    /// </summary>
    public class AdevtEvent
    {
        public string user = string.Empty;
        public string sid = string.Empty;
        public string domain = string.Empty;
        public string eventSource;
        public readonly DateTime time = DateTime.UtcNow;
        public readonly EventLogEntryType type;
        public readonly int id;
        public readonly short category;
        public readonly string[] strings;

        public AdevtEvent(EventLogEntryType type, int id, short category, string text)
            : this(type, id, category, new string[] { text })
        {
        }

        public AdevtEvent(EventLogEntryType type, int id, short category, string[] strings)
        {
            this.type = type;
            this.id = id;
            this.category = category;
            this.strings = strings;
        }
    }

    /// <summary>
    /// The audit event files (.adevt): each event is appended as an XML element to the first file
    /// under the size limit; when all are full, the one written longest ago is emptied and used,
    /// so the files always hold the latest events.
    /// </summary>
    public class AdevtManager
    {
        private readonly List<string> paths;

        /// <summary>
        /// Source of the events that name none.
        /// </summary>
        public string eventSource = string.Empty;

        public AdevtManager(List<string> paths)
        {
            this.paths = paths;
        }

        public void SaveEvent(AdevtEvent ev, int maxBytes)
        {
            lock (this)
            {
                string path = paths.Find(p => !File.Exists(p) || new FileInfo(p).Length < maxBytes);
                if (path == null)
                {
                    path = paths[0];
                    foreach (string p in paths)
                        if (File.GetLastWriteTimeUtc(p) < File.GetLastWriteTimeUtc(path))
                            path = p;
                    File.Delete(path);
                }
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                using (StreamWriter file = new StreamWriter(path, true))
                {
                    using (XmlWriter writer = XmlWriter.Create(file, settings))
                    {
                        writer.WriteStartElement("Event");
                        writer.WriteAttributeString("Time", ev.time.ToString("o", CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Type", ev.type.ToString());
                        writer.WriteAttributeString("Id", ev.id.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Category", ev.category.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Source", string.IsNullOrEmpty(ev.eventSource) ? eventSource : ev.eventSource);
                        writer.WriteAttributeString("Domain", ev.domain);
                        writer.WriteAttributeString("User", ev.user);
                        writer.WriteAttributeString("Sid", ev.sid);
                        foreach (string s in ev.strings)
                            writer.WriteElementString("String", s);
                        writer.WriteEndElement();
                    }
                    file.WriteLine();
                }
            }
        }
    }
}
