using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace XMLPropertySaver
{
    /// <summary>
    /// Named string properties kept in an XML file (&lt;Properties&gt; with one
    /// &lt;Property Name=".." Value=".."/&gt; each). GetClient reads the file; with ReadRights it
    /// gives null when the file is missing or unreadable, with WriteRights an empty set that Save
    /// creates. Save gives false when the file can't be written or the client is read-only.
    /// </summary>
    public class XMLClient
    {
        public enum Rights
        {
            ReadRights,
            WriteRights
        }

        private readonly string path;
        private readonly Rights rights;
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        private XMLClient(string path, Rights rights)
        {
            this.path = path;
            this.rights = rights;
        }

        public static XMLClient GetClient(string path, Rights rights)
        {
            XMLClient client = new XMLClient(path, rights);
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                foreach (XmlElement property in document.DocumentElement.SelectNodes("Property"))
                    client.properties[property.GetAttribute("Name")] = property.GetAttribute("Value");
            }
            catch (Exception)
            {
                if (rights != Rights.WriteRights)
                    return null;
            }
            return client;
        }

        /// <summary>A property that isn't set reads as null.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                properties.TryGetValue(name, out value);
                return value;
            }
            set
            {
                properties[name] = value;
            }
        }

        public bool Save()
        {
            if (rights != Rights.WriteRights)
                return false;
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("Properties");
                document.AppendChild(root);
                foreach (KeyValuePair<string, string> property in properties)
                {
                    XmlElement element = document.CreateElement("Property");
                    element.SetAttribute("Name", property.Key);
                    element.SetAttribute("Value", property.Value ?? string.Empty);
                    root.AppendChild(element);
                }
                document.Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
