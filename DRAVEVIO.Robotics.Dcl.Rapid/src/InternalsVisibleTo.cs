// The calibrators are internal: the calibration view and the tests create them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TpsViewCalibration")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DRAVEVIO.Robotics.Dcl.Rapid.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DRAVEVIO.Robotics.Tps.Controls")]
