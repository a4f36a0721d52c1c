using System;
using TopologyLib;
using TOPOLOGYXPATHLib;

namespace RenbeTo.Beltetix.AXL.Assistant
{
    public class TopologyHelper
    {
        /// <SUMMARY>
        /// Looks at a characteristic and reads a string attribute from it.
        /// </SUMMARY>
        public static Boolean GetStringAttribute(ISimpleData3 simpleData, string xPath, XPath xPathClass, out String value)
        {
            // The out value must be set on every path, so a false result leaves it empty.
            value = "";
            XPathExecResult xarResult = xPathClass.Exec(simpleData, xPath);
            // Zero matches and several matches both return false; only a single hit is read.
            if (xarResult.GetCount() == 1)
            {
                // The parameter is reused to hold the matched node.
                xarResult.GetNext(out simpleData);
                value = simpleData.GetData().ToString();
                return true;
            }
            return false;
        }
        /// <SUMMARY>
        /// Looks at a characteristic and reads a string attribute from it.
        /// </SUMMARY>
        public static Boolean GetStringAttribute(IComponent3 comp, string startCharacteristic, string xPath, XPath xPathClass, out String value)
        {
            ISimpleData3 simpleData = comp.GetCharacteristicInterface().GetCharacteristicByKey(startCharacteristic) as ISimpleData3;
            return GetStringAttribute(simpleData, xPath, xPathClass, out value);
        }
    }
}
