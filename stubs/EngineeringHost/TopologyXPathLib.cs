// Stand-in for the engineering tool's TOPOLOGYXPATHLib: XPath over the topology stand-in. A path
// starting with '/' starts at the characteristic the start node belongs to (e.g. "root"); other
// paths start at the node itself. "==>" follows a reference: the value of the node reached (or its
// "ref" attribute) names the element with that "id"; a node without a value stays where it is.
using System;
using System.Collections.Generic;
using System.Xml;
using TopologyLib;

namespace TOPOLOGYXPATHLib
{
    public interface IXPathExecResult
    {
        int GetCount();
        /// <summary>Returns 1 and the next node, or 0 when there is none.</summary>
        int GetNext(out ISimpleData3 node);
    }

    public interface XPathExecResult : IXPathExecResult
    {
    }

    public interface XPath
    {
        void Init(object topology);
        XPathExecResult Exec(ISimpleData3 start, string path);
    }

    public class XPathClass : XPath
    {
        public void Init(object topology)
        {
            ((TopologyClass)topology).Initialize();
        }

        public XPathExecResult Exec(ISimpleData3 start, string path)
        {
            return new Result(Evaluate((CharacteristicNode)start, path));
        }

        internal static List<CharacteristicNode> Evaluate(CharacteristicNode start, string path)
        {
            List<XmlNode> current = new List<XmlNode>();
            if (start != null)
            {
                current.Add(start.Node);
            }
            string[] segments = path.Split(new string[] { "==>" }, StringSplitOptions.None);
            for (int s = 0; s < segments.Length; s++)
            {
                List<XmlNode> next = new List<XmlNode>();
                foreach (XmlNode node in current)
                {
                    XmlNode context = s == 0 ? node : Dereference(node);
                    if (context == null)
                    {
                        continue;
                    }
                    string segment = segments[s];
                    if (segment.StartsWith("/"))
                    {
                        context = start.Project.NodeOf(context).CharacteristicRoot();
                        segment = segment.StartsWith("//") ? "." + segment : segment.Substring(1);
                    }
                    if (segment == "")
                    {
                        next.Add(context);
                        continue;
                    }
                    foreach (XmlNode hit in context.SelectNodes(segment))
                    {
                        if (!next.Contains(hit))
                        {
                            next.Add(hit);
                        }
                    }
                }
                current = next;
            }
            List<CharacteristicNode> result = new List<CharacteristicNode>();
            foreach (XmlNode node in current)
            {
                result.Add(start.Project.NodeOf(node));
            }
            return result;
        }

        private static XmlNode Dereference(XmlNode node)
        {
            string target = node is XmlAttribute ? node.Value : ((XmlElement)node).GetAttribute("ref");
            if (target == "" && node is XmlElement && node.HasChildNodes && node.FirstChild is XmlText)
            {
                target = node.FirstChild.Value.Trim();
            }
            if (target == "")
            {
                return node;
            }
            return node.OwnerDocument.SelectSingleNode("//*[@id='" + target + "']");
        }

        private class Result : XPathExecResult
        {
            private readonly List<CharacteristicNode> nodes;
            private int position;

            internal Result(List<CharacteristicNode> nodes)
            {
                this.nodes = nodes;
            }

            public int GetCount()
            {
                return nodes.Count;
            }

            public int GetNext(out ISimpleData3 node)
            {
                node = position < nodes.Count ? nodes[position++] : null;
                return node == null ? 0 : 1;
            }
        }
    }
}
