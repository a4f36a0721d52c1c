// Example for PDIAccess: builds the device/terminal/item tree of controller 17 from plc/PdiList.xml,
// reads and writes values in test mode, then connects to the controller (the stand-in answers for a
// communication path to this machine; its flash files are in plc/flash), checks the bus against
// DIAG32, Data.INI and Project.ini, reads, writes and forces the process data, and disconnects.
// Its harmless mistake: a controller ID that the file does not hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RenbeTo.Beltetix.IOWatchlist.PDIAccess;

class Program : IObserver
{
    static readonly AutoResetEvent changed = new AutoResetEvent(false);
    public void Notify(object param) { changed.Set(); }

    static IEnumerable<IProcessDataItem> Items(PDIManager manager)
    {
        foreach (var device in manager.GetDeviceList())
            foreach (var terminal in ((IDevice)device.Value).GetTerminalList())
                foreach (var pdi in ((ITerminal)terminal.Value).GetPdiList())
                    yield return (IProcessDataItem)pdi.Value;
    }

    static void Show(PDIManager manager)
    {
        foreach (var item in Items(manager))
        {
            ulong value;
            string message;
            bool ok = item.ReadValue(out value, out message);
            Console.WriteLine("  {0} / {1}: {2} {3} bits = {4}", item.GetParent().GetParent().GetDisplayLabel(0), item.GetDisplayLabel(0),
                item.GetDataDirection(), item.GetDataLength(), ok ? value.ToString() : "not read " + message);
        }
    }

    static IProcessDataItem Item(PDIManager manager, string id)
    {
        foreach (var item in Items(manager)) if (item.GetID() == id) return item;
        return null;
    }

    static int Main(string[] args)
    {
        string dir = Path.GetFullPath(args.Length > 0 ? args[0] : "examples/PDIAccess/plc");
        string commWay = "TCP/IP:localhost", message;
        Environment.SetEnvironmentVariable("CTRLCONN_FLASH", Path.Combine(dir, "flash"));

        var manager = new PDIManager();
        Console.WriteLine("Init controller 99: " + manager.Init(dir, "99", null, commWay));

        Console.WriteLine("Test mode:");
        manager.Init(dir, "17", new TestModeConfig(true, true, true, 10, 10), commWay);
        Item(manager, "D2.X1.OUT").WriteValue(5, out message);
        Show(manager);

        Console.WriteLine("Controller:");
        manager = new PDIManager();
        manager.GetController().AddObserver(new Program());
        Console.WriteLine("Init controller 17: " + manager.Init(dir, "17", null, commWay) + ", broker " + manager.BrokerType
            + ", in " + manager.InDataTotalLengthBytes + " bytes, out " + manager.OutDataTotalLengthBytes + " bytes");
        var controller = manager.GetController();
        controller.EstablishConnection(commWay);
        for (int i = 0; i < 20 && controller.State != Controller.ConnectionState.ONLINE; i++) changed.WaitOne(250);
        Console.WriteLine("State " + controller.State + ", bus run " + controller.BusStateRun + ", sysfail " + controller.SysFail + ", error " + manager.Error);
        Show(manager);
        Console.WriteLine("Write 0x2A to the outputs: " + Item(manager, "D2.X1.OUT").WriteValue(0x2A, out message));
        Show(manager);
        Console.WriteLine("Switch the lamp on: " + Item(manager, "D2.X1.OUT3").WriteValue(1, out message));
        Show(manager);
        Console.WriteLine("Force outputs: " + manager.SetForceDataState(true));
        controller.ReleaseConnection();
        Console.WriteLine("State " + controller.State);
        return 0;
    }
}
