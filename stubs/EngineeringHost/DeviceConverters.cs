// Stand-in for the engineering tool's device description converters GSDMLtoFDCML (PROFINET
// GSDML files) and GSDtoFDCML (PROFIBUS GSD files): they read the device identity of a
// description and write one FDCML device file per device model into the target folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace GSDMLtoFDCML
{
    public interface IGSDMLtoFDCML
    {
        string GSDMLVersionInfo { get; }
        bool openGSDML(string file);
        bool check(string deviceModel, string targetPath);
        bool convert(string file, string targetPath, ref int loadStatus, ref int numDeviceModels, int language, ref ArrayList fdcmlFiles, string gsdmlPath, string appPath);
    }

    public class cConvert : IGSDMLtoFDCML
    {
        private XmlDocument gsdml;
        private XmlNamespaceManager ns;

        /// <summary>The file pattern of the GSDML versions read.</summary>
        public string GSDMLVersionInfo
        {
            get { return "GSDML-V*.xml"; }
        }

        public bool openGSDML(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("g", doc.DocumentElement.NamespaceURI);
                if (doc.DocumentElement.LocalName != "ISO15745Profile" || doc.SelectSingleNode("//g:DeviceIdentity", ns) == null)
                {
                    return false;
                }
                gsdml = doc;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when no FDCML file of the device model exists yet in the target folder.</summary>
        public bool check(string deviceModel, string targetPath)
        {
            return !Directory.Exists(targetPath) || Directory.GetFiles(targetPath, deviceModel + "*.xml").Length == 0;
        }

        /// <summary>
        /// Writes one FDCML file per device access point and keeps a copy of the GSDML file in
        /// gsdmlPath. loadStatus is 0 on success, 1 when the file is not open.
        /// </summary>
        public bool convert(string file, string targetPath, ref int loadStatus, ref int numDeviceModels, int language, ref ArrayList fdcmlFiles, string gsdmlPath, string appPath)
        {
            if (gsdml == null)
            {
                loadStatus = 1;
                return false;
            }
            XmlElement identity = (XmlElement)gsdml.SelectSingleNode("//g:DeviceIdentity", ns);
            XmlNode vendor = identity.SelectSingleNode("g:VendorName/@Value", ns);
            Directory.CreateDirectory(targetPath);
            foreach (XmlElement dap in gsdml.SelectNodes("//g:DeviceAccessPointItem", ns))
            {
                string target = Path.Combine(targetPath, Path.GetFileNameWithoutExtension(file) + "_" + dap.GetAttribute("ID") + ".xml");
                FDCMLWriter.Write(target, vendor == null ? "" : vendor.Value, dap.GetAttribute("ID"),
                    identity.GetAttribute("VendorID"), identity.GetAttribute("DeviceID"), "PNIO");
                fdcmlFiles.Add(target);
                numDeviceModels++;
            }
            if (!string.IsNullOrEmpty(gsdmlPath))
            {
                Directory.CreateDirectory(gsdmlPath);
                File.Copy(file, Path.Combine(gsdmlPath, Path.GetFileName(file)), true);
            }
            loadStatus = 0;
            return numDeviceModels > 0;
        }
    }

    internal static class FDCMLWriter
    {
        internal static void Write(string file, string vendor, string device, string vendorId, string deviceId, string protocol)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("FDCML"));
            XmlElement identity = (XmlElement)root.AppendChild(doc.CreateElement("DeviceIdentity"));
            identity.AppendChild(doc.CreateElement("VendorName")).InnerText = vendor;
            identity.AppendChild(doc.CreateElement("DeviceName")).InnerText = device;
            identity.AppendChild(doc.CreateElement("VendorID")).InnerText = vendorId;
            identity.AppendChild(doc.CreateElement("DeviceID")).InnerText = deviceId;
            XmlElement entity = (XmlElement)root.AppendChild(doc.CreateElement("DeviceManager")).AppendChild(doc.CreateElement("communicationEntity"));
            entity.SetAttribute("protocol", protocol);
            entity.SetAttribute("communicationEntityType", "SLAVE");
            doc.Save(file);
        }
    }
}

namespace GSDtoFDCML
{
    public interface IGSDtoFDCML
    {
        bool openGSD(string file);
        string GetNameForFDCMLFile(string file);
        bool check(string deviceModel, string targetPath);
        bool convert(string file, string targetPath, ref int loadStatus, ref int numDeviceModels, int language, ref ArrayList fdcmlFiles, string appPath);
    }

    public class cConvert : IGSDtoFDCML
    {
        private Dictionary<string, string> keys;

        /// <summary>Reads the "Key = value" lines of a GSD file; it must start with #Profibus_DP.</summary>
        public bool openGSD(string file)
        {
            keys = null;
            if (!File.Exists(file))
            {
                return false;
            }
            Dictionary<string, string> read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool profibus = false;
            foreach (string raw in File.ReadAllLines(file, Encoding.Default))
            {
                string line = raw.Split(';')[0].Trim();
                profibus |= line.Equals("#Profibus_DP", StringComparison.OrdinalIgnoreCase);
                int eq = line.IndexOf('=');
                if (eq > 0 && !read.ContainsKey(line.Substring(0, eq).Trim()))
                {
                    read[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Trim('"');
                }
            }
            if (!profibus || !read.ContainsKey("Ident_Number"))
            {
                return false;
            }
            keys = read;
            return true;
        }

        /// <summary>"Vendor-Model" with characters unfit for a file name replaced by '_'.</summary>
        public string GetNameForFDCMLFile(string file)
        {
            string name = Get("Vendor_Name") + "-" + Get("Model_Name");
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name.Replace(' ', '_');
        }

        public bool check(string deviceModel, string targetPath)
        {
            return !Directory.Exists(targetPath) || Directory.GetFiles(targetPath, deviceModel + "*.xml").Length == 0;
        }

        public bool convert(string file, string targetPath, ref int loadStatus, ref int numDeviceModels, int language, ref ArrayList fdcmlFiles, string appPath)
        {
            if (keys == null)
            {
                loadStatus = 1;
                return false;
            }
            Directory.CreateDirectory(targetPath);
            string target = Path.Combine(targetPath, GetNameForFDCMLFile(file) + ".xml");
            GSDMLtoFDCML.FDCMLWriter.Write(target, Get("Vendor_Name"), Get("Model_Name"), "", Get("Ident_Number"), "PROFIBUS");
            fdcmlFiles.Add(target);
            numDeviceModels++;
            loadStatus = 0;
            return true;
        }

        private string Get(string key)
        {
            string value;
            return keys != null && keys.TryGetValue(key, out value) ? value : "";
        }
    }
}
