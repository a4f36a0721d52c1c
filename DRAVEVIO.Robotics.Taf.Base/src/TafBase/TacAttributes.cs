using System;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>
	/// Where the framework places an item. The view kinds are spelled several ways in the TACs;
	/// they are one kind: a view with its own task bar button.
	/// </summary>
	public enum TacContainerType
	{
		TpuTp = 0,
		Server = 1,
		Task = 2,
		TaskBar = Task,
		TASKBAR = Task,
		StartPanel = Task,
		TacStartPanel = Task,
		ControlPanel = 3,
		FrameCustomControl = 4
	}

	/// <summary>
	/// The four places of the start panel (the DRAVEVIO menu). The other tags name the same places.
	/// </summary>
	public enum TacStartPanelItemTag
	{
		Left = 0,
		Both = Left,
		Right = 1,
		Client = Right,
		Action = Right,
		ActionButton = Right,
		ControlPanel = Right,
		CALIBRATION = Right,
		TpsViewControls = Right,
		Lock = 2,
		Restart = 3,
		SectionBasedStartUP = 4
	}

	/// <summary>
	/// Marks a class as a TAC of the given container type, with its task bar text and image.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacAttribute : Attribute
	{
		private TacContainerType _containerType;
		private string _text;
		private string _imagePath;

		public TacAttribute(TacContainerType containerType)
		{
			_containerType = containerType;
		}

		public TacAttribute(TacContainerType containerType, string text, string imagePath)
		{
			_containerType = containerType;
			_text = text;
			_imagePath = imagePath;
		}

		public TacContainerType ContainerType
		{
			get { return _containerType; }
		}
		public string Text
		{
			get { return _text; }
		}
		public string ImagePath
		{
			get { return _imagePath; }
		}
	}

	/// <summary>
	/// Offers the class as an item of the start panel. The text is a resource key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacStartPanelInfoAttribute : Attribute
	{
		private string _text;
		private string _assemblyName;
		private string _controlType;
		private string _imagePath;
		private TacStartPanelItemTag _itemTag = TacStartPanelItemTag.Left;
		private bool _enabledInSysFail;

		public TacStartPanelInfoAttribute(string text, string assemblyName, string controlType)
		{
			_text = text;
			_assemblyName = assemblyName;
			_controlType = controlType;
		}

		public string Text
		{
			get { return _text; }
		}
		public string AssemblyName
		{
			get { return _assemblyName; }
		}
		public string ControlType
		{
			get { return _controlType; }
		}
		public string ImagePath
		{
			get { return _imagePath; }
			set { _imagePath = value; }
		}
		public TacStartPanelItemTag ItemTag
		{
			get { return _itemTag; }
			set { _itemTag = value; }
		}
		public bool EnabledInSysFail
		{
			get { return _enabledInSysFail; }
			set { _enabledInSysFail = value; }
		}
	}

	/// <summary>
	/// Offers the class as a control panel item. Text and comment are resource keys.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacControlPanelInfoAttribute : Attribute
	{
		private string _text;
		private string _comment;
		private string _assemblyName;
		private string _controlType;
		private string _imagePath;

		public TacControlPanelInfoAttribute(string text, string comment, string assemblyName, string controlType)
		{
			_text = text;
			_comment = comment;
			_assemblyName = assemblyName;
			_controlType = controlType;
		}

		public string Text
		{
			get { return _text; }
		}
		public string Comment
		{
			get { return _comment; }
		}
		public string AssemblyName
		{
			get { return _assemblyName; }
		}
		public string ControlType
		{
			get { return _controlType; }
		}
		public string ImagePath
		{
			get { return _imagePath; }
			set { _imagePath = value; }
		}
	}
}
