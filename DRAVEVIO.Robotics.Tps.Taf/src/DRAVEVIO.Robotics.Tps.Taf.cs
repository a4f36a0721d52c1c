/*
 * Holds the metadata and contracts for views hosted by a view framework. An assembly-level
 * attribute records a view's caption, images, hosting assembly and class, start-panel placement,
 * type, startup mode and whether it can be closed. A small settable holder carries the task,
 * module and row used to open an editor view. Enums and interfaces define how views are activated,
 * given new context, installed and uninstalled, and how one view launches and later closes another
 * through a returned cookie.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.Taf
{
	#region TpsViewAttribute
	/// <summary>
	/// Under the default attribute usage settings, an assembly can carry only one instance of this
	/// attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class TpsViewAttribute : Attribute
	{
		private string _text;
		private string _image;
		private string _startPanelImage;
		private string _assemblyName;
		private string _tpsViewClassName;
		private StartPanelLocation _startPanelLocation;
		private TpsViewType _type;
		private string _resourceAssembly;
		private TpsViewStartupTypes _startupType;
		/// <summary>
		/// Starts as true and changes only through the Closeable property, for example as a named
		/// argument in the attribute declaration.
		/// </summary>
		private bool _closeable = true;

		/// <summary>
		/// The second argument is stored as the start-panel image and the third as the taskbar
		/// image. ResourceAssembly stays null and StartupType stays Manual, the enum's zero value,
		/// unless another overload or the setter supplies them.
		/// </summary>
		public TpsViewAttribute(string text,
			string stDRAVEVIOMenuImagePath,
			string stTaskbarImagePath,
			string assemblyName,
			string tpsViewClassName,
			StartPanelLocation startPanelLocation,
			TpsViewType tpsViewType)
		{
			_text = text;
			_image = stTaskbarImagePath;
			_startPanelImage = stDRAVEVIOMenuImagePath;
			_assemblyName = assemblyName;

			// The suffix is added only if ".dll" appears nowhere in the name. For example, "Views"
			// becomes "Views.dll", while "Views.dll" is kept as is. A null assemblyName throws
			// here.
			if (_assemblyName.IndexOf(".dll") == -1)
			{
				_assemblyName += ".dll";
			}
			_tpsViewClassName = tpsViewClassName;
			_startPanelLocation = startPanelLocation;
			_type = tpsViewType;
		}
		/// <summary>
		/// Chains to the base constructor, so the ".dll" normalisation still applies; only the
		/// resource assembly is added.
		/// </summary>
		public TpsViewAttribute(string text,
			string stDRAVEVIOMenuImagePath,
			string stTaskbarImagePath,
			string assemblyName,
			string tpsViewClassName,
			StartPanelLocation startPanelLocation,
			TpsViewType tpsViewType,
			string resourceAssembly ) :
			this(text,
				stDRAVEVIOMenuImagePath,
				stTaskbarImagePath,
				assemblyName,
				tpsViewClassName,
				startPanelLocation,
				tpsViewType)
		{
			_resourceAssembly = resourceAssembly;
		}

		public TpsViewAttribute( string text,
			string stDRAVEVIOMenuImagePath,
			string stTaskbarImagePath,
			string assemblyName,
			string tpsViewClassName,
			StartPanelLocation startPanelLocation,
			TpsViewType tpsViewType,
			TpsViewStartupTypes startupType ) :
			this(text,
			stDRAVEVIOMenuImagePath,
			stTaskbarImagePath,
			assemblyName,
			tpsViewClassName,
			startPanelLocation,
			tpsViewType)
		{
			_startupType = startupType;
		}

		/// <summary>
		/// Chains through the resource-assembly overload and then sets the startup mode, so all
		/// three steps run in that order.
		/// </summary>
		public TpsViewAttribute( string text,
			string stDRAVEVIOMenuImagePath,
			string stTaskbarImagePath,
			string assemblyName,
			string tpsViewClassName,
			StartPanelLocation startPanelLocation,
			TpsViewType tpsViewType,
			string resourceAssembly,
			TpsViewStartupTypes startupType ) :
			this(text,
			stDRAVEVIOMenuImagePath,
			stTaskbarImagePath,
			assemblyName,
			tpsViewClassName,
			startPanelLocation,
			tpsViewType,
			resourceAssembly)
		{
			_startupType = startupType;
		}

		public string Text
		{
			get
			{
				return _text;
			}
		}
		public string DRAVEVIOMenuImagePath
		{
			get
			{
				return _startPanelImage;
			}
		}
		public string TaskBarImagePath
		{
			get
			{
				return _image;
			}
		}
		public string AssemblyName
		{
			get
			{
				return _assemblyName;
			}
		}
		public string TpsViewClassName
		{
			get 
			{
				return _tpsViewClassName;
			}
		}
		public StartPanelLocation StartPanelLocation
		{ 
			get
			{
				return _startPanelLocation;
			}
		}
		public TpsViewType TpsViewType
		{
			get
			{
				return _type;
			}
		}
		public string ResourceAssembly
		{
			get
			{
				return _resourceAssembly;
			}
		}
		/// <summary>
		/// This property has a public setter, so it can also be given as a named argument in the
		/// attribute declaration.
		/// </summary>
		public TpsViewStartupTypes StartupType
		{
			get
			{
				return _startupType;
			}
			set
			{
				_startupType = value;
			}
		}
		public bool Closeable
		{
			get
			{
				return _closeable;
			}
			set
			{
				_closeable = value;
			}
		}
	}
	#endregion

	#region RapidEditorInitData
	public class RapidEditorInitData
	{
		private string _taskName;
		private string _moduleName;
		private int _row;

		public string TaskName
		{
			get
			{
				return _taskName;
			}
			set
			{
				_taskName = value;
			}
		}
		public string ModuleName
		{
			get
			{
				return _moduleName;
			}
			set
			{
				_moduleName = value;
			}
		}
		public int Row
		{
			get
			{
				return _row;
			}
			set
			{
				_row = value;
			}
		}

		/// <summary>
		/// Stores the values without checks, so a null name or a negative row is passed through
		/// unchanged.
		/// </summary>
		public RapidEditorInitData( string taskName, string moduleName, int row )
		{
			_taskName = taskName;
			_moduleName = moduleName;
			_row = row;
		}
	}
	#endregion

	#region Taf views
	/// <summary>
	/// Rapid, BackupAndRestore and UAS share the values of RapidEditor, BackUpRestore and LogOff,
	/// so either name selects the same view.
	/// </summary>
	public enum FpStandardView
	{
		RapidEditor = 0,
		Jogging = 1,
		RapidData = 2,
		BackUpRestore = 3,
		LogOff = 4,
		Rapid = RapidEditor,
		BackupAndRestore = BackUpRestore,
		UAS = LogOff
	}
	public interface ITpsViewActivation
	{
		void Activate();
		void Deactivate();
	}
	public interface ITpsViewContext
	{
		void NewContext(object context);
	}
	public interface ITpsViewLaunchServices
	{
		/// <summary>
		/// On success, the cookie identifies the launched view and is later passed to CloseView.
		/// </summary>
		bool LaunchView(FpStandardView view, object initData, bool createNewInstance, out object cookie);
		bool LaunchView(string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie);
		void CloseView(object cookie);
	}
	public interface ITpsViewSetup
	{
		bool Install(object sender, object data);
		void Uninstall();
	}
	public enum StartPanelLocation
	{
		Right = 0,
		Left = 1,
		None = 2
	}
	public enum TpsViewType
	{
		Invisible = 0,
		Static = 1,
		Dynamic = 2
	}
	public enum TpsViewStartupTypes
	{
		Manual = 0,
		Automatic = 1
	}
	#endregion

}
