using System;

using RenbeTo.Beltetix.Misc;
using CTRLCONNLib;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class provides access to an PROFINET IO process data item.
    /// </summary>    
    internal class PnioPdi : PdiImpl, IProcessDataItem
    {
        // PNIO specific informations
        private uint api;
        private ushort slotNo;
        private ushort subslotNo;
        private ushort index;

        public PnioPdi(PDIManager pdiManager, TerminalImpl parent, string id, string[] labels, byte dataLength, DataDirection dataDirection, bool readOnly) : base (pdiManager, parent, id, labels, dataLength, dataDirection, readOnly)
        {
            this.pdiManager = pdiManager;
            this.parentTerminal = parent;
        }

        /// <summary>
        /// This method reads the current value of the process data item.
        /// </summary>
        // Exceptions: ItemListAccessException, ArgumentException
        public bool ReadValue(out ulong value, out string errorMessage)
        {
            // PROFINET IO items hold values only in test mode; otherwise the read returns false
            // with value 0 and an empty message, and the controller is never contacted.
            errorMessage = "";
            value = 0;
            lock (this.pdiManager) {
                if (this.testModeConfig != null) {
                    return ReadTestValue(out value, out errorMessage);
                }
                return false;
            }
        }

        /// <summary>
        /// This method writes a new value to the process data item.
        /// </summary>   
        // Exceptions: ItemListAccessException, ArgumentException
        public bool WriteValue(ulong value, out string errorMessage)
        {
            errorMessage = "";
            // Same lock as IBPdi, so test writes are serialized with other items of the manager.
            // Outside test mode the write returns false without a message.
            lock (this.pdiManager) {
                if (this.testModeConfig != null) {
                    return WriteTestValue(value, out errorMessage);
                }

                return false;
            }
        }

        public uint Api
        {
            get { return api; }
            set { this.api = value; }
        }

        public ushort SlotNo
        {
            get { return slotNo; }
            set { this.slotNo = value; }
        }

        public ushort SubslotNo
        {
            get { return subslotNo; }
            set { this.subslotNo = value; }
        }

        public ushort Index
        {
            get { return index; }
            set { this.index = value; }
        }
    }
}
