// Does the engineering host's part for the fieldbus plug-ins on the topology files in
// FieldbusHost/ beside the program, and prints what the plug-ins wrote.
// Usage: FieldbusHost.exe [F1 F2 F3 F4 F5 F6]   (no argument: all jobs)
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ADELib;
using AWXCOMMONBROKERMANAGERLib;
using LAYERLib2;
using TopologyLib;

namespace FieldbusHost
{
    /// <summary>
    /// Runs the named host jobs in order. Each job loads its own working copy of a topology file
    /// and drives one plug-in against it through the shared current path.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// This folder beside the executable holds the input topology and configuration files,
        /// which are only ever copied, never written.
        /// </summary>
        static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FieldbusHost");

        static int Main(string[] args)
        {
            string[] jobs = args.Length > 0 ? args : new[] { "F1", "F2", "F3", "F4", "F5", "F6" };
            foreach (string job in jobs)
            {
                Console.WriteLine("== " + job);
                // Names match case-insensitively, so "f3" runs CBusAssistant. The first unknown
                // name returns 1 at once, after any earlier jobs have already run.
                switch (job.ToUpperInvariant())
                {
                    case "F1": Logging(); break;
                    case "F2": Axl(); break;
                    case "F3": CBusAssistant(); break;
                    case "F4": CBusBroker(); break;
                    case "F5": Pnio(); break;
                    case "F6": Ethernet(); break;
                    default: Console.WriteLine("unknown job " + job); return 1;
                }
            }
            return 0;
        }

        static void Logging()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fieldbus.log");
            // Remembering the log's length before logging means only lines added by this run are
            // printed; a log that does not exist yet counts from 0.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            RenbeTo.Beltetix.Logging.IAXLogger logger = RenbeTo.Beltetix.Logging.LoggerFactory.GetLogger("FieldbusHost");
            logger.Info("host started");
            logger.Error(new InvalidOperationException("a sample failure"));
            RenbeTo.Beltetix.Logging.SimpleLogger script = new RenbeTo.Beltetix.Logging.SimpleLogger();
            script.Init("Script");
            script.Warn("written by a script");
            Console.WriteLine("debug enabled: " + logger.IsDebugEnabled() + "; new lines in " + log + ":");
            // FileShare.ReadWrite lets this open succeed while the logger may still hold the file
            // open for writing.
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                Console.Write(new StreamReader(stream).ReadToEnd());
            }
        }

        /// <summary>Calls a hook the way the host does: an exception means "refused".</summary>
        static void Hook(string what, Action hook)
        {
            try
            {
                hook();
                Console.WriteLine(what + ": allowed");
            }
            catch (Exception)
            {
                // Any exception counts as a refusal; its message is dropped and only the verdict
                // is printed.
                Console.WriteLine(what + ": refused");
            }
        }

        static IComponent3 C(string name)
        {
            // Looks the name up in whichever topology TopologyClass last opened.
            return TopologyClass.FindComponent(name);
        }

        static string Cfg(string component, string item)
        {
            XmlNode node = Doc().SelectSingleNode("//component[@name='" + component + "']/root//dedicatedCfgItem[@dedicatedCfgItemType='" + item + "']");
            // "-" marks a component with no item of that type, for example in the Numbers output.
            return node == null ? "-" : node.InnerText;
        }

        static XmlDocument Doc()
        {
            XmlDocument doc = new XmlDocument();
            // Saving before loading puts into the file any changes the plug-ins made in memory, so
            // each call reads the current state.
            TopologyClass.Save();
            doc.Load(current);
            return doc;
        }

        /// <summary>
        /// The working copy's path, set by Open and shared by Doc, MoveAfter and the deletion in
        /// Axl.
        /// </summary>
        static string current;

        static Topology Open(string file)
        {
            current = Path.Combine(Path.GetTempPath(), "FieldbusHost-" + file);
            // Overwriting replaces a copy left by an earlier run, so each job starts from the
            // unchanged input; for example, "axl.xml" becomes FieldbusHost-axl.xml in the temp
            // folder.
            File.Copy(Path.Combine(data, file), current, true);
            TopologyClass.Open(current);
            Topology topology = new TopologyClass();
            topology.Initialize();
            return topology;
        }

        /// <summary>Host: moves a component to just after another one.</summary>
        static void MoveAfter(string name, string after)
        {
            XmlDocument doc = Doc();
            XmlNode node = doc.SelectSingleNode("//component[@name='" + name + "']");
            XmlNode target = doc.SelectSingleNode("//component[@name='" + after + "']");
            // RemoveChild returns the detached node, and InsertAfter places it in the target's
            // parent, so the move also works across parents.
            target.ParentNode.InsertAfter(node.ParentNode.RemoveChild(node), target);
            doc.Save(current);
            // Reopening makes the topology pick up the edited file; otherwise the next Doc call
            // would save the old order over it.
            TopologyClass.Open(current);
        }

        static void Numbers(params string[] names)
        {
            Console.WriteLine("consecutive numbers: " + string.Join(", ", names.Select(n => n + "=" + Cfg(n, "AXLUI:ConsecutiveNumber"))));
        }

        static void Axl()
        {
            Topology topology = Open("axl.xml");
            IAssist2 assist = new RenbeTo.Beltetix.AXL.Assistant.COMAdapter();
            assist.Init(topology, null);
            string msg, uuid;
            ICharacteristic3 err1, err2;
            Hook("CheckAll Coupler1", () => assist.CheckAll(out msg, C("Coupler1"), out err1, out err2, out uuid));
            Hook("CheckAll project (station 2 has 3 modules for 2)", () => assist.CheckAll(out msg, C("Project"), out err1, out err2, out uuid));

            // This call is outside Hook, so an exception here ends the job and leaves Main.
            assist.CheckNewDevice(out msg, C("DO8"), out uuid);
            XmlDocument doc = Doc();
            // Reads the process data items that CheckNewDevice gave DO8, after Doc has saved them
            // to the file.
            foreach (XmlElement pd in doc.SelectNodes("//component[@name='DO8']//processDataItem"))
            {
                Console.WriteLine("new process data item " + pd.GetAttribute("uniqueID") + " " + pd.GetAttribute("direction") + " " + ((XmlElement)pd.SelectSingleNode("datatype")).GetAttribute("IEC61131"));
            }

            Hook("Drag DO8 beside DI16", () => assist.CheckInsertDrag(out msg, C("Project"), C("DO8"), C("DI16"), 0, out uuid));
            Hook("Drag DO8 into the project itself", () => assist.CheckInsertDrag(out msg, C("Project"), C("DO8"), C("Project"), 1, out uuid));
            Hook("Drop DO8 beside DI16", () => assist.CheckInsertDrop(out msg, C("Project"), C("DO8"), C("DI16"), 0, out uuid));
            // The drop check only gives a verdict; the host performs the move itself.
            MoveAfter("DO8", "DI16");
            Numbers("DI16", "DO8", "DO16", "AI4");
            Hook("Delete DO16", () => assist.CheckDelete(out msg, C("Project"), C("DO16"), out uuid));
            XmlDocument project = Doc();
            XmlNode deleted = project.SelectSingleNode("//component[@name='DO16']");
            // As with the move, the plug-in only approves the delete; the host removes the node,
            // saves and reopens, and then prints the numbers again without DO16.
            deleted.ParentNode.RemoveChild(deleted);
            project.Save(current);
            TopologyClass.Open(current);
            Numbers("DI16", "DO8", "AI4");
            // Term comes after every check, once the assistant is no longer used.
            assist.Term();
        }

        static void CBusAssistant()
        {
            Topology topology = Open("cbus.xml");
            IAssist2 assist = new RenbeTo.Beltetix.CBus.Assistant.COMAdapter();
            assist.Init(topology, null);
            string msg, uuid;
            ICharacteristic3 err1, err2;
            Hook("CheckAll project", () => assist.CheckAll(out msg, C("Project"), out err1, out err2, out uuid));
            Hook("Drag DI8 into CBusMaster", () => assist.CheckInsertDrag(out msg, C("Project"), C("DI8"), C("CBusMaster"), 1, out uuid));
            Hook("Drag DI8 into the controller", () => assist.CheckInsertDrag(out msg, C("Project"), C("DI8"), C("ILC"), 1, out uuid));
            Hook("Drop DI8 into CBusMaster (2 modules at most)", () => assist.CheckInsertDrop(out msg, C("Project"), C("DI8"), C("CBusMaster"), 1, out uuid));
            Hook("Move AIO before DIO", () => assist.CheckMoveDrop(out msg, C("Project"), C("AIO"), C("DIO"), 0, out uuid));
            // Ends the C-bus assistant after its checks, as in Axl.
            assist.Term();
        }

        static void CBusBroker()
        {
            // The returned object is not needed here; what matters is that TopologyClass now holds
            // cbus.xml for C and Doc.
            Open("cbus.xml");
            string projectDir = Path.Combine(Path.GetTempPath(), "FieldbusHost-cbus");
            Directory.CreateDirectory(projectDir);
            IAwxCommonBroker broker = new RenbeTo.Beltetix.CBus.Broker.CBusBrokerImpl();
            object errors;
            broker.Compile(new ProjectClass(projectDir, "Demo"), C("CBusMaster"), null, out errors);
            // No errors gives null; otherwise each entry is an object array whose first element is
            // printed.
            Console.WriteLine("errors: " + (errors == null ? "none" : string.Join(", ", ((object[])errors).Select(e => ((object[])e)[0]))));
            string resource = Path.Combine(projectDir, "Demo", "C", "STD_CONF", "R", "STD_RES");
            foreach (string file in new[] { Path.Combine("_s49CBUS", "cbus.ini"), Path.Combine("_s49CBUS", "data.ini"), "@$@$@$@$.set" })
            {
                Console.WriteLine("--- " + file);
                Console.WriteLine(File.ReadAllText(Path.Combine(resource, file)).Trim());
            }
            // Doc re-reads the topology after Compile, so any addresses it assigned are shown; an
            // empty address prints "-".
            foreach (XmlElement v in Doc().SelectNodes("//variable"))
            {
                Console.WriteLine("variable " + v.GetAttribute("name") + " at " + (v.GetAttribute("address") == "" ? "-" : v.GetAttribute("address")));
            }
        }

        static void Pnio()
        {
            Open("pnio.xml");
            PNIOCONFIGBUILDERLib.PNIOConfigBuilderImplClass builder = new PNIOCONFIGBUILDERLib.PNIOConfigBuilderImplClass(Path.Combine(data, "pnio-config.xml"));
            IAwxCommonBroker broker = new PNIOStartupParameterBroker.BrokerImpl();
            // The builder is registered before Compile, so the compile's output ends up in it and
            // is read below.
            broker.AdviseCompilationBuilder(builder);
            object errors;
            broker.Compile(null, C("Controller"), null, out errors);
            foreach (MSXML2.IXMLDOMNode ar in ((MSXML2.IXMLDOMDocument2)builder.GetPNIOXMLObj()).documentElement.selectNodes("ARs/AR"))
            {
                // Each AR prints the StatN of its first DevPara together with the raw XML of its
                // ARParas.
                Console.WriteLine(ar.selectSingleNode("DevParas/DevPara").attributes.getNamedItem("StatN").text + ": " + ar.selectSingleNode("ARParas").xml);
            }
        }

        static void Ethernet()
        {
            // The copy sits in the temp folder beside the Demo.mwt path that is opened next.
            File.Copy(Path.Combine(data, "Demo.xml"), Path.Combine(Path.GetTempPath(), "Demo.xml"), true);
            ApplicationClass host = new ApplicationClass();
            // The add-in is connected before OpenProject; CloseProject and then Shutdown end the
            // host.
            host.Connect(new EthernetTopology.Integration.AddIn());
            host.OpenProject(Path.Combine(Path.GetTempPath(), "Demo.mwt"));
            host.CloseProject();
            host.Shutdown();
        }
    }
}
