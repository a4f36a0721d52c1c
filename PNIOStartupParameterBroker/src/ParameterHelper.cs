/*
 * Reads one startup parameter for an IBS communication entity from the device description stored
 * under its component's "root" characteristic. GetParameters uses the XPath engine to read the
 * communication reference and to list the item references of the Startup_Parameterization menu. It
 * resolves each reference to a parameterItem and asks the parameter reader for it, returning the
 * first non-null result stamped with that reference. PrintParameter writes a parameter's access
 * path to the console as two padded fields.
 */
using System;
using System.Collections;
using TopologyLib;
using TOPOLOGYXPATHLib;
using IBSTOPOLOGYLib;

namespace PNIOStartupParameterBroker
{
    /// <summary>
    /// Helper methods to read startup parameters.
    /// </summary>
    public class ParameterHelper
    {
        #region Methods
 
        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <param name="communicationEntity">The communication entity.</param>
        /// <param name="xPathClass">The x path class.</param>
        /// <param name="parameterReader">The parameter reader.</param>
        /// <param name="topology">The topology.</param>
        /// <returns></returns>
        public static PARAMETERREADERLib.Parameter GetParameters( IBSTOPOLOGYLib.IBSCommunicationEntity communicationEntity, TOPOLOGYXPATHLib.XPath xPathClass, PARAMETERREADERLib.ParamReader parameterReader, TopologyLib.Topology topology  )
        {
            // The query result variables are reused for every menu reference in the loop below.
            TopologyLib.ICharacteristic3 characteristic = null;
            TopologyLib.ISimpleData3 simpleData = null;
            TopologyLib.ISimpleData3 holdData = null;
            TOPOLOGYXPATHLib.IXPathExecResult xPathQuery = null;
            string query = null;
            TOPOLOGYXPATHLib.IXPathExecResult xPathResult = null;
            TopologyLib.ICharacteristic3 childCharacteristic = null;
            
            // get all parameters for the given communication entity
            //if true => communicationEntity is INTERBUS-Master
            if( communicationEntity.IsMaster == false )
            {

                // get Remote Configuration Access Point
                simpleData = communicationEntity.ToTreeNode.AgeComponent.GetCharacteristicInterface().GetCharacteristicByKey("root") as ISimpleData3;

                // Selects the INTERBUS slave's dedicated config item of type IB:PMS-CR, which
                // supplies the communication reference.
                query = "/deviceInfo/device/DeviceManagerObject/communicationEntity[@protocol='INTERBUS' and @communicationEntityType='SLAVE']/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='IB:PMS-CR']";
                int communicationReference = 0;

                // The return value is not checked: if the item is missing or matches more than
                // once, the reference stays 0. A non-numeric value throws out of this method.
                AgeTopologyHelper.GetIntAttribute(simpleData, query, xPathClass, out communicationReference );

                // Collects the ref attribute of every menu item in the startup parameterization
                // menu. If there are none, the method returns null.
                xPathQuery = xPathClass.Exec( simpleData, "/deviceInfo/device/DeviceFunctionObject/standardParameterList/menuList[@applicationContext='Startup_Parameterization']/menu/menuItemList/menuItem/@ref" );
                if(xPathQuery.GetCount() > 0)
                {
                    // Holds the uniqueIDs already handled, so a parameter referenced by several
                    // menu items is read only once.
                    ArrayList parameterRefs = new ArrayList();

                    // GetNext returns 1 while results remain; simpleData is overwritten with each
                    // ref attribute and reused as the starting point of the absolute query.
                    while( xPathQuery.GetNext( out simpleData ) == 1 )
                    {
                        string parameterid = simpleData.GetData().ToString();

                        // get parameter
                        query = "/deviceInfo/device/DeviceManagerObject/communicationEntity[@protocol='INTERBUS' and @communicationEntityType='SLAVE']/parameterItemList/parameterItem[descendant::specificProperty/reference[@ref=\"";
                        // The predicate matches any parameterItem that has a descendant reference
                        // whose ref equals this menu item's id.
                        query += parameterid;
                        query += "\"]]";

                        xPathResult = xPathClass.Exec( simpleData, query );
                        // Exactly one matching parameterItem is required; zero or several matches
                        // skip this reference.
                        if( xPathResult.GetCount() == 1)
                        {
                            xPathResult.GetNext( out holdData );
                            characteristic = holdData as ICharacteristic3;

                            //avoid double entry
                            childCharacteristic = characteristic.GetCharacteristicByKey( "@uniqueID" );
                            simpleData = childCharacteristic as ISimpleData3;
                            string cUniqueID = simpleData.GetData().ToString();
                            if( parameterRefs.Contains( cUniqueID ) == false )
                            {
                                parameterRefs.Add(cUniqueID);
                                // get one parameter
                                PARAMETERREADERLib.Parameter parameter;
                                // The first reference whose parameter the reader returns as
                                // non-null ends the search, so any later references are never
                                // examined.
                                parameter = parameterReader.GetParameter( characteristic , topology, true );
                                if( parameter != null)
                                {
                                    // The communication reference read earlier is narrowed to
                                    // short and attached to the parameter before it is returned.
                                    parameter.CommunicationReference = (short)communicationReference;
                                    return parameter;
                                }
                            }
                        }
                    }
                }
            }            
            // Reached for master entities, when no references exist, or when no reference yields a
            // parameter.
            return null;
        }		
		
        /// <summary>
        /// Prints the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public static void PrintParameter( PARAMETERREADERLib.Parameter parameter )
        {
            if( parameter != null)
            {
                //cut access point ("P#")
	            string accessPoint = parameter.AccessPath;
                // Drops the two leading characters of the access path before splitting on '#'.
                accessPoint = accessPoint.Substring( 2 );

	            //split the string in the form of 0x000E#0010
	            string[] addresses = accessPoint.Split('#');

                //prepare the output
                string output;
                // Each field is left-padded with zeros to four characters and upper-cased, then
                // the two are joined with no separator; for example, fields "e" and "10" give
                // "000E0010".
                output = addresses[0].PadLeft(4,'0').ToUpper();
                output += addresses[1].PadLeft(4,'0').ToUpper();
                Console.WriteLine( output );
            }
        }
        #endregion
    }
}
