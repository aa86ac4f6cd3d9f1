/*
 * Declares the key-remapping part of a partial interface: selection indices, key names, reading
 * and writing the key map by index, its buffer, and refreshes for the key-map and gyro key-map
 * views. It extends INotifyPropertyChanged so bound views can follow changes.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    partial interface IKeyConfigurationService : INotifyPropertyChanged
    {
        // キー設定
        int KeyConfigSelectedIndex { get; set; }
        int KeyConfigHostSelectedIndex { get; set; }
        int KeyConfigSelectCmbIndex { get; set; }
        string[] KeyConfigNames { get; }
        int GetKeyMap(int index);
        /// <summary>
        /// SetKeyMap takes the value first and the index second.
        /// </summary>
        void SetKeyMap(int value, int index);

        // キーマップビュー更新
        void UpdateKeyMapView();
        void UpdateGyroKeyMapView();

        // キーマップバッファ
        int[] KeyMapBuffer { get; }
        
        // 選択状態をリセット
        void ResetSelectionState();
    }
}
