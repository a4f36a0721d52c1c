// Example host for the fieldbus plug-ins of the engineering tool, each on the input files beside
// this file, run from the repository root: "catalog" imports a GSDML and a GSD device description
// (FDCML files go to the folder that the registry setting names), "excel" keeps error records in a
// workbook, "diag" looks up diagnostic texts in an FDCML file, and "watchlist" offers the I/O watch
// list command on the controllers of Plant.xml and opens its window (with --once it confirms the
// warning, writes a value and closes the window by itself). No argument runs all four. Harmless
// mistakes: a device description that does not exist, a sheet name Excel refuses, an error code the
// device does not know, and a controller whose folder has no PdiList.xml.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using RenbeTo.Beltetix.IOWatchlist.Integration;

class Program
{
    const string Dir = "examples/FieldbusPlugIns/";
    static readonly string work = Path.Combine(Path.GetTempPath(), "FieldbusPlugIns");

    [STAThread]
    static int Main(string[] args)
    {
        string job = args.FirstOrDefault(a => !a.StartsWith("--"));
        if (job == null || job == "catalog") Catalog();
        if (job == null || job == "excel") Excel();
        if (job == null || job == "diag") Diag();
        if (job == null || job == "watchlist") Watchlist(args.Contains("--once"));
        return 0;
    }

    static void Catalog()
    {
        Console.WriteLine("== Catalog plug-in");
        // The tool's set-up names the FDCML folder in the registry (Mono keeps it under MONO_REGISTRY_PATH).
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(work, "registry"));
        string fdcml = Path.Combine(work, "FDCML");
        if (Directory.Exists(fdcml)) Directory.Delete(fdcml, true);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\FDCML\\FDCML10"))
            key.SetValue("Path", fdcml);
        var plugIn = new CatalogPlugIn.CatalogPlugIn();
        plugIn.FileReady += file => Console.WriteLine("file ready: " + Path.GetFileName(file));
        string filter, type;
        plugIn.getFormatInfo(out filter, out type);
        Console.WriteLine(plugIn.MenuName + ": " + type + ", filter " + filter);
        foreach (string file in new[] { "GSDML-V2.3-Example-IOBlock-20240101.xml", "EXMP0A1B.gsd", "GSDML-V2.3-Example-Missing-0001.xml" })
        {
            bool ready = plugIn.check(Dir + file);
            string[] written = null;
            bool converted = ready && plugIn.convert(ref written);
            Console.WriteLine(file + ": check " + ready + ", convert " + converted + (written == null ? "" : ", " + written.Length + " FDCML file(s)"));
        }
    }

    static void Excel()
    {
        Console.WriteLine("== Excel plug-in");
        string book = Path.Combine(work, "errors.xls");
        File.Delete(book);
        var excel = new CDEXStubExcel.ExcelPlugIn();
        Console.WriteLine("create " + book + ": " + excel.OpenFile(book));
        string[] lines = File.ReadAllLines(Dir + "errors.csv");
        string[] header = lines[0].Split(';');
        excel.SetRecordInfo(ref header);
        for (int i = 1; i < lines.Length; i++)
        {
            string[] record = lines[i].Split(';');
            excel.SetRecord(ref record, i + 1);
        }
        excel.SetCell(3, 4, "Configuration changed by the user");
        Console.WriteLine("sheet 'Limits': " + excel.CreateWorksheet("Limits") + ", sheet 'Q1/Q2': " + excel.CreateWorksheet("Q1/Q2"));
        var reopened = new CDEXStubExcel.ExcelPlugIn();
        reopened.OpenFile(book);
        Console.WriteLine("sheets: " + string.Join(", ", reopened.GetWorksheets()));
        reopened.ActivateWorksheet("Sheet1");
        for (int row = 1; row <= reopened.GetRecordCount(); row++)
            Console.WriteLine("  " + string.Join(" | ", reopened.GetRecord(row)));
    }

    static void Diag()
    {
        Console.WriteLine("== FDCML diagnostics");
        var diag = new RenbeTo.Beltetix.DiagPlus.FDCMLDiagData.clsFDCMLDiagData();
        string file = Dir + "device.fdcml.xml", en = "en";
        short ibDevice = 1;
        diag.SetFDCMLFile(ref file, ref ibDevice);
        foreach (string[] q in new[] { new[] { "0x0A01", "de" }, new[] { "0x0A02", "de" }, new[] { "0x0C99", "de" } })
        {
            string code = q[0], language = q[1];
            string text = diag.GetDiagText2(ref code, ref language, ref en);
            Console.WriteLine(code + " (" + q[1] + "): " + (text == "" ? "no text for this code" : text.Replace("\r\n\r\n", " - ")));
        }
    }

    static void Watchlist(bool once)
    {
        Console.WriteLine("== I/O watch list command");
        Environment.SetEnvironmentVariable("CTRLCONN_FLASH", Path.GetFullPath(Dir + "Plant/CntrlBrd_17/_s49IBG4/flash"));
        TopologyLib.TopologyClass.Open(Dir + "Plant.xml");
        var command = new CmdUI();
        foreach (string name in new[] { "ILC2", "ILC" })
        {
            object controller = TopologyLib.TopologyClass.FindComponent(name);
            Console.WriteLine(name + ": '" + command.get_Label(controller, null) + "' enabled " + command.get_Enabled(controller, null));
        }
        if (once)
        {
            var timer = new Timer { Interval = 500 };
            int ticks = 0;
            timer.Tick += (s, e) => Drive(ref ticks);
            timer.Start();
        }
        command.Execute(TopologyLib.TopologyClass.FindComponent("ILC"), null);
    }

    /// <summary>Does what a user would: confirms the warning, writes the outputs, closes the window.</summary>
    static void Drive(ref int ticks)
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
        {
            if (form is RenbeTo.Beltetix.Misc.WriteWarningForm)
            {
                form.Controls.OfType<TextBox>().First().Text = "OK";
                form.AcceptButton.PerformClick();
            }
            else if (form is IOWatchlistForm && ++ticks == 4)
            {
                IOWatchlistControl control = ((IOWatchlistForm)form).GetIOWatchlistControl();
                var list = control.Controls.OfType<ListView>().First();
                var value = control.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<TextBox>().First();
                var status = control.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Label>().First();
                list.Items[0].Selected = true;
                value.Text = "300";
                Console.WriteLine("write 300: " + control.WriteSelected() + " (" + status.Text + ")");
                value.Text = "165";
                Console.WriteLine("write 165: " + control.WriteSelected());
                control.ReadValues();
                foreach (ListViewItem item in list.Items)
                    Console.WriteLine("  " + string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text)));
                Console.WriteLine("status: " + status.Text);
                form.Close();
            }
        }
    }
}
