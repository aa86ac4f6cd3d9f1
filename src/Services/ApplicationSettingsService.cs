/*
 * Loads and saves the application's settings as indented JSON in a settings folder, keeps the
 * current copy in memory, and applies the stored theme mode, accent colour and language to the
 * running WPF application. File, theme, dispatcher and language access go through injected
 * wrappers, and the parameterless constructor supplies the production ones. LoadSettings replaces
 * CurrentSettings on every call, so ApplyThemeFromSettings and ApplyAccentColorFromSettings
 * re-read the file rather than use the in-memory copy. Initialize needs the main window to exist,
 * because it reads the DPI scale from that window and hooks its Loaded and DpiChanged events.
 * Property changes are reported through INotifyPropertyChanged for binding.
 */
using System;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using ModernWpf;
using MetroRadiance.UI;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Service for managing application settings and theme
    /// </summary>
    public class ApplicationSettingsService : IApplicationSettingsService, INotifyPropertyChanged
    {
        private readonly IFileSystem _fileSystem;
        private readonly IThemeServiceWrapper _themeService;
        private readonly IDispatcherWrapper _dispatcher;
        private readonly ILanguageProvider _languageProvider;

        /// <summary>
        /// Backing field for CurrentSettings; null until the first load or read, when the getter
        /// fills it with defaults.
        /// </summary>
        private AppSetting _currentSettings;
        
        // For testability - default values
        private double _dpiScaleX = 1.0;
        private double _dpiScaleY = 1.0;
        /// <summary>
        /// Holds the last index written through the LanguageIndex setter so that a repeated value
        /// returns early; the getter computes its result from the settings instead of reading this
        /// field.
        /// </summary>
        private int _languageIndex = -1;

        /// <summary>
        /// Both paths are relative, so they resolve against the process's current working
        /// directory.
        /// </summary>
        private const string SettingsPath = "./Setting/AppSetting.json";
        private const string SettingsDirectory = "./Setting";
        /// <summary>
        /// Size in device-independent units that Initialize gives the main window and that
        /// WindowWidth and WindowHeight report.
        /// </summary>
        private const double BaseWindowWidth = 1050;
        private const double BaseWindowHeight = 648;

        /// <summary>
        /// Default constructor for production use
        /// </summary>
        public ApplicationSettingsService() 
            : this(new FileSystemWrapper(), new ThemeServiceWrapper(), new DispatcherWrapper(), new LanguageProviderWrapper())
        {
        }

        /// <summary>
        /// Lets tests pass fakes; a null file system throws, while a null theme, dispatcher or
        /// language wrapper falls back to the production implementation.
        /// </summary>
        public ApplicationSettingsService(
            IFileSystem fileSystem,
            IThemeServiceWrapper themeService,
            IDispatcherWrapper dispatcher,
            ILanguageProvider languageProvider)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _themeService = themeService ?? new ThemeServiceWrapper();
            _dispatcher = dispatcher ?? new DispatcherWrapper();
            _languageProvider = languageProvider ?? new LanguageProviderWrapper();
            
            try
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    _dpiScaleX = 1.0;
                    _dpiScaleY = 1.0;
                }
            }
            catch
            {
                _dpiScaleX = 1.0;
                _dpiScaleY = 1.0;
            }
        }

        #region Properties

        public AppSetting CurrentSettings
        {
            // Reading before any load creates and stores defaults without raising PropertyChanged,
            // unlike the setter.
            get => _currentSettings ?? (_currentSettings = GetDefaultSettings());
            set
            {
                _currentSettings = value;
                OnPropertyChanged(nameof(CurrentSettings));
            }
        }

        #endregion

        #region IApplicationSettingsService Implementation

        /// <summary>
        /// Returns the file's settings with a null theme, accent or language filled in, or defaults
        /// when the file is absent, unreadable, invalid JSON or the JSON literal null; in every
        /// case the result also becomes CurrentSettings.
        /// </summary>
        public AppSetting LoadSettings()
        {
            try
            {
                if (_fileSystem.FileExists(SettingsPath))
                {
                    var json = _fileSystem.ReadAllText(SettingsPath);
                    var settings = JsonSerializer.Deserialize<AppSetting>(json);

                    if (settings != null)
                    {
                        // Only null is replaced; an empty or unknown string is kept and later
                        // falls to the dark theme in ApplyTheme or the blue default in
                        // ApplyAccentColor.
                        settings.ThemeMode = settings.ThemeMode ?? "Dark";
                        settings.AccentColor = settings.AccentColor ?? "Red";
                        settings.SelectedLanguage = settings.SelectedLanguage ?? "en";

                        CurrentSettings = settings;
                        return settings;
                    }
                }
            }
            catch (Exception)
            {
                // Settings file corrupted or missing, use defaults
            }

            // Builds fresh defaults, so a failed load discards whatever CurrentSettings held
            // before.
            CurrentSettings = GetDefaultSettings();
            return CurrentSettings;
        }

        public void SaveSettings()
        {
            SaveSettings(CurrentSettings);
        }

        /// <summary>
        /// Creates the folder on first save. Any I/O or serialization failure is swallowed, and
        /// because the assignment comes after the write, CurrentSettings then keeps its old value.
        /// </summary>
        public void SaveSettings(AppSetting settings)
        {
            try
            {
                if (!_fileSystem.DirectoryExists(SettingsDirectory))
                {
                    _fileSystem.CreateDirectory(SettingsDirectory);
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(settings, options);
                _fileSystem.WriteAllText(SettingsPath, json);

                CurrentSettings = settings;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads settings first; the window steps are skipped entirely when there is no current
        /// application or main window.
        /// </summary>
        public void Initialize()
        {
            LoadSettings();

            if (Application.Current?.MainWindow != null)
            {
                var window = Application.Current.MainWindow;

                // TransformToDevice needs the window's presentation source, so an unloaded window
                // defers the same reading to its Loaded event. At 150% scaling, for example, M11
                // and M22 are both 1.5.
                if (window.IsLoaded)
                {
                    var source = PresentationSource.FromVisual(window);
                    if (source?.CompositionTarget != null)
                    {
                        DpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                        DpiScaleY = source.CompositionTarget.TransformToDevice.M22;

                        // Width and Height are device-independent, so WPF scales the 1050 by 648
                        // base size itself; the DPI values are stored for bindings rather than
                        // applied here.
                        window.Width = BaseWindowWidth;
                        window.Height = BaseWindowHeight;
                    }
                }
                else
                {
                    window.Loaded += (s, args) =>
                    {
                        var source = PresentationSource.FromVisual(window);
                        if (source?.CompositionTarget != null)
                        {
                            DpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                            DpiScaleY = source.CompositionTarget.TransformToDevice.M22;

                            window.Width = BaseWindowWidth;
                            window.Height = BaseWindowHeight;
                        }
                    };
                }

                // Keeps the scale properties current when the window moves to a monitor with a
                // different DPI.
                window.DpiChanged += (sender, e) =>
                {
                    DpiScaleX = e.NewDpi.DpiScaleX;
                    DpiScaleY = e.NewDpi.DpiScaleY;
                };
            }
        }

        /// <summary>
        /// Anything other than "Light" or "System" gives the dark theme, and "System" asks
        /// Util.IsLightTheme. The choice goes to the wrapped theme service and, when it exists, to
        /// ModernWpf's ThemeManager, so both sets of controls match. Exceptions are swallowed.
        /// </summary>
        public void ApplyTheme(string themeMode)
        {
            try
            {
                // Marshal to UI thread
                _dispatcher.Invoke(() =>
                {
                    Theme theme = themeMode == "Light" ? Theme.Light : Theme.Dark;

                    if (themeMode == "System")
                    {
                        theme = Util.IsLightTheme() ? Theme.Light : Theme.Dark;
                    }

                    _themeService.ChangeTheme(theme);

                    if (ThemeManager.Current != null)
                    {
                        ThemeManager.Current.ApplicationTheme = theme == Theme.Light ? ApplicationTheme.Light : ApplicationTheme.Dark;
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the stored accent name to a colour; unknown names and null get the same blue as
        /// "Blue". Exceptions are swallowed.
        /// </summary>
        public void ApplyAccentColor(string accentColor)
        {
            try
            {
                // Marshal to UI thread
                _dispatcher.Invoke(() =>
                {
                    var color = accentColor switch
                    {
                        "Red" => Colors.OrangeRed,
                        "Orange" => Colors.Orange,
                        "Purple" => Color.FromArgb(255, 143, 28, 255),
                        "Green" => Colors.MediumSeaGreen,
                        "Blue" => Colors.DodgerBlue,
                        _ => Colors.DodgerBlue
                    };

                    _themeService.ChangeAccent(color);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-reads the file, which also resets CurrentSettings, so in-memory changes that were not
        /// saved are replaced before the theme is applied.
        /// </summary>
        public void ApplyThemeFromSettings()
        {
            var settings = LoadSettings();
            ApplyTheme(settings.ThemeMode);
        }

        public void ApplyAccentColorFromSettings()
        {
            var settings = LoadSettings();
            ApplyAccentColor(settings.AccentColor);
        }

        public double DpiScaleX
        {
            get => _dpiScaleX;
            set
            {
                // Differences of 0.001 or less count as equal, so repeated DPI reads of the same
                // value raise no PropertyChanged.
                if (Math.Abs(_dpiScaleX - value) > 0.001)
                {
                    _dpiScaleX = value;
                    OnPropertyChanged(nameof(DpiScaleX));
                }
            }
        }

        public double DpiScaleY
        {
            get => _dpiScaleY;
            set
            {
                if (Math.Abs(_dpiScaleY - value) > 0.001)
                {
                    _dpiScaleY = value;
                    OnPropertyChanged(nameof(DpiScaleY));
                }
            }
        }

        /// <summary>
        /// Always reports the fixed base width; an assignment only raises PropertyChanged.
        /// </summary>
        public double WindowWidth
        {
            get => BaseWindowWidth;
            set
            {
                OnPropertyChanged(nameof(WindowWidth));
            }
        }

        public double WindowHeight
        {
            get => BaseWindowHeight;
            set
            {
                OnPropertyChanged(nameof(WindowHeight));
            }
        }

        public int LanguageIndex
        {
            get
            {
                try
                {
                    // Position of the saved culture code in the provider's culture list; -1 when
                    // the code is absent or the provider throws.
                    return Array.IndexOf(_languageProvider.GetCultureList(), CurrentSettings.SelectedLanguage);
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                if (value == _languageIndex) return;
                _languageIndex = value;

                // A negative value, such as -1 from a list with no selection, is recorded but
                // changes nothing; an index past the list end is also ignored and raises no
                // notification.
                if (value < 0) return;

                var cultureList = _languageProvider.GetCultureList();
                if (value < cultureList.Length)
                {
                    // Saves before reloading the app texts and view-model resources, so the new
                    // language is on disk before any UI refresh.
                    CurrentSettings.SelectedLanguage = cultureList[value];
                    SaveSettings();

                    _languageProvider.SetAppText();
                    RefreshLanguageResources();

                    OnPropertyChanged(nameof(LanguageIndex));
                }
            }
        }

        /// <summary>
        /// Display names; LanguageIndex indexes GetCultureList, not this list.
        /// </summary>
        public string[] AvailableLanguages => _languageProvider.GetLanguageList();

        public void RefreshLanguageResources()
        {
            // Does nothing until the main window and its view model exist.
            if (GlobalVar.Main?.MWVM != null)
            {
                GlobalVar.Main.MWVM.RefreshLanguageResources();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns a new instance on each call, so a caller can change the result without touching
        /// other copies.
        /// </summary>
        private AppSetting GetDefaultSettings()
        {
            return new AppSetting
            {
                SelectedLanguage = "en",
                SkipToolUpdateCheck = false,
                SkipFirmwareUpdateCheck = false,
                ThemeMode = "Dark",
                AccentColor = "Red",
                AutoConnect = true,
            };
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
