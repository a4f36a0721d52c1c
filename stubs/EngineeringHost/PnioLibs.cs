// Stand-in for the engineering tool's PNIOCONFIGBUILDERLib (the builder of the PROFINET
// configuration document, here loaded from a file) and PARAMETERREADERLib (reads a device
// parameter from the topology stand-in: a parameterItem with an "accessPath" child such as
// "P#0x000E#0010", a "value" child in hex digits and a "@bitLength" attribute).
using System;
using AWXCOMMONBROKERMANAGERLib;
using TopologyLib;

namespace PNIOCONFIGBUILDERLib
{
    public interface IPNIOConfigBuilderImpl : IAwxCommonCompilationBuilder
    {
        /// <summary>The PROFINET configuration as an MSXML2 document.</summary>
        object GetPNIOXMLObj();
    }

    public class PNIOConfigBuilderImplClass : IPNIOConfigBuilderImpl
    {
        private readonly MSXML2.DOMDocument document = new MSXML2.DOMDocument();

        /// <summary>Host: the builder works on the configuration document in this file.</summary>
        public PNIOConfigBuilderImplClass(string file)
        {
            if (!document.load(file))
            {
                throw new ArgumentException("Cannot load " + file);
            }
        }

        public object GetPNIOXMLObj()
        {
            return document;
        }
    }
}

namespace PARAMETERREADERLib
{
    public interface Parameter
    {
        string AccessPath { get; }
        int Length { get; }
        string Value { get; }
        short CommunicationReference { get; set; }
    }

    public interface ParamReader
    {
        /// <summary>The parameter of a parameterItem, or null when it has no access path or value.</summary>
        Parameter GetParameter(ICharacteristic3 parameterItem, Topology topology, bool startup);
    }

    public class ParamReaderClass : ParamReader
    {
        public Parameter GetParameter(ICharacteristic3 parameterItem, Topology topology, bool startup)
        {
            ISimpleData3 access = parameterItem.GetCharacteristicByKey("accessPath") as ISimpleData3;
            ISimpleData3 value = parameterItem.GetCharacteristicByKey("value") as ISimpleData3;
            if (access == null || value == null || access.GetData().ToString() == "")
            {
                return null;
            }
            ISimpleData3 bits = parameterItem.GetCharacteristicByKey("@bitLength") as ISimpleData3;
            string hex = value.GetData().ToString();
            int length = bits == null ? hex.Length / 2 : (int.Parse(bits.GetData().ToString()) + 7) / 8;
            return new Item { AccessPath = access.GetData().ToString(), Value = hex, Length = length };
        }

        private class Item : Parameter
        {
            public string AccessPath { get; set; }
            public int Length { get; set; }
            public string Value { get; set; }
            public short CommunicationReference { get; set; }
        }
    }
}
