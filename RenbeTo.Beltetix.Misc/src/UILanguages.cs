using System.Globalization;

namespace RenbeTo.Beltetix.Misc
{
    /// <summary>
    /// The user-interface languages of the engineering tool and their culture names. The host
    /// reports its language as a Windows locale ID; only the primary language part of it counts,
    /// and an unknown one falls back to English.
    /// </summary>
    public sealed class UILanguages
    {
        public enum Language { English, German, French, Spanish, Italian, Chinese, Japanese }

        private static readonly UILanguages instance = new UILanguages();

        private UILanguages() { }

        public static UILanguages Instance
        {
            get { return instance; }
        }

        public Language GetLanguageByLocaleID(int localeID)
        {
            switch (localeID & 0x3FF)
            {
                case 0x07: return Language.German;
                case 0x0C: return Language.French;
                case 0x0A: return Language.Spanish;
                case 0x10: return Language.Italian;
                case 0x04: return Language.Chinese;
                case 0x11: return Language.Japanese;
                default: return Language.English;
            }
        }

        /// <summary>
        /// The neutral culture, used to pick the texts.
        /// </summary>
        public string GetCultureName(Language language)
        {
            return new CultureInfo(GetCultureNameForFormatting(language)).TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The specific culture, used to format numbers and dates.
        /// </summary>
        public string GetCultureNameForFormatting(Language language)
        {
            switch (language)
            {
                case Language.German: return "de-DE";
                case Language.French: return "fr-FR";
                case Language.Spanish: return "es-ES";
                case Language.Italian: return "it-IT";
                case Language.Chinese: return "zh-CN";
                case Language.Japanese: return "ja-JP";
                default: return "en-US";
            }
        }
    }
}
