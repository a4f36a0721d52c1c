/*
 * Runs the catalog plug-in as the engineering tool would: in a second application domain, with the
 * output folder taken from a registry value that each test writes before it creates the tool.
 * Class setup writes one GSDML and one GSD description into a temporary folder. A test checks a
 * file, then converts it, and the converted file names come back both from convert and through the
 * FileReady event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Win32;

namespace CatalogPlugIn.Tests
{
    /// <summary>The engineering tool's side: the plug-in runs in a domain based in the tool's folder.</summary>
    public class Tool : MarshalByRefObject
    {
        private readonly CatalogPlugIn plugIn = new CatalogPlugIn();
        /// <summary>
        /// The plug-in lives in the tool domain and the tests hold only a proxy, so FileReady names
        /// are gathered here and copied out by Ready.
        /// </summary>
        private readonly List<string> ready = new List<string>();

        public Tool() { plugIn.FileReady += ready.Add; }
        public bool Check(string file) { return plugIn.check(file); }
        /// <summary>
        /// convert fills the array it gets by reference; the failing test expects that array to
        /// come back as null.
        /// </summary>
        public string[] Convert(out bool converted) { string[] files = new string[0]; converted = plugIn.convert(ref files); return files; }
        public string[] Ready() { return ready.ToArray(); }
    }

    [TestClass]
    public class CatalogPlugInTests
    {
        static string dir;
        static AppDomain tool;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            dir = Path.Combine(Path.GetTempPath(), "catalog" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Under Mono the registry is kept in files under this path, so unless a path is
            // already set, the LocalMachine writes below go to the temporary folder.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            File.WriteAllText(Path.Combine(dir, "GSDML-V2.3-Maker-Block-20240101.xml"),
                "<ISO15745Profile xmlns='http://www.profibus.com/GSDML/2003/11/DeviceProfile'><ProfileBody>"
                + "<DeviceIdentity VendorID='0x1' DeviceID='0x2'><VendorName Value='Maker' /></DeviceIdentity>"
                + "<DeviceAccessPointItem ID='DAP1' /></ProfileBody></ISO15745Profile>");
            File.WriteAllText(Path.Combine(dir, "dev.gsd"), "#Profibus_DP\nVendor_Name = \"Maker\"\nModel_Name = \"M 1\"\nIdent_Number = 0x0B01\n");
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The trailing separator is ensured on the bin folder; that folder stands for the
            // tool's folder the plug-in runs from.
            tool = AppDomain.CreateDomain("tool", null, new AppDomainSetup { ApplicationBase = bin });
        }

        static Tool NewTool(string target)
        {
            // The FDCML folder value is rewritten, or removed for null, before the Tool and its
            // plug-in are created.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\FDCML\\FDCML10"))
                if (target == null) key.DeleteValue("Path"); else key.SetValue("Path", Path.Combine(dir, target));
            return (Tool)tool.CreateInstanceAndUnwrap(typeof(Tool).Assembly.FullName, typeof(Tool).FullName);
        }

        [TestMethod]
        public void CheckedDescriptionsAreConvertedIntoTheConfiguredFolder()
        {
            var plugIn = NewTool("fdcml");
            bool converted;
            Assert.IsTrue(plugIn.Check(Path.Combine(dir, "GSDML-V2.3-Maker-Block-20240101.xml")), "check needs no getFormatInfo first");
            string[] gsdml = plugIn.Convert(out converted);
            Assert.IsTrue(converted);
            // The output name is the source name with the device access point ID from the
            // description appended.
            Assert.AreEqual(Path.Combine(dir, "fdcml", "GSDML-V2.3-Maker-Block-20240101_DAP1.xml"), gsdml[0]);
            Assert.IsTrue(File.Exists(gsdml[0]));
            Assert.IsTrue(plugIn.Check(Path.Combine(dir, "dev.gsd")));
            string[] gsd = plugIn.Convert(out converted);
            CollectionAssert.AreEqual(new[] { gsdml[0], gsd[0] }, plugIn.Ready());
            Assert.IsFalse(plugIn.Check(Path.Combine(dir, "dev.gsd")), "the device is in the catalog already");
        }

        [TestMethod]
        public void UnreadableOrUnconfiguredDescriptionsAreNotConverted()
        {
            // A folder of its own keeps this test apart from the catalog that the other test
            // fills.
            var plugIn = NewTool("fdcml2");
            bool converted;
            Assert.IsTrue(plugIn.Check(Path.Combine(dir, "GSDML-V2.3-Maker-Missing-1.xml")), "reported in the message window");
            Assert.IsNull(plugIn.Convert(out converted));
            Assert.IsFalse(converted);
            Assert.IsFalse(plugIn.Check(Path.Combine(dir, "missing.gsd")));
            // With the value deleted, even the readable GSD file fails the check.
            Assert.IsFalse(NewTool(null).Check(Path.Combine(dir, "dev.gsd")), "no FDCML folder configured");
        }
    }
}
