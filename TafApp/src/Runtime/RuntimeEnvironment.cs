using System;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// The running framework of one main frame: its engine, and the API name of the active TAC.
	/// </summary>
	internal class RuntimeEnvironment
	{
		private static RuntimeEngine _current;
		private RuntimeEngine _runtimeEngine;

		public RuntimeEnvironment(MainFrame frame)
		{
			_runtimeEngine = new RuntimeEngine(frame);
			_current = _runtimeEngine;
		}

		public RuntimeEngine RuntimeEngine
		{
			get { return _runtimeEngine; }
		}

		/// <summary>
		/// Full type name of the active item, or an empty string when no item is active.
		/// </summary>
		public static string ActiveTac
		{
			get
			{
				object item = (_current != null) ? _current.TafMaster.GetActiveItem() : null;
				return (item != null) ? item.ToString() : string.Empty;
			}
		}
	}

	/// <summary>
	/// Owns the component manager, the item manager and the site handed to every item.
	/// </summary>
	internal class RuntimeEngine
	{
		private TafComponentManager _componentManager;
		private TafMaster _master;
		private SiteServices _site;

		public RuntimeEngine(MainFrame frame)
		{
			_componentManager = new TafComponentManager();
			_master = new TafMaster(frame, _componentManager);
			_site = new SiteServices(_master, _componentManager);
			_master.Site = _site;
		}

		public TafComponentManager TafComponentManager
		{
			get { return _componentManager; }
		}

		public TafMaster TafMaster
		{
			get { return _master; }
		}

		public SiteServices Site
		{
			get { return _site; }
		}
	}
}
