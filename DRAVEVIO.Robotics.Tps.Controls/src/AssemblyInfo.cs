using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DRAVEVIO.Robotics.Tps.Controls.Tests")]
