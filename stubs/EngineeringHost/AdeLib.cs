// Stand-in for the engineering tool's ADELib: the host application as its add-ins see it. The
// host example creates ApplicationClass, connects add-ins and opens projects; a feature state is
// false for every feature, as in a host without licences (the demo version).
using System;
using System.Collections.Generic;
using System.Xml;
using ADELib.AdeUtil;

namespace ADELib.AdeUtil
{
    public enum AdeConnectMode { ade_cm_AfterStartup, ade_cm_Startup }

    public enum AdeDisconnectMode { ade_dm_HostShutdown, ade_dm_UserClosed }
}

namespace ADELib
{
    public enum AdeIoGroupAccessType { AdeIoGroupAccessTypeExternalInput, AdeIoGroupAccessTypeExternalOutput }

    public enum AdeIoGroupDataType { }

    public interface IAdeProjectObserver
    {
        void AfterProjectClose(string name);
        void AfterProjectOpen(string name);
        void BeforeProjectClose(string name, ref bool cancel);
        void BeforeProjectOpen(string name, ref bool cancel);
    }

    public interface IAdeAddIn
    {
        void OnAddInsUpdate(ref object[] custom);
        void OnBeginShutdown(ref object[] custom);
        void OnConnection(object application, AdeConnectMode connectMode, object addInInst, ref object[] custom);
        void OnDisconnection(AdeDisconnectMode removeMode, ref object[] custom);
    }

    public interface Application
    {
        object GetFeatureState(string feature);
        int AdviseProjectObserver(IAdeProjectObserver observer);
        void UnadviseProjectObserver(int cookie);
    }

    public class ApplicationClass : Application
    {
        private readonly Dictionary<int, IAdeProjectObserver> observers = new Dictionary<int, IAdeProjectObserver>();
        private readonly List<IAdeAddIn> addIns = new List<IAdeAddIn>();
        private int nextCookie = 1;
        private string projectFile;

        public object GetFeatureState(string feature)
        {
            return false;
        }

        public int AdviseProjectObserver(IAdeProjectObserver observer)
        {
            observers[nextCookie] = observer;
            return nextCookie++;
        }

        public void UnadviseProjectObserver(int cookie)
        {
            observers.Remove(cookie);
        }

        /// <summary>Host: loads an add-in.</summary>
        public void Connect(IAdeAddIn addIn)
        {
            object[] custom = new object[0];
            addIns.Add(addIn);
            addIn.OnConnection(this, AdeConnectMode.ade_cm_AfterStartup, addIn, ref custom);
        }

        /// <summary>
        /// Host: opens a project; the observers may cancel. The topology file is the project file
        /// with ".xml" in place of its extension.
        /// </summary>
        public bool OpenProject(string file)
        {
            foreach (IAdeProjectObserver observer in new List<IAdeProjectObserver>(observers.Values))
            {
                bool cancel = false;
                observer.BeforeProjectOpen(file, ref cancel);
                if (cancel)
                {
                    return false;
                }
            }
            TopologyLib.TopologyClass.Open(System.IO.Path.ChangeExtension(file, ".xml"));
            projectFile = file;
            foreach (IAdeProjectObserver observer in new List<IAdeProjectObserver>(observers.Values))
            {
                observer.AfterProjectOpen(file);
            }
            return true;
        }

        /// <summary>Host: closes the open project unless an observer cancels.</summary>
        public bool CloseProject()
        {
            foreach (IAdeProjectObserver observer in new List<IAdeProjectObserver>(observers.Values))
            {
                bool cancel = false;
                observer.BeforeProjectClose(projectFile, ref cancel);
                if (cancel)
                {
                    return false;
                }
            }
            foreach (IAdeProjectObserver observer in new List<IAdeProjectObserver>(observers.Values))
            {
                observer.AfterProjectClose(projectFile);
            }
            projectFile = null;
            return true;
        }

        /// <summary>Host: shuts down and disconnects every add-in.</summary>
        public void Shutdown()
        {
            object[] custom = new object[0];
            foreach (IAdeAddIn addIn in addIns)
            {
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(AdeDisconnectMode.ade_dm_HostShutdown, ref custom);
            }
            addIns.Clear();
        }
    }

    public interface Resource
    {
        string Name { get; }
    }

    public interface Configuration
    {
        string Name { get; }
        IEnumerable<Resource> Resources { get; }
    }

    public interface Hardware
    {
        IEnumerable<Configuration> Configurations { get; }
    }

    public interface Project
    {
        string Path { get; }
        string Name { get; }
        Hardware Hardware { get; }
    }

    /// <summary>
    /// The open project as brokers see it: a folder, a name, and the configurations and resources
    /// of the resource components in the topology.
    /// </summary>
    public class ProjectClass : Project, Hardware
    {
        public ProjectClass(string path, string name)
        {
            Path = path;
            Name = name;
        }

        public string Path { get; private set; }
        public string Name { get; private set; }
        public Hardware Hardware { get { return this; } }

        public IEnumerable<Configuration> Configurations
        {
            get
            {
                Dictionary<string, Item> configurations = new Dictionary<string, Item>();
                foreach (XmlElement e in TopologyLib.TopologyClass.Current.Document.SelectNodes("//component[@type='resource']/root/deviceInfo/device/DeviceIdentityObject"))
                {
                    string configuration = e.SelectSingleNode("ConfigurationName").InnerText;
                    if (!configurations.ContainsKey(configuration))
                    {
                        configurations[configuration] = new Item(configuration);
                    }
                    configurations[configuration].Items.Add(new Item(e.SelectSingleNode("ResourceName").InnerText));
                }
                return new List<Configuration>(configurations.Values);
            }
        }

        private class Item : Configuration, Resource
        {
            internal readonly List<Resource> Items = new List<Resource>();

            internal Item(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
            public IEnumerable<Resource> Resources { get { return Items; } }
        }
    }
}
