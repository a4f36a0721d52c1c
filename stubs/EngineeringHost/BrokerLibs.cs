// Stand-in for the engineering tool's compile-time libraries: AWXCOMMONBROKERMANAGERLib (the broker
// contract), CONNECTIONMANAGERLib (which program variables are wired to which process data item),
// MWTWRAPPERLib (the program's instances and variables), VISUALASSISTANTLib (display names) and
// DeviceStateLib (whether a device is inserted). The program lives in the topology file beside the
// components: <instance id path name> elements holding <instance> and
// <variable id name type retain connect="Component:uniqueID"/>; an assigned address is written to
// the variable's "address" attribute.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using TopologyLib;

namespace AWXCOMMONBROKERMANAGERLib
{
    public interface IAwxCommonCompilationBuilder
    {
    }

    public interface IAwxCommonBroker
    {
        object ActionDescription { get; }
        void AdviseCompilationBuilder(IAwxCommonCompilationBuilder piCompBuilder);
        void Compile(object piUnkProject, object piUnkComponent, object varParams, out object pvaErrorDescriptor);
    }
}

namespace CONNECTIONMANAGERLib
{
    public enum _tType { ConnTypeSignal, ConnTypeOther }

    public struct _tConnection
    {
        public _tType eType;
        /// <summary>Points to two 32-bit IDs: the instance and the variable.</summary>
        public IntPtr pvData;
    }

    public interface IConnectionManager
    {
        void Init();
        void Deinit();
        void GetSignalConnection(int componentId, int dataId, out _tConnection[] connections);
    }

    public class ConnectionManagerImplClass : IConnectionManager
    {
        private readonly List<IntPtr> allocated = new List<IntPtr>();

        public void Init()
        {
        }

        public void Deinit()
        {
            foreach (IntPtr p in allocated)
            {
                Marshal.FreeHGlobal(p);
            }
            allocated.Clear();
        }

        /// <summary>The variables connected to the process data item; null when there is none.</summary>
        public void GetSignalConnection(int componentId, int dataId, out _tConnection[] connections)
        {
            connections = null;
            Component component = TopologyClass.Current.ById(componentId) as Component;
            CharacteristicNode data = TopologyClass.Current.ById(dataId) as CharacteristicNode;
            if (component == null || data == null || !(data.Node is XmlElement))
            {
                return;
            }
            string key = component.Name + ":" + ((XmlElement)data.Node).GetAttribute("uniqueID");
            List<_tConnection> list = new List<_tConnection>();
            foreach (XmlElement variable in TopologyClass.Current.Document.SelectNodes("//variable[@connect='" + key + "']"))
            {
                IntPtr p = Marshal.AllocHGlobal(8);
                allocated.Add(p);
                Marshal.WriteInt32(p, 0, int.Parse(((XmlElement)variable.ParentNode).GetAttribute("id")));
                Marshal.WriteInt32(p, 4, int.Parse(variable.GetAttribute("id")));
                list.Add(new _tConnection { eType = _tType.ConnTypeSignal, pvData = p });
            }
            if (list.Count > 0)
            {
                connections = list.ToArray();
            }
        }
    }
}

namespace MWTWRAPPERLib
{
    public interface IMwtDatatype
    {
        /// <summary>Size in bits.</summary>
        int GetSize();
        /// <summary>The character code of the IEC size prefix (X, B, W, D, L).</summary>
        int GetPrefix();
    }

    public interface MwtVariableImpl
    {
        object GetAttribute(int id);
        void SetAttribute(int id, string value);
        void SetIecAddress(string address);
        bool GetRetain();
        string GetName();
    }

    public interface MwtInstanceImpl
    {
        /// <summary>0-based; throws past the last one.</summary>
        MwtVariableImpl GetVariable(int index);
        /// <summary>0-based; throws past the last one.</summary>
        MwtInstanceImpl GetSubInstance(int index);
        MwtVariableImpl GetVariableById(int id);
    }

    public interface MwtWrapperImpl
    {
        MwtInstanceImpl GetInstanceByPath(string path);
        MwtInstanceImpl GetInstanceById(int id);
    }

    public interface IMwtIOGroup
    {
        string GetOwner();
    }

    public interface MwtIOGroupImpl : IMwtIOGroup
    {
    }

    public interface IMwtIOConfiguration
    {
        MwtIOGroupImpl Create(string name, ADELib.AdeIoGroupAccessType access, int length, string owner, string author, string task,
            int startAddress, string reference, ADELib.AdeIoGroupDataType dataType, int p1, int p2, int p3, int p4);
        IMwtIOGroup Item(int index);
        void Delete(int index);
    }

    public class MwtWrapperImplClass : MwtWrapperImpl
    {
        public MwtInstanceImpl GetInstanceByPath(string path)
        {
            return Find("//instance[@path='" + path + "']");
        }

        public MwtInstanceImpl GetInstanceById(int id)
        {
            return Find("//instance[@id='" + id + "']");
        }

        private static MwtInstanceImpl Find(string query)
        {
            XmlElement e = TopologyClass.Current.Document.SelectSingleNode(query) as XmlElement;
            if (e == null)
            {
                throw new ArgumentException("No instance " + query);
            }
            return new Instance(e);
        }

        private class Instance : MwtInstanceImpl
        {
            private readonly XmlElement e;

            internal Instance(XmlElement e)
            {
                this.e = e;
            }

            public MwtVariableImpl GetVariable(int index)
            {
                return new Variable((XmlElement)e.SelectNodes("variable")[index] ?? throw new ArgumentOutOfRangeException("index"));
            }

            public MwtInstanceImpl GetSubInstance(int index)
            {
                return new Instance((XmlElement)e.SelectNodes("instance")[index] ?? throw new ArgumentOutOfRangeException("index"));
            }

            public MwtVariableImpl GetVariableById(int id)
            {
                return new Variable((XmlElement)e.SelectSingleNode("variable[@id='" + id + "']") ?? throw new ArgumentException("No variable " + id));
            }
        }

        private class Variable : MwtVariableImpl, IMwtDatatype
        {
            private readonly XmlElement e;

            internal Variable(XmlElement e)
            {
                this.e = e;
            }

            public object GetAttribute(int id)
            {
                return e.HasAttribute("attr" + id) ? e.GetAttribute("attr" + id) : null;
            }

            public void SetAttribute(int id, string value)
            {
                e.SetAttribute("attr" + id, value);
            }

            public void SetIecAddress(string address)
            {
                e.SetAttribute("address", address);
            }

            public bool GetRetain()
            {
                return e.GetAttribute("retain") == "true";
            }

            public string GetName()
            {
                return e.GetAttribute("name");
            }

            public int GetSize()
            {
                switch (e.GetAttribute("type").ToUpperInvariant())
                {
                    case "BOOL": return 1;
                    case "BYTE": case "SINT": case "USINT": return 8;
                    case "WORD": case "INT": case "UINT": return 16;
                    case "DWORD": case "DINT": case "UDINT": case "REAL": return 32;
                    default: return 64;
                }
            }

            public int GetPrefix()
            {
                switch (GetSize())
                {
                    case 1: return 'X';
                    case 8: return 'B';
                    case 16: return 'W';
                    case 32: return 'D';
                    default: return 'L';
                }
            }
        }
    }
}

namespace VISUALASSISTANTLib
{
    public interface IVDisplayName
    {
        void Init(object topology);
        /// <summary>The name the user sees for a component.</summary>
        string GetDisplayName(IComponent3 component);
    }

    public class VDisplayNameClass : IVDisplayName
    {
        public void Init(object topology)
        {
        }

        public string GetDisplayName(IComponent3 component)
        {
            return ((Component)component).Name;
        }
    }
}

namespace DeviceStateLib
{
    public enum StateClass { STATE_DEVICE_INSERT }

    public interface DeviceState
    {
        void Init(object topology);
        /// <summary>For STATE_DEVICE_INSERT: 1 when the device is not inserted (inserted="false"), else 0.</summary>
        int GetLocalState(IComponent3 component, StateClass state, int id);
        void Terminate();
    }

    public class DeviceStateClass : DeviceState
    {
        public void Init(object topology)
        {
        }

        public int GetLocalState(IComponent3 component, StateClass state, int id)
        {
            return ((Component)component).Element.GetAttribute("inserted") == "false" ? 1 : 0;
        }

        public void Terminate()
        {
        }
    }
}
