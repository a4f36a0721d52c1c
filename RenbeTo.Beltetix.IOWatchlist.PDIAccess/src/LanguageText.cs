/*
 * Looks up user interface strings from the StringTable resource in this assembly, in the culture
 * chosen by SetLanguage, and keeps a separate culture for formatting values.
 */
using System.Globalization;
using System.Resources;
using System.Configuration.Assemblies;
using System.Reflection;
using RenbeTo.Beltetix.Misc;

namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// This class encapsulates a resource file. The resource file contains
    /// all user interface text strings in a specified language.
    /// </summary>    
    public sealed class LanguageText
    {
        public const string VersionNumber = ".1.0.59222";

        /// <summary>
        /// Resource names resolve against this assembly, so the StringTable resources must be
        /// embedded in it.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("RenbeTo.Beltetix.IOWatchlist.PDIAccess.StringTable", typeof(LanguageText).Assembly);

        /// <summary>
        /// Stays null until SetLanguage runs; with a null culture ResourceManager uses the current
        /// UI culture.
        /// </summary>
        private static CultureInfo cultureInfo;
        /// <summary>
        /// Kept apart from the UI language, so SetLanguage does not change how values are
        /// formatted.
        /// </summary>
        private static CultureInfo formattingCulture = CultureInfo.InvariantCulture;

        private LanguageText()
        {
        }

        public static string GetString(string key)
        {
            return resourceManager.GetString(key, cultureInfo);
        }

        public static void SetLanguage(UILanguages.Language lang)
        {
            cultureInfo = new CultureInfo(UILanguages.Instance.GetCultureName(lang));
        }

        public static string GetString(string key, CultureInfo culture)
        {
            return resourceManager.GetString(key, culture);
        }

        public static CultureInfo FormattingCulture
        {
            get { return formattingCulture; }
            set { formattingCulture = value; }
        }
    }
}
