/*
 * Declares the services an item can ask of the framework, with one interface per concern:
 * launching and closing TACs, the control and start panel lists, a view's child controls and task
 * bar text, system dialogs, option search paths, the background image and the enable state of the
 * framework's own controls. TacLaunchInfo describes what to create. TacContainerContext is the
 * handle that LaunchTPAppControl or GetContainerContext gives back as an out value, and the later
 * calls that act on that container take it by ref.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
	/// <summary>
	/// The services the framework gives every TAC and view through the site passed to Install.
	/// </summary>
	public interface ITafSite
	{
		/// <summary>
		/// Has the same signature as ITafComponentManager.GetTacLaunchInfo, and its result is the
		/// kind of object LaunchTPAppControl takes.
		/// </summary>
		TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType);
		/// <summary>
		/// launchInfo is passed by ref, so an implementation may replace the caller's TacLaunchInfo
		/// with another object. The new item's container context comes back through the out
		/// parameter, beside the bool result.
		/// </summary>
		bool LaunchTPAppControl(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext);
		void CloseTPAppControl(ref TacContainerContext containerConetxt);
		bool SuspendTPAppControlLaunch { get; set; }
		bool GetContainerContext(object item, out TacContainerContext containerContext);
		void CloseItemsEx();
		void StartSysItems();
		bool IsCurrentApp_A_TestApp(string application);
	}

	public interface ITafTPAppControlInfoSite
	{
		bool GetControlPanelTypes(out TacControlPanelInfos infos);
		bool GetStartPanelTypes(out TacStartPanelInfos infos);
	}

	public interface ITafTPViewSite
	{
		bool GoBack();
		bool AddChildControl(ref TacContainerContext parentContainerContext, Control childControl);
		bool CloseChildControl(ref TacContainerContext parentContainerContext, Control childControl);
		bool AddSystemChildControl(ref TacContainerContext parentContainerContext, Control systemChildControl);
		bool CloseSystemChildControl(ref TacContainerContext parentContainerContext, Control systemChildControl);
		string GetTaskBarButtonText(ref TacContainerContext parentContainerContext);
		bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text);
		void UpdateCloseButton(Control item, bool value);
	}

	public interface ITafTPDialogSite
	{
		bool SystemDialogOpen { get; }
		/// <summary>
		/// status is an out value, and TacDialogStatus names only None and Opened.
		/// </summary>
		bool OpenDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status);
		bool CloseDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out object dialogResultObject);
	}

	public interface ITafVCSite
	{
		void SetOptionSearchPaths(ArrayList arrList);
	}

	public interface ITafMisc
	{
		void SetNewBackgroundImage(string imgFile);
	}

	public interface ITafUIEnableStates
	{
		void SetEnabledStates(Control caller, EnableStates eState);
	}

	/// <summary>
	/// Whether the framework's own controls (task bar, frame controls) take input.
	/// </summary>
	public enum EnableStates
	{
		Disabled = 0,
		Enabled = 1
	}

	/// <summary>
	/// Identifies an item's container; 0 is no container.
	/// </summary>
	public enum ControlDescriptor
	{
		None = 0
	}

	public enum TacDialogStatus
	{
		None = 0,
		Opened = 1
	}

	/// <summary>
	/// The handle of an item's container, handed out when the item is created.
	/// </summary>
	public class TacContainerContext
	{
		/// <summary>
		/// None by default, so a context made with the parameterless constructor refers to no
		/// container.
		/// </summary>
		private ControlDescriptor _descriptor = ControlDescriptor.None;

		public TacContainerContext()
		{
		}

		public TacContainerContext(int descriptor)
		{
			// Any int is cast without a check. 0 gives None, and 5 gives the unnamed value
			// (ControlDescriptor)5, because None is the only named member.
			_descriptor = (ControlDescriptor)descriptor;
		}

		public ControlDescriptor Descriptor
		{
			get { return _descriptor; }
		}
	}

	/// <summary>
	/// What to create: the TAC's DLL file and full type name, and what to pass it.
	/// </summary>
	public class TacLaunchInfo
	{
		private string _assemblyName;
		private string _controlType;
		private object _initParam;
		/// <summary>
		/// True unless set otherwise: the parameterless constructor keeps it, and the five-argument
		/// one takes it from createNewInstance.
		/// </summary>
		private bool _createNewInstance = true;
		private object _initData;
		private string _resourceAssembly;
		private string _resourceBaseName;
		private bool _noCloseBtn;

		public TacLaunchInfo()
		{
		}

		/// <summary>
		/// Leaves ResourceAssembly and ResourceBaseName null and NoCloseBtn false, which only their
		/// properties can change.
		/// </summary>
		public TacLaunchInfo(string assemblyName, string controlType, object initParam, bool createNewInstance, object initData)
		{
			_assemblyName = assemblyName;
			_controlType = controlType;
			_initParam = initParam;
			_createNewInstance = createNewInstance;
			_initData = initData;
		}

		public string AssemblyName { get { return _assemblyName; } set { _assemblyName = value; } }
		public string ControlType { get { return _controlType; } set { _controlType = value; } }
		public object InitParam { get { return _initParam; } set { _initParam = value; } }
		public bool CreateNewInstance { get { return _createNewInstance; } set { _createNewInstance = value; } }
		public object InitData { get { return _initData; } set { _initData = value; } }
		public string ResourceAssembly { get { return _resourceAssembly; } set { _resourceAssembly = value; } }
		public string ResourceBaseName { get { return _resourceBaseName; } set { _resourceBaseName = value; } }
		public bool NoCloseBtn { get { return _noCloseBtn; } set { _noCloseBtn = value; } }
	}
}
