using System;
using System.Collections;
using System.IO;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps
{
	/// <summary>
	/// Installs the pendant options: each folder under "Options" beside the program is an option whose
	/// DLLs the framework searches for parts and start panel items.
	/// </summary>
	public sealed class TpsOptionInstaller
	{
		private const string OptionsFolder = "Options";
		private static ITafVCSite _vcSite;

		private TpsOptionInstaller()
		{
		}

		public static void InstallOptions(ITafSite tafSite)
		{
			_vcSite = tafSite as ITafVCSite;
			if (_vcSite == null)
				return;
			ArrayList paths = new ArrayList();
			string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OptionsFolder);
			if (Directory.Exists(root))
				paths.AddRange(Directory.GetDirectories(root));
			_vcSite.SetOptionSearchPaths(paths);
			NetTrace.Write("[TpsOptionInstaller] {0} options installed\n", paths.Count);
		}

		public static void UnInstallVCOptions()
		{
			if (_vcSite != null)
				_vcSite.SetOptionSearchPaths(new ArrayList());
			_vcSite = null;
		}
	}
}
