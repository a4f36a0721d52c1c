/*
 * Adds startup parameter records to the configuration XML held by a compilation builder. The host
 * first hands the builder to AdviseCompilationBuilder, which stores it in a field. Compile does
 * nothing until that field is set. Compile builds a chain of topology objects (base topology, IBS
 * topology, PNIO topology, XPath engine) and maps the given component to its IO-controller tree
 * node. For each AR element in the XML it looks for the child device whose DNS name and IP address
 * match the AR's DevPara data, and appends an ARPara element for every slot of that device that
 * yields a parameter through ParameterHelper. It then terminates and releases the topology objects
 * in reverse order of creation.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using AWXCOMMONBROKERMANAGERLib;
using MSXML2;
using PNIOCONFIGBUILDERLib;
using IBSTOPOLOGYLib;
using IPPNIOTOPOLOGYLib;
using PARAMETERREADERLib;
using Microsoft.Win32;
using TopologyLib;
using TOPOLOGYXPATHLib;

namespace PNIOStartupParameterBroker
{
    /// <summary>
    /// ClassInterfaceType.None gives COM clients no class interface, so they reach this object only
    /// through IAwxCommonBroker. The Guid below is the type.GUID that the registration functions
    /// use to build the class key path.
    /// </summary>
    [
        ProgId("PNC.PNIOStartupParameterBroker.BrokerImpl.7"),
        ClassInterface( ClassInterfaceType.None ),
        Guid( "0100FFDB-2409-43F1-8BAC-7D0643B6159E" ),
        ComVisible(true)
    ]
    public class BrokerImpl: IAwxCommonBroker
    {

        /// <summary>
        /// The ProgID of the topology
        /// </summary>
        private const string hkeyTopology = "PNC.Topology.Topology.7";

        /// <summary>
        /// Register the COM server
        /// </summary>
        /// <param name="type">The type.</param>
        [
            ComVisible(false),
            ComRegisterFunction
        ]
        public static void RegisterFunction( Type type )
        {
            // Any exception raised while writing the extra keys is traced and swallowed, so a
            // failure here does not abort registration as a whole.
            try
            {
                // The key is opened for writing, with the GUID in braces format ("B"), which is
                // the form used under CLSID.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + type.GUID.ToString("B"), true);

                key.CreateSubKey("Control");

                // The category GUID and the MiscStatus value are fixed literals; nothing else in
                // this class reads them.
                key.CreateSubKey("Implemented Categories\\{40FC6ED4-2438-11CF-A3DB-080036F12502}");

                key.CreateSubKey("MiscStatus").SetValue("", "131457");

                // The TypeLib default value is the type library GUID of the assembly that defines
                // the registered type, also in braces format.
                key.CreateSubKey("TypeLib").SetValue("", Marshal.GetTypeLibGuidForAssembly( type.Assembly ).ToString("B"));

                Version version = type.Assembly.GetName().Version;
                key.CreateSubKey("Version").SetValue("", version.Major.ToString() + "." + version.Minor.ToString());
                // The key is closed only on the success path, because an exception skips straight
                // to the catch.
                key.Close();
            }
            catch(Exception e)
            {
                Trace.WriteLine(e.ToString(), "PNIOStartupParameterBroker");
                Trace.Flush();
            }
        }

        /// <summary>
        /// Unregister the COM Server
        /// </summary>
        /// <param name="type">The type.</param>
        [ComUnregisterFunction, ComVisible(false)]
        public static void Unregisterfunction( Type type )
        {
            try
            {
                // Deletes the entire class key, including every subkey RegisterFunction added. A
                // missing key or any other failure is traced and ignored.
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + type.GUID.ToString("B"));
            }
            catch(Exception e)
            {
                Trace.WriteLine(e.ToString(), "PNIOStartupParameterBroker");
                Trace.Flush();
            }

        }

        /// <summary>
        /// The text database guid
        /// </summary>
        private const string textDBGuid = "{B259576E-EFDB-46D0-8D50-794E00732040}";

        /// <summary>
        /// The text ID of the action description
        /// </summary>
        private const int textIDActionDescription = 5000;

        /// <summary>
        /// Gets the action description.
        /// </summary>
        /// <value>The action description.</value>
        public Object ActionDescription
        {
            get
            {
                Object[] oResult = new Object[1];
                // The result is a one-element array whose only element is a two-element array
                // pairing text ID 5000 with the text database GUID.
                oResult[0] = new Object[2] {textIDActionDescription, textDBGuid};
                
                return oResult;
            }
        }

        /// <summary>
        /// The i config builder
        /// </summary>
        private IPNIOConfigBuilderImpl iConfigBuilder;

        /// <summary>
        /// The parameter reader
        /// </summary>
        private ParamReader parameterReader = new ParamReaderClass();  

		
        /// <summary>
        /// Advises the compilation builder.
        /// </summary>
        /// <param name="piCompBuilder">The pi comp builder.</param>
        public void AdviseCompilationBuilder(IAwxCommonCompilationBuilder piCompBuilder)
        {
            // A null builder is ignored and any builder advised earlier is kept. A non-null
            // builder that does not implement IPNIOConfigBuilderImpl makes the cast throw to the
            // caller.
            if(piCompBuilder != null)
                iConfigBuilder = (IPNIOConfigBuilderImpl)piCompBuilder;
        }

        /// <summary>
        /// Compiles the specified pi unk project.
        /// </summary>
        /// <param name="piUnkProject">The pi unk project.</param>
        /// <param name="piUnkComponent">The pi unk component.</param>
        /// <param name="varParams">The var params.</param>
        /// <param name="pvaErrorDescriptor">The pva error descriptor.</param>
        public void Compile(Object piUnkProject, Object piUnkComponent, Object varParams, out Object pvaErrorDescriptor)
        {
            // Assigned first, so the out parameter is set on every return path, including an early
            // return when no builder was advised.
            pvaErrorDescriptor = null;

            // Without an advised builder, Compile leaves the XML untouched.
            if(iConfigBuilder != null)
            {
                // The builder's own document is edited in place; nothing is copied back
                // afterwards.
                MSXML2.IXMLDOMDocument2 xmlDocumentChild = (MSXML2.IXMLDOMDocument2)iConfigBuilder.GetPNIOXMLObj();

                //Getsoftware-topoloy
                Type type;
                try
                {
                    type = Type.GetTypeFromProgID(hkeyTopology);
                }
                catch (NotImplementedException)
                {
                    // Mono has no unmanaged activation and gives no type for a ProgID: the
                    // engineering host's topology class is taken instead.
                    type = typeof(TopologyLib.TopologyClass);
                }
                // Creation and the Init calls below are outside the try block, so an exception
                // from them leaves Compile directly and skips the release steps at the end.
                TopologyLib.Topology topology = Activator.CreateInstance(type) as TopologyLib.Topology;
                topology.Initialize();

                //ibs-topology
                IBSTopology ibsTopology = new IBSTopologyClass();
                // Each layer is initialized with the one created before it (IBS over base, PNIO
                // over IBS), so this order must hold.
                ibsTopology.Init(topology);

                //pnio-topology
                IPPNIOTOPOLOGYLib.IPTopology pnioTopology = new IPPNIOTOPOLOGYLib.IPTopologyClass();
                pnioTopology.Init(ibsTopology);                    

                TOPOLOGYXPATHLib.XPath xPathClass = new TOPOLOGYXPATHLib.XPathClass();
                // The XPath engine works on the base topology; ParameterHelper and
                // AgeTopologyHelper use it later to query device descriptions.
                xPathClass.Init( topology );

                TopologyLib.IComponent3 component = piUnkComponent as TopologyLib.IComponent3;

                // The IP tree node found here for the component is searched below for child
                // devices that match each AR.
                IPPNIOTOPOLOGYLib.IIPTreeNode treeNode = pnioTopology.AgeIPMapper.ComponentToTreeNode( component );
                IPPNIOTOPOLOGYLib.IPPNIORedundancyRole pnioApplicationMode = IPPNIOTOPOLOGYLib.IPPNIORedundancyRole.IPPNIO_SINGLE_CONTROLLER;
                try
                {
                    // If reading the controller's role throws, the single-controller default
                    // stays, so every SSlNr written below becomes "1".
                    pnioApplicationMode = treeNode.ToIOController.RedundancyRole;
                }
                catch
                {

                }

                try
                {
                    MSXML2.IXMLDOMElement documentChildRoot = xmlDocumentChild.documentElement;
                    if(documentChildRoot != null)
                    {

                        // Only AR elements under ARs directly below the root element are
                        // processed.
                        MSXML2.IXMLDOMNodeList arNodeList = documentChildRoot.selectNodes("ARs/AR");
                        foreach(MSXML2.IXMLDOMNode arNode in arNodeList)
                        {
                            string statNCurrent = null;
                            string iPAddressCurrent = null;

                            MSXML2.IXMLDOMNodeList devParaNodeList = arNode.selectNodes("DevParas/DevPara");
                            if(devParaNodeList != null)
                            {
                                //try to get name and ip from DevPara
                                foreach(MSXML2.IXMLDOMNode devParaNode in devParaNodeList)
                                {
                                    // Reset for each DevPara. If no entry supplies both StatN and
                                    // an IP, the values left after the loop come from the last
                                    // DevPara examined.
                                    statNCurrent = null;
                                    iPAddressCurrent = null;

                                    // A DevPara without a StatN attribute makes this line throw,
                                    // and the outer catch then ends processing of all remaining
                                    // ARs.
                                    statNCurrent = devParaNode.attributes.getNamedItem( "StatN" ).text;
                                    MSXML2.IXMLDOMNode ipNode = devParaNode.selectSingleNode("IP");

                                    if( ipNode != null )
                                    {
                                        iPAddressCurrent = ipNode.attributes.getNamedItem( "d1" ).text
                                            + "." + ipNode.attributes.getNamedItem( "d2" ).text
                                            + "." + ipNode.attributes.getNamedItem( "d3" ).text
                                            + "." + ipNode.attributes.getNamedItem( "d4" ).text;
                                    }
									
                                    if( !String.IsNullOrEmpty(statNCurrent) && !String.IsNullOrEmpty(iPAddressCurrent) )
                                        break;
                                }
                            }

                            //see if we can match the current device
                            IPPNIOTOPOLOGYLib.IIPTreeNode ibsTreeCurrent = null;
                            // Matching is attempted only when at least one of name or IP was
                            // found.
                            if(!String.IsNullOrEmpty( statNCurrent ) || !String.IsNullOrEmpty( iPAddressCurrent ) )
                            {
                                foreach(IPPNIOTOPOLOGYLib.IIPTreeNode ibsTree in treeNode.ChildNodes )
                                {
                                    string dnsName = ibsTree.ToIPDevice.DNSName;
                                    string ipAddress = ibsTree.ToIPDevice.IPAddress;
                                    if( !String.IsNullOrEmpty( dnsName ) || !String.IsNullOrEmpty(ipAddress) )
                                    {
                                        // Both values must compare equal, and null is not equal to
                                        // an empty string. For example, StatN "io1" with no IP
                                        // matches a child whose DNS name is "io1" and whose IP
                                        // address is null, but not one whose IP address is "".
                                        if( statNCurrent == dnsName && iPAddressCurrent == ipAddress)
                                        {
                                            ibsTreeCurrent = ibsTree;
                                            break;
                                        }
                                    }
                                }
                            }

                            if( ibsTreeCurrent != null )
                            {
                                // The matched tree node is cast to IPNIODevice to reach its slots;
                                // modules with no communication entity are skipped.
                                PNIOModuleCollection pnioModuleCollection = ((IPNIODevice)ibsTreeCurrent).Slots;

                                if(pnioModuleCollection != null)
                                {
                                    foreach(IPNIOModule pnioModule in pnioModuleCollection )
                                    {
                                        IBSCommunicationEntity ibsCommunicationEntity = pnioModule.IBSCommunicationEntity;

                                        if( ibsCommunicationEntity != null)
                                        {
                                            // ParameterHelper returns at most one parameter per
                                            // module, or null when nothing applies.
                                            PARAMETERREADERLib.Parameter parameter = ParameterHelper.GetParameters( ibsCommunicationEntity, xPathClass, this.parameterReader, topology  );

                                            if( parameter != null )
                                            {
                                                //create a new node
                                                MSXML2.IXMLDOMNode armphp = arNode.selectSingleNode("ARParas");
                                                // The AR must already contain an ARParas child. If
                                                // it does not, appending throws and the outer catch
                                                // stops all further ARs.
                                                MSXML2.IXMLDOMNode newNodeArPara = xmlDocumentChild.createNode( MSXML2.DOMNodeType.NODE_ELEMENT, "ARPara", "" );
                                                armphp.appendChild(newNodeArPara);
                                                MSXML2.IXMLDOMAttribute xmlAttrib = xmlDocumentChild.createAttribute("SlNr");
                                                // SlNr holds the module's slot number in decimal.
                                                xmlAttrib.text = pnioModule.SlotNumber.ToString();
                                                newNodeArPara.attributes.setNamedItem(xmlAttrib);
                                                xmlAttrib = xmlDocumentChild.createAttribute("SSlNr");

                                                //if we have a two controller system we want to have parameters on standby
                                                if( pnioApplicationMode == IPPNIORedundancyRole.IPPNIO_REDUNDANT_CFB_CONTROLLER )
                                                {
                                                    // A redundant CFB controller role gives SSlNr "2";
                                                    // every other role, including the default, gives
                                                    // "1".
                                                    xmlAttrib.text = "2";
                                                }
                                                else
                                                {
                                                    xmlAttrib.text = "1";
                                                }
                                                newNodeArPara.attributes.setNamedItem(xmlAttrib);
                                                xmlAttrib = xmlDocumentChild.createAttribute("Idx");

                                                string accessPoint = parameter.AccessPath;
                                                // The first two characters of the access path are
                                                // dropped before the value is split on '#'.
                                                accessPoint = accessPoint.Substring( 2 );

                                                //split the string in the form of 0x000E#0010
                                                string[] addresses = accessPoint.Split('#');
                                                // The first field is parsed as hexadecimal; Convert
                                                // accepts the "0x" prefix, so "0x000E#0010" gives
                                                // Idx "14". The second field is not written.
                                                xmlAttrib.text = Convert.ToUInt32(addresses[0], 16).ToString();
                                                newNodeArPara.attributes.setNamedItem(xmlAttrib);
                                                xmlAttrib = xmlDocumentChild.createAttribute("ParaLen");
                                                // ParaLen and the Para text come straight from the
                                                // parameter reader's Length and Value.
                                                xmlAttrib.text = parameter.Length.ToString();
                                                newNodeArPara.attributes.setNamedItem(xmlAttrib);

                                                //create <Para>
                                                MSXML2.IXMLDOMNode newNodePara = xmlDocumentChild.createNode( MSXML2.DOMNodeType.NODE_ELEMENT, "Para", "" );
                                                newNodePara.text = parameter.Value;
                                                newNodeArPara.appendChild(newNodePara);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // Any exception in the XML pass is traced and swallowed. ARPara nodes appended
                    // before the failure remain in the builder's document.
                    Trace.WriteLine(e.ToString(), "PNIOStartupParameterBroker");
                    Trace.Flush();
                }

                //release xpath
                if( xPathClass != null )
                {
                    // ReleaseComObject is called only for runtime-callable wrappers; the reference
                    // is then dropped.
                    if(Marshal.IsComObject( xPathClass ) )
                        Marshal.ReleaseComObject( xPathClass );
                    xPathClass = null;
                }

                // release pnio topology
                if( pnioTopology != null )
                {
                    // The PNIO layer is terminated before the IBS layer it was initialized with,
                    // mirroring the creation order.
                    pnioTopology.Term();
                    if(Marshal.IsComObject( pnioTopology ) )
                        Marshal.ReleaseComObject( pnioTopology );
                    pnioTopology = null;
                }

                // release ibs topology
                if( ibsTopology != null )
                {
                    ibsTopology.Term();
                    if(Marshal.IsComObject( ibsTopology ) )
                        Marshal.ReleaseComObject( ibsTopology );
                    ibsTopology = null;
                }

                // The base topology gets no Term call here; it is only released.
                if( topology != null )
                {
                    if(Marshal.IsComObject( topology ) )
                        Marshal.ReleaseComObject( topology );
                    topology = null;
                }
            }
        }
    }
}
