/*
 * Two read-only records describe one start panel item and one control panel item. Each is filled
 * once through its constructor, and its getters return the stored values unchanged. They carry the
 * fields of the matching attribute classes plus extra values: a resource assembly, a resource base
 * name and a no-close flag for start panel items, and a list-view flag for control panel items.
 * Two list types hold sequences of each.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>
	/// A start panel item as offered to the DRAVEVIO menu: texts resolved, image loaded.
	/// </summary>
	public class TacStartPanelInfo
	{
		private string _itemDescription;
		private string _assemblyName;
		private string _controlType;
		private Image _itemImage;
		private TacStartPanelItemTag _itemTag;
		private bool _enabledInSysFail;
		/// <summary>
		/// Stored as given; no member of this class reads or resolves these two names.
		/// </summary>
		private string _resourceAssembly;
		private string _resourceBaseName;
		private bool _noCloseBtn;

		/// <summary>
		/// Copies every argument into its field without checks, so a null text or image is kept as
		/// null; nothing can change the values afterwards.
		/// </summary>
		public TacStartPanelInfo(string itemDescription, string assemblyName, string controlType, Image itemImage,
			TacStartPanelItemTag itemTag, bool enabledInSysFail, string resourceAssembly, string resourceBaseName, bool noCloseBtn)
		{
			_itemDescription = itemDescription;
			_assemblyName = assemblyName;
			_controlType = controlType;
			_itemImage = itemImage;
			_itemTag = itemTag;
			_enabledInSysFail = enabledInSysFail;
			_resourceAssembly = resourceAssembly;
			_resourceBaseName = resourceBaseName;
			_noCloseBtn = noCloseBtn;
		}

		public string ItemDescription { get { return _itemDescription; } }
		public string AssemblyName { get { return _assemblyName; } }
		public string ControlType { get { return _controlType; } }
		/// <summary>
		/// Returns the same Image instance passed to the constructor, not a copy.
		/// </summary>
		public Image ItemImage { get { return _itemImage; } }
		public TacStartPanelItemTag ItemTag { get { return _itemTag; } }
		public bool EnabledInSysFail { get { return _enabledInSysFail; } }
		public string ResourceAssembly { get { return _resourceAssembly; } }
		public string ResourceBaseName { get { return _resourceBaseName; } }
		public bool NoCloseBtn { get { return _noCloseBtn; } }
	}

	/// <summary>
	/// A control panel item as offered to the control panel browser.
	/// </summary>
	public class TacControlPanelInfo
	{
		private string _itemDescription;
		private string _comment;
		private string _assemblyName;
		private string _controlType;
		private Image _itemImage;
		/// <summary>
		/// Has no counterpart in TacControlPanelInfoAttribute and can be set only through the
		/// constructor.
		/// </summary>
		private bool _showInCPListView;
		private bool _enabledInSysFail;

		public TacControlPanelInfo(string itemDescription, string comment, string assemblyName, string controlType,
			Image itemImage, bool showInCPListView, bool enabledInSysFail)
		{
			_itemDescription = itemDescription;
			_comment = comment;
			_assemblyName = assemblyName;
			_controlType = controlType;
			_itemImage = itemImage;
			_showInCPListView = showInCPListView;
			_enabledInSysFail = enabledInSysFail;
		}

		public string ItemDescription { get { return _itemDescription; } }
		public string Comment { get { return _comment; } }
		public string AssemblyName { get { return _assemblyName; } }
		public string ControlType { get { return _controlType; } }
		public Image ItemImage { get { return _itemImage; } }
		public bool ShowInCPListView { get { return _showInCPListView; } }
		public bool EnabledInSysFail { get { return _enabledInSysFail; } }
	}

	/// <summary>
	/// Adds no members to List, so order and duplicates are kept as List keeps them.
	/// </summary>
	public class TacStartPanelInfos : List<TacStartPanelInfo>
	{
	}

	public class TacControlPanelInfos : List<TacControlPanelInfo>
	{
	}
}
