/*
 * Reads the PDI description of one PLC from PdiList.xml into a device, terminal and PDI tree and
 * computes the byte sizes of its input and output process data regions. It then supervises the
 * Controller connection as its observer. Init must run before connecting, because the connection
 * checks use plcDirectory and the output reset uses brokerType and the computed sizes. On each
 * connection or bus notification, Notify checks that the bus is in RUN and that project files on
 * the PLC match the local ones. It records the first failure in error and destroys the connection.
 * SetForceDataState turns output forcing on or off by mailbox request.
 */
namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    using System;
    using System.Xml;
    using System.IO;
    using System.Runtime.InteropServices;
    using CTRLCONNLib;
    using RenbeTo.Beltetix.Logging;

    /// Implements the manager object for the access of the PLC device  
    public class PDIManager : IObserver
    {
        #region *** constants

        /// <value>Name of the configuration file with PDI description for the PLC</value>
        public const string CONFIG_FILE_NAME = "\\PdiList.xml";

        /// <value>Diagnostic register bit that is set while the bus is running</value>
        private const UInt16 DIAG_BIT_RUN = 0x0020;

        /// <summary>Two way connection to a PLC</summary>
        public enum BROKER_TYPE
        {
            /// <value>Function Call broker</value>
            FC = 1,

            /// <value>Shared Code broker</value>
            SC = 2,

            /// <value>ILC100, ILC150 family</value>
            ILC100 = 3,

            /// <value>PROFINET IO based device</value>
            PNIO = 4,

            /// <value>Safety based device (PSC, ESC, PSI)</value>
            SIS = 5
        }

        /// <summary>Read failure code</summary>
        public enum PDI_MANAGER_ERROR
        {
            /// <value>No error</value>
            NONE = 0,

            /// <value>Bus is not running</value>
            BUS_NOT_RUN = 1,

            /// <value>Wrong bus type or name</value>
            WRONG_BUS = 2

        }

        #endregion // constants

        #region *** imports

        /// Import settings from an ini file
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        /// <summary>
        /// Fetches the value through GetPrivateProfileStringW into a 1024-character buffer and
        /// returns the text before the first NUL character.
        /// </summary>
        private static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            String buffer = new String(' ', 1024);
            GetPrivateProfileString(category, key, defaultValue, buffer, 1024, iniFile);
            return buffer.Split(new Char[] { '\0' })[0];
        }

        #endregion // imports

        #region *** data structures

        /// <summary>Enumeration of test mode actions</summary>
        enum TEST_MODE_ACTION
        {
            NONE = 0,
            CONNECT,
            DISCONNECT
        };

        #endregion // data structures

        #region *** members

        /// <value>List of devices</value>
        private ItemListImpl deviceList;

        /// <value>Directory of the PLC project files</value>
        private string plcDirectory;

        /// <value>Emulation mode configuration</value>
        private TestModeConfig testModeConfig;

        /// <value>Logger</value>
        private IAXLogger logger;

        /// <value>First read data item</value>
        private IProcessDataItem firstReadDataItem;

        /// <value>Connection way</value>
        private string commWay;

        /// <value>PLC controller</value>
        private Controller controller;

        /// <value>Broker type</value>
        private BROKER_TYPE brokerType;

        /// <value>Current error</value>
        private PDI_MANAGER_ERROR error;

        /// <value>Byte offset to begin of dataout region</value>
        private ushort outDataOffset;

        /// <value>Byte offset to begin of datain region</value>
        private ushort inDataOffset;

        /// <value>Data block length in bytes for process output data</value>
        private ushort outDataTotalLengthBytes;

        /// <value>Data block length in bytes for process input data</value>
        private ushort inDataTotalLengthBytes;

        #endregion // members

        /// <summary>
        /// Stored by Init; this class only keeps and returns it.
        /// </summary>
        public string CommWay { get { return this.commWay; } }

        public Controller GetController()
        {
            return controller;
        }

        /// <summary>
        /// Parsed as an integer from the BrokerType attribute in Init; ILC100 makes
        /// SetForceDataState refuse, and only FC makes ResetOutData write.
        /// </summary>
        public BROKER_TYPE BrokerType { get { return this.brokerType; } }

        /// Current error
        public PDI_MANAGER_ERROR Error { get { return this.error; } }

        /// <value>Byte offset to begin of dataout region</value>
        public ushort OutDataOffset
        {
            get { return this.outDataOffset; }
            set { this.outDataOffset = value; }
        }

        /// <value>Byte offset ti begin of datain region</value>
        public ushort InDataOffset
        {
            get { return this.inDataOffset; }
            set { this.inDataOffset = value; }
        }

        /// <summary>
        /// Keeps only the first error until Notify resets it on CONNECTING. For example,
        /// BUS_NOT_RUN followed by WRONG_BUS leaves BUS_NOT_RUN, and only the first one is logged.
        /// </summary>
        private void SetError(PDI_MANAGER_ERROR error)
        {
            if (PDI_MANAGER_ERROR.NONE == this.error)
            {
                this.error = error;

                switch (error)
                {
                    case PDI_MANAGER_ERROR.BUS_NOT_RUN:
                        logger.Debug("Bus not in RUN state!");
                        break;

                    case PDI_MANAGER_ERROR.WRONG_BUS:
                        logger.Debug("Wrong bus!");
                        break;

                    default:
                        break;
                }
            }
        }

        /// <value>Data block length in bytes for process output data</value>
        public ushort OutDataTotalLengthBytes { get { return this.outDataTotalLengthBytes; } }

        /// <value>Data block length in bytes for process input data</value>
        public ushort InDataTotalLengthBytes { get { return this.inDataTotalLengthBytes; } }

        /// <summary>
        /// Registering as observer makes Notify run synchronously inside the Controller's event
        /// handlers, on whatever thread raised the event.
        /// </summary>
        public PDIManager()
        {
            logger = LoggerFactory.GetLogger("PDIManager");
            controller = new Controller();
            controller.AddObserver(this);
            deviceList = new ItemListImpl(ItemType.DEVICE);
        }

        /// <summary>
        /// Guards against a null logger.
        /// </summary>
        private void LogException(Exception ex)
        {
            if (null != logger)
            {
                logger.Error(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// Initializes PDIManager with PLC static configuratin
        ///
        /// \param plcDirectory Directory of the PLC project files
        /// \param plcID ID of the PLC in the configuration file
        /// \param testModeConfig Emulation mode configuration object (NULL means offline mode)
        /// \param commWay Connection way
        ///
        /// \returns \c true Init success
        /// \returns \c false Init failure
        public bool Init(string plcDirectory, string plcID, TestModeConfig testModeConfig, string commWay)
        {
            // Any exception is logged and turns into false; this covers a missing file or
            // attribute and an unparsable number. Because the device list is cleared first, a
            // failure partway leaves the devices built so far in the list.
            try
            {
                this.commWay = commWay;

                string logMsg = "Init - plcDir: {0}, plcID: {1}, testMode: {2}, commWay: {3}";
                logMsg = String.Format(logMsg,
                                       plcDirectory,
                                       plcID,
                                       (null != testModeConfig),
                                       commWay);
                logger.Debug(logMsg);

                this.testModeConfig = testModeConfig;
                this.plcDirectory = plcDirectory;

                // clear the old settings
                this.deviceList.Clear();
                // Both totals restart at zero and count bits during the loop; they are converted
                // to bytes after it.
                this.inDataTotalLengthBytes = this.outDataTotalLengthBytes = 0;

                XmlDocument xmlDocument = new XmlDocument();
                // The file name starts with a backslash, and all backslashes are mapped to the
                // platform separator.
                xmlDocument.Load((plcDirectory + CONFIG_FILE_NAME).Replace('\\', Path.DirectorySeparatorChar));

                // Selects the first PLC element whose DisplayInfo ID attribute equals plcID; no
                // match makes Init return false.
                String xPath = "/PLCs/PLC[DisplayInfo/@ID='" + plcID + "']";
                XmlNode plcNode = xmlDocument.SelectSingleNode(xPath);
                if (null == plcNode)
                {
                    return false;
                }

                // get in/out DTA offsets
                this.inDataOffset = UInt16.Parse(plcNode.Attributes.GetNamedItem("DTAInOffset").Value);
                // Both DTA offsets are subtracted from the computed region sizes below, and
                // ResetOutData uses the output offset as its write address.
                this.outDataOffset = UInt16.Parse(plcNode.Attributes.GetNamedItem("DTAOutOffset").Value);

                // set all needed port informations for getting the exact bus configuration
                controller.SetLabels(new string[] {
                    plcNode.SelectSingleNode("DisplayInfo").Attributes.GetNamedItem("DefaultLabel").Value.ToString(),
                    plcNode.SelectSingleNode("DisplayInfo").Attributes.GetNamedItem("EquipmentID").Value.ToString(),
                    }, plcID);

                // broker type
                this.brokerType = (PDIManager.BROKER_TYPE)Int32.Parse(plcNode.Attributes.GetNamedItem("BrokerType").Value);

                // add all PDI objects
                foreach (XmlNode pdi in plcNode.SelectNodes("Device/Terminal/PDI[@DataLength<=64]"))
                {
                    // The XPath filter already drops PDIs longer than 64 bits; this length decides
                    // whether the PDI is kept.
                    byte dataLengthBits = Byte.Parse(pdi.Attributes.GetNamedItem("DataLength").Value.ToString());

                    // Check if the datatype is supported
                    switch (dataLengthBits)
                    {
                        // Only these lengths are kept; for example, 12 bits jumps to the next PDI
                        // before any device or terminal is created for it.
                        case 1:
                        case 2:
                        case 4:
                        case 8:
                        case 16:
                        case 32:
                        case 64:
                            break;

                        default:
                            continue;
                    }

                    // get the parent device of the PDI
                    XmlNode parentDevice = pdi.SelectSingleNode("../..");

                    // get the DisplayInfo tag for the device object
                    XmlNode displayInfo = parentDevice.SelectSingleNode("DisplayInfo");
                    // Devices are looked up by ID, so PDIs sharing a device create it only once.
                    string ID = displayInfo.Attributes.GetNamedItem("ID").Value;
                    string[] labels = {
                        displayInfo.Attributes.GetNamedItem("DefaultLabel").Value,
                        displayInfo.Attributes.GetNamedItem("EquipmentID").Value
                    };

                    IDevice device = this.deviceList.GetItemByID(ID) as IDevice;
                    if (null == device)
                    {
                        // create a new device object
                        DeviceImpl deviceImpl = new DeviceImpl(new ItemListImpl(ItemType.TERMINAL), ID, labels);

                        // add the device object to the device list
                        this.deviceList.AddItem(ID, deviceImpl);

                        device = deviceImpl;

                        // Bus numbers are read only when the device is first created; otherwise
                        // they keep the values from that first PDI, and the default is 0xFFFF.
                        deviceImpl.RemoteBus = UInt16.Parse(parentDevice.Attributes.GetNamedItem("RemoteBus").Value);
                        deviceImpl.LocalBus = UInt16.Parse(parentDevice.Attributes.GetNamedItem("LocalBus").Value);
                    }

                    // get the terminal list from the device
                    ItemListImpl terminalList = device.GetTerminalList() as ItemListImpl;

                    // get the parent terminal of the PDI
                    XmlNode parentTerminal = pdi.SelectSingleNode("..");

                    // get the DisplayInfo tag for the terminal object
                    displayInfo = parentTerminal.SelectSingleNode("DisplayInfo");
                    ID = displayInfo.Attributes.GetNamedItem("ID").Value;
                    labels = new string[] {
                        displayInfo.Attributes.GetNamedItem("DefaultLabel").Value,
                        displayInfo.Attributes.GetNamedItem("EquipmentID").Value
                    };

                    // Terminals are deduplicated by ID within their device, just as devices are.
                    ITerminal terminal = device.GetTerminalList().GetItemByID(ID) as ITerminal;
                    if (null == terminal)
                    {
                        // create a new terminal object
                        TerminalImpl terminalImpl = new TerminalImpl(device as DeviceImpl, new ItemListImpl(ItemType.PDI), ID, labels);

                        // add the terminal object to the terminal list
                        terminalList.AddItem(ID, terminalImpl);

                        terminal = terminalImpl;
                    }
                    // get the PDI list from the terminal
                    ItemListImpl pdiList = terminal.GetPdiList() as ItemListImpl;

                    // get the DisplayInfo tag for the pdi object
                    displayInfo = pdi.SelectSingleNode("DisplayInfo");

                    ID = displayInfo.Attributes.GetNamedItem("ID").Value;
                    labels = new string[] {
                        displayInfo.Attributes.GetNamedItem("DefaultLabel").Value,
                        displayInfo.Attributes.GetNamedItem("EquipmentID").Value
                    };

                    // Create a PDI depending on the type : PN/PCP/IB PDI
                    XmlNode addressInfo = pdi.SelectSingleNode("IBAddressInfo");

                    // IBAddressInfo gives an IBPdi whose read-only flag comes from the ReadOnly
                    // attribute, and PNIOAddressInfo gives a read-only PnioPdi. With neither, no
                    // PDI is added, but the device and terminal created above remain in the tree.
                    PdiImpl pdiImpl = null;
                    if (null == addressInfo)
                    {
                        addressInfo = pdi.SelectSingleNode("PNIOAddressInfo");

                        if (null != addressInfo)
                        {
                            // Length 0 and INPUT are placeholders here; the real length and
                            // direction are set after the type branch.
                            PnioPdi pdiImplSpec = new PnioPdi(this, terminal as TerminalImpl,
                                                              ID, labels, 0, DataDirection.INPUT, true);

                            // Get data
                            pdiImplSpec.Api = UInt32.Parse(addressInfo.Attributes.GetNamedItem("Api").Value);
                            pdiImplSpec.SlotNo = UInt16.Parse(addressInfo.Attributes.GetNamedItem("SlotNumber").Value);
                            pdiImplSpec.SubslotNo = UInt16.Parse(addressInfo.Attributes.GetNamedItem("SubslotNumber").Value);
                            pdiImplSpec.Index = UInt16.Parse(addressInfo.Attributes.GetNamedItem("Index").Value);
                            pdiImplSpec.ByteOffset = UInt16.Parse(addressInfo.Attributes.GetNamedItem("ByteOffset").Value);
                            pdiImplSpec.BitOffset = Byte.Parse(addressInfo.Attributes.GetNamedItem("BitOffset").Value);

                            pdiImpl = pdiImplSpec;
                        }
                    }
                    else
                    {
                        IBPdi pdiImplSpec = new IBPdi(this, terminal as TerminalImpl,
                                            ID, labels, 0, DataDirection.INPUT, Boolean.Parse(pdi.Attributes.GetNamedItem("ReadOnly").Value));

                        // Get data
                        pdiImplSpec.ByteOffset = UInt16.Parse(addressInfo.Attributes.GetNamedItem("MPMAddressByteOffset").Value);
                        pdiImplSpec.BitOffset = Byte.Parse(addressInfo.Attributes.GetNamedItem("MPMAddressBitOffset").Value);
                        pdiImplSpec.BytePos = UInt16.Parse(addressInfo.Attributes.GetNamedItem("BytePosition").Value);
                        pdiImplSpec.BitPos = Byte.Parse(addressInfo.Attributes.GetNamedItem("BitPosition").Value);
                        pdiImplSpec.PDIndex = UInt16.Parse(addressInfo.Attributes.GetNamedItem("PDIndex").Value);
                        pdiImplSpec.IsDefaultPDI = Boolean.Parse(addressInfo.Attributes.GetNamedItem("IsDefaultPDI").Value);

                        pdiImpl = pdiImplSpec;
                    }

                    if (null != pdiImpl)
                    {
                        // The length is set before the direction switch because the size
                        // arithmetic below reads it.
                        pdiImpl.DataLength = dataLengthBits;

                        // set the data direction
                        switch (pdi.Attributes.GetNamedItem("Direction").Value.ToString())
                        {
                            // The region end in bits is 8 × ByteOffset + BitOffset + DataLength,
                            // and the largest end is kept. For example, ByteOffset 10, BitOffset 3
                            // and length 1 give 84 bits.
                            case "Input":
                                pdiImpl.Direction = DataDirection.INPUT;

                                // Process dataIn size in bits
                                if (8 * pdiImpl.ByteOffset + pdiImpl.BitOffset + pdiImpl.DataLength > this.inDataTotalLengthBytes)
                                {
                                    this.inDataTotalLengthBytes = (UInt16)(8 * pdiImpl.ByteOffset + pdiImpl.BitOffset + pdiImpl.DataLength);
                                }
                                break;

                            case "Output":
                                pdiImpl.Direction = DataDirection.OUTPUT;

                                // Process dataOut size in bits
                                if (8 * pdiImpl.ByteOffset + pdiImpl.BitOffset + pdiImpl.DataLength > this.outDataTotalLengthBytes)
                                {
                                    this.outDataTotalLengthBytes = (UInt16)(8 * pdiImpl.ByteOffset + pdiImpl.BitOffset + pdiImpl.DataLength);
                                }
                                break;

                            // InputOutput PDIs count toward neither region size.
                            case "InputOutput":
                                pdiImpl.Direction = DataDirection.INPUT_OUTPUT;
                                break;

                            // Any other direction text keeps INPUT from the constructor but adds
                            // nothing to the sizes.
                            default:
                                break;
                        }

                        // add the PDI object to the PDI list
                        pdiList.AddItem(ID, pdiImpl as IItemIdentInfo);
                    }
                }

                // Transform the size in bytes
                if (this.inDataTotalLengthBytes > 0)
                {
                    // Rounds bits up to whole bytes and then subtracts the region offset. For
                    // example, 84 bits is 10 bytes with a remainder, so 11 bytes; with
                    // inDataOffset 2 this gives 9.
                    if (this.inDataTotalLengthBytes % 8 == 0)
                    {
                        this.inDataTotalLengthBytes = (UInt16)(this.inDataTotalLengthBytes / 8);
                    }
                    else
                    {
                        this.inDataTotalLengthBytes = (UInt16)(this.inDataTotalLengthBytes / 8);
                        this.inDataTotalLengthBytes++;
                    }

                    // Data length is not from 0 to End of In Data
                    this.inDataTotalLengthBytes = (UInt16)(this.inDataTotalLengthBytes - this.inDataOffset);
                }

                // Transform the size in bytes
                if (this.outDataTotalLengthBytes > 0)
                {
                    // Handled the same as the input region: bits are rounded up to bytes and
                    // outDataOffset is subtracted.
                    if (this.outDataTotalLengthBytes % 8 == 0)
                    {
                        this.outDataTotalLengthBytes = (UInt16)(this.outDataTotalLengthBytes / 8);
                    }
                    else
                    {
                        this.outDataTotalLengthBytes = (UInt16)(this.outDataTotalLengthBytes / 8);
                        this.outDataTotalLengthBytes++;
                    }

                    // Data length is not from 0 to End of Out Data
                    this.outDataTotalLengthBytes = (UInt16)(this.outDataTotalLengthBytes - this.outDataOffset);
                }
            }
            catch (Exception e)
            {
                // Logs the exception and reports failure.
                LogException(e);
                return false;
            }

            return true;
        }

        /// Returns the device list
        ///
        /// <returns>Device list</returns>
        public IItemList GetDeviceList()
        {
            return this.deviceList;
        }

        /// Returns the emulation mode configuration
        ///
        /// <returns>Emulation mode configuration</returns>
        public TestModeConfig GetTestModeConfig()
        {
            return this.testModeConfig;
        }

        /// <value>First read data item to trig read cycle</value>
        public IProcessDataItem FirstReadDataItem
        {
            get { return this.firstReadDataItem; }
            set { this.firstReadDataItem = value; }
        }

        /// <summary>
        /// For FC brokers, writes a zero-filled buffer of outDataTotalLengthBytes at outDataOffset;
        /// other broker types do nothing.
        /// </summary>
        private void ResetOutData()
        {
            switch (brokerType)
            {
                case BROKER_TYPE.FC:
                    Byte[] buffer = new byte[outDataTotalLengthBytes];
                    PDIAccess.IBPDIAccess.WriteDTI(controller.CtrlConnController, this.outDataOffset, buffer);
                    break;

                default:
                    break;
            }
        }

        /// Set the force data state
        ///
        /// \param forceOutData Force output data
        /// <returns>Retruns true on success otherwise false</returns>
        public bool SetForceDataState(bool forceOutData)
        {
            // ILC100 brokers refuse forcing without sending any request.
            if (BROKER_TYPE.ILC100 == brokerType)
            {
                return false;
            }

            short useForce = 0;
            if (forceOutData)
            {
                useForce = 1;

                // When forcing is switched on while sysfail is set, the outputs are zeroed before
                // the force request is sent.
                if (controller.SysFail)
                {
                    ResetOutData();
                }
            }

            // The last word carries the force flag, 1 for on and 0 for off.
            short[] outData = new short[] { 1872, 3, 1, 267, useForce };
            short[] inData;

            controller.CtrlConnController.SendMbxRequest(ref outData, out inData);

            // Success requires a reply of exactly three words whose third word is zero.
            if (null != inData && 3 == inData.Length && 0 == (short)inData.GetValue(2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The parameter is not read; the type and state come from this manager's own controller.
        /// </summary>
        public void Notify(object param)
        {
            Controller.NotificationType type = controller.NotifyType;

            switch (type)
            {
                case Controller.NotificationType.CONNECTION_STATE_CHANGE:

                    Controller.ConnectionState state = controller.State;

                    switch (state)
                    {
                        case Controller.ConnectionState.CONNECTING:
                            // Clearing the error here lets SetError record the first failure of
                            // the new connection attempt.
                            this.error = PDI_MANAGER_ERROR.NONE;
                            break;

                        case Controller.ConnectionState.ONLINE:

                            lock (this)
                            {
                                // Cleared under the same lock as other users of this object, once
                                // for every new connection.
                                this.firstReadDataItem = null;
                            }

                            // With DIAG_BIT_RUN at 0x0020, a register of 0x0220 passes and 0x0200
                            // fails, which ends the connection.
                            UInt16 diagBits = (UInt16)controller.CtrlConnController.DiagBitReg;
                            if ((diagBits & DIAG_BIT_RUN) != DIAG_BIT_RUN)
                            {
                                SetError(PDI_MANAGER_ERROR.BUS_NOT_RUN);
                                controller.CtrlConnController.DestroyConnection();
                            }
                            else
                            {
                                // Check for correct type and name of bus system
                                bool busOK = true;

                                // retrieve the temp file names
                                string dataFile = Path.GetTempFileName();
                                // The two temporary files receive copies of DATA.INI and
                                // PROJECT.INI from the PLC flash for comparison.
                                string projectFile = Path.GetTempFileName();

                                // Refresh D32 bus configuration
                                controller.CtrlConnController.RefreshDeviceArray(IBS_BUILD_DEV_ARRAY.IBS_BUILD_DEV_ARRAY_D32_PLC);

                                // All three flags start false, so a file that cannot be read
                                // leaves its match flag false.
                                bool diag32OK = false;
                                bool dataIniOK = false;
                                bool projectNameOK = false;

                                // A return value of 1 counts as success for both SetD32File and
                                // ReadFileFromFlash.
                                diag32OK = (1 == this.controller.CtrlConnController.SetD32File(plcDirectory + "\\DIAG32"));
                                bool readDataIniSuccess = (1 == this.controller.CtrlConnController.ReadFileFromFlash(dataFile, "DATA.INI"));
                                if (readDataIniSuccess)
                                {
                                    // The defaults differ, "0" locally and "1" on the PLC side, so
                                    // a key missing from both files counts as a mismatch instead
                                    // of two equal defaults.
                                    dataIniOK = (GetIniFileString(plcDirectory + "\\Data.INI", "ConfigFile", "Checksum", "0").CompareTo(
                                    GetIniFileString(dataFile, "ConfigFile", "Checksum", "1")) == 0);
                                }

                                bool readProjectIniSuccess = (1 == this.controller.CtrlConnController.ReadFileFromFlash(projectFile, "PROJECT.INI"));
                                if (readProjectIniSuccess)
                                {
                                    projectNameOK = (GetIniFileString(plcDirectory + "\\Project.ini", "Project", "Name", "0").CompareTo(
                                    GetIniFileString(projectFile, "Project", "Name", "1")) == 0);
                                }

                                // The D32 step must succeed, and each INI file counts only if it
                                // was read from flash. For example, an unreadable DATA.INI with
                                // matching project names and diag32OK true still gives busOK.
                                busOK = diag32OK && (readDataIniSuccess && dataIniOK || !readDataIniSuccess) && (readProjectIniSuccess && projectNameOK || !readProjectIniSuccess);

                                logger.Debug("Diag32OK: " + diag32OK.ToString() + " DataIniRead: " + readDataIniSuccess.ToString() + " DataIniOK: " + dataIniOK.ToString() +
                                    " ProjectIniRead: " + readProjectIniSuccess.ToString() + " ProjectNameOK: " + projectNameOK.ToString() + " BusOK: " + busOK.ToString());

                                // delete the temp file
                                File.Delete(dataFile);
                                // The temporary files are deleted once both comparisons are done.
                                File.Delete(projectFile);

                                if (!busOK)
                                {
                                    // A mismatch records WRONG_BUS and drops the connection.
                                    SetError(PDI_MANAGER_ERROR.WRONG_BUS);
                                    controller.CtrlConnController.DestroyConnection();
                                }
                            }
                            break;

                        case Controller.ConnectionState.DISCONNECTING:
                            // Reached before the Controller destroys the connection, so forcing is
                            // switched off while the mailbox is still reachable.
                            SetForceDataState(false);
                            break;

                        default:
                            break;
                    }
                    break;

                case Controller.NotificationType.BUS_STATE_CHANGE:
                    // On any bus change the register is re-read; a register without the RUN bit
                    // records BUS_NOT_RUN and ends the connection. SYSFAIL_CHANGE notifications
                    // fall through to the default and trigger nothing.
                    controller.CtrlConnController.RefreshStateEx(IBS_REFRESH_STATE.IBS_REFRESH_STATE_ALL);

                    UInt16 Diag = (UInt16)controller.CtrlConnController.DiagBitReg;
                    if ((Diag & DIAG_BIT_RUN) != DIAG_BIT_RUN)
                    {
                        SetError(PDI_MANAGER_ERROR.BUS_NOT_RUN);
                        controller.CtrlConnController.DestroyConnection();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
