/*
 * Keeps a DateTime-keyed table of session values and persists it to one XML file under the common
 * application data folder. Load builds the table from that file through ReadXml, and Save writes
 * it back through WriteXml as alternating date and value elements. Add also keeps a separate list
 * of keys, which GetAllSessionsSorted sorts and hands out, while lookups go through the underlying
 * dictionary. Load returns null on any failure, which the caller treats as having no history.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace WELVEVIK.Reporting
{
    [DefaultMemberAttribute("Item")]
    public class EnergySaved<TValue> : DictionaryBase, IXmlSerializable
    {
        /// <summary>
        /// Shared by Load and Save; the constructor creates its folder if it is missing.
        /// </summary>
        static readonly String path = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Localization.RegisterEllaVanOrg.code), Program.productcode), Localization.WELVEVIK.energySavedDataFilename);
        private XmlSerializer xmlValueSerializer;
        private XmlSerializer xmlDateSerializer;
        private DateTime earliestDate = DateTime.MinValue;
        private readonly List<DateTime> sessionStartDatesList = new List<DateTime>();

        internal EnergySaved()
        {
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            this.xmlDateSerializer = new XmlSerializer(typeof(DateTime));
            this.xmlValueSerializer = new XmlSerializer(typeof(TValue));
        }

        internal void Initialize(DateTime earliestDate)
        {
            this.earliestDate = earliestDate;
        }

        /// <summary>
        /// A new key goes into both the dictionary and the key list. A duplicate key makes
        /// Dictionary.Add throw ArgumentException, and then only the value is replaced, so the list
        /// holds each key once.
        /// </summary>
        internal void Add(DateTime date, TValue value)
        {
            try
            {
                Dictionary.Add(date, value);
                sessionStartDatesList.Add(date);
            }
            catch (ArgumentException)
            {
                Dictionary[date] = value;
            }
        }
       
        /// <summary>
        /// Sorts the key list in place and returns that same list rather than a copy, so changes
        /// made by a caller affect later calls.
        /// </summary>
        internal List<DateTime> GetAllSessionsSorted()
        {
            sessionStartDatesList.Sort();
            return sessionStartDatesList;
        }

        internal TValue GetDataOfSession(DateTime sessionStartdate)
        {
            return GetValue(sessionStartdate);
        }

        /// <summary>
        /// A missing key yields null. Unboxing null into a value-type TValue throws
        /// NullReferenceException, which is mapped here to default(TValue); a reference-type TValue
        /// simply comes back null.
        /// </summary>
        private TValue GetValue(DateTime date)
        {
            try
            {
                return (TValue)Dictionary[date];
            }
            catch (NullReferenceException)
            {
                return default(TValue);
            }
        }

        private void SetValue(DateTime date, TValue value)
        {
            Dictionary[date] = value;
        }

       

        /// <summary>
        /// Returns the latest key, or DateTime.MinValue when the table is empty.
        /// </summary>
        internal DateTime GetLastSession()
        {
            DateTime lastSesstion = DateTime.MinValue;

            foreach (DateTime i in Dictionary.Keys)
            {
                if (i.CompareTo(lastSesstion) > 0)
                    lastSesstion = i;
            }
            return lastSesstion;
        }

        /// <summary>
        /// Any failure, including a missing file, returns null. The reader refuses DTDs and
        /// resolves no external references.
        /// </summary>
        internal static EnergySaved<TValue> Load()
        {
            EnergySaved<TValue> energySaved = new EnergySaved<TValue>();
            XmlSerializer serializer = new XmlSerializer(typeof(EnergySaved<TValue>));
            try
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                using (XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    energySaved = (EnergySaved<TValue>)serializer.Deserialize(xmlReader);
                    return energySaved;
                }
            }
            catch
            {
                return null;
            }
        }
            

        internal static void Save(EnergySaved<TValue> energySaved)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(EnergySaved<TValue>));
            // StreamWriter overwrites the file, so the saved table replaces the previous contents.
            using (StreamWriter streamWriter = new StreamWriter(path))
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(streamWriter);
                xmlWriter.Formatting = Formatting.Indented;
                serializer.Serialize(xmlWriter, energySaved);
            }
        }


        /// <summary>
        /// Writes each entry as a date element followed by its value element, and ReadXml depends
        /// on this pairing. The empty namespace entry keeps namespace declarations off the value
        /// elements.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);            
            foreach (DateTime key in Dictionary.Keys)
            {
                this.xmlDateSerializer.Serialize(writer, key);
                this.xmlValueSerializer.Serialize(writer, GetValue(key), ns);
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps past the wrapper's start tag, then reads pairs until its end tag.
            reader.Read();
            // Any error ends reading, and the pairs added before it are kept.
            try
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    DateTime date = (DateTime)this.xmlDateSerializer.Deserialize(reader);
                    TValue value = (TValue)this.xmlValueSerializer.Deserialize(reader);
                    reader.MoveToContent(); // skip extra whitespace
                    Add(date, value);
                }
            }
            catch
            {
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
    }
}
