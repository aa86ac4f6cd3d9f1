/*
 * Constructs the main window, with P/Invoke declarations for process DPI awareness, the shared
 * view model, and the ten page objects that side navigation switches between. The constructor's
 * order matters: per-monitor DPI awareness is set first, and GlobalVar.Main is assigned before any
 * page exists. MWVM is then created and bound before the pages are built, because the key-map and
 * rumble page constructors read GlobalVar.Main.MWVM. Pages are created one by one with DoEvents
 * between them. The final call to NaviView_OnSelectionChanged then shows the initially selected
 * page.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.ViewModels;
using ModernWpf;
using ModernWpf.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Native entry points for setting the process DPI mode; of these, only
        /// SetProcessDpiAwarenessContext is called in this file.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT dpiFlag);

        public enum DPI_AWARENESS_CONTEXT
        {
            DPI_AWARENESS_CONTEXT_UNAWARE = 16,
            DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = 17,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = 18,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = 34
        }

        [DllImport("SHCore.dll", SetLastError = true)]
        internal static extern bool SetProcessDpiAwareness(PROCESS_DPI_AWARENESS awareness);

        public enum PROCESS_DPI_AWARENESS
        {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }

        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();

        /// <summary>
        /// ViewModelを取得/設定します。
        /// </summary>
        public MainWindowViewModel MWVM { get; set; }

        /// <summary>
        /// Slots 0–9 hold the page instances that navigation indices select: 0 StickCalibration, 1
        /// ColorMap, 2 KeyMap, 3 Rumble, 4 SnapbackFilter, 5 DeviceMode, 6 StickAngleCalibration, 7
        /// StickAdvanceCalibration, 8 Gyro, 9 TriggerSettings.
        /// </summary>
        private object[] _pageObjects = new object[10];

        /// <summary>
        /// Maps short keys to page types; its order differs from the slot order of _pageObjects.
        /// </summary>
        private Dictionary<string, Type> _pages = new Dictionary<string, Type>
        {
            { "stick", typeof(StickCalibrationPage) },
            { "angle", typeof(StickAngleCalibrationPage) },
            { "curve", typeof(StickAdvanceCalibrationPage) },
            { "gyro", typeof(GyroPage) },
            { "led", typeof(ColorMapPage) },
            { "keymap", typeof(KeyMapPage) },
            { "rumble", typeof(RumblePage) },
            { "snapback", typeof(SnapbackFilterPage) },
            { "usb", typeof(DeviceModePage) },
            { "trigger", typeof(TriggerSettingsPage) }
        };

        public MainWindow()
        {
            // Called before InitializeComponent so the window is created under per-monitor DPI
            // awareness; Windows applies this mode to windows created after the call.
            SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
            UpdateChecker.CheckAndPromptForToolUpdate();
            GlobalVar.Main = this;
            GlobalVar.EnabledConfigUpdate = false;
            InitializeComponent();
            DoEvents();

            // テーマとカラーパレットの初期化
            ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
            ThemeManager.Current.AccentColor = Colors.Green;
            // The palette is merged only if absent, so it appears once in the window's resources.
            if (!Resources.MergedDictionaries.Contains(App.ColorPalette))
            {
                Resources.MergedDictionaries.Add(App.ColorPalette);
            }
            App.ColorPalette.Accent = Colors.Blue;

            // 設定ファイル読み込み
            MWVM = new MainWindowViewModel();
            // Applied after the fixed defaults above, so saved settings can replace them.
            MWVM.ApplyThemeFromSettings();
            this.DataContext = MWVM;

            MWVM.RefreshLanguageResources();
            GlobalVar.EnabledConfigUpdate = true;

            BuildLanguageMenu();

            // Each DoEvents between constructions lets queued dispatcher work run before the next
            // page is built.
            _pageObjects[0] = new StickCalibrationPage();
            DoEvents();
            _pageObjects[1] = new ColorMapPage();
            DoEvents();
            _pageObjects[2] = new KeyMapPage();
            DoEvents();
            _pageObjects[3] = new RumblePage();
            DoEvents();
            _pageObjects[4] = new SnapbackFilterPage();
            DoEvents();
            _pageObjects[5] = new DeviceModePage();
            DoEvents();
            _pageObjects[6] = new StickAngleCalibrationPage();
            DoEvents();
            _pageObjects[7] = new StickAdvanceCalibrationPage();
            DoEvents();
            _pageObjects[8] = new GyroPage();
            DoEvents();
            _pageObjects[9] = new TriggerSettingsPage();
            // Null arguments are fine because the handler reads NaviView directly; with no item
            // selected it shows slot 0.
            NaviView_OnSelectionChanged(null, null);
        }
    }
}
