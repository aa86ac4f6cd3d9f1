/*
 * Supplies culture and language name lists and applies application text.
 */
namespace FireBird_Config_Tool.Services
{
    public interface ILanguageProvider
    {
        string[] GetCultureList();
        string[] GetLanguageList();
        void SetAppText();
    }
}
