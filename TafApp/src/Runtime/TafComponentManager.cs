using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// Knows the parts of the application: the system items and assemblies named in the configuration
	/// file, and the start panel and control panel items that those assemblies and the option folders
	/// offer through their attributes.
	/// </summary>
	internal class TafComponentManager : ITafComponentManager, ITafVCSite
	{
		private ResourceManager _resourceManager = new TafResourceManager();
		private TpsResourceManager _texts;
		private ArrayList _systemItems = new ArrayList();
		private ArrayList _sysFailItems = new ArrayList();
		private ArrayList _assemblies = new ArrayList();
		private ArrayList _startPanelItems = new ArrayList();

		/// <summary>
		/// The framework's own texts (COMMON_TXT_UNEXPECTED*) and task bar images.
		/// </summary>
		public ResourceManager ResourceManager
		{
			get { return _resourceManager; }
		}

		/// <summary>
		/// Launch infos of the items created at start, in the order of the configuration.
		/// </summary>
		public ArrayList SystemItems
		{
			get { return _systemItems; }
		}

		/// <summary>
		/// Launch infos of the items started on entering system failure.
		/// </summary>
		public ArrayList SysFailItems
		{
			get { return _sysFailItems; }
		}

		/// <summary>
		/// Reads the configuration file. A missing or malformed file throws.
		/// </summary>
		public void LoadConfiguration(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			_systemItems = ReadItems(doc, "/TpsConfiguration/SystemItems/Item");
			_sysFailItems = ReadItems(doc, "/TpsConfiguration/SysFailItems/Item");
			_assemblies.Clear();
			foreach (XmlElement e in doc.SelectNodes("/TpsConfiguration/Assemblies/Assembly"))
				_assemblies.Add(e.GetAttribute("Name"));
			_startPanelItems.Clear();
			foreach (XmlElement e in doc.SelectNodes("/TpsConfiguration/StartPanelItems/Item"))
				_startPanelItems.Add(e);
			NetTrace.Write("[Taf] Configuration '{0}': {1} system items, {2} assemblies\n", path, _systemItems.Count, _assemblies.Count);
		}

		private static ArrayList ReadItems(XmlDocument doc, string xpath)
		{
			ArrayList items = new ArrayList();
			foreach (XmlElement e in doc.SelectNodes(xpath))
			{
				string initData = e.HasAttribute("InitData") ? e.GetAttribute("InitData") : null;
				items.Add(new TacLaunchInfo(e.GetAttribute("Assembly"), e.GetAttribute("Type"), null, false, initData));
			}
			return items;
		}

		/// <summary>
		/// Never null: an unknown item gets a launch info of its names only.
		/// </summary>
		public TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType)
		{
			TacLaunchInfo info = new TacLaunchInfo(assemblyName, controlType, null, true, null);
			foreach (TacStartPanelInfo item in StartPanelInfos)
			{
				if (item.ControlType == controlType)
				{
					info.ResourceAssembly = item.ResourceAssembly;
					info.ResourceBaseName = item.ResourceBaseName;
					info.NoCloseBtn = item.NoCloseBtn;
				}
			}
			return info;
		}

		/// <summary>
		/// The configured start panel items, their texts as written (the menu shows the log-off key
		/// VIEWUAS_TXT_LOGOUT with the user's name), then those of every [TacStartPanelInfo] class of
		/// the configured assemblies and the option folders.
		/// </summary>
		public TacStartPanelInfos StartPanelInfos
		{
			get
			{
				TacStartPanelInfos infos = new TacStartPanelInfos();
				foreach (XmlElement e in _startPanelItems)
				{
					TacStartPanelItemTag tag = e.HasAttribute("ItemTag") ? (TacStartPanelItemTag)Enum.Parse(typeof(TacStartPanelItemTag), e.GetAttribute("ItemTag")) : TacStartPanelItemTag.Left;
					infos.Add(new TacStartPanelInfo(e.GetAttribute("Text"), e.GetAttribute("Assembly"), e.GetAttribute("Type"),
						Image(e.GetAttribute("Image")), tag, e.GetAttribute("EnabledInSysFail") == "true", null, null, false));
				}
				foreach (Type type in AttributedTypes(typeof(TacStartPanelInfoAttribute)))
				{
					foreach (TacStartPanelInfoAttribute a in type.GetCustomAttributes(typeof(TacStartPanelInfoAttribute), false))
						infos.Add(new TacStartPanelInfo(Text(a.Text), a.AssemblyName, a.ControlType, Image(a.ImagePath), a.ItemTag, a.EnabledInSysFail, null, null, false));
				}
				return infos;
			}
		}

		/// <summary>
		/// The [TacControlPanelInfo] items of the configured assemblies and option folders. A class that
		/// implements ITafValidate decides whether its item is listed.
		/// </summary>
		public TacControlPanelInfos ControlPanelInfos
		{
			get
			{
				TacControlPanelInfos infos = new TacControlPanelInfos();
				foreach (Type type in AttributedTypes(typeof(TacControlPanelInfoAttribute)))
				{
					bool show = true;
					if (typeof(ITafValidate).IsAssignableFrom(type))
						show = ((ITafValidate)Activator.CreateInstance(type)).ShowInCPListView();
					foreach (TacControlPanelInfoAttribute a in type.GetCustomAttributes(typeof(TacControlPanelInfoAttribute), false))
						infos.Add(new TacControlPanelInfo(Text(a.Text), Text(a.Comment), a.AssemblyName, a.ControlType, Image(a.ImagePath), show, false));
				}
				return infos;
			}
		}

		void ITafVCSite.SetOptionSearchPaths(ArrayList arrList)
		{
			TafAssembly.OptionPaths = arrList;
		}

		/// <summary>
		/// Task bar text and icon of a view: its [Tac] text and image, else the configured start panel
		/// text, else the type name.
		/// </summary>
		public string TaskBarText(Type type, out Image icon)
		{
			icon = null;
			foreach (TacAttribute a in type.GetCustomAttributes(typeof(TacAttribute), false))
			{
				if (a.Text != null)
				{
					icon = Image(a.ImagePath);
					return Text(a.Text);
				}
			}
			foreach (XmlElement e in _startPanelItems)
			{
				if (e.GetAttribute("Type") == type.FullName)
					return Text(e.GetAttribute("Text"));
			}
			return type.Name;
		}

		private string Text(string key)
		{
			if (key == null || key.Length == 0)
				return key;
			if (_texts == null)
				_texts = new TpsResourceManager();
			return _texts.GetString(key);
		}

		private Image Image(string name)
		{
			if (name == null || name.Length == 0)
				return null;
			if (_texts == null)
				_texts = new TpsResourceManager();
			return _texts.GetImage(name);
		}

		private ArrayList AttributedTypes(Type attributeType)
		{
			ArrayList files = new ArrayList(_assemblies);
			foreach (string folder in TafAssembly.OptionPaths)
			{
				if (Directory.Exists(folder))
					files.AddRange(Directory.GetFiles(folder, "*.dll"));
			}
			ArrayList types = new ArrayList();
			foreach (string file in files)
			{
				Assembly asm = TafAssembly.Load(file);
				if (asm == null)
				{
					NetTrace.Write("[Taf] Configured assembly '{0}' not found\n", file);
					continue;
				}
				Type[] asmTypes;
				try
				{
					asmTypes = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException exc)
				{
					asmTypes = exc.Types;
				}
				foreach (Type type in asmTypes)
				{
					if (type != null && type.IsDefined(attributeType, false))
						types.Add(type);
				}
			}
			return types;
		}

		/// <summary>
		/// Texts from the framework's string table; images from the files embedded in this assembly.
		/// </summary>
		private class TafResourceManager : ResourceManager
		{
			public TafResourceManager() : base("DRAVEVIO.Robotics.WinCore.TPAppFwk.strings", typeof(TafResourceManager).Assembly)
			{
			}

			public override object GetObject(string name)
			{
				Stream s = typeof(TafResourceManager).Assembly.GetManifestResourceStream(name);
				if (s == null)
					return base.GetObject(name);
				using (s)
					return new Bitmap(System.Drawing.Image.FromStream(s));
			}
		}
	}
}
