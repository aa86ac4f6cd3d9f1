/*
 * Exposes the vibration settings held by the shared configuration object at
 * GlobalVar.Main.MWVM.FireBirdConfigs as int properties for binding. Each getter returns 0 while
 * any link of that chain is null, and each setter then does nothing. On a real change a setter
 * stores the value narrowed to byte and raises PropertyChanged. Only when
 * GlobalVar.EnabledConfigUpdate is true does it then call the matching Update method on the
 * configuration object. The service keeps no state of its own besides its event.
 */
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using Livet;
using System.ComponentModel;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// 振動設定サービスの実装
    /// 単一責任の原則：振動設定のみを担当
    /// </summary>
    public class RumbleConfigurationService : IRumbleConfigurationService, INotifyPropertyChanged
    {
        /// <summary>
        /// 振動モード
        /// </summary>
        public int RumbleMode
        {
            // Read straight from the shared configuration object each time, so changes made
            // elsewhere show on the next read but raise no event from this service.
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs != null ? GlobalVar.Main.MWVM.FireBirdConfigs.rumble_mode : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    // The comparison happens before narrowing, so in the default unchecked context
                    // a value such as 300 counts as a change and is then stored as 300 mod 256 =
                    // 44.
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.rumble_mode == value) { return; }
                    GlobalVar.Main.MWVM.FireBirdConfigs.rumble_mode = (byte)value;
                    OnPropertyChanged(nameof(RumbleMode));
                    // When the flag is false the value and notification still take effect, but
                    // UpdateRumbleMode is not called; the same rule holds for every setter below.
                    if (GlobalVar.EnabledConfigUpdate) { GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRumbleMode(); }
                }
            }
        }

        /// <summary>
        /// L側のバイブレーション出力度合
        /// </summary>
        public int RumblePowerL
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs != null ? GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l == value) { return; }
                    // Same narrowing as RumbleMode: only the low 8 bits of the value are kept.
                    GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l = (byte)value;
                    OnPropertyChanged(nameof(RumblePowerL));
                    if (GlobalVar.EnabledConfigUpdate) { GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRumblePowerL(); }
                }
            }
        }

        /// <summary>
        /// R側のバイブレーション出力度合
        /// </summary>
        public int RumblePowerR
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs != null ? GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r == value) { return; }
                    GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r = (byte)value;
                    OnPropertyChanged(nameof(RumblePowerR));
                    if (GlobalVar.EnabledConfigUpdate) { GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRumblePowerR(); }
                }
            }
        }

        /// <summary>
        /// L側のバイブレーション出力度合の最小値・設定用
        /// </summary>
        public int RumblePowerMinL
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs != null ? GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l_min : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l_min == value) { return; }
                    // The minimum settings follow the same store, notify, then conditional Update
                    // order as the power settings above.
                    GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_l_min = (byte)value;
                    OnPropertyChanged(nameof(RumblePowerMinL));
                    if (GlobalVar.EnabledConfigUpdate) { GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRumblePowerMinL(); }
                }
            }
        }

        /// <summary>
        /// R側のバイブレーション出力度合の最小値・設定用
        /// </summary>
        public int RumblePowerMinR
        {
            get => GlobalVar.Main?.MWVM?.FireBirdConfigs != null ? GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r_min : 0;
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                {
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r_min == value) { return; }
                    GlobalVar.Main.MWVM.FireBirdConfigs.rumble_power_r_min = (byte)value;
                    OnPropertyChanged(nameof(RumblePowerMinR));
                    if (GlobalVar.EnabledConfigUpdate) { GlobalVar.Main.MWVM.FireBirdConfigs.UpdateRumblePowerMinR(); }
                }
            }
        }

        /// <summary>
        /// 振動設定の初期化
        /// </summary>
        public void Initialize()
        {
        }

        #region プロパティ変更通知

        /// <summary>
        /// Raised with the property name of whichever setter stored a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
