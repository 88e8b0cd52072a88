// Stand-in for the Windows 10 notification platform (Windows.Data.Xml.Dom), a host that can't be
// had off Windows: only the members pelravelToastNotification calls, holding the XML in System.Xml.
namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        XmlNamedNodeMap Attributes { get; }
        object NodeValue { get; set; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

        /// <summary>
        /// Unlike the Windows class, which has a public parameterless constructor and a LoadXml
        /// method, this stub's document can only be built from XML text inside its own assembly.
        /// </summary>
        internal XmlDocument(string xml)
        {
            document.LoadXml(xml);
        }

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(document.GetElementsByTagName(tagName));
        }

        public IXmlNode CreateTextNode(string data)
        {
            return new XmlNode(document.CreateTextNode(data));
        }

        public string GetXml()
        {
            return document.OuterXml;
        }
    }

    public class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public int Count => nodes.Count;

        public IXmlNode this[int index] => new XmlNode(nodes[index]);
    }

    public class XmlNamedNodeMap
    {
        private readonly System.Xml.XmlAttributeCollection attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            this.attributes = attributes;
        }

        public IXmlNode GetNamedItem(string name)
        {
            System.Xml.XmlAttribute attribute = attributes[name];
            return attribute == null ? null : new XmlNode(attribute);
        }
    }

    internal class XmlNode : IXmlNode
    {
        private readonly System.Xml.XmlNode node;

        internal XmlNode(System.Xml.XmlNode node)
        {
            this.node = node;
        }

        public XmlNamedNodeMap Attributes => new XmlNamedNodeMap(node.Attributes);

        public object NodeValue
        {
            get { return node.Value; }
            set { node.Value = (string)value; }
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            node.AppendChild(((XmlNode)newChild).node);
            return newChild;
        }
    }
}
