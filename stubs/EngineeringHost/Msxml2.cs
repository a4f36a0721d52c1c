// Stand-in for MSXML2 (the Windows XML DOM), handed on to System.Xml: the members the PNIO
// broker uses, plus "xml" to print a node.
using System.Collections;
using System.Xml;

namespace MSXML2
{
    public enum DOMNodeType { NODE_INVALID, NODE_ELEMENT, NODE_ATTRIBUTE, NODE_TEXT }

    public interface IXMLDOMNode
    {
        string text { get; set; }
        string xml { get; }
        IXMLDOMNamedNodeMap attributes { get; }
        IXMLDOMNodeList selectNodes(string query);
        IXMLDOMNode selectSingleNode(string query);
        IXMLDOMNode appendChild(IXMLDOMNode child);
    }

    public interface IXMLDOMElement : IXMLDOMNode
    {
    }

    public interface IXMLDOMAttribute : IXMLDOMNode
    {
    }

    public interface IXMLDOMNodeList : IEnumerable
    {
    }

    public interface IXMLDOMNamedNodeMap
    {
        IXMLDOMNode getNamedItem(string name);
        IXMLDOMNode setNamedItem(IXMLDOMNode node);
    }

    public interface IXMLDOMDocument2 : IXMLDOMNode
    {
        IXMLDOMElement documentElement { get; }
        IXMLDOMNode createNode(object type, string name, string namespaceURI);
        IXMLDOMAttribute createAttribute(string name);
        bool load(object source);
    }

    public class DOMDocument : IXMLDOMDocument2
    {
        private readonly XmlDocument document = new XmlDocument();
        private readonly DOMNode self;

        public DOMDocument()
        {
            self = new DOMNode(document);
        }

        public bool load(object source)
        {
            try
            {
                // The source is always turned into a string and loaded as a path or URL, so a
                // stream, byte array or other document passed here does not load, unlike MSXML,
                // which loads those too.
                document.Load(source.ToString());
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public IXMLDOMElement documentElement
        {
            get { return document.DocumentElement == null ? null : new DOMNode(document.DocumentElement); }
        }

        public IXMLDOMNode createNode(object type, string name, string namespaceURI)
        {
            // The type must be numeric here: a type name such as "element", which MSXML accepts,
            // throws.
            switch ((DOMNodeType)System.Convert.ToInt32(type))
            {
                case DOMNodeType.NODE_ELEMENT: return new DOMNode(document.CreateElement(name, namespaceURI));
                case DOMNodeType.NODE_ATTRIBUTE: return new DOMNode(document.CreateAttribute(name, namespaceURI));
                // Every type other than element or attribute gives a text node whose text is the
                // name, where MSXML creates a node of the type asked for.
                default: return new DOMNode(document.CreateTextNode(name));
            }
        }

        public IXMLDOMAttribute createAttribute(string name)
        {
            return new DOMNode(document.CreateAttribute(name));
        }

        public string text { get { return self.text; } set { self.text = value; } }
        public string xml { get { return self.xml; } }
        public IXMLDOMNamedNodeMap attributes { get { return null; } }
        public IXMLDOMNodeList selectNodes(string query) { return self.selectNodes(query); }
        public IXMLDOMNode selectSingleNode(string query) { return self.selectSingleNode(query); }
        public IXMLDOMNode appendChild(IXMLDOMNode child) { return self.appendChild(child); }
    }

    internal class DOMNode : IXMLDOMElement, IXMLDOMAttribute, IXMLDOMNamedNodeMap
    {
        internal readonly XmlNode Node;

        internal DOMNode(XmlNode node)
        {
            Node = node;
        }

        private static DOMNode Wrap(XmlNode node)
        {
            return node == null ? null : new DOMNode(node);
        }

        public string text
        {
            get { return Node.InnerText; }
            set { Node.InnerText = value; }
        }

        public string xml { get { return Node.OuterXml; } }

        public IXMLDOMNamedNodeMap attributes { get { return Node.Attributes == null ? null : this; } }

        public IXMLDOMNodeList selectNodes(string query)
        {
            return new NodeList(Node.SelectNodes(query));
        }

        public IXMLDOMNode selectSingleNode(string query)
        {
            return Wrap(Node.SelectSingleNode(query));
        }

        public IXMLDOMNode appendChild(IXMLDOMNode child)
        {
            Node.AppendChild(((DOMNode)child).Node);
            return child;
        }

        public IXMLDOMNode getNamedItem(string name)
        {
            return Wrap(Node.Attributes.GetNamedItem(name));
        }

        public IXMLDOMNode setNamedItem(IXMLDOMNode node)
        {
            Node.Attributes.SetNamedItem(((DOMNode)node).Node);
            return node;
        }

        private class NodeList : IXMLDOMNodeList
        {
            private readonly XmlNodeList list;

            internal NodeList(XmlNodeList list)
            {
                this.list = list;
            }

            public IEnumerator GetEnumerator()
            {
                foreach (XmlNode node in list)
                {
                    yield return new DOMNode(node);
                }
            }
        }
    }
}
