using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Production ILanguageProvider: the languages of Models.Languages; texts are applied by Util.
    /// </summary>
    public class LanguageProviderWrapper : ILanguageProvider
    {
        // Same order as Models.Languages (English, Japanese); codes match AppSetting.SelectedLanguage.
        private static readonly string[] CultureCodes = { "en", "ja" };
        private static readonly string[] LanguageNames = { "English", "日本語" };

        public string[] GetCultureList() => (string[])CultureCodes.Clone();
        public string[] GetLanguageList() => (string[])LanguageNames.Clone();
        public void SetAppText() => Util.SetAppText();
    }
}
