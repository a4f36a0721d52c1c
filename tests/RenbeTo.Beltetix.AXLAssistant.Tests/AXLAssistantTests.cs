/*
 * Tests a station assistant through its COM adapter on the axl topology. Init opens a changed copy
 * of the topology and starts a new adapter in the assist field, which the cleanup step terminates
 * after each test. Checks run inside Topo.Run, where a thrown exception counts as a refusal and
 * the printed lines are the messages. Other tests read consecutive numbers and names back from the
 * saved file to follow renumbering.
 */
using FieldbusTests;
using LAYERLib2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenbeTo.Beltetix.AXL.Assistant;
using TopologyLib;

namespace RenbeTo.Beltetix.AXLAssistant.Tests
{
    [TestClass]
    public class AXLAssistantTests
    {
        /// <summary>
        /// Set by Init and ended by Term, so every test must call Init before cleanup runs.
        /// </summary>
        IAssist2 assist;
        /// <summary>
        /// Out targets for the assistant calls; their values are never asserted.
        /// </summary>
        string msg, uuid;
        ICharacteristic3 err1, err2;

        /// <summary>
        /// Replacements are old and new text pairs; an odd last entry is skipped by the pair loop
        /// in Topo.Open.
        /// </summary>
        IAssist2 Init(params string[] replacements)
        {
            Topology topology = Topo.Open("axl.xml", replacements);
            assist = new COMAdapter();
            assist.Init(topology, null);
            return assist;
        }

        [TestCleanup]
        public void Term()
        {
            assist.Term();
        }

        [TestMethod]
        public void CheckAllOfTheProjectRefusesAStationWithTooManyLocalDevices()
        {
            Init();
            bool refused;
            string output = Topo.Run(() => assist.CheckAll(out msg, Topo.C("Project"), out err1, out err2, out uuid), out refused);
            Assert.IsTrue(refused);
            StringAssert.Contains(output, "[Busconfiguration] error: axl-station-2: the Axioline master has more local devices");
            // Only station 2 is over its limit, so station 1 must not be named.
            Assert.IsFalse(output.Contains("axl-station-1"));
        }

        [TestMethod]
        public void LocalDeviceLimitLeavesRoomForAnInsertOnlyOnDrop()
        {
            // Lowers the local device limit from 4 to 3. The station as it stands still passes,
            // but inserting one more device by drop reports the limit.
            Init("<dedicatedCfgItem dedicatedCfgItemType=\"AXL:MaxNumLocalDevices\">4<", "<dedicatedCfgItem dedicatedCfgItemType=\"AXL:MaxNumLocalDevices\">3<");
            bool refused;
            Topo.Run(() => assist.CheckAll(out msg, Topo.C("Coupler1"), out err1, out err2, out uuid), out refused);
            Assert.IsFalse(refused);
            string output = Topo.Run(() => assist.CheckInsertDrop(out msg, Topo.C("Project"), Topo.C("DO8"), Topo.C("DI16"), 0, out uuid), out refused);
            StringAssert.Contains(output, "axl-station-1: the Axioline master has more local devices");
            // Only the device count is reported, not the logic current.
            Assert.IsFalse(output.Contains("logic current"));
        }

        [TestMethod]
        public void LogicCurrentNamesTheFirstModuleThatOverdrawsTheBudget()
        {
            // Raising a current draw from -300 to -700 uses up the budget by module 2.
            Init(">-300<", ">-700<");
            bool refused;
            string output = Topo.Run(() => assist.CheckAll(out msg, Topo.C("Coupler1"), out err1, out err2, out uuid), out refused);
            Assert.IsTrue(refused);
            StringAssert.Contains(output, "error: axl-station-1: the logic current of the Axioline station is exceeded at module 2.");

            // A fresh unchanged copy; here inserting DI16 by drop reports the overrun at module 4
            // instead.
            Init();
            output = Topo.Run(() => assist.CheckInsertDrop(out msg, Topo.C("Project"), Topo.C("DO8"), Topo.C("DI16"), 0, out uuid), out refused);
            StringAssert.Contains(output, "exceeded at module 4.");
        }

        [TestMethod]
        public void DropFromTheUnconnectedFolderTakesTheNextNumberAndShiftsTheRest()
        {
            Init();
            // After the drop, DI16 is number 1 and DO8, DO16 and AI4 follow as 2, 3 and 4.
            assist.CheckInsertDrop(out msg, Topo.C("Project"), Topo.C("DO8"), Topo.C("DI16"), 0, out uuid);
            Assert.AreEqual("1", Topo.Cfg("DI16", "AXLUI:ConsecutiveNumber"));
            Assert.AreEqual("2", Topo.Cfg("DO8", "AXLUI:ConsecutiveNumber"));
            Assert.AreEqual("3", Topo.Cfg("DO16", "AXLUI:ConsecutiveNumber"));
            Assert.AreEqual("4", Topo.Cfg("AI4", "AXLUI:ConsecutiveNumber"));
        }

        [TestMethod]
        public void MoveDownAndDeleteRenumberTheSlaves()
        {
            Init();
            // Moving DI16 below DO16 swaps their numbers to DO16 1 and DI16 2; AI4 stays 3.
            assist.CheckMoveDrop(out msg, Topo.C("Project"), Topo.C("DI16"), Topo.C("DO16"), 0, out uuid);
            Assert.AreEqual("1", Topo.Cfg("DO16", "AXLUI:ConsecutiveNumber"));
            Assert.AreEqual("2", Topo.Cfg("DI16", "AXLUI:ConsecutiveNumber"));
            Assert.AreEqual("3", Topo.Cfg("AI4", "AXLUI:ConsecutiveNumber"));

            // Deleting DO16 closes the gap, so AI4 drops from 3 to 2.
            assist.CheckDelete(out msg, Topo.C("Project"), Topo.C("DO16"), out uuid);
            Assert.AreEqual("2", Topo.Cfg("AI4", "AXLUI:ConsecutiveNumber"));
        }

        [TestMethod]
        public void DragAllowsSlavesBesideSlavesOrMastersOnly()
        {
            Init();
            bool refused;
            // Beside the coupler is accepted. Beside the station at index 1 is refused, as is a
            // move onto itself. Beside another slave is accepted.
            Topo.Run(() => assist.CheckInsertDrag(out msg, Topo.C("Project"), Topo.C("DO8"), Topo.C("Coupler1"), 0, out uuid), out refused);
            Assert.IsFalse(refused);
            Topo.Run(() => assist.CheckInsertDrag(out msg, Topo.C("Project"), Topo.C("DO8"), Topo.C("Station1"), 1, out uuid), out refused);
            Assert.IsTrue(refused);
            Topo.Run(() => assist.CheckMoveDrag(out msg, Topo.C("Project"), Topo.C("DI16"), Topo.C("DI16"), 0, out uuid), out refused);
            Assert.IsTrue(refused);
            Topo.Run(() => assist.CheckInsertDrag(out msg, Topo.C("Project"), Topo.C("DI16"), Topo.C("DO8"), 0, out uuid), out refused);
            Assert.IsFalse(refused);
        }

        [TestMethod]
        public void NewSlaveGetsAWordOutputAndLosesItsOldNames()
        {
            Init();
            // A new device is expected to be reset to one WORD output, an empty device name and
            // number 0.
            assist.CheckNewDevice(out msg, Topo.C("DO8"), out uuid);
            System.Xml.XmlNodeList items = Topo.Doc().SelectNodes("//component[@name='DO8']//processDataItem");
            Assert.AreEqual(1, items.Count);
            Assert.AreEqual("Q", ((System.Xml.XmlElement)items[0]).GetAttribute("direction"));
            Assert.AreEqual("WORD", ((System.Xml.XmlElement)items[0].SelectSingleNode("datatype")).GetAttribute("IEC61131"));
            Assert.AreEqual("", Topo.Cfg("DO8", "AXLUI:DeviceName"));
            Assert.AreEqual("0", Topo.Cfg("DO8", "AXLUI:ConsecutiveNumber"));
        }
    }
}
