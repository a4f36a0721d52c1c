using System;

using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.Tps.Settings
{
	/// <summary>
	/// The backup and restore view's settings, section "BackupRestore" of the system settings: the
	/// path last used and the panel's default path.
	/// </summary>
	public class FPBackRestoreSysSettings : IDisposable
	{
		internal const string Section = "BackupRestore";
		internal const string LastPathName = "LastPath";
		internal const string DefaultPathName = "DefaultPath";

		private TpsFPSystemSettings _settings = new TpsFPSystemSettings(string.Empty);

		/// <summary>
		/// The path last used, or null.
		/// </summary>
		public string LastPath
		{
			get { return _settings.GetProperty(Section, LastPathName); }
		}

		/// <summary>
		/// Stores path as the path last used.
		/// </summary>
		public void SetAndStoreLastPath(string path)
		{
			_settings.SetProperty(Section, LastPathName, path);
			_settings.StoreSettings();
		}

		/// <summary>
		/// True with the panel's default path when one is set.
		/// </summary>
		public bool UseDefaultPath(out string path)
		{
			path = new TpsFPSystemSettings(string.Empty).GetProperty(Section, DefaultPathName);
			if(path == null)
			{
				path = string.Empty;
			}
			return path.Length > 0;
		}

		public void Dispose()
		{
			_settings = null;
		}
	}

	/// <summary>
	/// The panel's default paths in the system settings.
	/// </summary>
	public class FPDefPathSysSettings : IDisposable
	{
		private TpsFPSystemSettings _settings = new TpsFPSystemSettings(string.Empty);

		/// <summary>
		/// Stores path as the backup and restore default path; empty clears it.
		/// </summary>
		public void SetAndStoreBackupRestoreDefPath(string path)
		{
			_settings.SetProperty(FPBackRestoreSysSettings.Section, FPBackRestoreSysSettings.DefaultPathName, path);
			_settings.StoreSettings();
		}

		public void Dispose()
		{
			_settings = null;
		}
	}
}

namespace DRAVEVIO.Robotics.Tps.Settings
{
	/// <summary>
	/// The QuickSet menu's settings, section "QuickSet" of the system settings.
	/// </summary>
	public class FPQuickSetSysSettings
	{
		private const string Section = "QuickSet";

		private TpsFPSystemSettings _settings = new TpsFPSystemSettings(string.Empty);

		/// <summary>
		/// The jog increment that the increment key switches back on; Small until one is stored.
		/// </summary>
		public IncrementalModeType Incremental
		{
			get
			{
				string value = _settings.GetProperty(Section, "Incremental");
				return (value == null || value == string.Empty) ? IncrementalModeType.Small : (IncrementalModeType)Enum.Parse(typeof(IncrementalModeType), value);
			}
			set
			{
				_settings.SetProperty(Section, "Incremental", value.ToString());
				_settings.StoreSettings();
			}
		}
	}
}
