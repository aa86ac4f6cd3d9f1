/*
 * Tracks which key-map profile and host layout are selected, and reads and writes individual
 * key-map entries in the configuration's button_remap2 table. Each profile remembers its own host
 * selection. Before use, a host selection is normalized through KeyConfigurationHostOrder. The
 * normalized selection is turned into a host index, and each logical key slot is mapped to a
 * physical slot in that host's row. When the table or any index along that path is unavailable,
 * reads fall back to a local 30-entry buffer, and writes still land in that buffer. Changes to the
 * selection raise PropertyChanged and a KeyMapUpdated signal so views reload.
 */
using System;
using System.ComponentModel;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Implementation of IKeyConfigurationService
    /// Manages key mapping configuration
    /// </summary>
    partial class KeyConfigurationService : IKeyConfigurationService, INotifyPropertyChanged
    {
        /// <summary>
        /// The setter keeps this in 0 to 127, the bounds of _hostSelectionByProfile.
        /// </summary>
        private int _keyConfigSelectedIndex = 0;
        /// <summary>
        /// Holds one remembered host selection per profile, so switching profiles and back restores
        /// that profile's host choice.
        /// </summary>
        private readonly int[] _hostSelectionByProfile = new int[128];
        /// <summary>
        /// Holds the last value written to each of the 30 logical key slots; GetKeyMap returns it
        /// when the remap table cannot be reached.
        /// </summary>
        private readonly int[] _keyMapBuffer = new int[30];

        /// <summary>
        /// Gets/Sets the selected key configuration index
        /// </summary>
        public int KeyConfigSelectedIndex
        {
            get => _keyConfigSelectedIndex;
            set
            {
                // Clamps rather than rejects: 200 becomes 127, and -5 becomes 0.
                int clampedValue = Math.Max(0, Math.Min(_hostSelectionByProfile.Length - 1, value));
                if (clampedValue != _keyConfigSelectedIndex)
                {
                    _keyConfigSelectedIndex = clampedValue;
                    OnPropertyChanged(nameof(KeyConfigSelectedIndex));
                    // The host selection read back is the new profile's remembered one.
                    OnPropertyChanged(nameof(KeyConfigHostSelectedIndex));
                    // Signals views to re-read the key map, because both the profile and possibly
                    // the host row changed.
                    UpdateKeyMapView();
                }
            }
        }

        /// <summary>
        /// Gets/Sets the selected host index for PS4/DS4 variations
        /// </summary>
        public int KeyConfigHostSelectedIndex
        {
            get
            {
                // Guards the array index before using the selected profile.
                if (KeyConfigSelectedIndex < 0 || KeyConfigSelectedIndex >= _hostSelectionByProfile.Length)
                {
                    return 0;
                }

                bool isDs4 = GlobalVar.Main?.MWVM?.IsDS4 == true;
                int selection = _hostSelectionByProfile[KeyConfigSelectedIndex];
                // Normalizing on read means a selection stored under a different DS4 state is
                // corrected when it is next read.
                int normalized = KeyConfigurationHostOrder.ClampSelectionIndex(selection, isDs4);

                if (normalized != selection)
                {
                    // The corrected value is written back silently; the getter does not raise
                    // PropertyChanged.
                    _hostSelectionByProfile[KeyConfigSelectedIndex] = normalized;
                }

                return normalized;
            }
            set
            {
                if (KeyConfigSelectedIndex < 0 || KeyConfigSelectedIndex >= _hostSelectionByProfile.Length)
                {
                    return;
                }

                bool isDs4 = GlobalVar.Main?.MWVM?.IsDS4 == true;
                // The assigned value is normalized before comparison, so a value that normalizes
                // to the current one does nothing.
                int normalized = KeyConfigurationHostOrder.ClampSelectionIndex(value, isDs4);

                if (normalized != _hostSelectionByProfile[KeyConfigSelectedIndex])
                {
                    _hostSelectionByProfile[KeyConfigSelectedIndex] = normalized;
                    OnPropertyChanged(nameof(KeyConfigHostSelectedIndex));
                    // Switching host changes which remap row GetKeyMap reads, so the key map view
                    // is refreshed.
                    UpdateKeyMapView();
                }
            }
        }

        /// <summary>
        /// Gets/Sets the selected key configuration for selection
        /// </summary>
        public int KeyConfigSelectCmbIndex
        {
            get
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return 0;
                // This device-side selector is a separate value from KeyConfigSelectedIndex;
                // changing one does not change the other.
                return configs.keyconfig_selected;
            }
            set
            {
                var configs = GlobalVar.Main?.MWVM?.FireBirdConfigs;
                if (configs == null) return;

                if (configs.keyconfig_selected == value)
                    return;

                // Stored as a byte; the change is pushed through UpdateKeyMapsSelector only while
                // config updates are enabled.
                configs.keyconfig_selected = (byte)value;

                if (GlobalVar.EnabledConfigUpdate)
                {
                    configs.UpdateKeyMapsSelector();
                }
                OnPropertyChanged(nameof(KeyConfigSelectCmbIndex));
            }
        }

        /// <summary>
        /// Gets available key configuration names
        /// </summary>
        public string[] KeyConfigNames => new string[]
        {
            "1", "2", "3", "4", "5"
        };

        /// <summary>
        /// Reads a key map value maintaining host order virtualization
        /// </summary>
        public int GetKeyMap(int index)
        {
            // Only logical slots 0 to 29 are valid; any other index reads as 0.
            if (index < 0 || index >= _keyMapBuffer.Length)
            {
                return 0;
            }

            bool isDs4 = GlobalVar.Main?.MWVM?.IsDS4 == true;
            // The host index is derived from the profile's normalized host selection on every
            // call, so it reflects the current DS4 state.
            int hostIndex = KeyConfigurationHostOrder.GetHostIndex(KeyConfigHostSelectedIndex, isDs4);

            // A negative host index means there is no remap row, so the buffered value is
            // returned.
            if (KeyConfigSelectedIndex < 0 || hostIndex < 0)
            {
                return _keyMapBuffer[index];
            }

            // Reached as remap2[profile][host][physical slot]; each level is checked for null and
            // length before it is indexed.
            byte[][][] remap2 = GlobalVar.Main?.MWVM?.FireBirdConfigs?.button_remap2;
            if (remap2 == null ||
                KeyConfigSelectedIndex >= remap2.Length ||
                remap2[KeyConfigSelectedIndex] == null)
            {
                return _keyMapBuffer[index];
            }

            if (hostIndex >= remap2[KeyConfigSelectedIndex].Length ||
                remap2[KeyConfigSelectedIndex][hostIndex] == null)
            {
                return _keyMapBuffer[index];
            }

            // A logical slot can map to a different physical position depending on the host.
            int physicalIndex = KeyConfigurationHostOrder.MapLogicalToPhysicalIndex(hostIndex, index);

            if (physicalIndex < 0)
            {
                // A slot with no physical mapping reads as 0, not as the buffered value.
                return 0;
            }

            if (physicalIndex >= remap2[KeyConfigSelectedIndex][hostIndex].Length)
            {
                return _keyMapBuffer[index];
            }

            // Converts the stored byte to an int, so the result is 0 to 255.
            return remap2[KeyConfigSelectedIndex][hostIndex][physicalIndex];
        }

        /// <summary>
        /// Sets a key map value maintaining host order virtualization
        /// </summary>
        public void SetKeyMap(int value, int index)
        {
            if (index < 0 || index >= _keyMapBuffer.Length)
            {
                return;
            }

            // The buffer is updated before any check below, so it keeps the value even when the
            // remap table cannot be reached.
            _keyMapBuffer[index] = value;

            bool isDs4 = GlobalVar.Main?.MWVM?.IsDS4 == true;
            int hostIndex = KeyConfigurationHostOrder.GetHostIndex(KeyConfigHostSelectedIndex, isDs4);

            if (KeyConfigSelectedIndex < 0 || hostIndex < 0)
            {
                return;
            }

            byte[][][] remap2 = GlobalVar.Main?.MWVM?.FireBirdConfigs?.button_remap2;
            if (remap2 == null ||
                KeyConfigSelectedIndex >= remap2.Length ||
                remap2[KeyConfigSelectedIndex] == null)
            {
                return;
            }

            if (hostIndex >= remap2[KeyConfigSelectedIndex].Length ||
                remap2[KeyConfigSelectedIndex][hostIndex] == null)
            {
                return;
            }

            int physicalIndex = KeyConfigurationHostOrder.MapLogicalToPhysicalIndex(hostIndex, index);

            if (physicalIndex < 0)
            {
                return;
            }

            if (physicalIndex >= remap2[KeyConfigSelectedIndex][hostIndex].Length)
            {
                return;
            }

            // Only the low byte is stored in the table, while the buffer keeps the full int.
            remap2[KeyConfigSelectedIndex][hostIndex][physicalIndex] = (byte)value;

            if (GlobalVar.EnabledConfigUpdate)
            {
                // The profile, host and physical indices identify exactly which entry to push.
                GlobalVar.Main?.MWVM?.FireBirdConfigs?.UpdateKeyMapsV2(KeyConfigSelectedIndex, hostIndex, physicalIndex);
            }
        }

        /// <summary>
        /// Triggers UI update for key map
        /// </summary>
        public void UpdateKeyMapView()
        {
            OnPropertyChanged("KeyMapUpdated");
        }

        /// <summary>
        /// Triggers UI update for gyro key map
        /// </summary>
        public void UpdateGyroKeyMapView()
        {
            OnPropertyChanged("GyroKeyMapUpdated");
        }

        /// <summary>
        /// Gets the key map buffer for direct access
        /// </summary>
        public int[] KeyMapBuffer => _keyMapBuffer;

        /// <summary>
        /// Resets the selection state to default
        /// </summary>
        public void ResetSelectionState()
        {
            // Writes the field directly instead of going through the setter, so the notifications
            // below fire even if the index was already 0.
            _keyConfigSelectedIndex = 0;
            for (int i = 0; i < _hostSelectionByProfile.Length; i++)
            {
                // All 128 remembered host selections return to 0.
                _hostSelectionByProfile[i] = 0;
            }
            OnPropertyChanged(nameof(KeyConfigSelectedIndex));
            OnPropertyChanged(nameof(KeyConfigHostSelectedIndex));
            UpdateKeyMapView();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, raising is a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
