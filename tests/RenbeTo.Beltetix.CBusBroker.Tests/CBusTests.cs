/*
 * Tests a bus assistant and the bus broker's compile on the cbus topology. Assistant opens a
 * changed topology copy and starts a new adapter, which each test terminates itself. Compile runs
 * a new broker into a project under a temp folder that TestInitialize deletes, so no output
 * carries over between tests. Compile returns the broker's error object, and Code reads the first
 * error's first field. The assertions read the written ini files and the saved topology.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ADELib;
using FieldbusTests;
using LAYERLib2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RenbeTo.Beltetix.CBus.Broker;
using RenbeTo.Beltetix.Misc;
using TopologyLib;

namespace RenbeTo.Beltetix.CBusBroker.Tests
{
    /// <summary>The CBus assistant and the CBus broker.</summary>
    [TestClass]
    public class CBusTests
    {
        /// <summary>
        /// Out targets for the assistant calls; never asserted.
        /// </summary>
        string msg, uuid;
        ICharacteristic3 err1, err2;
        /// <summary>
        /// One fixed folder for all tests; the broker gets a project named "Demo" inside it.
        /// </summary>
        string projectDir = Path.Combine(Path.GetTempPath(), "FieldbusTests-cbus");

        string Resource
        {
            // Where the broker's output for the standard resource is expected; it is derived from
            // projectDir and follows any change there.
            get { return Path.Combine(projectDir, "Demo", "C", "STD_CONF", "R", "STD_RES"); }
        }

        IAssist2 Assistant(params string[] replacements)
        {
            Topology topology = Topo.Open("cbus.xml", replacements);
            IAssist2 assist = new RenbeTo.Beltetix.CBus.Assistant.COMAdapter();
            assist.Init(topology, null);
            return assist;
        }

        object Compile(string component)
        {
            object errors;
            // A new broker on each call, so nothing is kept between compiles.
            new CBusBrokerImpl().Compile(new ProjectClass(projectDir, "Demo"), Topo.C(component), null, out errors);
            return errors;
        }

        static int Code(object errors)
        {
            // Expects an array whose first entry is an array starting with an int code. A null
            // result, meaning no errors, throws here, so Code is used only where errors are
            // expected.
            return (int)((object[])((object[])errors)[0])[0];
        }

        [TestInitialize]
        public void Clean()
        {
            // Checked first because Delete throws on a missing folder; recursive so that all
            // compiled output goes.
            if (Directory.Exists(projectDir))
            {
                Directory.Delete(projectDir, true);
            }
        }

        [TestMethod]
        public void DropIntoAFullMasterIsRefusedButAMoveWithinItIsNot()
        {
            IAssist2 assist = Assistant();
            bool refused;
            // The master already carries two modules, so a third is refused with "3 ... (2)".
            string output = Topo.Run(() => assist.CheckInsertDrop(out msg, Topo.C("Project"), Topo.C("DI8"), Topo.C("CBusMaster"), 1, out uuid), out refused);
            Assert.IsTrue(refused);
            StringAssert.Contains(output, "[Busconfiguration] error: CBusMaster: 3 modules are more than the CBus master carries (2).");
            // A move within the same master keeps the count and passes.
            Topo.Run(() => assist.CheckMoveDrop(out msg, Topo.C("Project"), Topo.C("AIO"), Topo.C("DIO"), 0, out uuid), out refused);
            Assert.IsFalse(refused);
            assist.Term();
        }

        [TestMethod]
        public void CheckAllCountsTheBytesOfInsertedModulesOnly()
        {
            // Every InLength of 2 becomes 4, and the modules then total 5 bytes against the
            // master's 4.
            IAssist2 assist = Assistant("\"CBUS:InLength\">2<", "\"CBUS:InLength\">4<");
            bool refused;
            string output = Topo.Run(() => assist.CheckAll(out msg, Topo.C("Project"), out err1, out err2, out uuid), out refused);
            Assert.IsTrue(refused);
            StringAssert.Contains(output, "the input data of the modules (5 bytes) exceed the CBus master's 4 bytes");
            assist.Term();

            // Marking DIO as not inserted takes its bytes out of the sum, so the check passes.
            assist = Assistant("\"CBUS:InLength\">2<", "\"CBUS:InLength\">4<", "name=\"DIO\"", "name=\"DIO\" inserted=\"false\"");
            Topo.Run(() => assist.CheckAll(out msg, Topo.C("CBusMaster"), out err1, out err2, out uuid), out refused);
            Assert.IsFalse(refused);
            assist.Term();
        }

        [TestMethod]
        public void DragTakesCBusModulesIntoAMasterOnly()
        {
            IAssist2 assist = Assistant();
            bool refused;
            // Into the DIO module is accepted, but into ILC at index 1 is refused.
            Topo.Run(() => assist.CheckInsertDrag(out msg, Topo.C("Project"), Topo.C("DI8"), Topo.C("DIO"), 0, out uuid), out refused);
            Assert.IsFalse(refused);
            Topo.Run(() => assist.CheckInsertDrag(out msg, Topo.C("Project"), Topo.C("DI8"), Topo.C("ILC"), 1, out uuid), out refused);
            Assert.IsTrue(refused);
            assist.Term();
        }

        [TestMethod]
        public void CompileWritesTheConfigurationInPdiOrderAndAddressesTheVariables()
        {
            // Only the topology is opened; compiling needs no assistant.
            Topo.Open("cbus.xml");
            Assert.IsNull(Compile("CBusMaster"));
            string ini = Path.Combine(Resource, "_s49CBUS", "cbus.ini");
            // The ini is expected in module order, with input start bytes, master and parameter
            // entries, a 32-character checksum, and an include line in the resource's set file.
            Assert.AreEqual("22", IniFileAccess.GetIniFileString(ini, "Module1", "ModuleCode", ""));
            Assert.AreEqual("2", IniFileAccess.GetIniFileString(ini, "Module0", "InStartByte", ""));
            Assert.AreEqual("4401,5", IniFileAccess.GetIniFileString(ini, "Master", "Param0", ""));
            Assert.AreEqual("100,0x0A01", IniFileAccess.GetIniFileString(ini, "Parameters", "Param0", ""));
            Assert.AreEqual(32, IniFileAccess.GetIniFileString(Path.Combine(Resource, "_s49CBUS", "data.ini"), "CBus", "Checksum", "").Length);
            Assert.AreEqual(@".\_s49CBUS\cbus.ini", IniFileAccess.GetIniFileString(Path.Combine(Resource, "@$@$@$@$.set"), "Online", "Include_Bootproject_001", ""));
            XmlDocument doc = Topo.Doc();
            // Addresses come from the layout: xStart at input byte 2, bit 0, and wValve at output
            // word 0.
            Assert.AreEqual("%IX2.0", ((XmlElement)doc.SelectSingleNode("//variable[@name='xStart']")).GetAttribute("address"));
            Assert.AreEqual("%QW0.0", ((XmlElement)doc.SelectSingleNode("//variable[@name='wValve']")).GetAttribute("address"));
        }

        [TestMethod]
        public void RetainedOrDoublyConnectedOutputsAreReported()
        {
            Topo.Open("cbus.xml", "name=\"xStart\" type=\"BOOL\"", "name=\"xStart\" type=\"BOOL\" retain=\"true\"");
            // A retained variable gives code 5076 and is left without an address.
            Assert.AreEqual(5076, Code(Compile("CBusMaster")));
            Assert.AreEqual("", ((XmlElement)Topo.Doc().SelectSingleNode("//variable[@name='xStart']")).GetAttribute("address"));

            // Replacing wKept with a byte variable also connected to DIO's output gives code 5010.
            Topo.Open("cbus.xml", "<variable id=\"5\" name=\"wKept\" type=\"WORD\" retain=\"false\" />", "<variable id=\"5\" name=\"bTwice\" type=\"BYTE\" connect=\"DIO:out\" />");
            Assert.AreEqual(5010, Code(Compile("CBusMaster")));
        }

        [TestMethod]
        public void CompileOfTheResourceRemovesTheCBusFilesAndEntries()
        {
            Topo.Open("cbus.xml");
            Compile("CBusMaster");
            // After a bus compile, compiling the resource returns no errors and removes the bus
            // folder and its set-file entry.
            Assert.IsNull(Compile("Resource"));
            Assert.IsFalse(Directory.Exists(Path.Combine(Resource, "_s49CBUS")));
            Assert.AreEqual("", IniFileAccess.GetIniFileString(Path.Combine(Resource, "@$@$@$@$.set"), "Online", "Include_Bootproject_001", ""));
        }
    }
}
