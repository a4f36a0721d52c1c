/*
 * Tests the DDI wrapper against a bus described in a text file: before each test the file is
 * rewritten and its path is put in DDI_BUS_FILE. The tests cover reading the controller state,
 * device parameters and diagnostics, the error codes returned when opening and closing, and the
 * connection listener.
 */
using System;
using System.IO;
using DDIWrapper.DataTypes;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DDIWrapper.Tests
{
    [TestClass]
    public class DDIWrapperTests
    {
        [TestInitialize]
        public void WriteBus()
        {
            var file = Path.Combine(Path.GetTempPath(), "ddi-test-bus.txt");
            // Device 3 has two parameter lines and a diagnostic line; device 4 has only a
            // diagnostic line, whose code the wrapper has no text for.
            File.WriteAllText(file, "name MASTER\nstate 0xE1\ndevices 2\nparam 3 0x0001 Maker\nparam 3 0x0002 12\n" +
                "diag 3 5 1 2 0xa002 0 wrong module\ndiag 4 1 1 0 0x1234 0 x\n");
            // The variable is process-wide, and every test points it at the same rewritten file.
            Environment.SetEnvironmentVariable("DDI_BUS_FILE", file);
        }

        [TestMethod]
        public void OpenReadAndClose()
        {
            using (var ddi = new DDIWrapper())
            {
                Assert.AreEqual(DDIErr.ERR_OK, ddi.OpenNode("DDI1"));
                Assert.AreEqual(BusStates.USER | BusStates.RUN | BusStates.ACTIVE | BusStates.READY, ddi.GetControllerState());
                Assert.AreEqual(2, ddi.DeviceCount());
                Assert.AreEqual("MASTER", ddi.GetBkValues().Name);
                var dev = ddi.GetDeviceBaseProfile(3);
                Assert.AreEqual("Maker", dev.Manufacture);
                Assert.AreEqual("12", dev.VendorId);
                Assert.AreEqual("", dev.DeviceName, "reading stops at the first parameter the device rejects");
                var diag = ddi.GetDeviceDiagInfo(3);
                Assert.AreEqual("Incorrect module present", diag.ErrorText.Trim());
                Assert.AreEqual("wrong module", diag.ModuleInfoToError);
                Assert.AreEqual(2, diag.Channel);
                Assert.IsNull(ddi.GetDeviceDiagInfo(4).ErrorText, "an unknown error code has no text");
                Assert.AreEqual(DDIErr.ERR_OK, ddi.CloseNode());
            }
        }

        [TestMethod]
        public void OpenAndCloseErrors()
        {
            using (var ddi = new DDIWrapper())
            {
                // Closing before any open has an error code of its own, distinct from opening
                // twice.
                Assert.AreEqual(DDIErr.ERR_WRAP_CLOSED, ddi.CloseNode());
                Assert.AreEqual(DDIErr.ERR_INVLD_DEV_NAME, ddi.OpenNode("nodevice"));
                Assert.AreEqual(DDIErr.ERR_OK, ddi.OpenNode("ddi"));
                Assert.AreEqual(DDIErr.ERR_WRAP_ALREADY_OPEN, ddi.OpenNode("ddi"));
                ddi.CloseNode();
                // The reply array is seeded with 7 so the test can see that a failed send writes
                // nothing into it.
                var rcv = new ushort[] { 7 };
                Assert.AreNotEqual(0, ddi.SendMessage(new ushort[] { 0x0351, 2, 1, 0x0104 }, ref rcv));
                Assert.AreEqual(7, rcv[0], "the reply array stays as it was when sending fails");
                Assert.AreEqual(BusStates.UNKNOWN, ddi.GetControllerState());
            }
        }

        [TestMethod]
        public void ListenerReportsALostConnection()
        {
            using (var ddi = new DDIWrapper())
            {
                var lost = 0;
                ddi.fireOnNoConnectionMsg += () => lost++;
                ddi.OpenNode("DDI1");
                ddi.StartConnectionListener(1);
                // While the node stays open, more than a second of listening reports no loss.
                System.Threading.Thread.Sleep(1300);
                Assert.AreEqual(0, lost);
                // Disposing while the listener runs must report the lost connection once; the
                // using block disposes again at its end, so a second Dispose must not throw.
                ddi.Dispose();
                System.Threading.Thread.Sleep(1000);
                Assert.AreEqual(1, lost);
            }
        }
    }
}
