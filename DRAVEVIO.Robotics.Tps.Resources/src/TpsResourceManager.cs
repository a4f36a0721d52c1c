using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

using DRAVEVIO.Robotics.Tps.Globalization;

namespace DRAVEVIO.Robotics.Tps.Resources
{
	/// <summary>
	/// Texts and images of a pendant part. Texts come from the resource set named by the base name in the
	/// given assembly, in the pendant's display language; images are the assembly's embedded files, asked for by their file name. Without a
	/// base name the pendant's common texts and images are used.
	/// </summary>
	public class TpsResourceManager
	{
		private const string CommonBaseName = "DRAVEVIO.Robotics.Tps.Resources.strings";

		/// <summary>
		/// Images already read, by assembly and name: the same name gives the same instance.
		/// </summary>
		private static Hashtable _images = new Hashtable();

		private ResourceManager _rm;
		private Assembly _assembly;

		/// <summary>
		/// The pendant's common texts and images.
		/// </summary>
		public TpsResourceManager() : this(CommonBaseName, typeof(TpsResourceManager).Assembly)
		{
		}

		/// <summary>
		/// The texts of the resource set baseName in assembly, and its images.
		/// </summary>
		public TpsResourceManager(string baseName, Assembly assembly)
		{
			if(assembly == null)
			{
				throw new ArgumentNullException("assembly");
			}
			_assembly = assembly;
			_rm = new ResourceManager(baseName, assembly);
		}

		/// <summary>
		/// The text of key in the current UI language, or the key itself when the set has no such text.
		/// </summary>
		public string GetString(string key)
		{
			string text = null;
			try
			{
				text = _rm.GetString(key, Culture);
			}
			catch(MissingManifestResourceException)
			{
			}
			if(text == null && _assembly != typeof(TpsResourceManager).Assembly)
			{
				text = Common.GetString(key);
			}
			return text != null ? text : key;
		}

		/// <summary>
		/// The object stored under key: an image file of that name, else a resource of the set.
		/// </summary>
		public object GetObject(string key)
		{
			Image img = GetImage(key);
			if(img != null)
			{
				return img;
			}
			return _rm.GetObject(key, Culture);
		}

		/// <summary>
		/// The image embedded under the file name name, looked up in this manager's assembly and then
		/// among the common images; null when neither has it.
		/// </summary>
		public Image GetImage(string name)
		{
			Image img = ReadImage(_assembly, name);
			if(img == null && _assembly != typeof(TpsResourceManager).Assembly)
			{
				img = ReadImage(typeof(TpsResourceManager).Assembly, name);
			}
			return img;
		}

		private static TpsResourceManager _common;
		private static CultureInfo _culture;

		/// <summary>
		/// The pendant's display language as the program started with it.
		/// </summary>
		private static CultureInfo Culture
		{
			get
			{
				if(_culture == null)
				{
					try
					{
						_culture = new CultureInfo(TpsCultureInfo.GetLanguage());
					}
					catch(Exception)
					{
						_culture = CultureInfo.CurrentUICulture;
					}
				}
				return _culture;
			}
		}

		private static TpsResourceManager Common
		{
			get
			{
				if(_common == null)
				{
					_common = new TpsResourceManager();
				}
				return _common;
			}
		}

		private static Image ReadImage(Assembly assembly, string name)
		{
			if(name == null)
			{
				return null;
			}
			string key = assembly.FullName + "|" + name;
			lock(_images)
			{
				if(_images.ContainsKey(key))
				{
					return (Image)_images[key];
				}
				Image img = null;
				foreach(string res in assembly.GetManifestResourceNames())
				{
					if(string.Compare(res, name, true) == 0 || res.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
					{
						using(Stream s = assembly.GetManifestResourceStream(res))
						{
							img = new Bitmap(Image.FromStream(s));
						}
						break;
					}
				}
				_images[key] = img;
				return img;
			}
		}
	}
}
