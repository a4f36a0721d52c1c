namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    using System;
    using System.Collections.Generic;

    /// Internal implementation class for an item identification
    /// 
    /// Items are PLCs, Devices, Terminals and PDIs
    internal abstract class ItemIdentInfoImpl
    {
        /// <value>Item ID</value>
        private string id;

        /// <value>Labels</value>
        private string[] labels;

        /// <value>Number of labels</value>
        private int labelCount;

        /// Constructor
        /// 
        /// <param name="id">Item ID</param>
        /// <param name="labels">Labels</param>
        public ItemIdentInfoImpl(string id, string[] labels)
        {
            // labels must not be null, since GetLength throws on it. The count is taken once here.
            // As PDIManager.Init builds them, index 0 is the default label and 1 is the equipment
            // ID.
            this.id = id;
            this.labels = labels;
            this.labelCount = labels.GetLength(0);
        }

        /// Returns the label with dpecified index
        /// 
        /// <param name="id">Label index</param>
        /// <returns>Label</returns>
        public string GetDisplayLabel(Int32 id)
        {
            // Indexes outside 0 to count-1 give "" instead of an exception.
            if (null != this.labels && id >= 0 && id < this.labelCount)
            {
                return labels[id];
            }

            return "";
        }

        /// Returns the item ID
        /// 
        /// <returns>Item ID</returns>
        public string GetID()
        {
            return id;
        }

        /// Returns the number of labels
        /// 
        /// <returns>Number of labels</returns>
        public Int32 GetDisplayLabelCount()
        {
            return this.labelCount;
        }
    }

    /// Internal implementation of the device class
    internal class DeviceImpl : ItemIdentInfoImpl, IDevice, IItemIdentInfo
    {
        /// <value>List of terminals in this device</value>
        private ItemListImpl terminalList;

        /// <value>Remote Bus</value>
        private UInt16 remoteBus = 0xFFFF;

        /// <value>Local Bus</value>
        private UInt16 localBus = 0xFFFF;

        /// Constructor
        /// 
        /// <param name="terminalList">List of terminals in this device</param>
        /// <param name="id">Device ID</param>
        /// <param name="labels">Display labels of the item</param>
        public DeviceImpl(ItemListImpl terminalList, string id, string[] labels)
            : base(id, labels)
        {
            // RemoteBus and LocalBus stay 0xFFFF until assigned. PDIManager.Init sets both right
            // after creating a device.
            this.terminalList = terminalList;
        }

        /// Returns the terminal list of this device
        /// 
        /// <returns>terminal list</returns>
        public IItemList GetTerminalList()
        {
            return terminalList;
        }

        /// Returns the parent of this device
        /// 
        /// <returns>device parent</returns>
        public IItemIdentInfo GetParent()
        {
            // Devices are the top level of the list returned by PDIManager.GetDeviceList, and the
            // PLC controller is not linked as their parent.
            return null;
        }

        /// Returns the type of this item
        /// 
        /// <returns>item type</returns>
        public ItemType GetItemType()
        {
            return ItemType.DEVICE;
        }

        /// Return the Remote Bus number
        ///
        /// \return Remote Bus number
        public UInt16 RemoteBus
        {
            get { return this.remoteBus; }
            set { this.remoteBus = value; }
        }

        /// Return the Local Bus number
        ///
        /// \return Local Bus number
        public UInt16 LocalBus
        {
            get { return this.localBus; }
            set { this.localBus = value; }
        }
    }

    /// Internal implementation of the PDI class
    /// 
    /// This class provides operation to read/write PDI value from/to the PLC and test mode support.
    /// The PDI class is abstract, so this class is extended from concrete PDI implementation
    /// clases (IPDI implementation, PCP PDI implementation etc.)
    internal abstract class PdiImpl : ItemIdentInfoImpl
    {
        /// <value>Test mode configuration</value>
        protected TestModeConfig testModeConfig;

        /// <value>test mode value</value>
        protected ulong testModeValue;

        /// <value>PDI manager</value>
        protected PDIManager pdiManager;

        /// <value>parent terminal</value>
        protected TerminalImpl parentTerminal;

        /// <value>data length in bits</value>
        protected byte dataLength;

        /// <value>data direction</value>
        protected DataDirection dataDirection;

        /// <value>read only flag</value>
        protected bool readOnly;


        /// <value> Byte offset for data on the fieldbus size (+ PDIAB)</value>
        protected ushort byteOffset;

        /// <value> Bit offset for BOOL data on the fieldbus size (+ PDIAB)</value>
        protected byte bitOffset;

        /// Constructor
        /// 
        /// <param name="pdiManager">PDI manager object instance</param>
        /// <param name="parent">parent terminal</param>
        /// <param name="id">Item ID</param>
        /// <param name="labels">Display labels of the item</param>
        /// <param name="dataLength">data length in bits</param>
        /// <param name="dataDirection">data direction</param>
        /// <param name="readOnly">read only flag</param>
        protected PdiImpl(PDIManager pdiManager, TerminalImpl parent,
                          string id, string[] labels, byte dataLength,
                          DataDirection dataDirection, bool readOnly)
            : base(id, labels)
        {
            // init value member variables
            this.dataDirection = dataDirection;
            this.dataLength = dataLength;
            this.readOnly = readOnly;

            // Hold plc manager for accessing to xml configuration file
            this.pdiManager = pdiManager;
            // The test mode configuration is copied from the manager here and never refreshed, so
            // it must be set on the manager before PDIs are created. A null configuration means no
            // test mode, and ReadTestValue and WriteTestValue need a non-null one.
            this.parentTerminal = parent;

            // Hold the test mode configuration in this PDI object (also for access to the emulation
            // mode implementing methods, the PDI manager is also hold in the PDI object
            this.testModeConfig = pdiManager.GetTestModeConfig();
        }

        /// Returns the PDI tyie
        /// 
        /// <returns>PDI type</returns>
        public ItemType GetItemType()
        {
            return ItemType.PDI;
        }

        /// Returns the PDI parent
        /// 
        /// <returns>PDI parent</returns>
        public IItemIdentInfo GetParent()
        {
            return parentTerminal;
        }

        /// Returns the data length
        /// 
        /// <returns>data length in bits</returns>
        public byte GetDataLength()
        {
            return dataLength;
        }

        /// Returns the read only flag
        /// 
        /// <returns>true/false</returns>
        public bool ReadOnly()
        {
            return readOnly;
        }

        /// Returns the data direction
        /// 
        /// <returns>data direction ID</returns>
        public DataDirection GetDataDirection()
        {
            return dataDirection;
        }

        #region *** properties

        /// <value>Byte offset to the beginning of data on the fieldbus</value>
        public ushort ByteOffset
        {
            get { return byteOffset; }
            set { byteOffset = value; }
        }

        /// <value>Bit offset to the beginning of data on the fieldbus</value>
        public byte BitOffset
        {
            get { return bitOffset; }
            set { bitOffset = value; }
        }

        /// <value>Data length</value>
        public Byte DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        /// <value>Data direction</value>
        public DataDirection Direction
        {
            get { return dataDirection; }
            set { dataDirection = value; }
        }

        #endregion

        /// Read the test mode value
        /// 
        /// <param name="value">The value that is read</param>
        /// <param name="errorMessage">Reference to an error message</param>
        /// <returns>succeeded (true/false)</returns>
        protected bool ReadTestValue(out ulong value, out string errorMessage)
        {
            // The message is "TestMode" even on success, so only the return value tells whether
            // the read worked. The calling thread sleeps for the configured read duration before
            // any value is produced.
            errorMessage = "TestMode";
            value = 0;

            // Block the execution as specified in the emulation mode configuration
            System.Threading.Thread.Sleep(this.testModeConfig.ReadDurationMilliSeconds);
            // Each successful read first adds one. After a write of 5, the next reads return 6, 7
            // and 8. A failed read returns 0 and leaves the stored value unchanged.
            if (testModeConfig.ReadSuccess)
            {
                // Generate a new value
                GenerateTestModeValue();

                // Return the read test value
                value = testModeValue;
            }

            return testModeConfig.ReadSuccess;
        }

        /// Write the test mode value
        /// 
        /// <param name="value">The value to write</param>
        /// <param name="errorMessage">Reference to an error message</param>
        /// <returns>succeeded (true/false)</returns>
        protected bool WriteTestValue(ulong value, out string errorMessage)
        {
            // The calling thread sleeps for the configured write duration before the value is
            // stored.
            errorMessage = "TestMode";

            // Block the execution as specified in the emulation mode configuration
            System.Threading.Thread.Sleep(this.testModeConfig.WriteDurationMilliSeconds);

            // Store the written test value
            if (testModeConfig.WriteSuccess)
            {
                // A failed write keeps the previous value, and the next successful read still
                // increments it.
                testModeValue = value;
            }

            return testModeConfig.WriteSuccess;
        }

        /// Generate a test mode value for the read operation
        private void GenerateTestModeValue()
        {
            // Rise by one each call (Test mode implementation)
            testModeValue++;
        }
    }
}
