/*
 * Dialog for application preferences kept as JSON in ./Setting/AppSetting.json. The constructor
 * loads the file, creating it with defaults if it is absent, copies the flags and theme into
 * private fields and shows them in check boxes and radio buttons. Change handlers update only
 * those fields, and nothing is written until OK copies them back into the loaded AppSetting, saves
 * it indented and asks the main view model to reapply the theme. Cancel discards the fields. An
 * overlay helper is created once the content is rendered and disposed when the window closes.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Views
{
    public partial class AppSettingWindow
    {
        /// <summary>
        /// OK writes the fields back into this loaded object, so properties without a control here,
        /// such as SelectedLanguage, are saved with the values read from the file.
        /// </summary>
        private AppSetting _tempSetting; // 一時保存用の設定
        private bool _skipTool;          // Toolアップデート確認スキップフラグ
        private bool _skipFirmware;      // Firmwareアップデート確認スキップフラグ
        private bool _autoConnect;       // 自動接続フラグ

        private string _selectedTheme;
        private string _selectedAccentColor;

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Created only after the content is first rendered, for this window, with a thickness
            // of 10 and a colour whose alpha is 1, which is almost fully transparent.
            _overlayManager = new OverlayManager(
                this,
                thickness: 10,
                overlayColor: Color.FromArgb(1, 0, 0, 0)
            );
        }

        /// <summary>
        /// ウィンドウが閉じられる際にオーバーレイを自動削除
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The null check covers a window that closes before its content is rendered, when no
            // overlay exists yet.
            _overlayManager?.Dispose();
            base.OnClosed(e);
        }

        private OverlayManager _overlayManager;

        public AppSettingWindow()
        {
            InitializeComponent();

            // DataContext に MainWindowViewModel を設定（見た目はテーマバインドの都合で維持）
            if (GlobalVar.Main?.MWVM != null)
            {
                DataContext = GlobalVar.Main.MWVM;
            }

            // 1. AppSetting.json から設定を読み込む
            _tempSetting = LoadSetting();

            // 2. メンバ変数を JSON の値で初期化
            _skipTool = _tempSetting.SkipToolUpdateCheck;
            _skipFirmware = _tempSetting.SkipFirmwareUpdateCheck;
            _autoConnect = _tempSetting.AutoConnect;

            // 3. 画面の CheckBox に反映
            CheckSkipTool.IsChecked = _skipTool;
            CheckSkipFirmware.IsChecked = _skipFirmware;
            AutoConnect.IsChecked = _autoConnect;

            // テーマ設定
            _selectedTheme = _tempSetting.ThemeMode ?? "Dark";
            _selectedAccentColor = _tempSetting.AccentColor ?? "Red";

            // UIの初期化
            RadioLight.IsChecked = (_selectedTheme == "Light");
            RadioDark.IsChecked = (_selectedTheme == "Dark");
            RadioSystem.IsChecked = (_selectedTheme == "System");
        }

        /// <summary>
        /// Paths are relative, so they resolve against the process's current working directory.
        /// There are three outcomes. A missing file is created with defaults (language en, neither
        /// update check skipped, auto-connect on, System theme, Blue accent) and returned. An
        /// existing file is deserialized, with a null result or missing theme fields replaced by
        /// defaults. Any exception shows a message and returns defaults without touching the file.
        /// </summary>
        private AppSetting LoadSetting()
        {
            try
            {
                // ディレクトリが存在しない場合は作成
                if (!Directory.Exists("./Setting"))
                {
                    Directory.CreateDirectory("./Setting");
                }

                string filePath = "./Setting/AppSetting.json";
                if (!File.Exists(filePath))
                {
                    // なければデフォルト設定を作り、ファイルに書き込んでおく
                    var defaultSetting = new AppSetting
                    {
                        SelectedLanguage          = "en",
                        SkipFirmwareUpdateCheck   = false,
                        SkipToolUpdateCheck       = false,
                        AutoConnect               = true,
                        ThemeMode                = "System",
                        AccentColor              = "Blue"
                    };
                    // This first write is unindented, unlike SaveSetting, but both forms are read
                    // back by the same Deserialize call.
                    File.WriteAllText(filePath, JsonSerializer.Serialize(defaultSetting));
                    return defaultSetting;
                }
                else
                {
                    var text = File.ReadAllText(filePath);
                    // A file holding the JSON literal null yields null here rather than throwing;
                    // malformed text throws and lands in the catch below.
                    var setting = JsonSerializer.Deserialize<AppSetting>(text);

                    // デシリアライズに失敗した場合は、デフォルト値
                    if (setting == null)
                    {
                        setting = new AppSetting
                        {
                            SelectedLanguage          = "en",
                            SkipFirmwareUpdateCheck   = false,
                            SkipToolUpdateCheck       = false,
                            AutoConnect               = true,
                            ThemeMode                = "System",
                            AccentColor              = "Blue"
                        };
                    }

                    // 新しく追加したプロパティ対応(存在しなければデフォルトを入れる)
                    if (setting.ThemeMode == null)
                    {
                        setting.ThemeMode = "System";
                    }
                    if (setting.AccentColor == null)
                    {
                        setting.AccentColor = "Blue";
                    }

                    return setting;
                }
            }
            catch (Exception ex)
            {
                // 何らかの理由で失敗した場合、デフォルト値を返す
                MessageBox.Show("設定ファイルの読み込み時にエラーが発生しました:\n" + ex.Message);
                return new AppSetting
                {
                    SelectedLanguage          = "en",
                    SkipFirmwareUpdateCheck   = false,
                    SkipToolUpdateCheck       = false,
                    AutoConnect               = true,
                    ThemeMode                = "System",
                    AccentColor              = "Blue"
                };
            }
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // 一時保存した設定に反映
            _tempSetting.SkipToolUpdateCheck    = _skipTool;
            _tempSetting.SkipFirmwareUpdateCheck = _skipFirmware;
            _tempSetting.AutoConnect            = _autoConnect;
            _tempSetting.ThemeMode             = _selectedTheme;
            _tempSetting.AccentColor           = _selectedAccentColor;

            // JSON ファイルに保存
            SaveSetting(_tempSetting);
            
            // テーマ設定を適用
            GlobalVar.Main.MWVM.ApplyThemeFromSettings();

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Write errors are caught and ignored, so the caller cannot tell whether the file changed.
        /// </summary>
        private void SaveSetting(AppSetting setting)
        {
            try
            {
                string filePath = "./Setting/AppSetting.json";
                var jsonString = JsonSerializer.Serialize(setting, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(filePath, jsonString);
            }
            catch (Exception)
            {
            }
        }

        private void CheckSkipTool_Checked(object sender, RoutedEventArgs e)
        {
            // Comparing with true maps both unchecked and indeterminate (null) states to false.
            _skipTool = CheckSkipTool.IsChecked == true;
        }

        private void CheckSkipFirmware_Checked(object sender, RoutedEventArgs e)
        {
            _skipFirmware = CheckSkipFirmware.IsChecked == true;
        }

        /// <summary>
        /// Reads all three buttons instead of the sender, so the result does not depend on which
        /// button raised the event; with none checked it falls back to System.
        /// </summary>
        private void RadioTheme_Checked(object sender, RoutedEventArgs e)
        {
            // どの RadioButton が選ばれたかを判定
            if (RadioLight.IsChecked == true)
            {
                _selectedTheme = "Light";
            }
            else if (RadioDark.IsChecked == true)
            {
                _selectedTheme = "Dark";
            }
            else
            {
                _selectedTheme = "System";
            }
        }

        private void AutoConnect_OnChecked(object sender, RoutedEventArgs e)
        {
            _autoConnect = AutoConnect.IsChecked == true;
        }
    }
}
