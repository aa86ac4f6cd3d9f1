using System.Windows.Media;
using MetroRadiance.UI;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Production IThemeServiceWrapper: forwards to MetroRadiance's shared ThemeService.
    /// </summary>
    public class ThemeServiceWrapper : IThemeServiceWrapper
    {
        public void ChangeTheme(Theme theme) => ThemeService.Current.ChangeTheme(theme);
        public void ChangeAccent(Color color) => ThemeService.Current.ChangeAccent(Accent.FromColor(color));
    }
}
