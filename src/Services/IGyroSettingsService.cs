/*
 * Contract for gyro settings, all of them ints. It holds X/Y/Z sensitivity, the stick, key type
 * and three keys used for gyro enabling, IMU gyro offsets per axis, and X/Y sensitivity and
 * deadzone for gyro conversion. UpdateGyroKeyMapView is its only method. It extends
 * INotifyPropertyChanged so that bound controls see changes.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public interface IGyroSettingsService : INotifyPropertyChanged
    {
        // ジャイロ軸感度
        int GyroSensitivityX { get; set; }
        int GyroSensitivityY { get; set; }
        int GyroSensitivityZ { get; set; }

        // ジャイロ有効化設定
        int GyroEnableStick { get; set; }
        int GyroEnableKeyType { get; set; }
        int GyroEnableKey1 { get; set; }
        int GyroEnableKey2 { get; set; }
        int GyroEnableKey3 { get; set; }

        // IMU オフセット
        int ImuOffsetGx { get; set; }
        int ImuOffsetGy { get; set; }
        int ImuOffsetGz { get; set; }

        // ジャイロ変換感度
        int GyroConvertSensitivityX { get; set; }
        int GyroConvertSensitivityY { get; set; }

        // ジャイロ変換デッドゾーン
        int GyroConvertDeadzoneX { get; set; }
        int GyroConvertDeadzoneY { get; set; }

        // ジャイロキーマップビュー更新
        void UpdateGyroKeyMapView();
    }
}
