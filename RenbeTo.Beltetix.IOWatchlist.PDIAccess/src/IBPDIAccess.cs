using System;
using System.Collections;
using System.Runtime.InteropServices;

using RenbeTo.Beltetix.Misc;
using System.Collections.Generic;
using CTRLCONNLib;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This constants encapsulates service codes for Interbus G4.
    /// </summary>
    public sealed class IBG4ServiceCodes
    {
        /// <summary>
        /// Service code of the service function 'Read Value'.
        /// </summary>
        public const short READ_VALUE = 0x0351;

        /// <summary>
        /// Service code of the service function 'Set Value'.
        /// </summary>
        public const short SET_VALUE = 0x0750;

        /// <summary>
        /// Service code of the service function 'Read PDO'.
        /// </summary>
        public const short READ_PDO = 0x0335;

        /// <summary>
        /// Service code of the service function 'ReadMPM'.
        /// </summary>
        public const short READ_MPM = 0x0331;
        public const short WRITE_MPM = 0x0330;

        public IBG4ServiceCodes()
        {
        }
    }

    /// <summary>
    /// This constants encapsulates variable IDs for Interbus G4.
    /// </summary>
    public sealed class IBG4VariableIDs
    {
        /// <summary>
        /// Variable ID of the variable 'Force-Out-Data' in the cyclic parameter range.
        /// </summary>
        public const short SM_FORCE_OUT_DATA = 0x010B;

        public IBG4VariableIDs()
        {
        }
    }

    /// <summary>
    /// This constants encapsulates bit nos for Interbus G4.
    /// </summary>
    public sealed class IBG4DiagBits
    {
        /// <summary>
        /// Bit position of the diagnostze bit 'BUS_RUN' which indicates the bus state.
        /// </summary>
        public const ushort BUS_RUN = 0x20; // Bit 5

        public IBG4DiagBits()
        {
        }
    }


    /// <summary>
    /// This class encapsulates Interbus PDI access related methods.
    /// </summary>
    /// <remarks>The PDI access is done using the following services:
    /// <list type="bullet">
    /// <item>SBI Tunnel / MPM-Service (Read value)</item>
    /// <item>SBI Tunnel / MPM-Service (Write value)</item>
    /// <item>SBI Tunnel / MPM-Service Read PDO (Read value)</item>
    /// <item>DTI-Sercives (Read value, Set value)</item>
    /// </list>
    /// For usage of the services see the respective subclasses.
    /// SBI Services are described in the document SBI (TH IBS SYS SBI G4, D).</remarks>
    public sealed class IBPDIAccess
    {

        /// <summary>
        /// Static members only; no instances.
        /// </summary>
        private IBPDIAccess()
        {
        }

        /// <summary>
        /// Request words: service code, parameter count 3, padding, bus address, PD index. A reply
        /// is accepted only when word 2 is 0 and word 1 exceeds 5; word 6 holds the data byte count
        /// and data follows from word 7, high byte first.
        /// </summary>
        public static bool ReadPDO(CTRLCONNLib.Controller controller, ushort remoteBus, ushort localBus, ushort pdIndex, ushort dataLengthBits, ushort bytePos, ushort bitPos, bool isDefaultPDI, out ulong value)
        {
            value = 0;

            short[] responseData;
            short[] requestData = {
                                         IBG4ServiceCodes.READ_PDO,
                                         (short)3, // number of words
                                         (short)0, // padding
                                         (short)(remoteBus << 8 | localBus),
                                         (short)pdIndex,
                                         };

            controller.SendMbxRequest(ref requestData, out responseData);
            if (responseData != null && (short)responseData.GetValue(2) == 0 && (short)responseData.GetValue(1) > 5) {
                short outdataLength = (short)responseData.GetValue(6);
                byte[] newOutdata = new byte[outdataLength];
                int dataSpreader = 0;
                short newBytes = 0;

                // Each reply word yields two bytes, so i advances twice per pass; for an odd count
                // the last word's low byte is dropped. Example: count 3 with words 0x1234, 0x5600
                // gives 12 34 56.
                for (int i = 0; i < outdataLength; i++) {
                    newBytes = (short)responseData.GetValue(7 + dataSpreader);
                    newOutdata[i] = (byte)(newBytes >> 8);
                    i++;
                    if (i < outdataLength) {
                        newOutdata[i] = (byte)(newBytes & 0xff);
                    }
                    dataSpreader++;
                }
                return FindData(newOutdata, bytePos, bitPos, dataLengthBits, out value);

            }
            return false;
        }


        /// <summary>
        /// A bit vector wich contains a complete process image of the interbus process data is updated with the 
        /// given new data at the given position.
        /// </summary>
        public static void SetValueBits(ushort byteOffset, byte bitOffset, byte dataLengthBits, ulong value, byte[] originalData, out byte[] newData)
        {
            // newData stays null when the range check below fails.
            newData = null;

            // Bytes spanned by the item, rounded up: bitOffset 3 and 10 bits span 13 bits, so 2
            // bytes.
            ushort numOfBytesToCopy = (ushort)((dataLengthBits + bitOffset) / 8);
            if ((dataLengthBits + bitOffset) % 8 != 0) {
                numOfBytesToCopy++;
            }

            // The item's own bytes are reversed, whatever the span they fall in; the supported
            // lengths (1 to 64 bits in powers of two) give 1, 2, 4 or 8 bytes.
            value = Swap(value, (dataLengthBits + 7) / 8);

            // 
            // Array Filling
            //

            if (numOfBytesToCopy <= originalData.Length + byteOffset) {
                newData = new byte[numOfBytesToCopy];
                for (ushort pos = 0; pos < numOfBytesToCopy; pos++) {
                    newData[pos] = originalData[byteOffset + pos];
                }

                //
                // Bit Array - Trick
                //

                System.Collections.BitArray dataBA = new System.Collections.BitArray(newData);

                // BitArray numbers bits from bit 0 of byte 0 upward, and on little-endian hardware
                // GetBytes puts the low byte first, so bit i of valueBA is bit i of the swapped
                // value.
                System.Collections.BitArray valueBA = new System.Collections.BitArray(BitConverter.GetBytes(value));

                // Only the item's bits are overwritten; surrounding bits keep the image's values,
                // so whole bytes can be written back.
                for (byte bitIdx = 0; bitIdx < dataLengthBits; bitIdx++) {
                    dataBA.Set(bitOffset + bitIdx, valueBA.Get(bitIdx));
                }

                dataBA.CopyTo(newData, 0);
            }

        }

        /// <summary>
        /// Write a Value into a 64Bit array at a given position
        /// </summary>
        /// <param name="controller">The <see cref="Controller"/> object which holds the interbus controller connection.</param>
        /// <param name="byteOffset">The byte position of the process data within the whole process image data.</param>
        /// <param name="bitOffset">The bit position of the process data within the one specified by 'byteOffset'.</param>
        /// <param name="dataLengthBits">The size of the process data item in bits.</param>
        /// <param name="value">The new value the process data item is set to.</param>
        /// <param name="data">The process image data.</param>
        /// <returns>True if the process image data could be written.</returns>
        public static bool WriteDTI(CTRLCONNLib.Controller controller, ushort byteOffset, byte bitOffset, byte dataLengthBits, ulong value, byte[] data)
        {
            if (data != null) {
                byte[] newData;
                SetValueBits(byteOffset, bitOffset, dataLengthBits, value, data, out newData);
                return WriteDTI(controller, byteOffset, newData);
            }
            return false;
        }

        public static bool WriteDTI(CTRLCONNLib.Controller controller, ushort byteOffset, byte[] data)
        {
            byte[] tmp = data;
            short consFlag = 0;
            // A single-byte write uses consistency flag 2, longer writes 0.
            if (data.Length == 1) {
                consFlag = 2;
            }

            // Only a return of 1 counts as success.
            return controller.DTI_WriteData((short)data.Length, (short)byteOffset, consFlag, ref tmp) == 1;
        }

        public static bool ReadDTI(CTRLCONNLib.Controller controller, ushort byteOffset, ulong dataLengthBits, short dataConsistency, out byte[] data)
        {
            data = null;
            // Bits rounded up to bytes: 20 bits read 3 bytes.
            short byteLength = (short)(dataLengthBits / 8);
            if (dataLengthBits % 8 != 0) {
                byteLength++;
            }
            byte[] dataBytes = new byte[byteLength];
            // data stays null unless the read returns 1.
            if (controller.DTI_ReadData(byteLength, (short)byteOffset, dataConsistency, byteLength, out dataBytes) == 1) {
                data = dataBytes;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverses the low numOfBytes bytes and drops any higher bytes: 0x1234 over 2 bytes
        /// becomes 0x3412. One byte is returned unchanged; any count other than 1, 2, 4 or 8 gives
        /// 0.
        /// </summary>
        private static ulong Swap(ulong data, int numOfBytes)
        {
            switch (numOfBytes) {
                case 1: return data;
                case 2: return (data >> 0x8 & 0xFF) | (data << 0x8 & 0xFF00);
                case 4: return (data >> 0x18 & 0xFF) | (data >> 0x8 & 0xFF00) | (data << 0x8 & 0xFF0000) | (data << 0x18 & 0xFF000000);
                case 8: return SwapQWord(data);
                default: return 0;
            }
        }

        private static ulong SwapQWord(ulong data)
        {
            return (data << 0x38)
                        | (data << 0x28 & 0xFF000000000000)
                        | (data << 0x18 & 0xFF0000000000)
                        | (data << 0x8 & 0xFF00000000)
                        | (data >> 0x8 & 0xFF000000)
                        | (data >> 0x18 & 0xFF0000)
                        | (data >> 0x28 & 0xFF00)
                        | (data >> 0x38);
        }


        /// <summary>
        /// Find the desired PDI value in the given process image.
        /// </summary>
        public static bool FindData(byte[] data, ushort byteOffset, ushort bitOffset, ushort dataLengthBits, out ulong value)
        {
            value = 0;

            // ToUInt64 needs 8 bytes from byteOffset; a shorter buffer is copied into one 8 bytes
            // longer with zero padding, leaving the caller's array untouched.
            byte[] newArrayData = data;
            if (data.Length < byteOffset + 1 + 8) {
                newArrayData = new byte[data.Length + 8];
                data.CopyTo(newArrayData, 0);
            }

            value = BitConverter.ToUInt64(newArrayData, byteOffset);
            value = BitShifting.Shift(value, (sbyte)(-1 * (64 - dataLengthBits - bitOffset)));

            value = BitShifting.Shift(value, (sbyte)(64 - dataLengthBits));
            // byte order swapping is necessary
            value = Swap(value, (dataLengthBits + 7) / 8);

            // Always true; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// This method manages the big mode mailbox interface access.
        /// The reserved size on the programming device is only 125 words. So this method
        /// determines the necessary packages.
        /// </summary>
        public static bool ReadMPM(CTRLCONNLib.Controller controller, ushort totalDataLengthBytes, ushort currentOffsetByte, ushort bufferSizeByte, ref byte[] targetData, ushort targetDataOffset)
        {
            // Starts the chunked read with a fresh exit flag.
            bool exit = false;
            var result = ReadMPM(controller, totalDataLengthBytes, currentOffsetByte, bufferSizeByte, ref targetData, targetDataOffset, ref exit);
            return result;
        }

        /// <summary>
        /// totalDataLengthBytes is the end offset of the range, not its length. With offset 100,
        /// end 1200 and chunk 502 it reads 100 to 601, 602 to 1103, then a trimmed 96 bytes from
        /// 1104; the target offset advances by the chunk size each time.
        /// </summary>
        public static bool ReadMPM(CTRLCONNLib.Controller controller, ushort totalDataLengthBytes, ushort currentOffsetByte, ushort bufferSizeByte, ref byte[] targetData, ushort targetDataOffset, ref bool exit)
        {
            if (currentOffsetByte + bufferSizeByte >= totalDataLengthBytes) {
                bufferSizeByte = (ushort)(totalDataLengthBytes - currentOffsetByte);
                // exit is passed by ref so the enclosing levels stop looping after the trimmed
                // last chunk.
                exit = true;
            }

            if (!ReadMPM(controller, currentOffsetByte, bufferSizeByte, ref targetData, targetDataOffset)) {
                return false;
            }


            while (currentOffsetByte + bufferSizeByte < totalDataLengthBytes && !exit) {
                if (!ReadMPM(controller, totalDataLengthBytes, (ushort)(currentOffsetByte + bufferSizeByte), bufferSizeByte, ref targetData, (ushort)(targetDataOffset + bufferSizeByte), ref exit)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method reads a certain amount of data and copies it into the target data at the given offset.
        /// </summary>
        public static bool ReadMPM(CTRLCONNLib.Controller controller, ushort byteOffset, ushort dataLengthBytes, ref byte[] targetData, ushort targetDataOffsetBytes)
        {
            if (targetData == null) {
                return false;
            }

            // division with ceiling function
            ushort dataLengthWords = (ushort)(dataLengthBytes / 2);
            if (dataLengthBytes % 2 != 0) {
                dataLengthWords++;
            }

            short[] responseData;
            short[] requestData = {
                                         IBG4ServiceCodes.READ_MPM,
                                         (short)2, // number of words
                                         (short) byteOffset, //offset
                                         (short)dataLengthWords, //length 
                                         };

            controller.SendMbxRequest(ref requestData, out responseData);
            // A reply counts only if it has more than 5 words, word 2 is 0 and word 3 echoes the
            // requested offset. Data starts at word 5, high byte first, and stops at the requested
            // byte count, so the pad byte of an odd length is dropped.
            if (responseData != null && responseData.Length > 5 && (short)responseData.GetValue(2) == 0 && (short)responseData.GetValue(3) == byteOffset) {
                List<byte> receivedBytes = new List<byte>();
                for (int i = 5; i < responseData.Length; i++) {
                    short word = (short)responseData.GetValue(i);
                    receivedBytes.Add((byte)(word >> 8));
                    if (receivedBytes.Count == dataLengthBytes) {
                        break;
                    }
                    receivedBytes.Add((byte)(word & 0xff));
                    if (receivedBytes.Count == dataLengthBytes) {
                        break;
                    }
                }

                if (targetData.Length >= targetDataOffsetBytes + receivedBytes.Count / 2) {
                    receivedBytes.CopyTo(targetData, targetDataOffsetBytes);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The patched bytes are padded to whole 16-bit words because the request carries its
        /// length in words.
        /// </summary>
        public static bool WriteMPM(CTRLCONNLib.Controller controller, ushort byteOffset, ushort bitOffset, ushort dataLengthBits, ulong value, byte[] data)
        {
            byte[] newData;
            SetValueBits(byteOffset, (byte)bitOffset, (byte)dataLengthBits, value, data, out newData);
            if (newData.Length % 2 == 1) {
                byte[] tmp = new byte[newData.Length + 1];
                // At an even byteOffset the following image byte is appended; at an odd one the
                // preceding byte is put in front, so the neighbour byte is sent with its current
                // image value.
                if (byteOffset % 2 == 0) {
                    newData.CopyTo(tmp, 0);
                    tmp[tmp.Length - 1] = data[byteOffset + newData.Length];
                }
                else {
                    newData.CopyTo(tmp, 1);
                    tmp[0] = data[byteOffset - 1];
                    byteOffset--;
                }
                newData = tmp;
            }
            // Request words: service code, parameter count (2 plus data words), byte offset, data
            // word count, then data packed high byte first.
            short[] requestData = new short[4 + newData.Length / 2];
            requestData[0] = IBG4ServiceCodes.WRITE_MPM;
            requestData[1] = (short)(2 + newData.Length / 2); // number of words
            requestData[2] = (short)byteOffset; //offset
            requestData[3] = (short)(newData.Length / 2); //length
            int witem;
            for (witem = 0; witem < newData.Length / 2; witem++) {
                requestData[4 + witem] = (short)((newData[(2 * witem)] << 8) | newData[(2 * witem) + 1]);
            }
            short[] responseData;
            controller.SendMbxRequest(ref requestData, out responseData);
            // Success needs a 3-word reply with word 2 equal to 0.
            if (responseData != null && responseData.Length == 3 && (short)responseData.GetValue(2) == 0) {
                return true;
            }
            return false;
        }
    }
}
