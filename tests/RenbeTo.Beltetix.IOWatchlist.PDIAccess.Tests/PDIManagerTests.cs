/*
 * Tests PDIManager, which reads a controller's PdiList.xml into a device, terminal and PDI tree
 * and reads or writes process data through a controller connection or a test mode. Plc builds a
 * project folder with four PDIs on one terminal. Init loads it for a controller ID and a
 * communication path, and Item walks the tree to one PDI. Reads and writes need Connect first
 * unless test mode is on. The last test checks the byte-level helpers that pack values into the
 * process image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess.Tests
{
    [TestClass]
    public class PDIManagerTests
    {
        /// <summary>
        /// Placeholders: {0} is the length in bits, {1} the direction, {2} the ID and label, {3}
        /// the byte offset and {4} the bit offset in the process image.
        /// </summary>
        const string Pdi = "<PDI DataLength='{0}' Direction='{1}' ReadOnly='false'><DisplayInfo ID='{2}' DefaultLabel='{2}' EquipmentID='' />"
            + "<IBAddressInfo MPMAddressByteOffset='{3}' MPMAddressBitOffset='{4}' BytePosition='0' BitPosition='0' PDIndex='0' IsDefaultPDI='true' /></PDI>";

        /// <summary>
        /// OUT is a byte at byte 0, BIT is bit 2 of that same byte, IN is 16 bits at byte 2 and ODD
        /// is 12 bits at byte 4; inOffset sets the PLC's DTAInOffset.
        /// </summary>
        static string Plc(string broker, string inOffset = "0")
        {
            var dir = Path.Combine(Path.GetTempPath(), "pdi" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "DIAG32"), "bus");
            File.WriteAllText(Path.Combine(dir, "PdiList.xml"), "<PLCs><PLC DTAInOffset='" + inOffset + "' DTAOutOffset='0' BrokerType='" + broker + "'>"
                + "<DisplayInfo ID='17' DefaultLabel='PLC' EquipmentID='=P' /><Device RemoteBus='1' LocalBus='0'>"
                + "<DisplayInfo ID='D' DefaultLabel='Dev' EquipmentID='=D' /><Terminal><DisplayInfo ID='T' DefaultLabel='X1' EquipmentID='=T' />"
                + string.Format(Pdi, 8, "Output", "OUT", 0, 0) + string.Format(Pdi, 1, "Output", "BIT", 0, 2)
                + string.Format(Pdi, 16, "Input", "IN", 2, 0) + string.Format(Pdi, 12, "Input", "ODD", 4, 0)
                + "</Terminal></Device></PLC></PLCs>");
            return dir;
        }

        static IProcessDataItem Item(PDIManager manager, string id)
        {
            // Device D and terminal T are the only ones Plc writes; the tests expect a PDI that
            // Init skipped to come back as null.
            var terminal = (ITerminal)((IDevice)manager.GetDeviceList().GetItemByID("D")).GetTerminalList().GetItemByID("T");
            return (IProcessDataItem)terminal.GetPdiList().GetItemByID(id);
        }

        [TestMethod]
        public void TreeValuesAndForcingThroughTheController()
        {
            var manager = new PDIManager();
            Assert.IsTrue(manager.Init(Plc("1"), "17", null, "TCP/IP:localhost"));
            Assert.AreEqual("X1", ((ITerminal)Item(manager, "OUT").GetParent()).GetDisplayLabel(0));
            Connect(manager);
            ulong value;
            string message;
            Assert.IsTrue(Item(manager, "OUT").ReadValue(out value, out message));
            Assert.IsTrue(Item(manager, "OUT").WriteValue(0xA1, out message));
            Assert.IsTrue(Item(manager, "BIT").ReadValue(out value, out message));
            Assert.AreEqual(0UL, value, "a write shows after the next refresh");
            Assert.IsTrue(Item(manager, "OUT").ReadValue(out value, out message));
            Assert.AreEqual(0xA1UL, value);
            // BIT is bit 2 of OUT's byte, so writing 1 there turns 0xA1 into 0xA1 | 0x04 = 0xA5.
            Assert.IsTrue(Item(manager, "BIT").WriteValue(1, out message));
            Item(manager, "OUT").ReadValue(out value, out message);
            Assert.AreEqual(0xA5UL, value, "a bit write keeps the other bits of its byte");
            // Forcing is accepted while connected; the offline test expects false for the same
            // call.
            Assert.IsTrue(manager.SetForceDataState(true));
            manager.GetController().ReleaseConnection();
            Assert.IsFalse(Item(manager, "OUT").ReadValue(out value, out message), "nothing is read after the release");
        }

        // The controller's events arrive after the call returns: wait until the connection has settled.
        private static void Connect(PDIManager manager)
        {
            manager.GetController().EstablishConnection(manager.CommWay);
            // Polls at most 40 times at 50 ms, about two seconds; a connection still CONNECTING
            // after that is left as it is.
            for (int i = 0; i < 40 && manager.GetController().State == Controller.ConnectionState.CONNECTING; i++)
                System.Threading.Thread.Sleep(50);
        }

        [TestMethod]
        public void ConnectionToAnotherBusIsDropped()
        {
            var dir = Plc("1");
            Directory.CreateDirectory(Path.Combine(dir, "flash"));
            // CTRLCONN_FLASH names the folder whose DATA.INI is compared with the project's
            // Data.INI. The two files differ in case and spacing but hold the same checksum, and
            // the read is still expected to work.
            Environment.SetEnvironmentVariable("CTRLCONN_FLASH", Path.Combine(dir, "flash"));
            File.WriteAllText(Path.Combine(dir, "Data.INI"), "[ConfigFile]\nChecksum=1234\n");
            File.WriteAllText(Path.Combine(dir, "flash", "DATA.INI"), "[configfile]\nCHECKSUM = 1234\n");
            var manager = new PDIManager();
            manager.Init(dir, "17", null, "TCP/IP:localhost");
            ulong value;
            string message;
            Connect(manager);
            Assert.IsTrue(Item(manager, "OUT").ReadValue(out value, out message), "same checksum");
            manager.GetController().ReleaseConnection();
            // Changing only the checksum is enough for the next connection to be dropped. The
            // variable is cleared once Connect has returned and before the assert, so later tests
            // do not see it.
            File.WriteAllText(Path.Combine(dir, "flash", "DATA.INI"), "[ConfigFile]\nChecksum=9999\n");
            Connect(manager);
            Environment.SetEnvironmentVariable("CTRLCONN_FLASH", null);
            Assert.IsFalse(Item(manager, "OUT").ReadValue(out value, out message), "another checksum on the controller");
        }

        [TestMethod]
        public void TestModeCountsUpFromTheLastWrite()
        {
            var manager = new PDIManager();
            // Broker 4 with a test-mode configuration needs no Connect: a write of 5 is read back
            // as 6, counting up from the value last written.
            manager.Init(Plc("4"), "17", new TestModeConfig(true, true, true, 0, 0), "TCP/IP:localhost");
            ulong value;
            string message;
            Assert.IsTrue(Item(manager, "IN").WriteValue(5, out message));
            Assert.IsTrue(Item(manager, "IN").ReadValue(out value, out message));
            Assert.AreEqual(6UL, value);
            // A second Init with a configuration whose other two flags are off makes the same
            // write and read fail.
            manager.Init(Plc("4"), "17", new TestModeConfig(true, false, false, 0, 0), "TCP/IP:localhost");
            Assert.IsFalse(Item(manager, "IN").WriteValue(5, out message));
            Assert.IsFalse(Item(manager, "IN").ReadValue(out value, out message));
        }

        [TestMethod]
        public void InitSizesTheImagesAndSkipsUnsupportedLengths()
        {
            var manager = new PDIManager();
            var dir = Plc("1", "1");
            // No PLC in the file has DisplayInfo ID 99, so Init fails.
            Assert.IsFalse(manager.Init(dir, "99", null, "x"));
            Assert.IsTrue(manager.Init(dir, "17", null, "x"));
            Assert.IsNull(Item(manager, "ODD"), "12 bits are not supported");
            // Only IN counts among the inputs: it ends at byte 2 + 2 = 4, and the DTAInOffset of 1
            // leaves 3 bytes. OUT and BIT share byte 0, so the output image is one byte.
            Assert.AreEqual(3, manager.InDataTotalLengthBytes, "4 input bytes less the offset of 1");
            Assert.AreEqual(1, manager.OutDataTotalLengthBytes);
            Assert.IsTrue(manager.Init(dir, "17", null, "x"));
            Assert.AreEqual(3, manager.InDataTotalLengthBytes, "a second Init starts again");
            Assert.IsFalse(manager.SetForceDataState(true), "no reply while offline");
        }

        [TestMethod]
        public void ProcessDataIsBigEndianAndBitAddressed()
        {
            ulong value;
            // Bytes are read big-endian from the byte offset: bytes 1 and 2 give 0x3456.
            IBPDIAccess.FindData(new byte[] { 0x12, 0x34, 0x56 }, 1, 0, 16, out value);
            Assert.AreEqual(0x3456UL, value);
            // Bit offsets count from the least significant bit: 0x24 is 0010 0100, so bit 2 is 1
            // and bit 3 is 0.
            IBPDIAccess.FindData(new byte[] { 0x24 }, 0, 2, 1, out value);
            Assert.AreEqual(1UL, value);
            IBPDIAccess.FindData(new byte[] { 0x24 }, 0, 3, 1, out value);
            Assert.AreEqual(0UL, value);
            byte[] patched;
            // The patched array holds only the bytes from the byte offset through the last byte
            // written, two bytes here.
            IBPDIAccess.SetValueBits(1, 0, 16, 0xBEEF, new byte[] { 1, 2, 3 }, out patched);
            CollectionAssert.AreEqual(new byte[] { 0xBE, 0xEF }, patched);
            // Bits outside the written field keep their value: the high nibble becomes F and the
            // low 1 stays, giving 0xF1.
            IBPDIAccess.SetValueBits(0, 4, 4, 0xF, new byte[] { 0x01 }, out patched);
            CollectionAssert.AreEqual(new byte[] { 0xF1 }, patched);
            // Bit offset 8 moves the word into bytes 1 and 2, while byte 0 is kept untouched in
            // the output.
            IBPDIAccess.SetValueBits(0, 8, 16, 0xABCD, new byte[] { 1, 2, 3 }, out patched);
            CollectionAssert.AreEqual(new byte[] { 1, 0xAB, 0xCD }, patched, "a word that spans three bytes");
            IBPDIAccess.FindData(patched, 0, 8, 16, out value);
            Assert.AreEqual(0xABCDUL, value);
        }
    }
}
