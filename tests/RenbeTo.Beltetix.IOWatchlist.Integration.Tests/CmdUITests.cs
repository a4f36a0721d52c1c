/*
 * Drives the IO watch-list command against a small plant topology built in a temp folder.
 * OpenProject writes a project file with three controller components and one component without
 * controller data, and opens it in TopologyClass. Each controller gets its own PdiList.xml under
 * the project folder. The tests ask the command whether it is enabled for a component and run it,
 * answering its dialogs from a timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TopologyLib;

namespace RenbeTo.Beltetix.IOWatchlist.Integration.Tests
{
    [TestClass]
    public class CmdUITests
    {
        /// <summary>
        /// Project folder of the current test, new for each test and set by OpenProject before any
        /// helper uses it.
        /// </summary>
        static string dir;

        /// <summary>
        /// Writes the controller's PdiList.xml with one 8-bit output under
        /// Plant/CntrlBrd_&lt;id&gt;. It returns the component XML, whose COMWAY item holds the
        /// communication path that decides, with the broker type, whether the command is offered.
        /// </summary>
        static string Controller(int id, string broker, string comway)
        {
            string plc = Path.Combine(dir, "Plant", "CntrlBrd_" + id, "_s49IBG4");
            Directory.CreateDirectory(plc);
            File.WriteAllText(Path.Combine(plc, "PdiList.xml"), "<PLCs><PLC DTAInOffset='0' DTAOutOffset='0' BrokerType='" + broker + "'>"
                + "<DisplayInfo ID='" + id + "' DefaultLabel='PLC' EquipmentID='' /><Device RemoteBus='1' LocalBus='0'><DisplayInfo ID='D' DefaultLabel='Dev' EquipmentID='' />"
                + "<Terminal><DisplayInfo ID='T' DefaultLabel='X1' EquipmentID='' /><PDI DataLength='8' Direction='Output' ReadOnly='false'>"
                + "<DisplayInfo ID='P' DefaultLabel='Out' EquipmentID='' /><IBAddressInfo MPMAddressByteOffset='0' MPMAddressBitOffset='0' BytePosition='0' BitPosition='0' PDIndex='0' IsDefaultPDI='true' />"
                + "</PDI></Terminal></Device></PLC></PLCs>");
            return "<component name='C" + id + "' id='" + id + "'><root><deviceInfo><device><DeviceManagerObject><communicationEntity protocol='IBS'>"
                + "<cfgItemList><dedicatedCfgItem dedicatedCfgItemType='COMWAY'>" + comway + "</dedicatedCfgItem></cfgItemList>"
                + "</communicationEntity></DeviceManagerObject></device></deviceInfo></root></component>";
        }

        [TestInitialize]
        public void OpenProject()
        {
            dir = Path.Combine(Path.GetTempPath(), "watch" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Plant.xml");
            // The _filePath points at the file itself. C17 is the only controller with broker 1
            // and a TCP/IP path, and C20 has no device data and no PdiList.xml at all.
            File.WriteAllText(file, "<topology><component name='Plant' id='1'><root><_filePath>" + file + "</_filePath></root>"
                + Controller(17, "1", "TCP/IP:localhost") + Controller(18, "4", "TCP/IP:localhost") + Controller(19, "2", "IBCOM:localhost")
                + "<component name='C20' id='20'><root /></component></component></topology>");
            TopologyClass.Open(file);
        }

        [TestMethod]
        public void CommandOpensTheWatchWindowAfterTheWarning()
        {
            var command = new CmdUI();
            object controller = TopologyClass.FindComponent("C17");
            Assert.IsTrue(command.get_Enabled(controller, null));
            int items = -1;
            bool readOnly = true;
            // A Windows Forms timer ticks on the UI thread, so it fires only while the dialogs
            // opened by Execute run their message loop. The assertions after Execute rely on it
            // returning only once the forms are closed.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // ToArray takes a copy because closing a form changes Application.OpenForms during
                // the loop. Any form other than the watch window is taken to be the warning and is
                // confirmed by typing ok into its only text box.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form is IOWatchlistForm)
                    {
                        IOWatchlistControl control = ((IOWatchlistForm)form).GetIOWatchlistControl();
                        items = control.Controls.OfType<ListView>().Single().Items.Count;
                        readOnly = control.ReadOnly;
                        form.Close();
                    }
                    else
                    {
                        form.Controls.OfType<TextBox>().Single().Text = "ok";
                        form.AcceptButton.PerformClick();
                    }
            };
            timer.Start();
            command.Execute(controller, null);
            timer.Dispose();
            Assert.AreEqual(1, items);
            Assert.IsFalse(readOnly, "the warning was confirmed");
        }

        [TestMethod]
        public void CommandIsOfferedOnlyForSavedProjectsAndSupportedBrokers()
        {
            var command = new CmdUI();
            Assert.IsFalse(command.get_Enabled(TopologyClass.FindComponent("C18"), null), "PROFINET broker");
            Assert.IsFalse(command.get_Enabled(TopologyClass.FindComponent("C19"), null), "IBCOM communication path");
            Assert.IsFalse(command.get_Enabled(TopologyClass.FindComponent("C20"), null), "no PdiList.xml");
            ((ICharacteristic3)TopologyClass.FindComponent("C17").GetCharacteristicInterface()).GetCharacteristicByKey("root").AddCharacteristic(TYPES.SIMPLEDATA, "note");
            Assert.IsFalse(command.get_Enabled(TopologyClass.FindComponent("C17"), null), "unsaved changes");
            TopologyClass.Save();
            Assert.IsTrue(command.get_Enabled(TopologyClass.FindComponent("C17"), null));
        }
    }
}
