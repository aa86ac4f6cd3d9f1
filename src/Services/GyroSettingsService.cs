using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Thin wrapper over MWVM.FireBirdConfigs. Sensitivity, IMU offset and convert values are sent
    /// to the device on every real change. Stick and key-type changes are sent only while
    /// GlobalVar.EnabledConfigUpdate is set.
    /// </summary>
    public class GyroSettingsService : IGyroSettingsService
    {
        public GyroSettingsService()
        {
        }

        /// <summary>
        /// Prefers the Temp view model's MWVM, then Instance. If both are null, every property
        /// access throws NullReferenceException.
        /// </summary>
        private MainWindowViewModel MWVM => MainWindowViewModel.Temp?.MWVM ?? MainWindowViewModel.Instance;

        public int GyroSensitivityX
        {
            get { return MWVM.FireBirdConfigs.gyro_sensitivity_x; }
            set
            {
                // An unchanged value skips both the device write and the notification.
                if (MWVM.FireBirdConfigs.gyro_sensitivity_x == value) return;
                MWVM.FireBirdConfigs.gyro_sensitivity_x = value;
                MWVM.FireBirdConfigs.UpdateGyroSensitivityX();
                OnPropertyChanged(nameof(GyroSensitivityX));
            }
        }

        public int GyroSensitivityY
        {
            get { return MWVM.FireBirdConfigs.gyro_sensitivity_y; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_sensitivity_y == value) return;
                MWVM.FireBirdConfigs.gyro_sensitivity_y = value;
                MWVM.FireBirdConfigs.UpdateGyroSensitivityY();
                OnPropertyChanged(nameof(GyroSensitivityY));
            }
        }

        public int GyroSensitivityZ
        {
            get { return MWVM.FireBirdConfigs.gyro_sensitivity_z; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_sensitivity_z == value) return;
                MWVM.FireBirdConfigs.gyro_sensitivity_z = value;
                MWVM.FireBirdConfigs.UpdateGyroSensitivityZ();
                OnPropertyChanged(nameof(GyroSensitivityZ));
            }
        }

        public int GyroEnableStick
        {
            get { return MWVM.FireBirdConfigs.gyro_enable_stick; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_enable_stick == value) return;
                // The cast keeps the low byte, so 256 is stored as 0. The equality check above
                // compares the stored byte with the full int.
                MWVM.FireBirdConfigs.gyro_enable_stick = (byte)value;
                // The config field changes either way; only the device write is gated.
                if (GlobalVar.EnabledConfigUpdate)
                {
                    MWVM.FireBirdConfigs.UpdateGyroEnableStick();
                }
                OnPropertyChanged(nameof(GyroEnableStick));
            }
        }
        public int GyroEnableKeyType
        {
            get { return MWVM.FireBirdConfigs.gyro_enable_key_type; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_enable_key_type == value) return;
                // Same byte cast and write gating as GyroEnableStick.
                MWVM.FireBirdConfigs.gyro_enable_key_type = (byte)value;
                if (GlobalVar.EnabledConfigUpdate)
                {
                    MWVM.FireBirdConfigs.UpdateGyroEnableKeyType();
                }   
                OnPropertyChanged(nameof(GyroEnableKeyType));
            }
        }

        public int ImuOffsetGx
        {
            get { return MWVM.FireBirdConfigs.imu_offset_gx; }
            set
            {
                if (MWVM.FireBirdConfigs.imu_offset_gx == value) return;
                // Sent to the device unconditionally, unlike GyroEnableStick and
                // GyroEnableKeyType.
                MWVM.FireBirdConfigs.imu_offset_gx = value;
                MWVM.FireBirdConfigs.UpdateImuOffsetGx();
                OnPropertyChanged(nameof(ImuOffsetGx));
            }
        }

        public int ImuOffsetGy
        {
            get { return MWVM.FireBirdConfigs.imu_offset_gy; }
            set
            {
                if (MWVM.FireBirdConfigs.imu_offset_gy == value) return;
                MWVM.FireBirdConfigs.imu_offset_gy = value;
                MWVM.FireBirdConfigs.UpdateImuOffsetGy();
                OnPropertyChanged(nameof(ImuOffsetGy));
            }
        }

        public int ImuOffsetGz
        {
            get { return MWVM.FireBirdConfigs.imu_offset_gz; }
            set
            {
                if (MWVM.FireBirdConfigs.imu_offset_gz == value) return;
                MWVM.FireBirdConfigs.imu_offset_gz = value;
                MWVM.FireBirdConfigs.UpdateImuOffsetGz();
                OnPropertyChanged(nameof(ImuOffsetGz));
            }
        }

        public int GyroConvertSensitivityX
        {
            get { return MWVM.FireBirdConfigs.gyro_convert_sensitivity_x; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_convert_sensitivity_x == value) return;
                // Same write-through pattern as the sensitivities and offsets.
                MWVM.FireBirdConfigs.gyro_convert_sensitivity_x = value;
                MWVM.FireBirdConfigs.UpdateGyroConvertSensitivityX();
                OnPropertyChanged(nameof(GyroConvertSensitivityX));
            }
        }

        public int GyroConvertSensitivityY
        {
            get { return MWVM.FireBirdConfigs.gyro_convert_sensitivity_y; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_convert_sensitivity_y == value) return;
                MWVM.FireBirdConfigs.gyro_convert_sensitivity_y = value;
                MWVM.FireBirdConfigs.UpdateGyroConvertSensitivityY();
                OnPropertyChanged(nameof(GyroConvertSensitivityY));
            }
        }

        public int GyroConvertDeadzoneX
        {
            get { return MWVM.FireBirdConfigs.gyro_convert_deadzone_x; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_convert_deadzone_x == value) return;
                MWVM.FireBirdConfigs.gyro_convert_deadzone_x = value;
                MWVM.FireBirdConfigs.UpdateGyroConvertDeadzoneX();
                OnPropertyChanged(nameof(GyroConvertDeadzoneX));
            }
        }

        public int GyroConvertDeadzoneY
        {
            get { return MWVM.FireBirdConfigs.gyro_convert_deadzone_y; }
            set
            {
                if (MWVM.FireBirdConfigs.gyro_convert_deadzone_y == value) return;
                MWVM.FireBirdConfigs.gyro_convert_deadzone_y = value;
                MWVM.FireBirdConfigs.UpdateGyroConvertDeadzoneY();
                OnPropertyChanged(nameof(GyroConvertDeadzoneY));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the check and the call cannot
        /// null it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
