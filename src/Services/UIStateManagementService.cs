/*
 * Exposes platform and board flags, their Visibility forms and a few toggles as bindable
 * properties, all read fresh from the FireBirdConfigs held by GlobalVar.Main.MWVM. The read-only
 * flags never raise PropertyChanged on their own, so Initialize raises every name once to refresh
 * bindings. The toggles write into the configs and notify listeners, calling the configs' update
 * method only while GlobalVar.EnabledConfigUpdate is set.
 */
using System.ComponentModel;
using System.Windows;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Board/platform flags and UI state derived from the shared FireBirdConfigs.
    /// platform: 0 Switch Pro (NX), 1 PhobGCC, 2 GameCube (DOL), 3 DualShock 4 (JEDI).
    /// pcb_version 3 and above is the FireBird 2.0 board (full LED layout).
    /// </summary>
    public class UIStateManagementService : IUIStateManagementService
    {
        /// <summary>
        /// Masks inside the single commandEnable byte: bit 0 backs CommandEnable and bit 1 backs
        /// RemapEnable.
        /// </summary>
        private const byte CommandEnableBit = 0x01;
        private const byte RemapEnableBit = 0x02;

        private bool _appFocus;
        private bool _resetWaiting;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null-conditional at every step, so this is null until the main window, its view model
        /// and the configs all exist. The members below then fall back instead of throwing.
        /// </summary>
        private static FireBirdConfigs Configs => GlobalVar.Main?.MWVM?.FireBirdConfigs;

        /// <summary>
        /// With no configs the lifted comparison is false, so no platform matches, and IsNotDS4 and
        /// IsNotNSPro are true.
        /// </summary>
        private static bool IsPlatform(int platform) => Configs?.platform == platform;

        private static Visibility ToVisibility(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

        public bool IsDS4 => IsPlatform(3);
        public bool IsNotDS4 => !IsDS4;
        public bool IsNSPro => IsPlatform(0);
        public bool IsNotNSPro => !IsNSPro;
        public bool IsPhob => IsPlatform(1);
        public bool IsGCCPro => IsPlatform(2);
        /// <summary>
        /// Also false when no configs are loaded, so IsFB10_v is then Visible.
        /// </summary>
        public bool IsFB20 => Configs?.pcb_version >= 3;

        /// <summary>
        /// Compares with true, so a missing view model collapses the element.
        /// </summary>
        public Visibility IsFWUpper_v => ToVisibility(GlobalVar.Main?.MWVM?.IsFWUpper == true);
        public Visibility IsDS4_v => ToVisibility(IsDS4);
        public Visibility IsNotDS4_v => ToVisibility(IsNotDS4);
        public Visibility IsNSPro_v => ToVisibility(IsNSPro);
        public Visibility IsNotNSPro_v => ToVisibility(IsNotNSPro);
        public Visibility IsPhob_v => ToVisibility(IsPhob);
        public Visibility IsGCCPro_v => ToVisibility(IsGCCPro);
        public Visibility IsFB20_v => ToVisibility(IsFB20);
        public Visibility IsFB10_v => ToVisibility(!IsFB20);

        // Navigation is locked while any calibration runs.
        public bool NaviEnabled => GlobalVar.Main?.MWVM?.IsCalibrationInProgress != true;

        public bool AppFocus
        {
            get => _appFocus;
            set
            {
                // An equal value returns early, so re-setting it raises no PropertyChanged.
                if (_appFocus == value) return;
                _appFocus = value;
                OnPropertyChanged(nameof(AppFocus));
            }
        }

        public bool ResetWaiting
        {
            get => _resetWaiting;
            set
            {
                if (_resetWaiting == value) return;
                _resetWaiting = value;
                OnPropertyChanged(nameof(ResetWaiting));
            }
        }

        public bool CommandEnable
        {
            get => GetCommandBit(CommandEnableBit);
            set => SetCommandBit(CommandEnableBit, value, nameof(CommandEnable));
        }

        public bool RemapEnable
        {
            get => GetCommandBit(RemapEnableBit);
            set => SetCommandBit(RemapEnableBit, value, nameof(RemapEnable));
        }

        public bool UsbHostCheckEnable
        {
            get => Configs?.usb_host_chack_enable == 1;
            set
            {
                var configs = Configs;
                // Only a stored value of exactly 1 reads as true. Re-setting the current state
                // returns before any write or update call.
                if (configs == null || UsbHostCheckEnable == value) return;
                configs.usb_host_chack_enable = (byte)(value ? 1 : 0);
                // While EnabledConfigUpdate is false, only the local byte changes, but
                // PropertyChanged still fires.
                if (GlobalVar.EnabledConfigUpdate)
                    configs.UpdateUsbHostCheckEnable();
                OnPropertyChanged(nameof(UsbHostCheckEnable));
            }
        }

        // Raises every state name once so listeners read the current values.
        public void Initialize()
        {
            foreach (var name in new[]
            {
                nameof(IsDS4), nameof(IsNotDS4), nameof(IsNSPro), nameof(IsNotNSPro), nameof(IsPhob),
                nameof(IsGCCPro), nameof(IsFB20), nameof(IsFWUpper_v), nameof(IsDS4_v), nameof(IsNotDS4_v),
                nameof(IsNSPro_v), nameof(IsNotNSPro_v), nameof(IsPhob_v), nameof(IsGCCPro_v),
                nameof(IsFB20_v), nameof(IsFB10_v), nameof(NaviEnabled), nameof(AppFocus),
                nameof(ResetWaiting), nameof(CommandEnable), nameof(RemapEnable), nameof(UsbHostCheckEnable)
            })
                OnPropertyChanged(name);
        }

        /// <summary>
        /// Missing configs count as 0, so both flags then read false.
        /// </summary>
        private static bool GetCommandBit(byte bit) => ((Configs?.commandEnable ?? 0) & bit) != 0;

        // commandEnable holds both key-command flags; the whole byte is sent.
        private void SetCommandBit(byte bit, bool value, string propertyName)
        {
            var configs = Configs;
            if (configs == null || GetCommandBit(bit) == value) return;
            // Sets or clears only this bit and keeps the other one. For example, 0x01 with
            // RemapEnable set becomes 0x03, and clearing CommandEnable then gives 0x02.
            configs.commandEnable = (byte)(value ? configs.commandEnable | bit : configs.commandEnable & ~bit);
            if (GlobalVar.EnabledConfigUpdate)
                configs.UpdateKeyCommandEnable();
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
