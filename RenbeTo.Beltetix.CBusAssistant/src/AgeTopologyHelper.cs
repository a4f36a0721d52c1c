/*
 * Reads single typed values out of a topology characteristic by running an XPath query on it.
 * Every overload ends in GetStringAttribute; the int and bool variants then parse its text. The
 * component overloads look up a characteristic by key and pass it on with an "as ISimpleData3"
 * cast, so a characteristic of another type arrives at the XPath call as null.
 */
using System;
using TopologyLib;
using TOPOLOGYXPATHLib;
using RenbeTo.Beltetix.Logging;

namespace RenbeTo.Beltetix.CBus.Assistant
{
    public class AgeTopologyHelper
    {
        public static bool GetIntAttribute(IComponent3 comp, string startCharacteristic, string xPath, XPath xPathClass, out int value)
        {
            return GetIntAttribute(comp.GetCharacteristicInterface().GetCharacteristicByKey(startCharacteristic) as ISimpleData3, xPath, xPathClass, out value);
        }

        public static bool GetBoolAttribute(IComponent3 comp, string startCharacteristic, string xPath, XPath xPathClass, out bool value)
        {
            return GetBoolAttribute(comp.GetCharacteristicInterface().GetCharacteristicByKey(startCharacteristic) as ISimpleData3, xPath, xPathClass, out value);
        }

        /// <summary>
        /// Returns true only when the query yields exactly one node with non-empty text. That text
        /// goes through bool.Parse, so text such as "yes" throws a FormatException instead of
        /// returning false.
        /// </summary>
        public static bool GetBoolAttribute(ISimpleData3 simpleData, string xPath, XPath xPathClass, out bool value)
        {
            value = false;
            string tempString;
            if (GetStringAttribute(simpleData, xPath, xPathClass, out tempString))
            {
                if (!String.IsNullOrEmpty(tempString))
                {
                    value = bool.Parse(tempString);
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Works like the bool variant but uses int.Parse: text "42" gives value 42 and true.
        /// Non-numeric text, or a number outside int range, throws instead of returning false.
        /// </summary>
        public static bool GetIntAttribute(ISimpleData3 simpleData, string xPath, XPath xPathClass, out int value)
        {
            value = 0;
            string tempString;
            if (GetStringAttribute(simpleData, xPath, xPathClass, out tempString))
            {
                if (!String.IsNullOrEmpty(tempString))
                {
                    value = int.Parse(tempString);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds only on exactly one match. Zero or several matches leave value as "" and return
        /// false, so an ambiguous path counts as not found.
        /// </summary>
        public static bool GetStringAttribute(ISimpleData3 simpleData, string xPath, XPath xPathClass, out string value)
        {
            value = "";

            XPathExecResult xPathResult = xPathClass.Exec(simpleData, xPath);
            if (xPathResult.GetCount() == 1)
            {
                // The simpleData parameter is reused to receive the matched node, so after this
                // call it no longer refers to the start characteristic.
                xPathResult.GetNext(out simpleData);
                value = simpleData.GetData().ToString();
                return true;
            }
            return false;
        }
        public static bool GetStringAttribute(IComponent3 comp, string startCharacteristic, string xPath, XPath xPathClass, out string value)
        {
            return GetStringAttribute(comp.GetCharacteristicInterface().GetCharacteristicByKey(startCharacteristic) as ISimpleData3, xPath, xPathClass, out value);
        }
    }
}
