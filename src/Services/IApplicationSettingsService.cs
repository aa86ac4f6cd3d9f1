/*
 * Contract for a service that holds the current AppSetting, loads and saves it, and applies theme
 * and accent either from explicit strings or from the stored settings. It also exposes DPI scale,
 * window size and language selection, and it extends INotifyPropertyChanged so that bound views
 * can track changes to these values.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    public interface IApplicationSettingsService : INotifyPropertyChanged
    {
        // 設定管理
        AppSetting CurrentSettings { get; set; }
        AppSetting LoadSettings();
        void SaveSettings();
        void SaveSettings(AppSetting settings);

        // テーマ管理
        void Initialize();
        void ApplyTheme(string themeMode);
        void ApplyAccentColor(string accentColor);
        void ApplyThemeFromSettings();
        void ApplyAccentColorFromSettings();

        // DPIスケール
        double DpiScaleX { get; set; }
        double DpiScaleY { get; set; }

        // Window サイズ
        double WindowWidth { get; set; }
        double WindowHeight { get; set; }

        // 言語リソース
        int LanguageIndex { get; set; }
        string[] AvailableLanguages { get; }
        void RefreshLanguageResources();
    }
}
