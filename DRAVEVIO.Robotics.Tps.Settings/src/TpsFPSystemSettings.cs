using System;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Tps.Settings
{
	/// <summary>
	/// The pendant's system settings: properties by section and name, kept in a plain XML file
	/// (FPSystemSettings.xml beside the program unless another path is given):
	/// &lt;FPSystemSettings&gt;&lt;Section name="..."&gt;&lt;Property name="..." value="..."/&gt;&lt;/Section&gt;&lt;/FPSystemSettings&gt;
	/// </summary>
	public class TpsFPSystemSettings
	{
		/// <summary>
		/// The file used when no path is given.
		/// </summary>
		public const string DefaultFileName = "FPSystemSettings.xml";

		private string _path;
		private XmlDocument _doc;

		/// <summary>
		/// Reads the settings file path, or the default file when path is empty. A missing file reads as
		/// no settings and is created by StoreSettings.
		/// </summary>
		public TpsFPSystemSettings(string path)
		{
			_path = (path == null || path == string.Empty) ? DefaultPath : path;
			_doc = new XmlDocument();
			if(File.Exists(_path))
			{
				_doc.Load(_path);
			}
			else
			{
				_doc.AppendChild(_doc.CreateElement("FPSystemSettings"));
			}
		}

		/// <summary>
		/// The default settings file beside the program.
		/// </summary>
		public static string DefaultPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName); }
		}

		/// <summary>
		/// The value of property name in section, or null when there is none.
		/// </summary>
		public string GetProperty(string section, string name)
		{
			XmlElement prop = FindProperty(section, name, false);
			return prop == null ? null : prop.GetAttribute("value");
		}

		/// <summary>
		/// Sets property name in section, adding both when missing. StoreSettings writes it to the file.
		/// </summary>
		public void SetProperty(string section, string name, string value)
		{
			FindProperty(section, name, true).SetAttribute("value", value == null ? string.Empty : value);
		}

		/// <summary>
		/// Writes the settings to the file.
		/// </summary>
		public void StoreSettings()
		{
			_doc.Save(_path);
		}

		private XmlElement FindProperty(string section, string name, bool create)
		{
			XmlElement root = _doc.DocumentElement;
			XmlElement sect = null;
			foreach(XmlElement e in root.SelectNodes("Section"))
			{
				if(e.GetAttribute("name") == section)
				{
					sect = e;
					break;
				}
			}
			if(sect == null)
			{
				if(!create)
				{
					return null;
				}
				sect = _doc.CreateElement("Section");
				sect.SetAttribute("name", section);
				root.AppendChild(sect);
			}
			foreach(XmlElement e in sect.SelectNodes("Property"))
			{
				if(e.GetAttribute("name") == name)
				{
					return e;
				}
			}
			if(!create)
			{
				return null;
			}
			XmlElement prop = _doc.CreateElement("Property");
			prop.SetAttribute("name", name);
			sect.AppendChild(prop);
			return prop;
		}
	}
}
