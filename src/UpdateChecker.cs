/*
 * Checks online for a newer build of this tool or of the device firmware, and when one exists
 * shows a modal prompt that can start the update. Both public checks share
 * ./Setting/AppSetting.json: if it is missing they write defaults and return without checking,
 * otherwise they return early when the matching skip flag is set. After a prompt they rewrite the
 * file so a ticked skip box persists. The firmware check needs GlobalVar.Main and its MWVM in
 * place, since the current firmware version is read from them.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;

using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Views;

namespace FireBird_Config_Tool
{
    public static class UpdateChecker
    {
        // ツールの最新版
        public static void CheckAndPromptForToolUpdate()
        {
            // Returning here before the settings step means an offline start neither creates nor
            // reads the settings file.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }
            string settingFilePath = @"./Setting/AppSetting.json";
            // 初期生成
            if (!File.Exists(settingFilePath))
            {
                // On first run the defaults are saved and the method returns, so no update check
                // happens until the next call; AutoConnect serializes as true and the unset
                // strings as null.
                var newSettings = new AppSetting {
                    SelectedLanguage = "en",
                    SkipToolUpdateCheck = false,
                };
                Directory.CreateDirectory("./Setting");
                File.WriteAllText(settingFilePath, JsonSerializer.Serialize(newSettings));
                return;
            }

            string settingJson = File.ReadAllText(settingFilePath);
            var settingData = JsonSerializer.Deserialize<AppSetting>(settingJson);
            {
                if (settingData.SkipToolUpdateCheck)
                {
                    return; // ユーザーがチェックスキップを指定している
                }
            }
            // 最新ツールバージョン取得
            int currentTool = GlobalVar.ToolVersion;
            // The latest version must be a plain decimal integer such as "105"; a string like
            // "1.0.5" or "v105" fails the parse below and the check ends quietly.
            string latestToolStr = Util.GetLatestToolVersion();
            if (string.IsNullOrEmpty(latestToolStr))
            {
                return; // 最新版が取れなかった場合はスキップ
            }

            if (!int.TryParse(latestToolStr, out var latestTool))
            {
                return;
            }

            latestTool = int.Parse(latestToolStr);
            if (latestTool == 0 || latestTool == 0)
            {
                return;
            }
            // For example, current 104 and latest 105 shows the prompt; an equal or older latest
            // version leaves the settings file untouched.
            if (latestTool > currentTool)
            {
                var updateWindow = new UpdateCheckWindow()
                {
                    Owner = GlobalVar.Main,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // ShowDialog blocks until the window closes and returns true only if the window
                // set its DialogResult to true.
                bool? result = updateWindow.ShowDialog();
                // The skip choice is kept whether the user accepted or declined the update.
                if (updateWindow.SkipCheckBoxChecked == true)
                {
                    settingData.SkipToolUpdateCheck = true; // ユーザーが今後は確認しなくていいと判断したら
                }
                if (result == true)
                {
                    Util.ConifgToolUpdate();
                }
                // 設定情報を書き込み ※ユーザーが更新しない場合でもスキップする
                File.WriteAllText(settingFilePath, JsonSerializer.Serialize(settingData));
            }
        }

        /// <summary>
        /// Strips surrounding space and a leading v or V and keeps the first token, so "
        /// v1.2.3\r\n" gives 1.2.3; an empty result or text Version rejects, such as "1" or
        /// "1.2-beta", gives null.
        /// </summary>
        private static Version ParseVersion(string verStr)
        {
            verStr = verStr.Trim().TrimStart('v', 'V');
            verStr = verStr.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

            if (string.IsNullOrEmpty(verStr))
                return null;

            try
            {
                return new Version(verStr);
            }
            catch
            {
                return null;
            }
        }

        // ファームウェアの最新版
        public static void CheckAndPromptForFirmwareUpdate()
        {
            if (GlobalVar.Main == null)
                return;
            // The firmware version is read from the view model, so this check must run after the
            // main view has finished its setup.
            if (GlobalVar.Main.MWVM == null) // ※メインViewの初期設定終了タイミングで情報取得できてるので
                return;
            if (!NetworkInterface.GetIsNetworkAvailable())
                return;

            string settingFilePath = @"./Setting/AppSetting.json";

            // 初期生成
            if (!File.Exists(settingFilePath))
            {
                var newSettings = new AppSetting {
                    SelectedLanguage = "en",
                    SkipToolUpdateCheck = false,
                    SkipFirmwareUpdateCheck = false
                };
                File.WriteAllText(settingFilePath, JsonSerializer.Serialize(newSettings));
                return;
            }
            string settingJson = File.ReadAllText(settingFilePath);
            var settingData = JsonSerializer.Deserialize<AppSetting>(settingJson);
            {
                if (settingData.SkipFirmwareUpdateCheck)
                    return; // ユーザーがチェックスキップを指定している

            }

            // 読み込んだ情報
            uint currentFw = GlobalVar.Main.MWVM.FireBirdConfigs.firmware_version;

            // 最新ファームウェア取得
            string latestFwStr = Util.GetLatestFirmwareVersion();
            if (string.IsNullOrEmpty(latestFwStr))
                return; // 最新ファームが取れなかった場合はスキップ

            // For example "0x0105" parses to 261, which is then compared with the device's current
            // version.
            int latestFw = ParseFirmwareVersion(latestFwStr);
            // Zero stands for a string that was not 0x-prefixed hex, so no prompt appears.
            if (latestFw == 0)
                return;
            if (GlobalVar.FwVersion > currentFw)
                return;
            // --- ファームウェアが最新かチェック ---
            if (latestFw > currentFw)
            {
                bool? result = null;
                // Invoke runs the dialog on the UI thread and waits for it, so result and the skip
                // flag are set before the code below reads them, even when called from a worker
                // thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    var updateWindow = new UpdateFwCheckWindow()
                    {
                        Owner = GlobalVar.Main,
                    };

                    result = updateWindow.ShowDialog();
                    if (updateWindow.SkipCheckBoxChecked == true)
                    {
                        settingData.SkipFirmwareUpdateCheck = true; // ユーザーが今後は確認しなくていいと判断したら
                    }
                });

                // FwUpdate runs on the calling thread, outside the dispatcher call.
                if (result == true)
                {
                    // ファームウェア更新をする
                    GlobalVar.Main.MWVM.FwUpdate();
                }
                // 設定情報を書き込み ※ユーザーが更新しない場合でもスキップする
                File.WriteAllText(settingFilePath, JsonSerializer.Serialize(settingData));
            }
        }

        /// <summary>
        /// Lowercases first so "0X1A" is accepted, then reads the rest as hex, giving 26; text
        /// without the prefix, a bare "0x", or more than eight hex digits returns 0.
        /// </summary>
        public static int ParseFirmwareVersion(string fwStr)
        {
            fwStr = fwStr.Trim().ToLower();
            if (fwStr.StartsWith("0x"))
            {
                fwStr = fwStr.Substring(2);
                if (int.TryParse(fwStr, System.Globalization.NumberStyles.HexNumber, null, out int fw))
                {
                    return fw;
                }
                else
                {
                    // パース失敗時は0を返す
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Downloads to a fixed root path and reports success; any exception is shown in a message
        /// box and not rethrown.
        /// </summary>
        private static void PerformFirmwareUpdate()
        {
            try
            {
                Util.Download(@"D:\");
                MessageBox.Show("ファームウェア更新が完了しました。");
            }
            catch (Exception ex)
            {
                MessageBox.Show("ファームウェア更新中にエラーが発生: " + ex.Message);
            }
        }
    }
}
