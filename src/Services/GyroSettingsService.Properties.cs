/*
 * Exposes the device's gyro and IMU settings as int properties with change notification, each
 * backed by a field of the shared configuration object reached through
 * GlobalVar.Main.MWVM.FireBirdConfigs. Every setter takes the same path: look up the
 * configuration, return silently if it is missing, write the converted value, call the field's
 * matching Update method only while GlobalVar.EnabledConfigUpdate is true, then raise
 * PropertyChanged. Sensitivity values are stored with an offset of 100, so the property sees a
 * signed value centred on zero. Every getter returns 0 when no configuration is loaded.
 */
using System.ComponentModel;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Implementation of IGyroSettingsService
    /// Manages gyroscope settings of the device configuration
    /// </summary>
    partial class GyroSettingsService : IGyroSettingsService, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after each successful setter write, and by UpdateGyroKeyMapView under a name that
        /// is not a property of this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising with no subscribers a no-op instead of a
            // NullReferenceException.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets/Sets GyroSensitivityX (subtract 100 from underlying array value)
        /// </summary>
        public int GyroSensitivityX
        {
            get
            {
                // The null-conditional chain yields null if Main, MWVM or FireBirdConfigs is
                // missing, so one null check covers all three.
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                // With no configuration the getter reports 0, which is the same value a stored raw
                // 100 would produce.
                if (configs == null) return 0;
                // Element 0 holds the X axis; a stored raw value of 130 reads as 30 and a raw 70
                // reads as -30.
                return configs.gyroSensitivity[0] - 100;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                // A missing configuration drops the assignment without raising PropertyChanged, so
                // bound controls keep showing their old value.
                if (configs == null) return;

                // There is no equal-value check here, so every assignment writes, may push an
                // update and notifies; property values from -100 to 155 map onto raw bytes 0 to
                // 255 and read back unchanged (for example, -20 stores 80).
                configs.gyroSensitivity[0] = (byte)(value + 100);

                // While EnabledConfigUpdate is false, only the in-memory array changes and the
                // Update call is skipped, but PropertyChanged is still raised below.
                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroSensitivity();
                }
                // Notification comes after the write so listeners that re-read the property see
                // the new value.
                OnPropertyChanged(nameof(GyroSensitivityX));
            }
        }

        /// <summary>
        /// Gets/Sets GyroSensitivityY (subtract 100 from underlying array value)
        /// </summary>
        public int GyroSensitivityY
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // Element 1 of the same array holds the Y axis, using the same offset of 100.
                return configs.gyroSensitivity[1] - 100;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                // As with X, this writes and notifies on every assignment, and every axis setter
                // calls the same UpdateGyroSensitivity method.
                configs.gyroSensitivity[1] = (byte)(value + 100);

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroSensitivity();
                }
                OnPropertyChanged(nameof(GyroSensitivityY));
            }
        }

        /// <summary>
        /// Gets/Sets GyroSensitivityZ (subtract 100 from underlying array value)
        /// </summary>
        public int GyroSensitivityZ
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // Element 2 holds the Z axis; a raw 100 reads as 0.
                return configs.gyroSensitivity[2] - 100;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                // Values from -100 to 155 read back unchanged after the offset of 100 is added and
                // stored as a byte.
                configs.gyroSensitivity[2] = (byte)(value + 100);

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroSensitivity();
                }
                OnPropertyChanged(nameof(GyroSensitivityZ));
            }
        }

        /// <summary>
        /// Gets/Sets GyroEnableStick
        /// </summary>
        public int GyroEnableStick
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.gyro_enable_stick;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                // The comparison is done on the int before casting, so assigning the current value
                // skips the write, the Update call and the notification.
                if (configs.gyro_enable_stick == value)
                    return;

                // Stored as a byte, so only values 0 to 255 read back as they were set.
                configs.gyro_enable_stick = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroEnableStick();
                }
                OnPropertyChanged(nameof(GyroEnableStick));
            }
        }

        /// <summary>
        /// Gets/Sets GyroEnableKeyType
        /// </summary>
        public int GyroEnableKeyType
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // No offset is applied; the raw stored value is returned as is.
                return configs.gyro_enable_key_type;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_enable_key_type == value)
                    return;

                // Setting a new value here calls UpdateGyroEnableKeyType, not the stick or key
                // updates.
                configs.gyro_enable_key_type = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroEnableKeyType();
                }
                OnPropertyChanged(nameof(GyroEnableKeyType));
            }
        }

        /// <summary>
        /// Gets/Sets GyroEnableKey1
        /// </summary>
        public int GyroEnableKey1
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // Key 1, key 2 and key 3 are three separate byte fields, each with its own Update
                // method.
                return configs.gyro_enable_key_1;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_enable_key_1 == value)
                    return;

                // Only values 0 to 255 read back unchanged after the byte cast.
                configs.gyro_enable_key_1 = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroEnableKey1();
                }
                OnPropertyChanged(nameof(GyroEnableKey1));
            }
        }

        /// <summary>
        /// Gets/Sets GyroEnableKey2
        /// </summary>
        public int GyroEnableKey2
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.gyro_enable_key_2;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_enable_key_2 == value)
                    return;

                configs.gyro_enable_key_2 = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroEnableKey2();
                }
                OnPropertyChanged(nameof(GyroEnableKey2));
            }
        }

        /// <summary>
        /// Gets/Sets GyroEnableKey3
        /// </summary>
        public int GyroEnableKey3
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.gyro_enable_key_3;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_enable_key_3 == value)
                    return;

                configs.gyro_enable_key_3 = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroEnableKey3();
                }
                OnPropertyChanged(nameof(GyroEnableKey3));
            }
        }

        /// <summary>
        /// Gets/Sets ImuOffsetGx
        /// </summary>
        public int ImuOffsetGx
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // IMU offsets are signed and returned without any offset, unlike the sensitivity
                // properties.
                return configs.imu_offset_gx;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.imu_offset_gx == value)
                    return;

                // Stored as a short, so values from -32768 to 32767 read back unchanged.
                configs.imu_offset_gx = (short)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateImuOffsetGx();
                }
                OnPropertyChanged(nameof(ImuOffsetGx));
            }
        }

        /// <summary>
        /// Gets/Sets ImuOffsetGy
        /// </summary>
        public int ImuOffsetGy
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.imu_offset_gy;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.imu_offset_gy == value)
                    return;

                // The Y offset follows the X pattern and pushes through UpdateImuOffsetGy.
                configs.imu_offset_gy = (short)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateImuOffsetGy();
                }
                OnPropertyChanged(nameof(ImuOffsetGy));
            }
        }

        /// <summary>
        /// Gets/Sets ImuOffsetGz
        /// </summary>
        public int ImuOffsetGz
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.imu_offset_gz;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.imu_offset_gz == value)
                    return;

                // The Z offset follows the same pattern and pushes through UpdateImuOffsetGz.
                configs.imu_offset_gz = (short)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateImuOffsetGz();
                }
                OnPropertyChanged(nameof(ImuOffsetGz));
            }
        }

        /// <summary>
        /// Gets/Sets GyroConvertSensitivityX (subtract 100 / add 100 from underlying value)
        /// </summary>
        public int GyroConvertSensitivityX
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // Uses the same offset of 100 as GyroSensitivityX; a raw 150 reads as 50.
                return configs.gyro_convert_sensitivity_x - 100;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                // The equality check is done in stored units: assigning 20 when the field already
                // holds 120 returns early without a write or notification.
                if (configs.gyro_convert_sensitivity_x == value + 100)
                    return;

                // Property values from -100 to 155 map onto raw bytes 0 to 255.
                configs.gyro_convert_sensitivity_x = (byte)(value + 100);

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroConvertSensitivityX();
                }
                OnPropertyChanged(nameof(GyroConvertSensitivityX));
            }
        }

        /// <summary>
        /// Gets/Sets GyroConvertSensitivityY (subtract 100 / add 100 from underlying value)
        /// </summary>
        public int GyroConvertSensitivityY
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.gyro_convert_sensitivity_y - 100;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                // As with X, the new value is compared after adding 100, so a repeated assignment
                // does nothing.
                if (configs.gyro_convert_sensitivity_y == value + 100)
                    return;

                configs.gyro_convert_sensitivity_y = (byte)(value + 100);

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroConvertSensitivityY();
                }
                OnPropertyChanged(nameof(GyroConvertSensitivityY));
            }
        }

        /// <summary>
        /// Gets/Sets GyroConvertDeadzoneX
        /// </summary>
        public int GyroConvertDeadzoneX
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // Deadzones are stored without an offset, unlike the convert sensitivities.
                return configs.gyro_convert_deadzone_x;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_convert_deadzone_x == value)
                    return;

                // Only values 0 to 255 read back unchanged after the byte cast.
                configs.gyro_convert_deadzone_x = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroConvertDeadzoneX();
                }
                OnPropertyChanged(nameof(GyroConvertDeadzoneX));
            }
        }

        /// <summary>
        /// Gets/Sets GyroConvertDeadzoneY
        /// </summary>
        public int GyroConvertDeadzoneY
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                return configs.gyro_convert_deadzone_y;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.gyro_convert_deadzone_y == value)
                    return;

                // The Y deadzone follows the X pattern and pushes through
                // UpdateGyroConvertDeadzoneY.
                configs.gyro_convert_deadzone_y = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateGyroConvertDeadzoneY();
                }
                OnPropertyChanged(nameof(GyroConvertDeadzoneY));
            }
        }

        /// <summary>
        /// Triggers UI update for gyro key map
        /// </summary>
        public void UpdateGyroKeyMapView()
        {
            // Listeners that need to redraw the gyro key map must match this literal name, because
            // no property called GyroKeyMapUpdated exists.
            OnPropertyChanged("GyroKeyMapUpdated");
        }
    }
}
