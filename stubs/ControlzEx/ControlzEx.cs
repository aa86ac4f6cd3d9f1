// Stand-in for the ControlzEx theming library, written from the program's calls.
using System;
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        private ThemeManager()
        {
        }

        // The program passes a colour as "#AARRGGBB"; it becomes the app's accent colour and brush.
        public void ChangeThemeColorScheme(Application app, string colorScheme)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            var color = (Color)ColorConverter.ConvertFromString(colorScheme);
            app.Resources["AccentColor"] = color;
            app.Resources["AccentBrush"] = new SolidColorBrush(color);
        }
    }
}
