using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PrivaLio.AgentState
{
    /// <summary>
    /// Keeps one state object and reads or saves it as an XML file whose document type is named
    /// after its root element (the agent state is "AGENTINFO").
    /// </summary>
    public class StateManager<T>
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public T state;

        public StateManager(T state)
        {
            this.state = state;
        }

        public T ReadState(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return ReadState(reader);
            }
        }

        public T ReadState(StreamReader reader)
        {
            state = (T)serializer.Deserialize(reader);
            return state;
        }

        public void Save(string path)
        {
            lock (this)
            {
                XmlDocument document = new XmlDocument();
                using (XmlWriter writer = document.CreateNavigator().AppendChild())
                {
                    serializer.Serialize(writer, state);
                }
                document.InsertBefore(document.CreateDocumentType(document.DocumentElement.Name, null, null, null), document.DocumentElement);
                document.Save(path);
            }
        }
    }
}
