/*
 * Returns resource strings by key and offers a Refresh method.
 */
namespace FireBird_Config_Tool.Services
{
    public interface ILanguageResourceService
    {
        string GetResource(string key);
        void Refresh();
    }
}
