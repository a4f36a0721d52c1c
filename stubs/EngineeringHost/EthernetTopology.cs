// Stand-in for the EthernetTopology control that the engineering tool hosts in its bus
// configuration: on Init it looks at the Ethernet devices of the open project and reports what it
// finds through the message output: each device, and an error for an IP address used twice. In
// demo mode (0) it reports that it is read-only.
using System;
using System.Collections.Generic;
using IPPNIOTOPOLOGYLib;
using EthernetTopology.Interfaces;

namespace EthernetTopology.Interfaces
{
    public enum MessageOutputSeverity { Information = 0, Warning = 1, Error = 2, Critical = 3 }

    public interface IMessageOutput
    {
        void SendUIMessage(string message, int severity, string helpFile, int helpId, DateTime dateTime, uint errorLocation);
    }

    public interface IContainerIntegration
    {
        void Init(IPTopology topology, IMessageOutput output, int demoMode, string pathIcons, string pathBin, string pathApp, string pathProject, string nameProject);
        void Term();
    }
}

namespace EthernetTopology.Wrapper.Interop
{
    public class ContainerIntegration : IContainerIntegration
    {
        private IMessageOutput output;

        public void Init(IPTopology topology, IMessageOutput output, int demoMode, string pathIcons, string pathBin, string pathApp, string pathProject, string nameProject)
        {
            this.output = output;
            Send("Ethernet topology of project '" + nameProject + "' started", MessageOutputSeverity.Information);
            if (demoMode == 0)
            {
                Send("Demo version: the Ethernet topology is read-only", MessageOutputSeverity.Warning);
            }
            Dictionary<string, string> byAddress = new Dictionary<string, string>();
            foreach (IIPDevice device in IPTopologyClass.Devices())
            {
                Send("Device " + device.DNSName + " at " + device.IPAddress, MessageOutputSeverity.Information);
                if (byAddress.ContainsKey(device.IPAddress))
                {
                    Send("IP address " + device.IPAddress + " is used by " + byAddress[device.IPAddress] + " and " + device.DNSName, MessageOutputSeverity.Error);
                }
                byAddress[device.IPAddress] = device.DNSName;
            }
        }

        public void Term()
        {
            Send("Ethernet topology stopped", MessageOutputSeverity.Information);
            output = null;
        }

        private void Send(string text, MessageOutputSeverity severity)
        {
            output.SendUIMessage(text, (int)severity, "", 0, DateTime.Now, 0);
        }
    }
}
