using System;
using System.IO;
using System.Xml;
using TopologyLib;

namespace FieldbusTests
{
    /// <summary>
    /// Opens a copy of one of the host example's topology files, changed by text replacements,
    /// and reads values back; runs a plug-in call and captures what it printed.
    /// </summary>
    static class Topo
    {
        static string file;

        /// <summary>The host example's input files, in the repository beside the output folder.</summary>
        public static readonly string Data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "examples", "FieldbusHost", "data"));

        public static Topology Open(string name, params string[] replacements)
        {
            string text = System.IO.File.ReadAllText(Path.Combine(Data, name));
            for (int i = 0; i + 1 < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            file = Path.Combine(Path.GetTempPath(), "FieldbusTests-" + name);
            System.IO.File.WriteAllText(file, text);
            TopologyClass.Open(file);
            Topology topology = new TopologyClass();
            topology.Initialize();
            return topology;
        }

        public static IComponent3 C(string name)
        {
            return TopologyClass.FindComponent(name);
        }

        public static XmlDocument Doc()
        {
            TopologyClass.Save();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        public static string Cfg(string component, string item)
        {
            XmlNode node = Doc().SelectSingleNode("//component[@name='" + component + "']/root//dedicatedCfgItem[@dedicatedCfgItemType='" + item + "']");
            return node == null ? null : node.InnerText;
        }

        /// <summary>Runs the call; returns what it printed and whether it threw (a refusal).</summary>
        public static string Run(Action call, out bool refused)
        {
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                call();
                refused = false;
            }
            catch (Exception)
            {
                refused = true;
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }
    }
}
