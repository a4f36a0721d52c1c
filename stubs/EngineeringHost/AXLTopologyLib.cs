// Stand-in for the engineering tool's AXLTOPOLOGYLib: the Axioline view of the topology stand-in.
// Every component is a tree node; a master and its local slaves are siblings below one station
// component, in document order. The values live in the communication entity's dedicated
// configuration items (AXL:MaxNumLocalDevices, AXL:MaxLogicalCurrent, AXL:Deactivated,
// AXLUI:ConsecutiveNumber, ...), its signalList/signal/@functionText and
// terminalList/terminal/@terminalEquipmentId.
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TopologyLib;

namespace AXLTOPOLOGYLib
{
    public enum AXLTreeNodeType { axl_entity_node_part, axl_mod_node_part }

    public interface IAXLTreeNode
    {
        AXLTreeNodeType NodeType { get; }
        AXLCommunicationEntity ToCommunicationEntity { get; }
        IAXLModule ToModule { get; }
        IAXLTreeNode ParentNode { get; }
        IAXLTreeNodeCollection ChildNodes { get; }
        IAXLTreeNode PredecessorNode { get; }
        IAXLTreeNode SuccessorNode { get; }
        IComponent3 AgeComponent { get; }
        bool IsMultiCEChildNode { get; }
        int ObjectId { get; }
    }

    public interface IAXLTreeNodeCollection : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        IAXLTreeNode this[int index] { get; }
    }

    public interface AXLCommunicationEntity
    {
        IAXLCommunicationEntityProps Properties { get; }
        IAXLModule Module { get; }
        bool IsSlave { get; }
        AXLCommunicationEntity Master { get; }
        IAXLTreeNode ToTreeNode { get; }
        IAXLSignalCollection Signals { get; }
    }

    public interface IAXLCommunicationEntityProps
    {
        int MaxNumLocalDevices { get; }
        int ConsecutiveNumber { get; set; }
        string FileVersion { get; set; }
        string FormatVersion { get; }
    }

    public interface IAXLModule
    {
        IAXLModuleProps Properties { get; }
        AXLCommunicationEntity CommunicationEntity { get; }
        IAXLTerminalCollection Terminals { get; }
    }

    public interface IAXLModuleProps
    {
        bool IsDeactivated { get; }
        int MaxLogicalCurrent { get; }
        string ModuleEquipmentId { get; set; }
        string DeviceName { get; set; }
    }

    public interface IAXLSignal
    {
        string FunctionText { get; set; }
    }

    public interface IAXLSignalCollection
    {
        int Count { get; }
        IAXLSignal this[int index] { get; }
    }

    public interface IAXLTerminal
    {
        string TerminalEquipmentId { get; set; }
    }

    public interface IAXLTerminalCollection
    {
        int Count { get; }
        IAXLTerminal this[int index] { get; }
    }

    public interface IAgeAXLMapper
    {
        IAXLTreeNode ComponentToTreeNode(IComponent3 component);
    }

    public interface AXLTopology
    {
        void Term();
    }

    public class AXLTopologyClass : AXLTopology, IAgeAXLMapper
    {
        public void Term()
        {
        }

        public IAXLTreeNode ComponentToTreeNode(IComponent3 component)
        {
            return component == null ? null : new Node((Component)component);
        }

        private class Node : IAXLTreeNode, AXLCommunicationEntity, IAXLCommunicationEntityProps, IAXLModule, IAXLModuleProps
        {
            private readonly Component c;

            internal Node(Component c)
            {
                this.c = c;
            }

            private static Node Of(IComponent3 comp)
            {
                return comp == null ? null : new Node((Component)comp);
            }

            private Node Sibling(int offset)
            {
                Node parent = (Node)ParentNode;
                if (parent == null)
                {
                    return null;
                }
                List<Component> siblings = parent.c.Children();
                int i = siblings.IndexOf(c) + offset;
                return i >= 0 && i < siblings.Count ? new Node(siblings[i]) : null;
            }

            private string CEType
            {
                get { return c.CommunicationEntity == null ? "" : c.CommunicationEntity.GetAttribute("communicationEntityType"); }
            }

            public AXLTreeNodeType NodeType { get { return AXLTreeNodeType.axl_entity_node_part; } }
            public AXLCommunicationEntity ToCommunicationEntity { get { return this; } }
            public IAXLModule ToModule { get { return this; } }
            public IAXLTreeNode ParentNode { get { return Of(c.GetParentComponent()); } }
            public IAXLTreeNodeCollection ChildNodes { get { return new Collection(c.Children()); } }
            public IAXLTreeNode PredecessorNode { get { return Sibling(-1); } }
            public IAXLTreeNode SuccessorNode { get { return Sibling(1); } }
            public IComponent3 AgeComponent { get { return c; } }
            public bool IsMultiCEChildNode { get { return false; } }
            public int ObjectId { get { return c.GetID(); } }

            IAXLCommunicationEntityProps AXLCommunicationEntity.Properties { get { return this; } }
            public IAXLModule Module { get { return this; } }
            public bool IsSlave { get { return CEType == "SLAVE"; } }
            public IAXLTreeNode ToTreeNode { get { return this; } }

            public AXLCommunicationEntity Master
            {
                get
                {
                    if (CEType == "MASTER")
                    {
                        return this;
                    }
                    Node parent = (Node)ParentNode;
                    if (parent != null)
                    {
                        foreach (Component sibling in parent.c.Children())
                        {
                            if (new Node(sibling).CEType == "MASTER")
                            {
                                return new Node(sibling);
                            }
                        }
                    }
                    return null;
                }
            }

            public IAXLSignalCollection Signals { get { return new Items(c, "signalList/signal", "functionText"); } }

            public int MaxNumLocalDevices { get { return c.GetCfgInt("AXL:MaxNumLocalDevices"); } }
            public int ConsecutiveNumber
            {
                get { return c.GetCfgInt("AXLUI:ConsecutiveNumber"); }
                set { c.SetCfgItem("AXLUI:ConsecutiveNumber", value.ToString()); }
            }
            public string FileVersion
            {
                get { return c.GetCfgItem("AXL:FileVersion"); }
                set { c.SetCfgItem("AXL:FileVersion", value); }
            }
            public string FormatVersion { get { return c.GetCfgItem("AXL:FormatVersion"); } }

            IAXLModuleProps IAXLModule.Properties { get { return this; } }
            public AXLCommunicationEntity CommunicationEntity { get { return this; } }
            public IAXLTerminalCollection Terminals { get { return new Items(c, "terminalList/terminal", "terminalEquipmentId"); } }

            public bool IsDeactivated { get { return c.GetCfgItem("AXL:Deactivated") == "true"; } }
            public int MaxLogicalCurrent { get { return c.GetCfgInt("AXL:MaxLogicalCurrent"); } }
            public string ModuleEquipmentId
            {
                get { return c.GetCfgItem("AXLUI:ModuleEquipmentId"); }
                set { c.SetCfgItem("AXLUI:ModuleEquipmentId", value); }
            }
            public string DeviceName
            {
                get { return c.GetCfgItem("AXLUI:DeviceName"); }
                set { c.SetCfgItem("AXLUI:DeviceName", value); }
            }
        }

        private class Collection : IAXLTreeNodeCollection
        {
            private readonly List<Component> items;

            internal Collection(List<Component> items)
            {
                this.items = items;
            }

            public int Count { get { return items.Count; } }
            public IAXLTreeNode this[int index] { get { return new Node(items[index - 1]); } }

            public IEnumerator GetEnumerator()
            {
                foreach (Component item in items)
                {
                    yield return new Node(item);
                }
            }
        }

        /// <summary>Signals or terminals: elements of the communication entity, 1-based.</summary>
        private class Items : IAXLSignalCollection, IAXLTerminalCollection
        {
            private readonly XmlNodeList nodes;
            private readonly string attribute;

            internal Items(Component c, string path, string attribute)
            {
                nodes = c.CommunicationEntity.SelectNodes(path);
                this.attribute = attribute;
            }

            public int Count { get { return nodes.Count; } }
            IAXLSignal IAXLSignalCollection.this[int index] { get { return new Item((XmlElement)nodes[index - 1], attribute); } }
            IAXLTerminal IAXLTerminalCollection.this[int index] { get { return new Item((XmlElement)nodes[index - 1], attribute); } }
        }

        private class Item : IAXLSignal, IAXLTerminal
        {
            private readonly XmlElement e;
            private readonly string attribute;

            internal Item(XmlElement e, string attribute)
            {
                this.e = e;
                this.attribute = attribute;
            }

            public string FunctionText
            {
                get { return e.GetAttribute(attribute); }
                set { e.SetAttribute(attribute, value); }
            }

            public string TerminalEquipmentId
            {
                get { return e.GetAttribute(attribute); }
                set { e.SetAttribute(attribute, value); }
            }
        }
    }
}
