using System;
using System.Globalization;
using System.Threading;

using DRAVEVIO.Robotics.Tps.Settings;

namespace DRAVEVIO.Robotics.Tps.Globalization
{
	/// <summary>
	/// The pendant's display language, kept in the system settings (section "Language"): "name" is the
	/// culture name in use, "installed" the comma separated culture names the pendant offers. A new
	/// language takes effect when the program starts again.
	/// </summary>
	public class TpsCultureInfo
	{
		private const string Section = "Language";

		/// <summary>
		/// The culture name of the display language ("en" when none is set).
		/// </summary>
		public static string GetLanguage()
		{
			string name = new TpsFPSystemSettings(string.Empty).GetProperty(Section, "name");
			return (name == null || name == string.Empty) ? "en" : name;
		}

		/// <summary>
		/// Stores cultureName as the display language.
		/// </summary>
		public static void SetLanguage(string cultureName)
		{
			// Throws ArgumentException for a name that is no culture.
			new CultureInfo(cultureName);
			TpsFPSystemSettings settings = new TpsFPSystemSettings(string.Empty);
			settings.SetProperty(Section, "name", cultureName);
			settings.StoreSettings();
		}

		/// <summary>
		/// The culture names of the installed languages.
		/// </summary>
		public static string[] GetInstalledLanguages()
		{
			string installed = new TpsFPSystemSettings(string.Empty).GetProperty(Section, "installed");
			if(installed == null || installed.Trim() == string.Empty)
			{
				return new string[] { GetLanguage() };
			}
			string[] names = installed.Split(',');
			for(int i = 0; i < names.Length; i++)
			{
				names[i] = names[i].Trim();
			}
			return names;
		}

		/// <summary>
		/// The English name of the culture cultureName, or an empty string when it is no known culture.
		/// </summary>
		public static string GetEnglishName(string cultureName)
		{
			try
			{
				return new CultureInfo(cultureName).EnglishName;
			}
			catch(ArgumentException)
			{
				return string.Empty;
			}
		}
	}
}
