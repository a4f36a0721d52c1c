/*
 * Reads the CBus settings of topology components into plain objects for a master and its modules.
 * Each reader first checks the protocol and entity type of the component's communication entity,
 * then fills its properties from dedicated configuration items addressed by XPath below that
 * entity. The read still fills every property when the check fails, so callers must test the
 * returned flag before they use the values. Module parameters come in a separate static pass, and
 * the module start bytes and the master's module lists are left for callers to fill.
 */
using System;
using System.Collections.Generic;
using TopologyLib;
using TOPOLOGYXPATHLib;
using VISUALASSISTANTLib;
using RenbeTo.Beltetix.CBus.Assistant;

namespace RenbeTo.Beltetix.CBus.Broker
{
    /// <summary>
    /// Process data interface classes of CBus modules; the value orders them in the image.
    /// </summary>
    enum CBusPdiClass { AE57 = 1, AE73 = 3, AE65 = 5 }

    /// <summary>
    /// The CBus values of a component, read from the dedicated configuration items (CBUS:...)
    /// of its communication entity.
    /// </summary>
    abstract class CBusProperties
    {
        /// <summary>
        /// The XPath root of every value read here. The item paths from CfgItem and the parameter
        /// path in ReadParameters all extend it.
        /// </summary>
        protected const string cePath = "/deviceInfo/device/DeviceManagerObject/communicationEntity";

        private IComponent3 component;
        private string displayName = "";

        protected CBusProperties(IComponent3 component)
        {
            this.component = component;
        }

        public IComponent3 Component { get { return component; } }
        public string DisplayName { get { return displayName; } }
        public int ModuleCode { get; private set; }
        public int ModuleSubCode { get; private set; }
        public int RevisionCode { get; private set; }

        /// <summary>
        /// Reads the values; false when the component is not a CBus component of the given type.
        /// </summary>
        protected bool ReadFromTopology(XPath xPathClass, IVDisplayName vDisplayName, string ceType)
        {
            // Protocol and entity type are only compared at the end. The remaining values are read
            // even for a component that turns out not to match.
            string protocol, type;
            AgeTopologyHelper.GetStringAttribute(component, "root", cePath + "/@protocol", xPathClass, out protocol);
            AgeTopologyHelper.GetStringAttribute(component, "root", cePath + "/@communicationEntityType", xPathClass, out type);
            displayName = vDisplayName.GetDisplayName(component);
            ModuleCode = GetInt("CBUS:ModuleCode", xPathClass);
            ModuleSubCode = GetInt("CBUS:SubCode", xPathClass);
            RevisionCode = GetInt("CBUS:RevisionCode", xPathClass);
            // True only when both strings match exactly. For example, protocol "CBUS" with type
            // "SLAVE" passes for ceType "SLAVE" but not for "MASTER".
            return protocol == "CBUS" && type == ceType;
        }

        protected int GetInt(string cfgItemType, XPath xPathClass)
        {
            int value;
            // The helper's return value is not checked. The method returns whatever the helper
            // left in value.
            AgeTopologyHelper.GetIntAttribute(component, "root", CfgItem(cfgItemType), xPathClass, out value);
            return value;
        }

        protected bool GetBool(string cfgItemType, XPath xPathClass)
        {
            bool value;
            AgeTopologyHelper.GetBoolAttribute(component, "root", CfgItem(cfgItemType), xPathClass, out value);
            return value;
        }

        protected static string CfgItem(string cfgItemType)
        {
            // For example, CfgItem("CBUS:MaxModules") gives cePath +
            // "/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='CBUS:MaxModules']".
            return cePath + "/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='" + cfgItemType + "']";
        }
    }

    /// <summary>
    /// A CBus master: the limits of its process image and module count, the bits of its control
    /// word, its fail-safe setting and where the module parameters go.
    /// </summary>
    class CBusMasterProperties : CBusProperties
    {
        public CBusMasterProperties(IComponent3 component) : base(component)
        {
            // Both lists start empty, so callers can add to them without a null check.
            Slaves = new List<CBusSlaveProperties>();
            SlavesPdiOrder = new List<CBusSlaveProperties>();
        }

        public List<CBusSlaveProperties> Slaves { get; private set; }
        /// <summary>
        /// Unlike Slaves, this list can be replaced as a whole through its public setter.
        /// </summary>
        public List<CBusSlaveProperties> SlavesPdiOrder { get; set; }
        public int MaxInLen { get; private set; }
        public int MaxOutLen { get; private set; }
        public int MaxModules { get; private set; }
        public bool Kzs { get; private set; }
        public bool Kza { get; private set; }
        public bool UAus { get; private set; }
        public bool UVen { get; private set; }
        public bool Kzv { get; private set; }
        public int FailSafe { get; private set; }
        public int ModuleParamOffset { get; private set; }
        public int MaxParamPerModule { get; private set; }

        public bool ReadFromTopology(XPath xPathClass, IVDisplayName vDisplayName)
        {
            // The base read goes first so that DisplayName and the module codes are set. Its
            // result is held back until every master item has been read as well.
            bool isMaster = ReadFromTopology(xPathClass, vDisplayName, "MASTER");
            MaxInLen = GetInt("CBUS:MaxInLength", xPathClass);
            MaxOutLen = GetInt("CBUS:MaxOutLength", xPathClass);
            MaxModules = GetInt("CBUS:MaxModules", xPathClass);
            Kzs = GetBool("CBUS:Kzs", xPathClass);
            Kza = GetBool("CBUS:Kza", xPathClass);
            UAus = GetBool("CBUS:UAus", xPathClass);
            UVen = GetBool("CBUS:UVen", xPathClass);
            Kzv = GetBool("CBUS:Kzv", xPathClass);
            FailSafe = GetInt("CBUS:FailSafe", xPathClass);
            ModuleParamOffset = GetInt("CBUS:ModuleParamOffset", xPathClass);
            MaxParamPerModule = GetInt("CBUS:MaxParamPerModule", xPathClass);
            return isMaster;
        }
    }

    /// <summary>
    /// A CBus module: its process data interface class, channel counts, lengths in bytes, the
    /// start bytes assigned at compile time, and its parameters as hex strings.
    /// </summary>
    class CBusSlaveProperties : CBusProperties
    {
        /// <summary>
        /// Parameters starts empty and stays so until ReadParameters is called.
        /// </summary>
        public CBusSlaveProperties(IComponent3 component) : base(component)
        {
            Parameters = new List<string>();
        }

        public CBusPdiClass PdiClass { get; private set; }
        public int NumOfInChannels { get; private set; }
        public int NumOfOutChannels { get; private set; }
        public int InLengthBytes { get; private set; }
        public int OutLengthBytes { get; private set; }
        /// <summary>
        /// The start bytes are not read from the topology. They stay 0 until a caller assigns them.
        /// </summary>
        public int InStartByte { get; set; }
        public int OutStartByte { get; set; }
        public List<string> Parameters { get; private set; }

        public bool ReadFromTopology(XPath xPathClass, IVDisplayName vDisplayName)
        {
            bool isSlave = ReadFromTopology(xPathClass, vDisplayName, "SLAVE");
            string pdiClass;
            AgeTopologyHelper.GetStringAttribute(Component, "root", CfgItem("CBUS:PdiClass"), xPathClass, out pdiClass);
            // An empty item falls back to AE65. Enum.Parse is case-sensitive here, accepts a name
            // such as "AE73" or a number such as "3", and throws ArgumentException for any other
            // text.
            PdiClass = (CBusPdiClass)Enum.Parse(typeof(CBusPdiClass), pdiClass == "" ? "AE65" : pdiClass);
            NumOfInChannels = GetInt("CBUS:NumOfInChannels", xPathClass);
            NumOfOutChannels = GetInt("CBUS:NumOfOutChannels", xPathClass);
            InLengthBytes = GetInt("CBUS:InLength", xPathClass);
            OutLengthBytes = GetInt("CBUS:OutLength", xPathClass);
            return isSlave;
        }

        /// <summary>
        /// Reads the values of the module's parameter items, in order, as hex digits.
        /// </summary>
        public static void ReadParameters(CBusSlaveProperties slaveProperties, XPath xPathClass, Topology topology)
        {
            // Clearing first lets repeated calls refill the list instead of appending to it.
            slaveProperties.Parameters.Clear();
            XPathExecResult result = xPathClass.Exec(
                slaveProperties.Component.GetCharacteristicInterface().GetCharacteristicByKey("root") as ISimpleData3,
                cePath + "/parameterItemList/parameterItem/value");
            ISimpleData3 value;
            // The loop keeps taking results while GetNext reports 1, so the values keep the order
            // the XPath result yields them in. Each value's data is stored through ToString.
            while (1 == result.GetNext(out value))
            {
                slaveProperties.Parameters.Add(value.GetData().ToString());
            }
        }

        public override string ToString()
        {
            // Example: "Out1 (AE65, in 2 bytes at 0, out 4 bytes at 2)".
            return DisplayName + " (" + PdiClass + ", in " + InLengthBytes + " bytes at " + InStartByte + ", out " + OutLengthBytes + " bytes at " + OutStartByte + ")";
        }
    }
}
