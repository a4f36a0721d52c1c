/*
 * Integration tests for an add-in connected to an application object. Before each test, the demo
 * project data is copied to the temp folder. Host calls run through Topo.Run, which captures
 * console output. The tests then look for message lines with a bus configuration prefix and a
 * severity word. Opening the project starts the topology and closing it stops it; before connect
 * or after shutdown, nothing is printed.
 */
using System;
using System.IO;
using ADELib;
using FieldbusTests;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace EthernetTopology.Integration.Tests
{
    [TestClass]
    public class AddInTests
    {
        /// <summary>
        /// OpenProject receives this .mwt path, and CopyProject places the data beside it under the
        /// same name with an .xml extension.
        /// </summary>
        static readonly string project = Path.Combine(Path.GetTempPath(), "Demo.mwt");

        [TestInitialize]
        public void CopyProject()
        {
            // Overwrite is on, so each test replaces the copy left by the previous one.
            File.Copy(Path.Combine(Topo.Data, "Demo.xml"), Path.ChangeExtension(project, ".xml"), true);
        }

        [TestMethod]
        public void ProjectOpenStartsTheControlInDemoModeAndItsMessagesReachTheBusConfiguration()
        {
            ApplicationClass host = new ApplicationClass();
            host.Connect(new AddIn());
            bool refused;
            string output = Topo.Run(() => host.OpenProject(project), out refused);
            StringAssert.Contains(output, "[Busconfiguration] information: Ethernet topology of project 'Demo' started");
            StringAssert.Contains(output, "[Busconfiguration] warning: Demo version");
            StringAssert.Contains(output, "[Busconfiguration] error: IP address 127.0.0.32 is used by bk-1 and drive-1");

            output = Topo.Run(() => host.CloseProject(), out refused);
            StringAssert.Contains(output, "Ethernet topology stopped");
        }

        [TestMethod]
        public void NothingStartsBeforeTheAddInIsConnectedOrAfterShutdown()
        {
            ApplicationClass host = new ApplicationClass();
            AddIn addIn = new AddIn();
            bool refused;
            // Calling the hook on an add-in that was never connected prints nothing and does not
            // throw.
            Assert.AreEqual("", Topo.Run(() => addIn.AfterProjectOpen(project), out refused));
            Assert.IsFalse(refused);

            host.Connect(addIn);
            // After shutdown, opening a project through the host is expected to reach nothing.
            host.Shutdown();
            Assert.AreEqual("", Topo.Run(() => host.OpenProject(project), out refused));
        }

        [TestMethod]
        public void SeverityMapsOntoTheMessageWindowAndUnknownOnesAreInformation()
        {
            bool refused;
            // Severity 3 is expected to print as critical.
            string output = Topo.Run(() => new AddIn().SendUIMessage("lost link", 3, "", 0, DateTime.Now, 0), out refused);
            Assert.AreEqual("[Busconfiguration] critical: lost link", output.Trim());
            // An unmapped severity, 9 here, falls back to information.
            output = Topo.Run(() => new AddIn().SendUIMessage("odd", 9, "", 0, DateTime.Now, 0), out refused);
            Assert.AreEqual("[Busconfiguration] information: odd", output.Trim());
        }
    }
}
