// Stand-in for the engineering tool's IBSTOPOLOGYLib: the INTERBUS view of the topology stand-in.
// A tree node is a component; its FDCML node is the component's "root" characteristic. The
// project is the component whose protocol is __PROJECT__ (or the topmost one).
using System.Collections.Generic;
using System.Xml;
using TopologyLib;
using TOPOLOGYXPATHLib;

namespace IBSTOPOLOGYLib
{
    public interface IIBSTopology
    {
        void Init(Topology topology);
        void Term();
        object AGeTopology { get; }
        void ClearCache();
    }

    public interface IBSTopology : IIBSTopology
    {
    }

    public interface IAgeIBSMapper
    {
        IIBSTreeNode ComponentToTreeNode(IComponent3 component);
    }

    public interface IIBSTreeNode
    {
        IBSFDCMLNode ToFDCMLNode { get; }
        IComponent3 AgeComponent { get; }
        int ObjectId { get; }
        bool IsInProject { get; }
        IIBSTreeNode ParentNode { get; }
        object ToProject { get; }
    }

    public interface IBSFDCMLNode
    {
        IIBSTreeNode ToTreeNode { get; }
        object AgeCharacteristic { get; }
        object Value { get; }
        IIBSFDCMLNodeCollection NodesByXPath(string path);
    }

    public interface IIBSFDCMLNodeCollection
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        IBSFDCMLNode this[int index] { get; }
    }

    public interface IBSCommunicationEntity
    {
        bool IsMaster { get; }
        IIBSTreeNode ToTreeNode { get; }
    }

    public class IBSTopologyClass : IBSTopology, IAgeIBSMapper
    {
        private Topology topology;

        public void Init(Topology topology)
        {
            this.topology = topology;
        }

        public void Term()
        {
            topology = null;
        }

        public object AGeTopology
        {
            get
            {
                if (topology == null)
                {
                    throw new System.InvalidOperationException("IBS topology not initialized");
                }
                return topology;
            }
        }

        public void ClearCache()
        {
        }

        public IIBSTreeNode ComponentToTreeNode(IComponent3 component)
        {
            return component == null ? null : new TreeNode((Component)component);
        }

        internal class TreeNode : IIBSTreeNode, IBSCommunicationEntity
        {
            private readonly Component c;

            internal TreeNode(Component c)
            {
                this.c = c;
            }

            public IBSFDCMLNode ToFDCMLNode
            {
                get { return new FdcmlNode((CharacteristicNode)c.GetCharacteristicInterface().GetCharacteristicByKey("root")); }
            }

            public IComponent3 AgeComponent { get { return c; } }
            public int ObjectId { get { return c.GetID(); } }
            public bool IsInProject { get { return c.Element.OwnerDocument != null && c.Element.ParentNode != null; } }

            public IIBSTreeNode ParentNode
            {
                get { return c.GetParentComponent() == null ? null : new TreeNode((Component)c.GetParentComponent()); }
            }

            public object ToProject
            {
                get
                {
                    bool isProject = c.CommunicationEntity != null ? c.CommunicationEntity.GetAttribute("protocol") == "__PROJECT__" : c.GetParentComponent() == null;
                    return isProject ? c : null;
                }
            }

            public bool IsMaster
            {
                get { return c.CommunicationEntity != null && c.CommunicationEntity.GetAttribute("communicationEntityType") == "MASTER"; }
            }

            public IIBSTreeNode ToTreeNode { get { return this; } }
        }

        private class FdcmlNode : IBSFDCMLNode
        {
            private readonly CharacteristicNode node;

            internal FdcmlNode(CharacteristicNode node)
            {
                this.node = node;
            }

            public IIBSTreeNode ToTreeNode { get { return new TreeNode((Component)node.GetParentComponent()); } }
            public object AgeCharacteristic { get { return node; } }
            public object Value { get { return node.GetData(); } }

            public IIBSFDCMLNodeCollection NodesByXPath(string path)
            {
                List<IBSFDCMLNode> list = new List<IBSFDCMLNode>();
                if (node != null)
                {
                    foreach (CharacteristicNode hit in XPathClass.Evaluate(node, path))
                    {
                        list.Add(new FdcmlNode(hit));
                    }
                }
                return new Collection(list);
            }
        }

        private class Collection : IIBSFDCMLNodeCollection
        {
            private readonly List<IBSFDCMLNode> items;

            internal Collection(List<IBSFDCMLNode> items)
            {
                this.items = items;
            }

            public int Count { get { return items.Count; } }
            public IBSFDCMLNode this[int index] { get { return items[index - 1]; } }
        }
    }
}
