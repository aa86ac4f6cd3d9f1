// Stand-in for the ModernWpfUI library (assembly ModernWpf), written from the program's calls.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: XmlnsPrefix("http://schemas.modernwpf.com/2019", "ui")]

namespace ModernWpf
{
    public enum ApplicationTheme
    {
        Light = 0,
        Dark = 1
    }

    /// <summary>
    /// Its properties only store values in this stub. In ModernWpf, setting ApplicationTheme or
    /// AccentColor restyles the running application.
    /// </summary>
    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        private ThemeManager()
        {
        }

        // Null until the application sets a theme.
        public ApplicationTheme? ApplicationTheme { get; set; }

        public Color? AccentColor { get; set; }
    }

    // Accent colour overrides, merged into a window's resources.
    public class ColorPaletteResources : ResourceDictionary
    {
        private static readonly string[] ShadeKeys =
        {
            "SystemAccentColorDark3", "SystemAccentColorDark2", "SystemAccentColorDark1",
            "SystemAccentColorLight1", "SystemAccentColorLight2", "SystemAccentColorLight3"
        };

        private Color? _accent;

        public Color? Accent
        {
            get => _accent;
            set
            {
                if (_accent == value) return;
                _accent = value;
                if (value is Color c)
                {
                    this["SystemAccentColor"] = c;
                    for (int i = 0; i < 3; i++)
                    {
                        // Dark1..3 blend towards black, Light1..3 towards white, 15% per step.
                        this[ShadeKeys[2 - i]] = Blend(c, Colors.Black, 0.15 * (i + 1));
                        this[ShadeKeys[3 + i]] = Blend(c, Colors.White, 0.15 * (i + 1));
                    }
                }
                else
                {
                    Remove("SystemAccentColor");
                    foreach (var key in ShadeKeys) Remove(key);
                }
            }
        }

        private static Color Blend(Color from, Color to, double amount)
        {
            byte Mix(byte a, byte b) => (byte)(a + (b - a) * amount + 0.5);
            return Color.FromArgb(from.A, Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B));
        }
    }
}

namespace ModernWpf.Controls
{
    public class Page : System.Windows.Controls.Page
    {
    }
}
