// Stand-in for the engineering tool's IPPNIOTOPOLOGYLib: the Ethernet/PROFINET view of the
// topology stand-in. A tree node is a component; its IP device values are the communication
// entity's dedicated configuration items IP:DNSName and IP:IPAddress, a controller's role is
// PNIO:RedundancyRole (SINGLE or REDUNDANT), and a device's slots are its child components with
// PNIO:SlotNumber.
using System.Collections;
using System.Collections.Generic;
using TopologyLib;
using IBSTOPOLOGYLib;

namespace IPPNIOTOPOLOGYLib
{
    public enum IPPNIORedundancyRole { IPPNIO_SINGLE_CONTROLLER, IPPNIO_REDUNDANT_CFB_CONTROLLER }

    public interface IIPDevice
    {
        string DNSName { get; }
        string IPAddress { get; }
    }

    public interface IIOController
    {
        IPPNIORedundancyRole RedundancyRole { get; }
    }

    public interface IIPTreeNode
    {
        IIPTreeNode ParentNode { get; }
        IEnumerable ChildNodes { get; }
        IIPDevice ToIPDevice { get; }
        IIOController ToIOController { get; }
    }

    public interface IPNIOModule
    {
        IBSCommunicationEntity IBSCommunicationEntity { get; }
        int SlotNumber { get; }
    }

    public interface PNIOModuleCollection : IEnumerable
    {
    }

    public interface IPNIODevice
    {
        PNIOModuleCollection Slots { get; }
    }

    public interface IAgeIPMapper
    {
        IIPTreeNode ComponentToTreeNode(IComponent3 component);
    }

    public interface IPTopology
    {
        void Init(IBSTopology ibsTopology);
        void Term();
        IAgeIPMapper AgeIPMapper { get; }
    }

    public class IPTopologyClass : IPTopology, IAgeIPMapper
    {
        public void Init(IBSTopology ibsTopology)
        {
        }

        public void Term()
        {
        }

        public IAgeIPMapper AgeIPMapper { get { return this; } }

        public IIPTreeNode ComponentToTreeNode(IComponent3 component)
        {
            return component == null ? null : new Node((Component)component);
        }

        /// <summary>Every device of the open project that has an IP address or a DNS name.</summary>
        internal static List<IIPDevice> Devices()
        {
            List<IIPDevice> list = new List<IIPDevice>();
            foreach (System.Xml.XmlElement e in TopologyClass.Current.Document.SelectNodes("//component"))
            {
                Node node = new Node(TopologyClass.Current.ComponentOf(e));
                if (node.DNSName != "" || node.IPAddress != "")
                {
                    list.Add(node);
                }
            }
            return list;
        }

        internal class Node : IIPTreeNode, IIPDevice, IIOController, IPNIODevice, PNIOModuleCollection
        {
            internal readonly Component c;

            internal Node(Component c)
            {
                this.c = c;
            }

            public IIPTreeNode ParentNode
            {
                get { return c.GetParentComponent() == null ? null : new Node((Component)c.GetParentComponent()); }
            }

            public IEnumerable ChildNodes
            {
                get
                {
                    List<IIPTreeNode> list = new List<IIPTreeNode>();
                    foreach (Component child in c.Children())
                    {
                        list.Add(new Node(child));
                    }
                    return list;
                }
            }

            public IIPDevice ToIPDevice { get { return this; } }
            public IIOController ToIOController { get { return this; } }
            public string DNSName { get { return c.GetCfgItem("IP:DNSName"); } }
            public string IPAddress { get { return c.GetCfgItem("IP:IPAddress"); } }

            public IPPNIORedundancyRole RedundancyRole
            {
                get { return c.GetCfgItem("PNIO:RedundancyRole") == "REDUNDANT" ? IPPNIORedundancyRole.IPPNIO_REDUNDANT_CFB_CONTROLLER : IPPNIORedundancyRole.IPPNIO_SINGLE_CONTROLLER; }
            }

            public PNIOModuleCollection Slots { get { return this; } }

            public IEnumerator GetEnumerator()
            {
                foreach (Component child in c.Children())
                {
                    yield return new Module(child);
                }
            }
        }

        private class Module : IPNIOModule
        {
            private readonly Component c;

            internal Module(Component c)
            {
                this.c = c;
            }

            public IBSCommunicationEntity IBSCommunicationEntity
            {
                get
                {
                    bool interbus = c.CommunicationEntity != null && c.CommunicationEntity.GetAttribute("protocol") == "INTERBUS";
                    return interbus ? new IBSTopologyClass.TreeNode(c) : null;
                }
            }

            public int SlotNumber { get { return c.GetCfgInt("PNIO:SlotNumber"); } }
        }
    }
}
