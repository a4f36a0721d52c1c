using System;
using System.Diagnostics;
using TopologyLib;

namespace PNIOStartupParameterBroker
{
    /// <summary>
    /// Helper methods to read attributes from the topology by xpath.
    /// </summary>
    public class AgeTopologyHelper
    {
        #region Methods

        /// <summary>
        /// Gets the int attribute.
        /// </summary>
        /// <param name="comp">The comp.</param>
        /// <param name="startCharacteristic">The start characteristic.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetIntAttribute( TopologyLib.IComponent3 comp, string startCharacteristic, string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out int value )
        {
            // If the characteristic named by startCharacteristic is missing or is not
            // ISimpleData3, the 'as' cast passes null on instead of throwing.
            return GetIntAttribute( comp.GetCharacteristicInterface().GetCharacteristicByKey( startCharacteristic ) as TopologyLib.ISimpleData3, xPath, xPathClass, out value );
        }

        /// <summary>
        /// Gets the bool attribute.
        /// </summary>
        /// <param name="comp">The comp.</param>
        /// <param name="startCharacteristic">The start characteristic.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetBoolAttribute( TopologyLib.IComponent3 comp, string startCharacteristic,  string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out bool value )
        {
            // The lookup is the same as in the int overload: a characteristic that is not
            // ISimpleData3 arrives as null.
            return GetBoolAttribute( comp.GetCharacteristicInterface().GetCharacteristicByKey( startCharacteristic ) as TopologyLib.ISimpleData3, xPath, xPathClass, out value );
        }

        /// <summary>
        /// Gets the bool attribute.
        /// </summary>
        /// <param name="simpleData">The simple data.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetBoolAttribute( TopologyLib.ISimpleData3 simpleData, string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out bool value )
        {
            // The value is false whenever the method returns false.
            value = false;
            string holdValue;

            if( GetStringAttribute(simpleData,xPath, xPathClass, out holdValue) )
            {
                if( !String.IsNullOrEmpty(holdValue) )
                {
                    // Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
                    // spaces. Any other text throws a FormatException that is not caught here.
                    value = Boolean.Parse( holdValue );
                    return true;
                }
            }
            return false;        
        }

        /// <summary>
        /// Gets the int attribute.
        /// </summary>
        /// <param name="simpleData">The simple data.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetIntAttribute( TopologyLib.ISimpleData3 simpleData,  string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out int value )
        {
            // The value is 0 whenever the method returns false.
            value = 0;
            string holdValue;

            if( GetStringAttribute(simpleData,xPath, xPathClass, out holdValue) )
            {
                if( !String.IsNullOrEmpty(holdValue) )
                {
                    // Int32.Parse takes decimal text only. For example "0x10" throws a
                    // FormatException and "3000000000" throws an OverflowException. Neither is
                    // caught here.
                    value = Int32.Parse( holdValue );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the string attribute.
        /// </summary>
        /// <param name="simpleData">The simple data.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetStringAttribute(TopologyLib.ISimpleData3 simpleData,  string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out string value )
        {
            // On failure the value is empty, never null.
            value = String.Empty;
            try
            {
                TOPOLOGYXPATHLib.XPathExecResult result = xPathClass.Exec( simpleData, xPath );
                // Only a single match counts. Zero or several matches return false, so an
                // ambiguous path is treated like a missing one.
                if( result.GetCount() == 1 )
                {
	                // The by-value parameter is reused to receive the matched node. The caller's
	                // reference is unchanged.
	                result.GetNext( out simpleData );
	                value = simpleData.GetData().ToString();
                    return true;
                }
            }
            catch(Exception e)
            {
                // Exceptions are only traced, so the caller cannot tell a failed query from a path
                // with no match.
                Trace.WriteLine(e.ToString(), "PNIOStartupParameterBroker");
                Trace.Flush();
            }
            return false;
        }

        /// <summary>
        /// Gets the string attribute.
        /// </summary>
        /// <param name="comp">The comp.</param>
        /// <param name="startCharacteristic">The start characteristic.</param>
        /// <param name="xPath">The x path.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool GetStringAttribute( TopologyLib.IComponent3 comp, string startCharacteristic,  string xPath, TOPOLOGYXPATHLib.XPath xPathClass, out string value )
        {
            // A missing or non-ISimpleData3 characteristic becomes null here, as in the other
            // overloads.
            return GetStringAttribute( comp.GetCharacteristicInterface().GetCharacteristicByKey( startCharacteristic ) as TopologyLib.ISimpleData3, xPath, xPathClass, out value );
        }

        #endregion
    }
}
