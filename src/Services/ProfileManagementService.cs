/*
 * Keeps the controller color presets shown in the UI and the joystick curve presets.
 * ReloadProConColors fills ProConColors with six built-in entries, labelled in Japanese or
 * English. It then calls LoadUserProConColors to read user-saved entries from
 * ./Setting/UserProConColors.json, and resets the selection to 0. Both lists share one index
 * space: built-ins come first and user entries follow, so DeviceColorList, DeviceColorLoad and
 * DeviceColorDelete all offset by ProConColors.Count. Saving or deleting a user color rewrites the
 * JSON file and raises PropertyChanged for DeviceColorList so bound views re-read it.
 */
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using MahApps.Metro.Controls;
using Livet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Text.Json;
using SharpDX.XInput;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// プロファイル管理サービスの実装
    /// 単一責任の原則：プロファイル管理のみを担当
    /// </summary>
    public class ProfileManagementService : IProfileManagementService, INotifyPropertyChanged
    {
        private int _deviceColorSelectedIndex;
        /// <summary>
        /// Index into the combined list that DeviceColorList exposes; values from
        /// ProConColors.Count upward refer to UserProConColors entries. Setting the value it
        /// already holds raises no notification.
        /// </summary>
        public int DeviceColorSelectedIndex 
        { 
            get { return _deviceColorSelectedIndex; } 
            set 
            {
                if (value == _deviceColorSelectedIndex) { return; }
                _deviceColorSelectedIndex = value;
                OnPropertyChanged(nameof(DeviceColorSelectedIndex));
            }
        }

        /// <summary>
        /// デバイスカラー一覧を取得する
        /// </summary>
        public IEnumerable<string> DeviceColorList
        {
            get
            { 
                // Rebuilt on every read from both source lists, built-ins first, so the order
                // matches the index arithmetic in DeviceColorLoad and DeviceColorDelete; each read
                // returns the same list instance with fresh contents.
                _deviceColorList.Clear(); 
                _deviceColorList.AddRange(ProConColors.Select(b => b.Name)); 
                _deviceColorList.AddRange(UserProConColors.Select(b => b.Name)); 
                return _deviceColorList;
            }
        }
        /// <summary>
        /// Backing list reused by the DeviceColorList getter; its contents reflect the two source
        /// lists as of the most recent read.
        /// </summary>
        private List<string> _deviceColorList = new List<string>();

        /// <summary>
        /// ドット絵デバイスカラー削除ボタンを押したときの処理
        /// </summary>
        public void DeviceColorDelete()
        {
            // Converts the combined index to a user-list index; e.g. with 6 built-ins and
            // selection 7 this gives 1. A negative result means a built-in preset is selected, and
            // those are never removed here.
            int index = DeviceColorSelectedIndex - ProConColors.Count;
            if (index < 0) { return; }
            UserProConColors.RemoveAt(index);
            // Steps the selection back one, e.g. from 7 to 6 with 6 built-ins, so it points at the
            // entry before the removed one.
            if (DeviceColorSelectedIndex > 0)
            {
                DeviceColorSelectedIndex--;
            }
            // ファイルに保存する
            SaveUserProConColors();
            // Raised only after the file write returns, so bound lists re-read the getter and drop
            // the removed name.
            OnPropertyChanged(nameof(DeviceColorList));
        }

        /// <summary>
        /// ドット絵デバイスカラー保存ボタンを押したときの処理
        /// </summary>
        /// <param name="body"></param>
        /// <param name="button"></param>
        /// <param name="gripL"></param>
        /// <param name="gripR"></param>
        public void DeviceColorSave(Color body, Color button, Color gripL, Color gripR)
        {
            string name = "";
            // The new entry is numbered from the current user count plus one, e.g. with two saved
            // colors the next is named "User defined 3" in English; after a deletion the number
            // follows the shortened count.
            if (Util.IsJp())
            {
                name = $"ユーザー定義{UserProConColors.Count + 1}";
            }
            else
            {
                name = $"User defined {UserProConColors.Count + 1}";
            }
            UserProConColors.Add(new ProConColor(name, body, button, gripL, gripR));
            // ファイルに保存する
            SaveUserProConColors();
            OnPropertyChanged(nameof(DeviceColorList));
        }

        /// <summary>
        /// ドット絵デバイスカラー選択が変更されたときの処理
        /// </summary>
        /// <param name="selectedIndex">選択されたインデックス</param>
        public ProConColor DeviceColorLoad(int selectedIndex)
        {
            // Indexes at or above ProConColors.Count select a user entry; e.g. 8 with 6 built-ins
            // returns UserProConColors[2]. The index must lie within the combined list, otherwise
            // the List indexer throws ArgumentOutOfRangeException.
            if (selectedIndex >= ProConColors.Count)
            {
                int userIndex = selectedIndex - ProConColors.Count;
                return UserProConColors[userIndex];
            }
            else
            {
                return ProConColors[selectedIndex];
            }
        }

        /// <summary>
        /// ユーザーProCカラー設定の保存処理
        /// 機能：ユーザー定義プロコントローラーカラー設定をJSONファイルに保存
        /// エラーハンドリング：DirectoryNotFoundException対策でファイル保存前にフォルダ存在確認
        /// </summary>
        /// <exception cref="UnauthorizedAccessException">保存先フォルダへの書き込み権限がない場合</exception>
        /// <exception cref="IOException">ファイル保存中にI/Oエラーが発生した場合</exception>
        public void SaveUserProConColors()
        {
            // The path is relative to the current working directory; creating the folder first
            // keeps File.WriteAllText from failing on a missing directory.
            if (!Directory.Exists("./Setting"))
            {
                Directory.CreateDirectory("./Setting");
            }

            // JSON保存オプションをインデントありに設定
            var options = new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true
            };

            // The whole user list is serialized, so each call replaces the file contents rather
            // than appending to them.
            string json = System.Text.Json.JsonSerializer.Serialize(UserProConColors, options);
            File.WriteAllText("./Setting/UserProConColors.json", json);
        }

        /// <summary>
        /// Replaces UserProConColors with the entries in the file. If ./Setting is missing, or the
        /// read or parse fails, the current in-memory list is written out instead, creating the
        /// file from whatever the list holds; any exception from that save is swallowed by the
        /// outer catch.
        /// </summary>
        public void LoadUserProConColors()
        {
            try
            {
                // フォルダーがなかったら作ってjsonも作る
                if (!Directory.Exists("./Setting"))
                {
                    // With no folder there is no file to read, so saving the current list creates
                    // both the folder and the file.
                    SaveUserProConColors();
                }
                else
                {
                    try
                    {
                        var colors = System.Text.Json.JsonSerializer.Deserialize<List<ProConColor>>(
                            File.ReadAllText("./Setting/UserProConColors.json"), 
                            options: default(JsonSerializerOptions)
                        );
                        // The list is cleared only after the file has been read and parsed, so a
                        // read or parse failure leaves the existing entries in place before they
                        // are saved.
                        UserProConColors.Clear();
                        UserProConColors.AddRange(colors);
                    }
                    catch (Exception)
                    {
                        // エラーが出たらデフォルト読み込み
                        SaveUserProConColors();
                    }
                }
                // Raised on both the create and load paths so views re-read DeviceColorList; it is
                // skipped when the outer catch runs.
                OnPropertyChanged(nameof(DeviceColorList));
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// ProCコントローラーカラー設定をロードする
        /// </summary>
        public void ReloadProConColors()
        {
            // Exceptions from any step, including the user-file load, are swallowed, leaving the
            // lists as filled up to the failing step.
            try
            {
                ProConColors.Clear();
                // The user list is left for LoadUserProConColors, which replaces it only once the
                // file has been read; if the file fails to read, the list is saved over it.

                if (Util.IsJp())
                {
                    ProConColors.Add(new ProConColor(
                        "ノーマル",
                        Color.FromRgb(50, 50, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(68, 68, 68),
                        Color.FromRgb(68, 68, 68)
                        ));
                    ProConColors.Add(new ProConColor(
                        "スプラトゥーン2",
                        Color.FromRgb(49, 50, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(30, 220, 0),
                        Color.FromRgb(255, 50, 120)
                        ));
                    ProConColors.Add(new ProConColor(
                        "スプラトゥーン3",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(100, 85, 245),
                        Color.FromRgb(195, 250, 5)
                        ));
                    ProConColors.Add(new ProConColor(
                        "ゼノブレイド",
                        Color.FromRgb(50, 49, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(254, 61, 42),
                        Color.FromRgb(254, 61, 42)
                        ));
                    ProConColors.Add(new ProConColor(
                        "スマブラ",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(255, 255, 255)
                        ));
                    ProConColors.Add(new ProConColor(
                        "ゼルダ",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(68, 68, 68),
                        Color.FromRgb(255, 255, 255)
                        ));
                }
                else
                {
                    ProConColors.Add(new ProConColor(
                        "Normal",
                        Color.FromRgb(50, 50, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(68, 68, 68),
                        Color.FromRgb(68, 68, 68)
                        ));
                    ProConColors.Add(new ProConColor(
                        "Splatoon 2",
                        Color.FromRgb(49, 50, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(30, 220, 0),
                        Color.FromRgb(255, 50, 120)
                        ));
                    ProConColors.Add(new ProConColor(
                        "Splatoon 3",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(100, 85, 245),
                        Color.FromRgb(195, 250, 5)
                        ));
                    ProConColors.Add(new ProConColor(
                        "Xenoblade",
                        Color.FromRgb(50, 49, 50),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(254, 61, 42),
                        Color.FromRgb(254, 61, 42)
                        ));
                    ProConColors.Add(new ProConColor(
                        "Smash Bros.",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(255, 255, 255),
                        Color.FromRgb(255, 255, 255)
                        ));
                    ProConColors.Add(new ProConColor(
                        "Zelda",
                        Color.FromRgb(45, 45, 45),
                        Color.FromRgb(230, 230, 230),
                        Color.FromRgb(68, 68, 68),
                        Color.FromRgb(255, 255, 255)
                        ));
                }
                // Loads the user entries once the built-ins are in place; this call also raises
                // the DeviceColorList notification.
                LoadUserProConColors();
                // Six built-ins were just added, so the sum is positive and the selection resets
                // to the first preset on every successful reload; the setter notifies only if the
                // index was not already 0.
                if (ProConColors.Count + UserProConColors.Count > 0)
                { 
                    DeviceColorSelectedIndex = 0;
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// プリセットカーブの1点目(p1)のx座標値を取得する
        /// </summary>
        /// <param name="curveIndex">カーブのインデックス(0-4)</param>
        /// <returns>p1のx座標値</returns>
        public int GetPresetCurveP1x(int curveIndex)
        {
            // Out-of-range indexes fall back to the points of preset 0, (30,30) and (70,70),
            // instead of throwing.
            if (curveIndex < 0 || curveIndex >= PresetJoyStickCurves.Length)
            {
                // デフォルト値（リニアカーブ）
                return 30;
            }
            // e.g. index 1 returns 60, the x of that preset's first point.
            return PresetJoyStickCurves[curveIndex].P1x;
        }

        /// <summary>
        /// プリセットカーブの1点目(p1)のy座標値を取得する
        /// </summary>
        /// <param name="curveIndex">カーブのインデックス(0-4)</param>
        /// <returns>p1のy座標値</returns>
        public int GetPresetCurveP1y(int curveIndex)
        {
            // Same fallback as for P1x; 30 is the y of preset 0's first point.
            if (curveIndex < 0 || curveIndex >= PresetJoyStickCurves.Length)
            {
                // デフォルト値（リニアカーブ）
                return 30;
            }
            return PresetJoyStickCurves[curveIndex].P1y;
        }

        /// <summary>
        /// プリセットカーブの2点目(p2)のx座標値を取得する
        /// </summary>
        /// <param name="curveIndex">カーブのインデックス(0-4)</param>
        /// <returns>p2のx座標値</returns>
        public int GetPresetCurveP2x(int curveIndex)
        {
            // 70 here and in GetPresetCurveP2y matches preset 0's second point, so the fallback
            // reproduces that curve.
            if (curveIndex < 0 || curveIndex >= PresetJoyStickCurves.Length)
            {
                // デフォルト値（リニアカーブ）
                return 70;
            }
            return PresetJoyStickCurves[curveIndex].P2x;
        }

        /// <summary>
        /// プリセットカーブの2点目(p2)のy座標値を取得する
        /// </summary>
        /// <param name="curveIndex">カーブのインデックス(0-4)</param>
        /// <returns>p2のy座標値</returns>
        public int GetPresetCurveP2y(int curveIndex)
        {
            if (curveIndex < 0 || curveIndex >= PresetJoyStickCurves.Length)
            {
                // デフォルト値（リニアカーブ）
                return 70;
            }
            // e.g. index 3 returns 95.
            return PresetJoyStickCurves[curveIndex].P2y;
        }

        #region プリセットカーブ

        /// <summary>
        /// プリセットカーブ設定
        /// </summary>
        public JoyStickCurve[] PresetJoyStickCurves { get; } = {
            new JoyStickCurve(30, 30, 70, 70),
            new JoyStickCurve(60, 30, 90, 80),
            new JoyStickCurve(30, 60, 70, 90),
            new JoyStickCurve(20, 80, 60, 95),
            new JoyStickCurve(30, 25, 70, 75)
        };

        #endregion

        #region ProCコントローラーカラー設定

        /// <summary>
        /// ProCコントローラーカラー設定
        /// </summary>
        public List<ProConColor> ProConColors { get; } = new List<ProConColor>();

        #endregion

        #region ユーザーProCコントローラーカラー設定

        /// <summary>
        /// ユーザーProCコントローラーカラー設定
        /// </summary>
        public System.Collections.Generic.List<ProConColor> UserProConColors { get; } = new System.Collections.Generic.List<ProConColor>();

        #endregion

        #region プロパティ変更通知

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised for DeviceColorSelectedIndex and DeviceColorList; the null-conditional call reads
        /// the handler once, so an unsubscribe between check and invoke does not throw.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
