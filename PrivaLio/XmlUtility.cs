using System.IO;
using System.Xml.Serialization;

namespace PrivaLio
{
    /// <summary>
    /// An object as XML text (XmlSerializer) and back.
    /// </summary>
    public static class XmlUtility
    {
        public static string Obj2XmlStr(object obj)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T XmlStr2Obj<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
