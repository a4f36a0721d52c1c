/*
 * Compiles the CBus part of a project: it turns the topology of a CBus master and its slaves into
 * IEC addresses on the project's variables, plus a CBus configuration file. Compile is the only
 * entry point. For a resource component it only removes the CBus entries from the download set
 * file and deletes the CBus directory. For a master component it loads the variable tree, collects
 * the inserted slaves and sorts them. It then assigns all output addresses, then all input
 * addresses, and writes the configuration file, its checksum and the set-file entries. The
 * connection manager, MWT wrapper, bit arrays and dictionaries are created inside Compile and read
 * by ProcessCBusSlave and SetAddressUsed, so those helpers only work while Compile is running.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using ADELib;
using AWXCOMMONBROKERMANAGERLib;
using CONNECTIONMANAGERLib;
using TopologyLib;
using TOPOLOGYXPATHLib;
using MWTWRAPPERLib;
using VISUALASSISTANTLib;
using RenbeTo.Beltetix.CBus.Assistant;
using RenbeTo.Beltetix.Logging;
using RenbeTo.Beltetix.Misc;

namespace RenbeTo.Beltetix.CBus.Broker
{
    /// <summary>
    /// Summary description for CBusBrokerImpl.
    /// </summary>
    [Guid("0100FFDE-2409-43F1-8BAC-7D0643B6159E")]
	[ProgId("PNC.CBusBroker.CBusBrokerImpl.7")]
	[ComVisible(true), ClassInterface(ClassInterfaceType.None)]
	public class CBusBrokerImpl : IAwxCommonBroker
	{
        const string driverName = "CBus";

        /// <summary>
        /// Values passed to mwtIOConfiguration.Create by CreateCBusIOGroups. variableOwner is also
        /// the value stamped into attribute attributeIDOwner on each addressed variable, and
        /// GetVariables compares against it to find addresses to clear.
        /// </summary>
        const string ioGroupOwner           = "Auto_CPX";
        const string ioGroupInName          = "IN_CPX";
        const string ioGroupOutName         = "OUT_CPX";
        const string variableOwner          = "CBus";
        const int ioGroupInStartAddress     = 0;
        const int ioGroupOutStartAddress    = 0;
        const int ioGroupInParameter1       = 0;
        const int ioGroupInParameter2       = 0;
        const int ioGroupInParameter3       = 0;
        const int ioGroupInParameter4       = 0;
        const int ioGroupOutParameter1      = 0;
        const int ioGroupOutParameter2      = 0;
        const int ioGroupOutParameter3      = 0;
        const int ioGroupOutParameter4      = 0;

        /// <summary>
        /// Names of the CBus directory under the resource path and of the files it holds. Set-file
        /// entries are built from them as ".\" + cbusDirectory + "\" + file. They are internal so
        /// other classes in this assembly can use the same names.
        /// </summary>
        internal const string cbusDirectory         = "_s49CBUS";
        internal const string downloadConfigFile    = "@$@$@$@$.set";
        internal const string cbusConfigFile        = "cbus.ini";	
        internal const string dataIniFile           = "data.ini";
        internal const string dataOldFile           = "data_old.ini";

        /// <summary>
        /// Attribute ID under which a variable's owner string is kept. ProcessCBusSlave writes
        /// variableOwner there, and GetVariables reads it back on the next compile.
        /// </summary>
        const int attributeIDOwner  = 4906;

        /// <summary>
        /// All three are created in Compile and released at its end. ProcessCBusSlave uses
        /// connectionManager and mwtWrapper through these fields rather than through parameters.
        /// </summary>
        private IConnectionManager connectionManager        = null;
        private Topology topology                           = null;
        private MWTWRAPPERLib.MwtWrapperImpl mwtWrapper     = null;

        /// <summary>
        /// One bit per bit of the output and input process images, sized 8 * MaxOutLen and 8 *
        /// MaxInLen in Compile. The dictionaries map each claimed bit address to the signal name
        /// that claimed it. All four are rebuilt for each compile of a master component.
        /// </summary>
        private BitArray bitArrayOutData;
        private BitArray bitArrayInData;
        Dictionary<long, string> dictionaryUsedOutAddresses;
        Dictionary<long, string> dictionaryUsedInAddresses;

        private IAXLogger logger = null;

		/// <summary>
		/// Only the logger is set up here; every COM object is created per call in Compile.
		/// </summary>
		public CBusBrokerImpl()
		{
            logger = LoggerFactory.GetLogger("CBusBroker");
            logger.Debug("CBusBrokerImpl created");
		}

        /// <summary>
        /// Returns a one-element array holding a number and a GUID string; Compile's catch block
        /// reports errors with the same GUID.
        /// </summary>
        public object ActionDescription
        {
            get
            {
                object[] retVal = new object[] { new object[]{ 5000, "{096235AB-214B-4520-93D9-F0A79B9228E8}" } };
                return retVal;
            }
        }

        /// <summary>
        /// Intentionally does nothing with the builder; the method exists only to satisfy
        /// IAwxCommonBroker.
        /// </summary>
        public void AdviseCompilationBuilder(IAwxCommonCompilationBuilder piCompBuilder)
        {
            return;
        }

        /// <summary>
        /// Reports failure through pvaErrorDescriptor rather than by throwing. It stays null on
        /// success and is set by ProcessCBusSlave, by WriteConfigFile or by the catch block. If
        /// piUnkComponent is not an IComponent3, or piUnkProject is not a Project where it is
        /// needed, the resulting null access is caught and reported as error 5004.
        /// </summary>
        public void Compile(object piUnkProject, object piUnkComponent, object varParams, out object pvaErrorDescriptor)
        {
            pvaErrorDescriptor = null;
            XPath xPathClass = null;
            int deviceOffsetBytesIn, deviceOffsetBytesOut;
            logger.Info("Compile...");
            MWTWRAPPERLib.IMwtIOConfiguration mwtIOConfiguration = null;
            IVDisplayName vDisplayName = null;

            try
            {
                // create Connection manager
                connectionManager = new ConnectionManagerImplClass();
                // Init is paired with the Deinit call in the release block at the end of this
                // method.
                connectionManager.Init();

                // get project, component, factory
                Project project = piUnkProject as Project;
                IComponent3 componentMaster = piUnkComponent as IComponent3;
                IBaseElementProperties3 baseInterface = componentMaster.GetBaseInterface();
                // The element type selects the branch below. Types other than resource or
                // component only create and release the helper objects.
                TYPES type = baseInterface.GetType();
                CBusConfigFileWriter configFileWriter = null;
                string configurationName = null, resourceName = null, taskName = null;
                String resourcePath = "";

                // Init Topology
                topology = new TopologyClass(); // "PNC.Topology.Topology.7"; no COM activation on Mono
                ((ITopology3)topology).Initialize();
                // VDisplayName and XPath are both initialized with the topology, so they must come
                // after topology.Initialize.
                vDisplayName = new VDisplayNameClass();
                vDisplayName.Init(topology);
                xPathClass = new XPathClass();
                xPathClass.Init(topology);

                // The out arguments are passed crossed against GetResourceProperties' parameter
                // names. As a result, the local resourceName receives the ConfigurationName
                // attribute and the local configurationName receives the ResourceName attribute.
                // The && also means properties are only read for resource components.
                if ((type == TYPES.TYPE_RESOURCE) && GetResourceProperties(componentMaster, xPathClass, out resourceName, out configurationName, out taskName))
                {
                    // build the resource path
                    resourcePath = project.Path + "\\" + project.Name + @"\C\" + resourceName + @"\R\" + configurationName;
                    configFileWriter = new CBusConfigFileWriter(resourcePath);

                    // the existence of a Master component is obligatory for work of the CBus configurator
                    // we don't consider the existence of Master components here because if there is more than one Master in the project, an AS 
                    // already complained that the project can't be compiled

                    // remove CBus entries in Set File
                    configFileWriter.DeleteDownloadConfigFileEntry("Include_Bootproject", @".\" + cbusDirectory + @"\" + cbusConfigFile);
                    configFileWriter.DeleteDownloadConfigFileEntry("Include_Bootproject", @".\" + cbusDirectory + @"\" + dataIniFile);

                    configFileWriter.DeleteDownloadConfigFileEntry("PreDownLoadProject", @".\" + cbusDirectory + @"\" + cbusConfigFile);
                    configFileWriter.DeleteDownloadConfigFileEntry("PreDownLoadProject", @".\" + cbusDirectory + @"\" + dataIniFile);

                    // This entry's value is two space-separated paths: "data.ini" followed by
                    // ".\_s49CBUS\data_old.ini".
                    configFileWriter.DeleteDownloadConfigFileEntry("PreDC_UploadFile", @"data.ini" + " " + @".\" + cbusDirectory + @"\" + dataOldFile);

                    // remove the CBus directory and all the files/subfolders within
                    if (Directory.Exists((resourcePath + @"\" + cbusDirectory).Replace('\\', Path.DirectorySeparatorChar)))
                    {
                        Directory.Delete((resourcePath + @"\" + cbusDirectory).Replace('\\', Path.DirectorySeparatorChar), true);
                    }
                }
                else if (type == TYPES.TYPE_COMPONENT)
                {
                    // Steps from the master up to its resource component; a null result skips the
                    // whole branch without setting an error.
                    IComponent3 resourceComponent = GetResourceComponent(componentMaster, xPathClass);
                    CBusMasterProperties cbusMasterProperties = new CBusMasterProperties(componentMaster);

                    // Short-circuit order matters: each check runs only if the previous one
                    // succeeded. Any false result leaves the project untouched and
                    // pvaErrorDescriptor null.
                    if ((resourceComponent != null) &&
                        GetResourceProperties(resourceComponent, xPathClass, out resourceName, out configurationName, out taskName) &&
                        cbusMasterProperties.ReadFromTopology(xPathClass, vDisplayName))
                    {
                        // build the resource path
                        resourcePath = project.Path + "\\" + project.Name + @"\C\" + resourceName + @"\R\" + configurationName;
                        logger.Info("ResourcePath: " + resourcePath);
                        logger.Info("TaskName: " + taskName);

                        configFileWriter = new CBusConfigFileWriter(resourcePath);

                        // start to collect data
                        mwtWrapper = new MWTWRAPPERLib.MwtWrapperImplClass();
                        // Example: MaxInLen 4 gives 32 input bits. A bit address at or past that
                        // makes the BitArray indexer throw inside SetAddressUsed, which then
                        // returns false.
                        bitArrayInData = new BitArray(8 * (cbusMasterProperties.MaxInLen));
                        bitArrayOutData = new BitArray(8 * (cbusMasterProperties.MaxOutLen));
                        dictionaryUsedInAddresses = new Dictionary<long, string>();
                        dictionaryUsedOutAddresses = new Dictionary<long, string>();
                        // The instance path is the two names joined by one space, in the same
                        // order used for the resource path.
                        MWTWRAPPERLib.MwtInstanceImpl mwtInstance = mwtWrapper.GetInstanceByPath(resourceName + " " + configurationName);
                        MwtInstanceWrapper mwtInstanceWrapper = new MwtInstanceWrapper(mwtInstance);
                        // read variables
                        // first get all subinstances
                        GetSubInstances(mwtInstanceWrapper);
                        // then get the variables
                        GetVariables(mwtInstanceWrapper);

                        // The device-state object is only needed for the insertion check in the
                        // loop below and is released right after it.
                        DeviceStateLib.DeviceState deviceState = new DeviceStateLib.DeviceStateClass();
                        deviceState.Init(topology);

                        int device_count = 1;
                        // device_count starts at 1 and is changed only through the ref argument of
                        // GetComponent, which is the only thing that advances the loop. The loop
                        // stops once the count passes GetComponentCount or drops to zero or below.
                        while ((device_count <= componentMaster.GetComponentCount()) && (device_count > 0))
                        {
                            IComponent3 compSlave = componentMaster.GetComponent(ref device_count);

                            CBusSlaveProperties slaveProperties = new CBusSlaveProperties(compSlave);
                            // Properties are read for every child, even ones that are then left
                            // out of Slaves.
                            slaveProperties.ReadFromTopology(xPathClass, vDisplayName);

                            // local state of a device insertion: 1 = not allowed, 0 = allowed
                            if (1 != deviceState.GetLocalState(compSlave, DeviceStateLib.StateClass.STATE_DEVICE_INSERT, compSlave.GetBaseInterface().GetID()))
                            {
                                // read special CBus slave parameters from the topology
                                CBusSlaveProperties.ReadParameters(slaveProperties, xPathClass, topology);
                                // Only slaves whose insertion is allowed end up in Slaves, so only
                                // they receive addresses.
                                cbusMasterProperties.Slaves.Add(slaveProperties);
                            }
                        }

                        deviceState.Terminate();

                        if (Marshal.IsComObject(deviceState)) Marshal.ReleaseComObject(deviceState);
                        deviceState = null;

                        // the master writes the address - independently of slaves order
                        // to meet the order of the pdis we order the list ascending according to the pdi type AE73 - AE57 - AE65
                        // sort further according pdi module index. In the process data image, the module with index 0 comes first, then module 1, etc. always with increasing addresses.
                        // pdi classes - AE65: 5, AE73: 3, AE57: 1
                        // pdi module  - AE65: 0, AE73: 1, AE57: 2
                        // => sorting algorithm: (pdi class) * number of max modules + pdi module index
                        cbusMasterProperties.SlavesPdiOrder = SortSlaveListAccordingToPdiOrder(cbusMasterProperties.Slaves, xPathClass, cbusMasterProperties.MaxModules);

                        // note that the order doesn't necessarily have to be the physical order. this should be resolved within the topology though
                        deviceOffsetBytesIn  = 0;
                        deviceOffsetBytesOut = 0;
                        
                        // All slaves are given output addresses before any get input addresses. A
                        // retain error from a later call can overwrite an earlier descriptor, but
                        // a conflict error is only stored while the descriptor is still null.
                        foreach (CBusSlaveProperties slaveProperties in cbusMasterProperties.SlavesPdiOrder)
                        {
                            // we prefetch the images:
                            // loop 1 cycles out variables
                            // loop 2 cycles in variables
                            ProcessCBusSlave(slaveProperties, "Q", ref deviceOffsetBytesOut, xPathClass, ref pvaErrorDescriptor);
                        }

                        foreach (CBusSlaveProperties slaveProperties in cbusMasterProperties.SlavesPdiOrder)
                        {
                            ProcessCBusSlave(slaveProperties, "I", ref deviceOffsetBytesIn, xPathClass, ref pvaErrorDescriptor);
                        }

                        // create file if there is no error
                        if (configFileWriter.WriteConfigFile(cbusMasterProperties, ref pvaErrorDescriptor))
                        {
                            // calculate checksum of the configuration file
                            String checksum = Checksum.Calculate((resourcePath + @"\" + cbusDirectory + @"\" + cbusConfigFile).Replace('\\', Path.DirectorySeparatorChar));

                            IniFileAccess.WritePrivateProfileString(
                               "CBus",
                               "Checksum",
                               checksum,
                               resourcePath + @"\" + cbusDirectory + @"\" + dataIniFile);
                            // write CBus entries in Set File
                            configFileWriter.CreateDownloadConfigFileEntry("Include_Bootproject", @".\" + cbusDirectory + @"\" + cbusConfigFile);
                            configFileWriter.CreateDownloadConfigFileEntry("Include_Bootproject", @".\" + cbusDirectory + @"\" + dataIniFile);
                            
                            configFileWriter.CreateDownloadConfigFileEntry("PreDownLoadProject", @".\" + cbusDirectory + @"\" + cbusConfigFile);
                            configFileWriter.CreateDownloadConfigFileEntry("PreDownLoadProject", @".\" + cbusDirectory + @"\" + dataIniFile);
                            
                            configFileWriter.CreateDownloadConfigFileEntry("PreDC_UploadFile", @"data.ini" + " " + @".\" + cbusDirectory + @"\" + dataOldFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above replaces whatever descriptor was set earlier
                // with error 5004 and is logged.
                pvaErrorDescriptor = new object[1] { new object[] { 5004, "{096235AB-214B-4520-93D9-F0A79B9228E8}" } };
                logger.Error(e);
            }

            // This release block runs after the try/catch, so it runs whether or not an exception
            // was caught.
            if ((vDisplayName != null) && Marshal.IsComObject(vDisplayName))
            {
                Marshal.ReleaseComObject(vDisplayName);
                vDisplayName = null;
            }

            if ((mwtIOConfiguration != null) && Marshal.IsComObject(mwtIOConfiguration))
            {
                Marshal.ReleaseComObject(mwtIOConfiguration);
            }

            if ((xPathClass != null) && Marshal.IsComObject(xPathClass))
            {
                Marshal.ReleaseComObject(xPathClass);
            }

            if ((mwtWrapper != null) && Marshal.IsComObject(mwtWrapper))
            {
                Marshal.ReleaseComObject(mwtWrapper);
            }

            if ((connectionManager != null) && Marshal.IsComObject(connectionManager))
            {
                // Deinit is called before the COM reference is released, pairing the Init at the
                // start.
                connectionManager.Deinit();
                Marshal.ReleaseComObject(connectionManager);
            }

            if ((topology != null) && Marshal.IsComObject(topology))
            {
                Marshal.ReleaseComObject(topology);
            }
        }

        /// <summary>
        /// Returns the first child component (index 1) of the device that owns the first node the
        /// XPath finds. The query follows communicationEntityRef from the master's root
        /// characteristic to a communicationEntity with protocol PCOSRES and type PASSIVEDEVICE.
        /// Returns null when nothing matches or that device has no child components.
        /// </summary>
        private IComponent3 GetResourceComponent(IComponent3 compMaster, XPath xPathClass)
        {
            XPathExecResult xPathExeResult = xPathClass.Exec((
                    compMaster.GetCharacteristicInterface().GetCharacteristicByKey("root") as ISimpleData3
                ), "communicationEntityRef==>../communicationEntity[@protocol='PCOSRES' and @communicationEntityType='PASSIVEDEVICE']==>.");
            ///don't use Marshal.ReleaseComObject() here:
            ///if released, function call GetCharacteristicInterface() will be jammed and able to produce all kinds of exceptions
            ISimpleData3 sd;
            if (1 == xPathExeResult.GetNext(out sd) && (null != sd.GetParentComponent()) && (0 < sd.GetParentComponent().GetComponentCount()))
            {
                // Index 1 is the first component, matching the 1-based loop over slaves in
                // Compile.
                int count = 1; // Because count is an "in" parameter of the method, we need to pass a value to a variable
                return sd.GetParentComponent().GetComponent(ref count);///returns a name=. component within the device
            }
            return null;
        }

        /// <summary>
        /// Returns true only if both the resource and the configuration name are read. The task
        /// name is read first, but its result never affects the return value.
        /// </summary>
        private bool GetResourceProperties(IComponent3 compRes, XPath xPathClass, out string configurationName, out string resourceName, out string taskName)
        {
            resourceName = "";
            configurationName = "";
            taskName = "";

            AgeTopologyHelper.GetStringAttribute(compRes, "root", @"deviceInfo/device/DeviceManagerObject/communicationEntity/cfgItemList/dedicatedCfgItem[@dedicatedCfgItemType='PCOS:UpdateWithTask']", xPathClass, out taskName);

            // The task value "<DEFAULT>" is turned into an empty task name.
            if (taskName.CompareTo("<DEFAULT>") == 0)
            {
                taskName = "";
            }

            // Because of &&, if ResourceName cannot be read, ConfigurationName is not read and its
            // out value stays "".
            return (
                AgeTopologyHelper.GetStringAttribute(compRes, "root", @"deviceInfo/device/DeviceIdentityObject/ResourceName", xPathClass, out resourceName) &&
                AgeTopologyHelper.GetStringAttribute(compRes, "root", @"deviceInfo/device/DeviceIdentityObject/ConfigurationName", xPathClass, out configurationName)
                   );
        }

        /// <summary>
        /// Linear search: the first configuration whose name equals configurationName, then the
        /// first resource in it named resourceName. Names are compared with culture-sensitive
        /// CompareTo, and 0 means equal. Returns null when either name is not found.
        /// </summary>
        private Resource GetResource(Project project, string resourceName, string configurationName)
        {
            // search for our resource
            foreach (Configuration config in project.Hardware.Configurations)
            {
                if (config.Name.CompareTo(configurationName) == 0)
                {
                    foreach (Resource res in config.Resources)
                    {
                        if (res.Name.CompareTo(resourceName) == 0)
                        {
                            return res;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience overload that clears CBus-owned addresses.
        /// </summary>
        private void GetVariables(MwtInstanceWrapper mwtInstanceWrapper)
        {
            ///resetAddresses = true
            GetVariables(mwtInstanceWrapper, true);
        }

        /// <summary>
        /// Loads variables depth-first: all sub-instances first, then this instance's own variables
        /// in index order from 0. The recursive call uses the one-argument overload, so
        /// sub-instances always clear addresses whatever resetAddresses is here.
        /// </summary>
        private void GetVariables(MwtInstanceWrapper mwtInstanceWrapper, bool resetAddresses)
        {
            int iVar = 0;

            foreach (MwtInstanceWrapper subMwtInstanceWrapper in mwtInstanceWrapper.SubInstances)
            {
                GetVariables(subMwtInstanceWrapper);
            }

            try
            {
                MWTWRAPPERLib.MwtVariableImpl mwtVariable;
                string attributeValue;

                // Ends only through an exception from GetVariable, which the empty catch turns
                // into the end of the list. Any other exception in the loop also stops it quietly,
                // keeping the variables added so far.
                while (true)
                {
                    mwtVariable = mwtInstanceWrapper.MwtInstance.GetVariable(iVar++);
                    attributeValue = mwtVariable.GetAttribute(attributeIDOwner) as string;

                    // Clears the IEC address only of variables whose owner attribute is "CBus".
                    // ProcessCBusSlave assigns them fresh addresses, so addresses from an earlier
                    // compile do not linger on variables that are no longer connected.
                    if (resetAddresses &&
                        (!string.IsNullOrEmpty(attributeValue)) &&
                        (attributeValue.CompareTo(variableOwner) == 0)
                       )
                    {
                        mwtVariable.SetIecAddress("");
                    }

                    mwtInstanceWrapper.Variables.Add(mwtVariable);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the wrapper tree depth-first, fully expanding each child before taking its next
        /// sibling. The index runs from 0 until GetSubInstance throws, and the empty catch treats
        /// that as the end of the list.
        /// </summary>
        private void GetSubInstances(MwtInstanceWrapper mwtInstanceWrapper)
        {
            int iInst = 0;
            try
            {
                while (true)
                {
                    MWTWRAPPERLib.MwtInstanceImpl mwtInstance = mwtInstanceWrapper.MwtInstance.GetSubInstance(iInst++);
                    MwtInstanceWrapper newMwtInstanceWrapper = new MwtInstanceWrapper(mwtInstance);
                    mwtInstanceWrapper.SubInstances.Add(newMwtInstanceWrapper);
                    GetSubInstances(newMwtInstanceWrapper);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the PDI's accessPath as "byte.bit". For example, "3.5" gives byteOffset 3 and
        /// bitOffset 5. Returns false with both offsets 0 when the attribute is missing or empty. A
        /// value without a '.' or with non-numeric parts throws, and Compile's catch reports that
        /// as error 5004.
        /// </summary>
        private static bool GetAccessPath(ISimpleData3 simpleDataPdi, XPath xPathClass, out int byteOffset, out int bitOffset)
        {
            byteOffset = 0;
            bitOffset = 0;

            // PdId*accessPath
            string strAccessPath;
            if (AgeTopologyHelper.GetStringAttribute(simpleDataPdi, "accessPath", xPathClass, out strAccessPath) &&
                (!string.IsNullOrEmpty(strAccessPath))
               )
            {
                // accessPath in PDI: Format see GSDML-FDE
                // e.g. strAccessPath
                // Format e.g.: 0.0
                // byteOffset.bitOffset within the defined byteLength
                // example: byteLength is 2
                // deviceOffsetBytes = 0
                // so the output area of the connected PD is stretched over the bytes 0 and 1 of the PCP module image ('$I0' and '$I1')
                // the PD to connect is define at byte offset 0 with bit offset 0 which leads to a signal address $I0.0

                string[] strToken = strAccessPath.Split('.');
                byteOffset = int.Parse(strToken[0]);
                bitOffset = int.Parse(strToken[1]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two consecutive 32-bit fields, devId then pdId, read straight from the memory a
        /// connection's pvData points to.
        /// </summary>
        private struct tPD
        {
            public UInt32 devId;
            public UInt32 pdId;
        }

        /// Workaround to convert void* to struct of PD
        private unsafe void GetVarIDs(_tConnection connection, out int varId, out int instId)
        {
            tPD* paramConn = (tPD*)connection.pvData;
            instId = System.Convert.ToInt32((*paramConn).devId);
            varId = System.Convert.ToInt32((*paramConn).pdId);
        }

        /// <summary>
        /// direction "Q" selects outputs; any other value is treated as inputs. For each process
        /// data item of that direction, the signal variables connected to it get an IEC address
        /// built from the running offset plus the item's access path. The address is kept only if
        /// its bits are still free in the image. deviceOffsetBytes is advanced by the slave's
        /// length at the end.
        /// </summary>
        private void ProcessCBusSlave(CBusSlaveProperties slaveProperties, string direction, ref int deviceOffsetBytes, XPath xPathClass, ref object pvaErrorDescriptor)
        {
            XPathExecResult xPathExeResult;
            ISimpleData3 simpleDataPD;
            IMwtDatatype mwtDataPD;
            MWTWRAPPERLib.MwtVariableImpl mwtVariablePD;
            int variableId = 0;
            int instanceId = 0;
            int byteOffset, bitOffset;

            _tConnection[] directionConnArray = null;
            int newStartAddressByte;
            int deviceLengthBytes;

            if (direction.CompareTo("Q") == 0)
            {
                deviceLengthBytes = slaveProperties.OutLengthBytes;
                // newStartAddressByte is always 0, so the start byte and the address byte depend
                // only on deviceOffsetBytes and the access path.
                newStartAddressByte = 0;
                slaveProperties.OutStartByte = newStartAddressByte + deviceOffsetBytes;
            }
            else
            {
                deviceLengthBytes = slaveProperties.InLengthBytes;
                newStartAddressByte = 0;
                slaveProperties.InStartByte = newStartAddressByte + deviceOffsetBytes;
            }

            logger.Info("ProcessCBusSlave:\r\n" + slaveProperties.ToString());
            logger.Info("ByteLength " + direction + ": " + deviceLengthBytes.ToString());

            // iterate through all CBus process data items of the given direction
            xPathExeResult = xPathClass.Exec(
                slaveProperties.Component.GetCharacteristicInterface().GetCharacteristicByKey("root") as ISimpleData3,
                "/deviceInfo/device/DeviceManagerObject/communicationEntity/processDataItemList/processDataItem[@direction='" + direction + "']");

            while (1 == xPathExeResult.GetNext(out simpleDataPD))
            {
                // get all connections related to this component and pd
                // only looking for signal connections -> driver
                connectionManager.GetSignalConnection(slaveProperties.Component.GetBaseInterface().GetID(), simpleDataPD.GetBaseInterface().GetID(), out directionConnArray);

                if (directionConnArray != null)
                {
                    string signalName;
                    ISimpleData3 simpleDataLabel;
                    // The item's label is used as the signal name in the used-address dictionary
                    // and in conflict messages; it is empty when there is no label.
                    XPathExecResult xPathLabelResult = xPathClass.Exec(simpleDataPD, "label");
                    if (1 == xPathLabelResult.GetNext(out simpleDataLabel))
                    {
                        signalName = simpleDataLabel.GetData().ToString();
                    }
                    else
                    {
                        signalName = "";
                    }

                    foreach (_tConnection connDirection in directionConnArray)
                    {
                        // Only signal connections are handled; connections of other types are
                        // ignored.
                        if (connDirection.eType == _tType.ConnTypeSignal)
                        {
                            GetVarIDs(connDirection, out variableId, out instanceId);
                            mwtVariablePD = mwtWrapper.GetInstanceById(instanceId).GetVariableById(variableId);
                            mwtDataPD = mwtVariablePD as IMwtDatatype;

                            // additional __local__ data from the project, not stored physically in the topology
                            bool retain = mwtVariablePD.GetRetain();
                            // Retained variables get no address and set error 5076, which
                            // overwrites any descriptor set before.
                            if (retain)
                            {
                                pvaErrorDescriptor = new object[]
                                { 
                                    new object[]
                                    {
                                        5076, "{B0B602D2-A1EB-11D5-A806-0000CB713936}"
                                    }
                                };
                                continue;
                            }

                            // Items without an accessPath are skipped without an error.
                            if (GetAccessPath(simpleDataPD, xPathClass, out byteOffset, out bitOffset))
                            {
                                string strBuffer;
                                // The bit address is 8 * (deviceOffsetBytes + byteOffset) +
                                // bitOffset, and GetSize() is used as a bit count. Example:
                                // deviceOffsetBytes 2 with accessPath "1.3" gives bit 27.
                                if (SetAddressUsed(8 * (deviceOffsetBytes + byteOffset) + bitOffset,
                                                    mwtDataPD.GetSize(),
                                                    ((direction.CompareTo("Q") == 0) ? true : false), // (%QW)
                                                    signalName,
                                                    out strBuffer))
                                {
                                    // Continuing the example, direction "Q" gives "%Q" + prefix
                                    // character + "3.3". The prefix character comes from the
                                    // datatype's GetPrefix code converted to a char.
                                    string iecAddress = "%" + direction
                                        + Convert.ToChar(Convert.ToInt16(mwtDataPD.GetPrefix())).ToString()
                                        + Convert.ToInt32(newStartAddressByte + deviceOffsetBytes + byteOffset).ToString()
                                        + "." + bitOffset.ToString();
                                    logger.Info("Variable " + mwtVariablePD.GetName() +
                                        " StartAddress: " + newStartAddressByte.ToString() + " + DeviceOffset: " + deviceOffsetBytes.ToString() + " + ByteOffset: " + byteOffset.ToString() + " + BitOffset: " + bitOffset.ToString() +
                                        " = IECAddress: " + iecAddress);
                                    mwtVariablePD.SetIecAddress(iecAddress);
                                    // Marking the variable as CBus-owned lets GetVariables clear
                                    // this address on the next compile.
                                    mwtVariablePD.SetAttribute(attributeIDOwner, variableOwner);
                                }
                                else if (null == pvaErrorDescriptor)
                                {
                                    // Error 5010 is set only if no error is set yet. Its second
                                    // element names the slave, the signal and the conflicting
                                    // signal returned by SetAddressUsed.
                                    pvaErrorDescriptor = new object[]
                                { 
                                    new object[]
                                    {
                                        /* "Due to multiple occurrences of variable VariablePD, the "+ direction +" address can not be written to the project." */
                                        5010, "{B0B602D2-A1EB-11D5-A806-0000CB713936}"
                                    }, new object[2]
                                    {
                                        0,
                                        "["+ slaveProperties.DisplayName +": "+ signalName +", "+ strBuffer +"]"
                                    } 
                                };
                                }
                            }
                        }
                    }
                }
            }
            // Runs even when the slave has no connected items, so the next slave always starts
            // after this one. Example: lengths 2 and 4 give start bytes 0 and 2, leaving the
            // offset at 6.
            deviceOffsetBytes += deviceLengthBytes;
        }

        /// <summary>
        /// Create input and output CBUS groups 
        /// </summary>
        /// <param name="mwtIOConfiguration"></param>
        /// <param name="inLength"></param>
        /// <param name="outLength"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        static bool CreateCBusIOGroups(MWTWRAPPERLib.IMwtIOConfiguration mwtIOConfiguration, String taskName, int inLength, int outLength, Project project)
        {
            MWTWRAPPERLib.MwtIOGroupImpl mwtIOGroupIn = null;
            MWTWRAPPERLib.MwtIOGroupImpl mwtIOGroupOut = null;

            bool inOK = false;
            bool outOK = false;

            // create read ioGroup
            mwtIOGroupIn = mwtIOConfiguration.Create(ioGroupInName,
                                                     AdeIoGroupAccessType.AdeIoGroupAccessTypeExternalInput,
                                                     inLength,
                                                     variableOwner,
                                                     ioGroupOwner,
                                                     taskName,
                                                     ioGroupInStartAddress,
                                                     "", // no topology reference for group
                                                     (AdeIoGroupDataType)0x08, // byte
                                                     ioGroupInParameter1,
                                                     ioGroupInParameter2,
                                                     ioGroupInParameter3,
                                                     ioGroupInParameter4);
            inOK = (null != mwtIOGroupIn);
            if ((mwtIOGroupIn != null) && Marshal.IsComObject(mwtIOGroupIn))
            {
                Marshal.ReleaseComObject(mwtIOGroupIn);
                mwtIOGroupIn = null;
            }

            // create write ioGroup
            mwtIOGroupOut = mwtIOConfiguration.Create(ioGroupOutName, // name
                                                      AdeIoGroupAccessType.AdeIoGroupAccessTypeExternalOutput, // direction
                                                      outLength, // length
                                                      variableOwner, // owner "CBus"
                                                      ioGroupOwner, // author "Auto_CPX"
                                                      taskName, // task
                                                      ioGroupOutStartAddress, // start address
                                                      "", // no topology reference for group
                                                      (AdeIoGroupDataType)0x08, // byte
                                                      ioGroupOutParameter1,
                                                      ioGroupOutParameter2,
                                                      ioGroupOutParameter3,
                                                      ioGroupOutParameter4);
            outOK = (null != mwtIOGroupOut);
            if ((mwtIOGroupOut != null) && Marshal.IsComObject(mwtIOGroupOut))
            {
                Marshal.ReleaseComObject(mwtIOGroupOut);
                mwtIOGroupOut = null;
            }

            return (inOK && outOK);
        }

        /// <summary>
        /// Counts groups whose owner equals owner, walking 1-based indices until Item throws. The
        /// empty catch turns that exception into the end of the walk.
        /// </summary>
        static int GroupsExist(MWTWRAPPERLib.IMwtIOConfiguration mwtIOConfiguration, string owner)
        {
            int count = 0;
            try
            {
                for (int i = 1; ; ++i)
                {
                    MWTWRAPPERLib.IMwtIOGroup ioGroup = mwtIOConfiguration.Item(i);
                    if (ioGroup.GetOwner().CompareTo(owner) == 0)
                    {
                        ++count;
                    }
                }
            }
            catch
            {
            }

            return count;
        }

        /// <summary>
        /// Deletes every group owned by owner. i is advanced only past groups that are kept, so
        /// after Delete(i) the same index is checked again. The walk ends when Item throws.
        /// </summary>
        static void DeleteCBusIOGroups(MWTWRAPPERLib.IMwtIOConfiguration mwtIOConfiguration, string owner)
        {
            try
            {
                for (int i = 1; ; )
                {
                    MWTWRAPPERLib.IMwtIOGroup ioGroup = mwtIOConfiguration.Item(i);
                    if (ioGroup.GetOwner().CompareTo(owner) == 0)
                    {
                        mwtIOConfiguration.Delete(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Claims length bits starting at bit address in the in- or out-image, recording
        /// variableName for each newly claimed bit. For outputs, the first bit already taken
        /// returns false with that bit's owner in conflictingSignalName, and bits claimed before it
        /// stay claimed. For inputs, taken bits are skipped and the call still returns true, so
        /// input signals may overlap. An address past the image size throws and is caught,
        /// returning false.
        /// </summary>
        private bool SetAddressUsed(int address, int length, bool isOutAddress, string variableName, out string conflictingSignalName)
        {
            // we need the address on byte basis
            conflictingSignalName = "";
            try
            {
                BitArray arrayUsed = bitArrayInData;
                Dictionary<long, string> dictionaryUsed = dictionaryUsedInAddresses;
                if (isOutAddress)
                {
                    arrayUsed = bitArrayOutData;
                    dictionaryUsed = dictionaryUsedOutAddresses;
                }

                for (int i = 0; i < length; i++)
                {
                    if (arrayUsed[address + i] == true)
                    {
                        conflictingSignalName = dictionaryUsed[address + i];
                        if (isOutAddress)
                            return false;
                        else
                            continue;
                    }
                    else
                    {
                        arrayUsed[address + i] = true;
                        dictionaryUsed[address + i] = variableName;
                    }
                }
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Orders slaves by key PdiClass * maxModules + the slave's position in listSlaves.
        /// Example: maxModules 3, with classes 5, 3, 1 at positions 0, 1, 2, gives keys 15, 10, 5,
        /// so the result is ordered class 1, class 3, class 5. The indexer assigns, so a slave
        /// whose key equals an earlier one replaces it in the result.
        /// </summary>
        private List<CBusSlaveProperties> SortSlaveListAccordingToPdiOrder(List<CBusSlaveProperties> listSlaves, XPath xPathClass, int maxModules)
        {
            List<CBusSlaveProperties> listSlaveProperties = new List<CBusSlaveProperties>();

            // sorted dictionary sorts according the key
            SortedDictionary<int, CBusSlaveProperties> sortedDictSlaves = new SortedDictionary<int, CBusSlaveProperties>();
            int pdiModuleIndex = 0;
            foreach (CBusSlaveProperties slaveProperties in listSlaves)
                sortedDictSlaves[((int)slaveProperties.PdiClass * maxModules) + pdiModuleIndex++] = slaveProperties;

            foreach (int key in sortedDictSlaves.Keys)
                listSlaveProperties.Add(sortedDictSlaves[key]);

            return listSlaveProperties;
        }
	}
}
