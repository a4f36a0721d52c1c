// Stand-in for the engineering tool's CONTEXTLib (where the tool is installed: the program's
// folder), COMWAYSETTINGSLib (the communication path to a controller: the component's
// dedicated configuration item "COMWAY", e.g. "TCP/IP:localhost") and CommandUI (the contract
// of a menu command).
using System;
using TopologyLib;

namespace CONTEXTLib
{
    public interface IRegistry2
    {
        /// <summary>The tool's folder, ending with the directory separator.</summary>
        string ApplicationPath { get; }
    }

    public class RegistryClass : IRegistry2
    {
        public string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar; }
        }
    }
}

namespace COMWAYSETTINGSLib
{
    public enum E_IBSUSER { E_IBSUSER_AGE }

    public interface ICommPath
    {
        void Initialize(object topology, out int initId);
        void GetComway(object component, E_IBSUSER user, out string comway);
        void DeInitialize(int initId);
    }

    public class CommPathClass : ICommPath
    {
        private int sessions;

        public void Initialize(object topology, out int initId)
        {
            initId = ++sessions;
        }

        public void GetComway(object component, E_IBSUSER user, out string comway)
        {
            comway = ((Component)component).GetCfgItem("COMWAY");
        }

        public void DeInitialize(int initId)
        {
        }
    }
}

namespace CommandUI
{
    public interface ICommandUI
    {
        void Execute(object pdispComponent, string[] saParameters);
        bool get_Visible(object pdispComponent, string[] saParameters);
        bool get_Enabled(object pdispComponent, string[] saParameters);
        string get_Icon(object pdispComponent, string[] saParameters);
        string get_Label(object pdispComponent, string[] saParameters);
        string get_Shortcut(object pdispComponent, string[] saParameters);
    }
}
