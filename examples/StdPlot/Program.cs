// Example for StdPlot: plots the gain and phase curves of bode.csv (frequency; gain; phase) in a
// PlotterDock with title, axes and grid. Click or drag in the plot to zoom in, right-click to zoom
// out, use the Zoom X / Zoom Y buttons to show the whole range again, and click an end label of an
// axis to type a new limit. With --once it zooms as a user would, prints the limits and exits; its
// harmless mistake is a typed X limit beyond the data, which the plot keeps at the data's bound.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StdPlot;

class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        var file = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "examples/StdPlot/bode.csv";
        var rows = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
            .Select(l => l.Split(';').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        var dock = new PlotterDock { Title = "Bode plot: " + Path.GetFileName(file), Dock = DockStyle.Fill, ShowGrid = true, AxisLabelSteps = 4 };
        dock.plotter.DisplayPoints = new[] {
            rows.Select(r => new PointF(r[0], r[1])).ToArray(),
            rows.Select(r => new PointF(r[0], r[2])).ToArray() };
        var form = new Form { Text = "StdPlot example", ClientSize = new Size(640, 420) };
        form.Controls.Add(dock);
        Action show = () => Console.WriteLine("X {0:G4} .. {1:G4}, Y {2:G4} .. {3:G4}", dock.Xmin, dock.Xmax, dock.Ymin, dock.Ymax);
        form.Shown += (s, e) =>
        {
            dock.UpdatePlot();
            if (!args.Contains("--once")) return;
            show();
            dock.plotter.DoZoom(10, 100, -20, 0);
            show();
            dock.plotter.DoZoom(10, 5000, -20, 0);
            show();
            dock.plotter.DoXzoom();
            dock.plotter.DoYzoom();
            show();
            form.Close();
        };
        Application.Run(form);
        return 0;
    }
}
