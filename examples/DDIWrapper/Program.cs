// Example for DDIWrapper: opens the DDI node of the bus described in bus.txt (read by the driver
// stand-in through DDI_BUS_FILE), reads the bus state, the device count, the bus master's values, a
// device profile and diagnostics, listens to the connection for a moment, and closes the node.
// Its harmless mistakes: an unknown device name, and a diagnosis with an unknown error code.
using System;
using System.Threading;
using DDIWrapper.DataTypes;

class Program
{
    static int Main(string[] args)
    {
        var busFile = args.Length > 0 ? args[0] : "examples/DDIWrapper/bus.txt";
        Environment.SetEnvironmentVariable("DDI_BUS_FILE", busFile);
        using (var ddi = new DDIWrapper.DDIWrapper())
        {
            ddi.fireOnNoConnectionMsg += () => Console.WriteLine("event: no connection");
            Console.WriteLine("open 'usb7': " + ddi.OpenNode("usb7") + ", " + ddi.GetLastStatus().Trim());
            Console.WriteLine("open 'DDI1': " + ddi.OpenNode("DDI1"));
            Console.WriteLine("bus state: " + ddi.GetControllerState());
            Console.WriteLine("devices: " + ddi.DeviceCount());
            var bk = ddi.GetBkValues();
            Console.WriteLine("master: " + bk.Name + ", state " + bk.diagStateReg);
            var dev = ddi.GetDeviceBaseProfile(1);
            Console.WriteLine("slot 1: " + dev.Manufacture + " / " + dev.DeviceName + " / rev " + dev.SoftwareRevision + " / " + dev.EquipmentId);
            foreach (ushort slot in new ushort[] { 1, 2 })
            {
                var diag = ddi.GetDeviceDiagInfo(slot);
                if (diag == null) { Console.WriteLine("diag slot " + slot + ": no diagnosis"); continue; }
                Console.WriteLine("diag slot " + slot + ": 0x" + diag.ErrorCode.ToString("X4") + " " + (diag.ErrorText ?? "(unknown error code)").Trim()
                    + ", channel " + diag.Channel + ", " + diag.ModuleInfoToError);
            }
            ddi.StartConnectionListener(1);
            Thread.Sleep(2500);
            ddi.StopConnectionListener();
            Thread.Sleep(1000);
            Console.WriteLine("close: " + ddi.CloseNode());
        }
        return 0;
    }
}
