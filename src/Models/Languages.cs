/*
 * Selectable interface languages; English is 0 and Japanese is 1.
 */
namespace FireBird_Config_Tool.Models
{
    public enum Languages
    {
        English,
        Japanese
    }
}
