/*
 * Reads and writes one Interbus process data item for the watch list, either straight through the
 * controller's mailbox PDO service or from process-image snapshots shared by all items of one
 * PDIManager. Every read and write locks the manager, so items of one manager never talk to the
 * controller at the same time. Whichever item reads first becomes the manager's FirstReadDataItem
 * and alone refreshes the snapshots; the other items extract their bits from what it last read.
 * Writes merge the new value into the shared output snapshot before sending, so a read must come
 * first.
 */
using System;
using System.Runtime.CompilerServices;
using CTRLCONNLib;
using RenbeTo.Beltetix.Misc;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class provides access to an Interbus Data Item (DTI or PDI).
    /// </summary>
    
    // Exceptions: ArgumentException, ArgumentNullException
    //
    // Steuerklassen -------------------------------------------------------------
    //
    internal class IBPdi : PdiImpl, IProcessDataItem
    {

        /// <summary>
        /// The process images are kept per manager, so every IBPdi of a manager shares one input and
        /// one output snapshot, refreshed by whichever item is the manager's FirstReadDataItem.
        /// </summary>
        private class ProcessImages
        {
            public byte[] InData;
            public byte[] OutData;
        }
        /// <summary>
        /// Weakly keyed by manager, so an entry does not keep its manager alive and goes away once
        /// the manager is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<PDIManager, ProcessImages> imagesByManager = new ConditionalWeakTable<PDIManager, ProcessImages>();
        private readonly ProcessImages images;
        private bool isDefaultPDI = false;
        /// <summary>
        /// PDO index, byte and bit position are used only on the ReadPDO paths and stay 0xFFFF
        /// until set through their properties; image-based reads use the base class byteOffset and
        /// bitOffset instead.
        /// </summary>
        private ushort pdIndex = 0xFFFF;
        private ushort bytePos = 0xFFFF;
        private ushort bitPos = 0xFFFF;
        public IBPdi(PDIManager pdiManager, TerminalImpl parent, string id, string[] labels, byte dataLength, DataDirection dataDirection, bool readOnly) : base(pdiManager, parent, id, labels, dataLength, dataDirection, readOnly)
        {
            // Creating any IBPdi clears its manager's shared images, so WriteValue returns false until a
            // read has refreshed OutData.
            this.images = imagesByManager.GetOrCreateValue(pdiManager);
            this.images.InData = null;
            this.images.OutData = null;
        }

        /// <summary>
        /// This method reads the current value of the process data item.
        /// </summary>
        // Exceptions: ItemListAccessException, ArgumentException
        public bool ReadValue(out ulong value, out string errorMessage)
        {
            errorMessage = "";
            // The manager is the lock object shared by all its items and guards both the shared
            // images and FirstReadDataItem.
            lock (this.pdiManager) {
                value = 0;

                try {
                    // A test mode configuration bypasses the controller entirely.
                    if (this.testModeConfig != null) {
                        return ReadTestValue(out value, out errorMessage);
                    }

                    ushort totalInputLength = this.pdiManager.InDataTotalLengthBytes;
                    ushort totalOutputLength = this.pdiManager.OutDataTotalLengthBytes;

                    // IndexOf returning 0 means CommWay starts with "IBCOM". Here FC and SC
                    // brokers read the item by PDO, while other broker types fall through to
                    // extraction from the images as they currently stand.
                    if (this.pdiManager.CommWay.IndexOf("IBCOM") == 0) {
                        switch (this.pdiManager.BrokerType) {
                            case PDIManager.BROKER_TYPE.FC:
                            case PDIManager.BROKER_TYPE.SC:
                                DeviceImpl device = (DeviceImpl)this.parentTerminal.GetParent();
                                return IBPDIAccess.ReadPDO(this.pdiManager.GetController().CtrlConnController, device.RemoteBus, device.LocalBus, this.pdIndex, this.dataLength, this.bytePos, this.bitPos, this.isDefaultPDI, out value);
                        }
                    }
                    else {
                        // Input items on any broker but SC are read by PDO and never touch the
                        // images.
                        if (this.dataDirection == DataDirection.INPUT && this.pdiManager.BrokerType != PDIManager.BROKER_TYPE.SC) {
                            DeviceImpl device = (DeviceImpl)this.parentTerminal.GetParent();
                            if (!IBPDIAccess.ReadPDO(this.pdiManager.GetController().CtrlConnController, device.RemoteBus, device.LocalBus, this.pdIndex, this.dataLength, this.bytePos, this.bitPos, this.isDefaultPDI, out value)) {
                                value = 0;
                                return false;
                            }
                            return true;
                        }

                        // The first item to get here becomes the manager's refresher; later items
                        // reuse its snapshots, so their values are only as fresh as its last read.
                        if (this.pdiManager.FirstReadDataItem == null) {
                            this.pdiManager.FirstReadDataItem = this;
                        }

                        if (this == this.pdiManager.FirstReadDataItem) {
                            switch (this.pdiManager.BrokerType) {
                                case PDIManager.BROKER_TYPE.FC:
                                case PDIManager.BROKER_TYPE.ILC100:
                                    // Lengths are passed in bits, so ReadDTI reads
                                    // totalOutputLength bytes from offset 0; output uses
                                    // consistency flag 4096 and input 0. Either failure ends the
                                    // read with the localized error text.
                                    if (totalOutputLength > 0 && !IBPDIAccess.ReadDTI(this.pdiManager.GetController().CtrlConnController, 0, (ushort)(8 * totalOutputLength), 4096, out this.images.OutData)) {
                                        errorMessage = LanguageText.GetString("ReadDTIErrorMessage");
                                        return false;
                                    }
                                    if (totalInputLength > 0 && !IBPDIAccess.ReadDTI(this.pdiManager.GetController().CtrlConnController, 0, (ushort)(8 * totalInputLength), 0, out this.images.InData)) {
                                        errorMessage = LanguageText.GetString("ReadDTIErrorMessage");
                                        return false;
                                    }
                                    break;
                                case PDIManager.BROKER_TYPE.SC:
                                    // Reads go in 502-byte segments: for 1000 output bytes at
                                    // OutDataOffset 0 the end is 1001, so ReadMPM asks for 502
                                    // bytes at 0, then 499 bytes at 502.
                                    ushort dataSegmentSize = 502;
                                    // The output image is one byte longer than the output area,
                                    // and the read end passed below includes that extra byte.
                                    this.images.OutData = new byte[totalOutputLength + 1];
                                    this.images.InData = new byte[totalInputLength];
                                    if (totalOutputLength > 0 && !IBPDIAccess.ReadMPM(this.pdiManager.GetController().CtrlConnController, (ushort)(this.pdiManager.OutDataOffset + totalOutputLength + 1), this.pdiManager.OutDataOffset, dataSegmentSize, ref this.images.OutData, 0)) {
                                        errorMessage = LanguageText.GetString("ReadDTIErrorMessage");
                                        return false;
                                    }

                                    if (totalInputLength > 0 && !IBPDIAccess.ReadMPM(this.pdiManager.GetController().CtrlConnController, (ushort)(this.pdiManager.InDataOffset + totalInputLength), this.pdiManager.InDataOffset, dataSegmentSize, ref this.images.InData, 0)) {
                                        errorMessage = LanguageText.GetString("ReadDTIErrorMessage");
                                        return false;
                                    }
                                    break;
                            }
                        }
                    }

                    // Offsets are made relative to the image start: an item at byteOffset 12 with
                    // InDataOffset 10 is read from image byte 2.
                    if (this.dataDirection == DataDirection.INPUT) {
                        if (!IBPDIAccess.FindData(this.images.InData, (ushort)(this.byteOffset - this.pdiManager.InDataOffset), this.bitOffset, this.dataLength, out value)) {
                            return false;
                        }
                        return true;
                    }
                    else {
                        if (!IBPDIAccess.FindData(this.images.OutData, (ushort)(this.byteOffset - this.pdiManager.OutDataOffset), this.bitOffset, this.dataLength, out value)) {
                            return false;
                        }
                        return true;
                    }
                }
                catch (Exception) {
                    // Any exception, such as one raised on a null image, becomes a false result
                    // with the localized error text.
                    errorMessage = LanguageText.GetString("ReadDTIErrorMessage");
                }
            }
            return false;
        }

        public bool WriteValue(ulong value, out string errorMessage)
        {
            errorMessage = "";
            lock (this.pdiManager) {
                if (this.testModeConfig != null) {
                    return WriteTestValue(value, out errorMessage);
                }

                // OutData is the base the new bits are merged into, so a write needs a prior
                // refresh by the first item.
                if (this.images.OutData == null) {
                    return false;
                }

                // Only FC and SC brokers can write. The shared snapshot is not updated here, so
                // the written value appears only after the next refresh; WriteMPM pads the changed
                // bytes to whole words using neighbouring snapshot bytes.
                switch (this.pdiManager.BrokerType) {
                    case PDIManager.BROKER_TYPE.FC:
                        if (IBPDIAccess.WriteDTI(this.pdiManager.GetController().CtrlConnController, byteOffset, bitOffset, dataLength, value, this.images.OutData)) {
                            return true;
                        }
                        break;

                    case PDIManager.BROKER_TYPE.SC:
                        if (IBPDIAccess.WriteMPM(this.pdiManager.GetController().CtrlConnController, byteOffset, bitOffset, dataLength, value, this.images.OutData)) {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }


        /// <summary>
        /// Passed through to ReadPDO on each PDO read.
        /// </summary>
        public bool IsDefaultPDI {
            get {
                return this.isDefaultPDI;
            }

            set {
                this.isDefaultPDI = value;
            }
        }

        /// <summary>
        /// Byte and bit position of the item within the PDO response, not within the process image.
        /// </summary>
        public ushort BytePos {
            get {
                return this.bytePos;
            }

            set {
                this.bytePos = value;
            }
        }

        public ushort BitPos {
            get {
                return this.bitPos;
            }

            set {
                this.bitPos = value;
            }
        }

        /// <summary>
        /// Sent as a request word of the PDO read.
        /// </summary>
        public ushort PDIndex {
            get {
                return this.pdIndex;
            }

            set {
                this.pdIndex = value;
            }
        }
    }
}
