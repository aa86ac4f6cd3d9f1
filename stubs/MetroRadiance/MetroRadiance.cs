// Stand-in for the MetroRadiance UI library, written from the program's calls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemes.grabacr.net/winfx/2014/controls", "MetroRadiance.UI.Controls")]

namespace MetroRadiance.UI
{
    public sealed class Theme
    {
        public static readonly Theme Dark = new Theme(Colors.White, Color.FromRgb(0x2D, 0x2D, 0x30));
        public static readonly Theme Light = new Theme(Colors.Black, Colors.White);

        private Theme(Color foreground, Color background)
        {
            Foreground = foreground;
            Background = background;
        }

        internal Color Foreground { get; }
        internal Color Background { get; }
    }

    public sealed class Accent : IEquatable<Accent>
    {
        // Before any accent is registered there is none (Color == null).
        internal static readonly Accent None = new Accent(null);

        private Accent(Color? color)
        {
            Color = color;
        }

        public Color? Color { get; }

        public static Accent FromColor(Color color) => new Accent(color);

        public bool Equals(Accent other) => other != null && Color == other.Color;
        public override bool Equals(object obj) => Equals(obj as Accent);
        public override int GetHashCode() => Color.GetHashCode();
    }

    public sealed class ThemeService : INotifyPropertyChanged
    {
        public static ThemeService Current { get; } = new ThemeService();

        private Application _app;

        private ThemeService()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Theme Theme { get; private set; } = Theme.Dark;

        public Accent Accent { get; private set; } = Accent.None;

        public void Register(Application app, Theme theme, Accent accent)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            Theme = theme ?? Theme.Dark;
            Accent = accent ?? Accent.None;
            Apply(Theme, Accent);
        }

        public void ChangeTheme(Theme theme)
        {
            if (theme == null || theme == Theme) return;
            Theme = theme;
            Apply(theme, Accent);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Theme)));
        }

        // May be called from any thread; the resource rewrite goes through the UI dispatcher.
        public void ChangeAccent(Accent accent)
        {
            if (accent == null || accent.Equals(Accent)) return;
            Accent = accent;
            Apply(Theme, accent);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Accent)));
        }

        /// <summary>
        /// Writes four resource keys directly. MetroRadiance itself switches merged theme and
        /// accent resource dictionaries.
        /// </summary>
        private void Apply(Theme theme, Accent accent)
        {
            var app = _app;
            if (app == null) return;
            Action write = () =>
            {
                var res = app.Resources;
                res["ForegroundBrushKey"] = new SolidColorBrush(theme.Foreground);
                res["BackgroundBrushKey"] = new SolidColorBrush(theme.Background);
                if (accent.Color is Color c)
                {
                    res["AccentColorKey"] = c;
                    res["AccentBrushKey"] = new SolidColorBrush(c);
                }
                else
                {
                    res.Remove("AccentColorKey");
                    res.Remove("AccentBrushKey");
                }
            };
            if (app.Dispatcher.CheckAccess()) write();
            else app.Dispatcher.BeginInvoke(write);
        }
    }
}

namespace MetroRadiance.UI.Controls
{
    /// <summary>
    /// Adds nothing to Window here, while the library's MetroWindow draws its own chrome.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
