/*
 * Exposes firmware, gyro and key-mapping settings to the view by forwarding to lazily created
 * services and to the FireBirdConfigs model. Each service is created on first read, and its
 * PropertyChanged events are re-raised here under the same names, with dependent display
 * properties raised alongside. Key mappings live in FireBirdConfigs.button_remap2 at
 * [profile][host][physical slot], where the profile is KeyConfigSelectedIndex and the host comes
 * from a per-profile page array. Writes reach the device only while GlobalVar.EnabledConfigUpdate
 * is true; the view-refresh methods clear it while they nudge bound values, then restore it or
 * turn it back on.
 */
using System;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using Livet;

namespace FireBird_Config_Tool.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Only forwards to RefreshLanguageResources.
        /// </summary>
        public void RefreshAllLanguageProperties()
        {
            RefreshLanguageResources();
        }

        /// <summary>
        /// Only an instance created by this getter gets the forwarding handler; the setter stores a
        /// value as is, and a null value makes the next read create a fresh service.
        /// </summary>
        public IFirmwareUpdateService FirmwareUpdateService
        {
            get
            {
                if (_firmwareUpdateService == null)
                {
                    _firmwareUpdateService = new Services.FirmwareUpdateService();
                    _firmwareUpdateService.PropertyChanged += (sender, args) =>
                    {
                        // Every service property name is re-raised here, so bindings can use the
                        // same names on this view model.
                        RaisePropertyChanged(args.PropertyName);
                        // Version changes feed the too-low check, the warning texts and
                        // CanResetAll, so those are raised as well.
                        if (args.PropertyName == nameof(IsFWUpper) ||
                            args.PropertyName == nameof(FirmwareVersionText) ||
                            args.PropertyName == nameof(FirmwareVersionDisplayText))
                        {
                            RaisePropertyChanged(nameof(IsFirmwareVersionTooLow));
                            RaisePropertyChanged(nameof(ShouldShowFirmwareVersionWarning));
                            RaisePropertyChanged(nameof(FirmwareWarningDescriptionText));
                            RaisePropertyChanged(nameof(FirmwareWarningCurrentText));
                            RaisePropertyChanged(nameof(CanResetAll));
                        }
                        // The button label and the V3 dialog texts embed the latest version, so
                        // they are re-raised when availability or that version changes.
                        if (args.PropertyName == nameof(IsV3UpdateAvailable) ||
                            args.PropertyName == nameof(LatestV3VersionText))
                        {
                            RaisePropertyChanged(nameof(FwUpdateButtonText));
                            RaisePropertyChanged(nameof(FwUpdateV3DialogTitle));
                            RaisePropertyChanged(nameof(FwUpdateV3PromptText));
                        }
                    };
                }
                return _firmwareUpdateService;
            }
            set { _firmwareUpdateService = value; }
        }

        public string FirmwareVersionText
        {
            get { return FirmwareUpdateService.FirmwareVersionText; }
        }

        public string FirmwareVersionDisplayText
        {
            get { return FirmwareUpdateService.FirmwareVersionDisplayText; }
        }

        public bool IsFWUpper
        {
            get { return FirmwareUpdateService.IsFWUpper; }
        }

        public bool IsV3UpdateAvailable
        {
            get { return FirmwareUpdateService.IsV3UpdateAvailable; }
        }

        public string LatestV3VersionText
        {
            get { return FirmwareUpdateService.LatestV3VersionText; }
        }

        /// <summary>
        /// No event is raised here; notification arrives through the service handler above.
        /// </summary>
        public bool FwUpdateEnabled
        {
            get { return FirmwareUpdateService.FwUpdateEnabled; }
            set { FirmwareUpdateService.FwUpdateEnabled = value; }
        }

        public string FwUpdateButtonText
        {
            get
            {
                // With the default template, an available update with version "3.1" shows "Update
                // to Ver.3.1"; a blank version falls back to the plain label even when an update
                // is available.
                if (IsV3UpdateAvailable && !string.IsNullOrWhiteSpace(LatestV3VersionText))
                {
                    return string.Format(GetLocalizedText("Firmware.UpdateToV3", "Update to Ver.{0}"), LatestV3VersionText);
                }
                return GetLocalizedText("Firmware.Update", "Update firmware");
            }
        }

        public string FwUpdateV3DialogTitle
        {
            get { return GetLocalizedText("FirmwareUpdateV3.Title", "Firmware Update"); }
        }

        public string FwUpdateV3PromptText
        {
            get
            {
                string template = GetLocalizedText("FirmwareUpdateV3.Message1", "Update firmware to Ver.{0}?");
                // With a blank version, the template is returned with any {0} left in place.
                if (string.IsNullOrWhiteSpace(LatestV3VersionText))
                {
                    return template;
                }
                // A localized template without {0} is returned unchanged rather than passed to
                // string.Format.
                return template.Contains("{0}")
                    ? string.Format(template, LatestV3VersionText)
                    : template;
            }
        }

        /// <summary>
        /// These three methods forward to the service; the resulting changes come back through the
        /// handler above.
        /// </summary>
        public void CheckFirmwareUpdate()
        {
            FirmwareUpdateService.CheckForFirmwareUpdate();
        }

        public void RefreshFirmwareUpdateStatus()
        {
            FirmwareUpdateService.RefreshFirmwareUpdateStatus();
        }

        public void RefreshFirmwareVersion()
        {
            FirmwareUpdateService.RefreshFirmwareVersion();
        }

        /// <summary>
        /// Same lazy pattern as the firmware service.
        /// </summary>
        public IGyroSettingsService GyroSettingsService
        {
            get
            {
                if (_gyroSettingsService == null)
                {
                    _gyroSettingsService = new Services.GyroSettingsService();
                    _gyroSettingsService.PropertyChanged += (sender, args) =>
                    {
                        // "GyroKeyMapUpdated" is a signal, not a property: it triggers a full gyro
                        // key refresh and is not re-raised.
                        if (args.PropertyName == "GyroKeyMapUpdated")
                        {
                            GyroKeyMapViewUpdate();
                            return;
                        }
                        RaisePropertyChanged(args.PropertyName);
                    };
                }
                return _gyroSettingsService;
            }
            set { _gyroSettingsService = value; }
        }

        public bool GyroCalibrationRunning
        {
            get { return _gyroCalibrationRunning; }
            // Only BeginGyroCalibration and EndGyroCalibration change this; an equal value raises
            // nothing.
            private set
            {
                if (_gyroCalibrationRunning == value) return;
                _gyroCalibrationRunning = value;
                RaisePropertyChanged(nameof(GyroCalibrationRunning));
                // IsCalibrationInProgress and NaviEnabled are raised too, so bindings on them
                // re-read after the gyro flag changes.
                RaisePropertyChanged(nameof(IsCalibrationInProgress));
                RaisePropertyChanged(nameof(NaviEnabled));
            }
        }

        public void BeginGyroCalibration()
        {
            GyroCalibrationRunning = true;
        }

        public void EndGyroCalibration()
        {
            GyroCalibrationRunning = false;
        }

        public bool IsCalibrationInProgress
        {
            get
            {
                // True when any stick, trigger, angle-correction or gyro calibration flag is set.
                return LsCalibrationRunning
                    || RsCalibrationRunning
                    || LsAngleCorrectionRunning
                    || RsAngleCorrectionRunning
                    || LTriggerCalibrationRunning
                    || RTriggerCalibrationRunning
                    || GyroCalibrationRunning;
            }
        }

        /// <summary>
        /// The sensitivity, enable-stick and enable-key-type properties read and write the gyro
        /// service directly; notification comes through its forwarded events.
        /// </summary>
        public int GyroSensitivityX
        {
            get { return GyroSettingsService.GyroSensitivityX; }
            set { GyroSettingsService.GyroSensitivityX = value; }
        }

        public int GyroSensitivityY
        {
            get { return GyroSettingsService.GyroSensitivityY; }
            set { GyroSettingsService.GyroSensitivityY = value; }
        }

        public int GyroSensitivityZ
        {
            get { return GyroSettingsService.GyroSensitivityZ; }
            set { GyroSettingsService.GyroSensitivityZ = value; }
        }

        public int GyroEnableStick
        {
            get { return GyroSettingsService.GyroEnableStick; }
            set { GyroSettingsService.GyroEnableStick = value; }
        }

        public int GyroEnableKeyType
        {
            get { return GyroSettingsService.GyroEnableKeyType; }
            set { GyroSettingsService.GyroEnableKeyType = value; }
        }

        /// <summary>
        /// Unlike the service-backed properties, the three enable keys are stored in
        /// FireBirdConfigs and handled here.
        /// </summary>
        public int GyroEnableKey1
        {
            get { return FireBirdConfigs.gyro_enable_key_1; }
            set
            {
                // -1 is ignored, and so is a value equal to the stored one, which raises no event.
                if (value == -1) return;
                if (FireBirdConfigs.gyro_enable_key_1 == value) return;
                // The cast keeps only the low byte, so only 0 to 255 round-trip unchanged.
                FireBirdConfigs.gyro_enable_key_1 = (byte)value;
                // The local value is always updated; the device write happens only while updates
                // are enabled, but the change is raised either way.
                if (GlobalVar.EnabledConfigUpdate)
                {
                    FireBirdConfigs.UpdateGyroEnableKey1();
                }
                RaisePropertyChanged(nameof(GyroEnableKey1));
            }
        }

        /// <summary>
        /// Same rules as GyroEnableKey1, for the second enable key.
        /// </summary>
        public int GyroEnableKey2
        {
            get { return FireBirdConfigs.gyro_enable_key_2; }
            set
            {
                if (value == -1) return;
                if (FireBirdConfigs.gyro_enable_key_2 == value) return;
                FireBirdConfigs.gyro_enable_key_2 = (byte)value;
                if (GlobalVar.EnabledConfigUpdate)
                {
                    FireBirdConfigs.UpdateGyroEnableKey2();
                }
                RaisePropertyChanged(nameof(GyroEnableKey2));
            }
        }

        /// <summary>
        /// Same rules as GyroEnableKey1, for the third enable key.
        /// </summary>
        public int GyroEnableKey3
        {
            get { return FireBirdConfigs.gyro_enable_key_3; }
            set
            {
                if (value == -1) return;
                if (FireBirdConfigs.gyro_enable_key_3 == value) return;
                FireBirdConfigs.gyro_enable_key_3 = (byte)value;
                if (GlobalVar.EnabledConfigUpdate)
                {
                    FireBirdConfigs.UpdateGyroEnableKey3();
                }
                RaisePropertyChanged(nameof(GyroEnableKey3));
            }
        }

        /// <summary>
        /// The IMU offsets and the convert sensitivity and deadzone values below pass straight
        /// through to the gyro service.
        /// </summary>
        public int ImuOffsetGx
        {
            get { return GyroSettingsService.ImuOffsetGx; }
            set { GyroSettingsService.ImuOffsetGx = value; }
        }

        public int ImuOffsetGy
        {
            get { return GyroSettingsService.ImuOffsetGy; }
            set { GyroSettingsService.ImuOffsetGy = value; }
        }

        public int ImuOffsetGz
        {
            get { return GyroSettingsService.ImuOffsetGz; }
            set { GyroSettingsService.ImuOffsetGz = value; }
        }

        public int GyroConvertSensitivityX
        {
            get { return GyroSettingsService.GyroConvertSensitivityX; }
            set { GyroSettingsService.GyroConvertSensitivityX = value; }
        }

        public int GyroConvertSensitivityY
        {
            get { return GyroSettingsService.GyroConvertSensitivityY; }
            set { GyroSettingsService.GyroConvertSensitivityY = value; }
        }

        public int GyroConvertDeadzoneX
        {
            get { return GyroSettingsService.GyroConvertDeadzoneX; }
            set { GyroSettingsService.GyroConvertDeadzoneX = value; }
        }

        public int GyroConvertDeadzoneY
        {
            get { return GyroSettingsService.GyroConvertDeadzoneY; }
            set { GyroSettingsService.GyroConvertDeadzoneY = value; }
        }

        public void GyroKeyMapViewUpdate()
        {
            // Device writes stay off for the whole refresh, so the temporary values set below only
            // change FireBirdConfigs locally.
            GlobalVar.EnabledConfigUpdate = false;
            // Saved before the toggle so the real selections can be put back.
            int savedKey1 = GyroEnableKey1;
            int savedKey2 = GyroEnableKey2;
            int savedKey3 = GyroEnableKey3;
            // The name lists are raised first, so the selections that follow are matched against
            // the new names.
            RaisePropertyChanged(nameof(KeyNames));
            RaisePropertyChanged(nameof(GyroKeyNames));

            // Toggle each selection once so the bound lists pick up the new names.
            GyroEnableKey1 = GyroEnableKey1 == 0 ? 1 : 0;
            GyroEnableKey2 = GyroEnableKey2 == 0 ? 1 : 0;
            GyroEnableKey3 = GyroEnableKey3 == 0 ? 1 : 0;
            // Example: a key of 5 goes to 0 and back to 5, and a key of 0 goes to 1 and back to 0,
            // so each setter sees two real changes and raises its event both times.
            GyroEnableKey1 = savedKey1;
            GyroEnableKey2 = savedKey2;
            GyroEnableKey3 = savedKey3;
            // A final raise makes the bindings re-read the restored values.
            RaisePropertyChanged(nameof(GyroEnableKey1));
            RaisePropertyChanged(nameof(GyroEnableKey2));
            RaisePropertyChanged(nameof(GyroEnableKey3));

            // These caches are what KeyMapViewUpdateInternal compares against to decide whether a
            // forced toggle is needed.
            langBuffer = Util.IsJp();
            platformBuffer = FireBirdConfigs.platform;
            // Writes are turned on unconditionally, even if they were off before the call.
            GlobalVar.EnabledConfigUpdate = true;
        }

        /// <summary>
        /// Same lazy pattern as the other services, but the handler routes each event by name.
        /// </summary>
        public IKeyConfigurationService KeyConfigurationService
        {
            get
            {
                if (_keyConfigurationService == null)
                {
                    _keyConfigurationService = new Services.KeyConfigurationService();
                    _keyConfigurationService.PropertyChanged += (sender, args) =>
                    {
                        switch (args.PropertyName)
                        {
                            // "KeyMapUpdated" is a signal that refreshes the key-map bindings and
                            // is not re-raised.
                            case "KeyMapUpdated":
                                KeyMapViewUpdateInternal();
                                break;
                            case nameof(KeyConfigSelectedIndex):
                                RaisePropertyChanged(nameof(KeyConfigSelectedIndex));
                                break;
                            case nameof(KeyConfigHostSelectedIndex):
                                // When the service reports a new host index, the selected
                                // profile's stored page is set to its sanitized form, so each
                                // profile keeps its own host page.
                                if (KeyConfigSelectedIndex >= 0 && KeyConfigSelectedIndex < _KeyconfigSelectedPage.Length)
                                {
                                    // This reads the service's own index, not this view model's
                                    // getter, which would return the previously stored page.
                                    int hostPage = KeyConfigurationHostOrder.ClampSelectionIndex(
                                        _keyConfigurationService.KeyConfigHostSelectedIndex,
                                        UIStateManagementService.IsDS4);
                                    _KeyconfigSelectedPage[KeyConfigSelectedIndex] = hostPage;
                                }
                                RaisePropertyChanged(nameof(KeyConfigHostSelectedIndex));
                                break;
                            case nameof(KeyConfigSelectCmbIndex):
                                RaisePropertyChanged(nameof(KeyConfigSelectCmbIndex));
                                break;
                        }
                    };
                }
                return _keyConfigurationService;
            }
            set { _keyConfigurationService = value; }
        }

        public int KeyConfigSelectedIndex
        {
            get { return _KeyConfigSelectedIndex; }
            set
            {
                // -1 is ignored; it is not clamped to 0.
                if (value == -1) return;

                // Clamped into 0 to page count - 1: with 4 pages, 7 becomes 3 and -5 becomes 0;
                // with an empty page array the result is 0.
                int profileIndex = Math.Max(0, Math.Min(_KeyconfigSelectedPage.Length - 1, value));
                // Compared against the previous selection before the field is overwritten.
                bool changed = profileIndex != _KeyConfigSelectedIndex;
                _KeyConfigSelectedIndex = profileIndex;
                KeyConfigurationService.KeyConfigSelectedIndex = profileIndex;

                // Because of the clamp, this is false only when the page array is empty; the host
                // index then falls back to 0.
                if (profileIndex >= 0 && profileIndex < _KeyconfigSelectedPage.Length)
                {
                    int storedPage = _KeyconfigSelectedPage[profileIndex];
                    // The stored page is sanitized for the current controller type and written
                    // back, so later reads see the sanitized value; a rewrite also counts as a
                    // change.
                    int sanitizedPage = KeyConfigurationHostOrder.ClampSelectionIndex(storedPage, UIStateManagementService.IsDS4);
                    _KeyconfigSelectedPage[profileIndex] = sanitizedPage;
                    KeyConfigurationService.KeyConfigHostSelectedIndex = sanitizedPage;
                    changed = changed || storedPage != sanitizedPage;
                }
                else
                {
                    KeyConfigurationService.KeyConfigHostSelectedIndex = 0;
                }

                // The key map is refreshed only on a real change and only while updates are
                // enabled, so changes made with the flag off leave the bindings alone.
                if (changed && GlobalVar.EnabledConfigUpdate)
                {
                    KeyMapViewUpdate();
                }
            }
        }

        public int KeyConfigHostSelectedIndex
        {
            // This getter can change state: a stored page that differs from its sanitized form is
            // overwritten.
            get
            {
                if (KeyConfigSelectedIndex < 0 || KeyConfigSelectedIndex >= _KeyconfigSelectedPage.Length)
                {
                    // An out-of-range profile reports host page 0.
                    return 0;
                }
                int storedPage = _KeyconfigSelectedPage[KeyConfigSelectedIndex];
                int sanitizedPage = KeyConfigurationHostOrder.ClampSelectionIndex(storedPage, UIStateManagementService.IsDS4);
                if (sanitizedPage != storedPage)
                {
                    _KeyconfigSelectedPage[KeyConfigSelectedIndex] = sanitizedPage;
                }
                return sanitizedPage;
            }
            set
            {
                // -1 is ignored without touching the service.
                if (value == -1) return;

                // The sanitized value is pushed to the service even when the profile is out of
                // range or the page is unchanged.
                int sanitizedPage = KeyConfigurationHostOrder.ClampSelectionIndex(value, UIStateManagementService.IsDS4);
                bool changed = false;
                if (KeyConfigSelectedIndex >= 0 &&
                    KeyConfigSelectedIndex < _KeyconfigSelectedPage.Length &&
                    _KeyconfigSelectedPage[KeyConfigSelectedIndex] != sanitizedPage)
                {
                    _KeyconfigSelectedPage[KeyConfigSelectedIndex] = sanitizedPage;
                    changed = true;
                }
                KeyConfigurationService.KeyConfigHostSelectedIndex = sanitizedPage;
                // Only a change to the stored page refreshes the key map, and only while updates
                // are enabled.
                if (changed && GlobalVar.EnabledConfigUpdate)
                {
                    KeyMapViewUpdate();
                }
            }
        }

        public int KeyConfigSelectCmbIndex
        {
            get { return KeyConfigurationService.KeyConfigSelectCmbIndex; }
            set { KeyConfigurationService.KeyConfigSelectCmbIndex = value; }
        }

        public string[] KeyConfigNames
        {
            get { return KeyConfigurationService.KeyConfigNames; }
        }

        internal void ResetKeyConfigurationSelections()
        {
            // The previous flag is kept so writes stay off while the service and indexes are
            // reset, then it is restored.
            bool previousUpdateState = GlobalVar.EnabledConfigUpdate;
            GlobalVar.EnabledConfigUpdate = false;
            KeyConfigurationService.ResetSelectionState();
            KeyConfigurationService.KeyConfigSelectCmbIndex = 0;
            for (int i = 0; i < _KeyconfigSelectedPage.Length; i++)
            {
                // Every profile goes back to host page 0.
                _KeyconfigSelectedPage[i] = 0;
            }
            // Written to the field directly, which skips the setter's clamping, service push and
            // refresh.
            _KeyConfigSelectedIndex = 0;
            GlobalVar.EnabledConfigUpdate = previousUpdateState;

            // Raised after the flag is restored, so the bindings re-read the zeroed selections.
            RaisePropertyChanged(nameof(KeyConfigSelectedIndex));
            RaisePropertyChanged(nameof(KeyConfigHostSelectedIndex));
            RaisePropertyChanged(nameof(KeyConfigSelectCmbIndex));
            // KeyMapViewUpdate and GyroKeyMapViewUpdate both end by turning EnabledConfigUpdate
            // on, so it is on after this call whatever previousUpdateState held.
            KeyMapViewUpdate();
            GyroKeyMapViewUpdate();
        }

        /// <summary>
        /// Reads button_remap2[profile][host][physical], where GetHostIndex turns the selected page
        /// into a host index and MapLogicalToPhysicalIndex turns the logical slot into a physical
        /// one.
        /// </summary>
        private int KeyMapGet(int index)
        {
            int hostIndex = KeyConfigurationHostOrder.GetHostIndex(KeyConfigHostSelectedIndex, UIStateManagementService.IsDS4);
            // This check and the null or length checks below fall back to the cached _keyMapBuffer
            // entry for the logical slot.
            if (KeyConfigSelectedIndex < 0 || hostIndex < 0)
            {
                return _keyMapBuffer[index];
            }

            byte[][][] remapTable = FireBirdConfigs.button_remap2;
            if (remapTable == null || KeyConfigSelectedIndex >= remapTable.Length)
            {
                return _keyMapBuffer[index];
            }

            byte[][] profileMaps = remapTable[KeyConfigSelectedIndex];
            if (profileMaps == null || hostIndex >= profileMaps.Length)
            {
                return _keyMapBuffer[index];
            }

            byte[] hostMap = profileMaps[hostIndex];
            if (hostMap == null)
            {
                return _keyMapBuffer[index];
            }

            int physicalIndex = KeyConfigurationHostOrder.MapLogicalToPhysicalIndex(hostIndex, index);
            if (physicalIndex < 0)
            {
                // A negative physical slot reads as 0, not as the cached value.
                return 0;
            }
            if (physicalIndex >= hostMap.Length)
            {
                return _keyMapBuffer[index];
            }
            // Example: with profile 1, host 2, and logical slot 9 mapped to physical p, the result
            // is button_remap2[1][2][p].
            return hostMap[physicalIndex];
        }

        /// <summary>
        /// Follows the same path as KeyMapGet, but any missing level turns the write into a no-op
        /// instead of a fallback.
        /// </summary>
        private void KeyMapSet(int value, int index)
        {
            // 255 and negative values are dropped before any lookup.
            if (value == 255 || value < 0) return;

            int hostIndex = KeyConfigurationHostOrder.GetHostIndex(KeyConfigHostSelectedIndex, UIStateManagementService.IsDS4);
            if (KeyConfigSelectedIndex < 0 || hostIndex < 0) return;

            byte[][][] remapTable = FireBirdConfigs.button_remap2;
            if (remapTable == null || KeyConfigSelectedIndex >= remapTable.Length) return;

            byte[][] profileMaps = remapTable[KeyConfigSelectedIndex];
            if (profileMaps == null || hostIndex >= profileMaps.Length) return;

            byte[] hostMap = profileMaps[hostIndex];
            if (hostMap == null) return;

            int physicalIndex = KeyConfigurationHostOrder.MapLogicalToPhysicalIndex(hostIndex, index);
            if (physicalIndex < 0 || physicalIndex >= hostMap.Length) return;

            // The local table is always updated; only this one cell is sent, and only while
            // EnabledConfigUpdate is on.
            hostMap[physicalIndex] = (byte)value;
            if (GlobalVar.EnabledConfigUpdate)
            {
                FireBirdConfigs.UpdateKeyMapsV2(KeyConfigSelectedIndex, hostIndex, physicalIndex);
            }
        }

        /// <summary>
        /// Each KeyMap property binds one logical slot: face buttons 0-3, D-pad 4-7, shoulders
        /// 8-11, Plus, Minus, Home and Capture 12-15, stick clicks 16-17, stick directions 18-25
        /// and extra buttons 26-29.
        /// </summary>
        public int KeyMapA
        {
            get { return KeyMapGet(0); }
            set { KeyMapSet(value, 0); }
        }

        public int KeyMapB
        {
            get { return KeyMapGet(1); }
            set { KeyMapSet(value, 1); }
        }

        public int KeyMapX
        {
            get { return KeyMapGet(2); }
            set { KeyMapSet(value, 2); }
        }

        public int KeyMapY
        {
            get { return KeyMapGet(3); }
            set { KeyMapSet(value, 3); }
        }

        public int KeyMapL
        {
            get { return KeyMapGet(8); }
            set { KeyMapSet(value, 8); }
        }

        public int KeyMapR
        {
            get { return KeyMapGet(9); }
            set { KeyMapSet(value, 9); }
        }

        public int KeyMapZL
        {
            get { return KeyMapGet(10); }
            set { KeyMapSet(value, 10); }
        }

        public int KeyMapZR
        {
            get { return KeyMapGet(11); }
            set { KeyMapSet(value, 11); }
        }

        public int KeyMapLS
        {
            get { return KeyMapGet(16); }
            set { KeyMapSet(value, 16); }
        }

        public int KeyMapRS
        {
            get { return KeyMapGet(17); }
            set { KeyMapSet(value, 17); }
        }

        public int KeyMapPlus
        {
            get { return KeyMapGet(12); }
            set
            {
                // 255 is filtered here so ProConColorReload does not run for it; other values
                // KeyMapSet drops, such as negatives or a missing table, still trigger the reload.
                if (value == 255) return;
                KeyMapSet(value, 12);
                ProConColorReload();
            }
        }

        public int KeyMapMinus
        {
            get { return KeyMapGet(13); }
            set { KeyMapSet(value, 13); }
        }

        public int KeyMapHome
        {
            get { return KeyMapGet(14); }
            set { KeyMapSet(value, 14); }
        }

        public int KeyMapCapture
        {
            get { return KeyMapGet(15); }
            set { KeyMapSet(value, 15); }
        }

        public int KeyMapDUp
        {
            get { return KeyMapGet(4); }
            set { KeyMapSet(value, 4); }
        }

        public int KeyMapDDown
        {
            get { return KeyMapGet(5); }
            set { KeyMapSet(value, 5); }
        }

        public int KeyMapDLeft
        {
            get { return KeyMapGet(6); }
            set { KeyMapSet(value, 6); }
        }

        public int KeyMapDRight
        {
            get { return KeyMapGet(7); }
            set { KeyMapSet(value, 7); }
        }

        public int KeyMapAnalogLUp
        {
            get { return KeyMapGet(18); }
            set { KeyMapSet(value, 18); }
        }

        public int KeyMapAnalogLDown
        {
            get { return KeyMapGet(19); }
            set { KeyMapSet(value, 19); }
        }

        public int KeyMapAnalogLLeft
        {
            get { return KeyMapGet(20); }
            set { KeyMapSet(value, 20); }
        }

        public int KeyMapAnalogLRight
        {
            get { return KeyMapGet(21); }
            set { KeyMapSet(value, 21); }
        }

        public int KeyMapAnalogRUp
        {
            get { return KeyMapGet(22); }
            set { KeyMapSet(value, 22); }
        }

        public int KeyMapAnalogRDown
        {
            get { return KeyMapGet(23); }
            set { KeyMapSet(value, 23); }
        }

        public int KeyMapAnalogRLeft
        {
            get { return KeyMapGet(24); }
            set { KeyMapSet(value, 24); }
        }

        public int KeyMapAnalogRRight
        {
            get { return KeyMapGet(25); }
            set { KeyMapSet(value, 25); }
        }

        public int KeyMapExButton1
        {
            get { return KeyMapGet(26); }
            set { KeyMapSet(value, 26); }
        }

        public int KeyMapExButton2
        {
            get { return KeyMapGet(27); }
            set { KeyMapSet(value, 27); }
        }

        public int KeyMapExButton3
        {
            get { return KeyMapGet(28); }
            set { KeyMapSet(value, 28); }
        }

        public int KeyMapExButton4
        {
            get { return KeyMapGet(29); }
            set { KeyMapSet(value, 29); }
        }

        public void KeyMapViewUpdate()
        {
            // Writes stay off while labels and key maps are re-raised, so the toggles in
            // KeyMapViewUpdateInternal only change the local table.
            GlobalVar.EnabledConfigUpdate = false;
            RaisePropertyChanged(nameof(Key_A));
            RaisePropertyChanged(nameof(Key_B));
            RaisePropertyChanged(nameof(Key_X));
            RaisePropertyChanged(nameof(Key_Y));
            RaisePropertyChanged(nameof(Key_L));
            RaisePropertyChanged(nameof(Key_R));
            RaisePropertyChanged(nameof(Key_ZL));
            RaisePropertyChanged(nameof(Key_ZR));
            RaisePropertyChanged(nameof(Key_HOME));
            RaisePropertyChanged(nameof(Key_CAPTURE));
            RaisePropertyChanged(nameof(Key_PLUS));
            RaisePropertyChanged(nameof(Key_MINUS));
            RaisePropertyChanged(nameof(Key_Back1));
            RaisePropertyChanged(nameof(Key_Back2));
            RaisePropertyChanged(nameof(Key_L3));
            RaisePropertyChanged(nameof(Key_R3));
            RaisePropertyChanged(nameof(Key_BackButton));
            // The per-platform name lists are raised before the key-map values, so the selections
            // are matched against the current names.
            RaisePropertyChanged(nameof(KeyNamesPC));
            RaisePropertyChanged(nameof(KeyNamesFC));
            RaisePropertyChanged(nameof(KeyNamesSFC));
            RaisePropertyChanged(nameof(KeyNamesN64));
            RaisePropertyChanged(nameof(KeyNamesNGC));
            RaisePropertyChanged(nameof(KeyNamesPlayStation));
            RaisePropertyChanged(nameof(KeyNamesPS3));
            RaisePropertyChanged(nameof(KeyNamesSwitch));
            RaisePropertyChanged(nameof(Key_START));
            RaisePropertyChanged(nameof(Key_SELECT));
            RaisePropertyChanged(nameof(Key_CAPTURE));
            // Runs while writes are off, so its saved previous state is false and the toggle sends
            // nothing.
            KeyMapViewUpdateInternal();
            // The caches are updated after the refresh, so the next call forces a toggle only if
            // language or platform changed again.
            langBuffer = Util.IsJp();
            platformBuffer = FireBirdConfigs.platform;
            // Writes are turned on unconditionally, even if they were off before the call.
            GlobalVar.EnabledConfigUpdate = true;
        }

        private void KeyMapViewUpdateInternal()
        {
            // Returns early if the main window's configs or this view model's configs are null.
            if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null) return;
            if (FireBirdConfigs == null) return;

            bool isJapanese = Util.IsJp();
            byte currentPlatform = (byte)FireBirdConfigs.platform;

            // A forced toggle runs when the shown A value differs from the cache, or the language
            // or platform changed since the last full refresh; otherwise one raise is enough.
            if (_keyMapBuffer[0] != KeyMapA || langBuffer != isJapanese || platformBuffer != currentPlatform)
            {
                // Example: a value of 4 is set to 0 and then back to 4, with a raise after each,
                // so the binding sees a real change even when the value ends unchanged.
                int currentValue = KeyMapA;
                bool previousUpdateState = GlobalVar.EnabledConfigUpdate;
                GlobalVar.EnabledConfigUpdate = false;
                // With device writes off, KeyMapSet still changes the local table, so the original
                // value is written back straight after. If the table is absent, both sets are
                // dropped and the shown value stays the cached one. KeyMapSet drops 255, so 255 is
                // not toggled away.
                KeyMapA = currentValue == 0 ? 1 : currentValue == 255 ? 255 : 0;
                RaisePropertyChanged(nameof(KeyMapA));
                KeyMapA = currentValue;
                RaisePropertyChanged(nameof(KeyMapA));
                // The caller's flag is restored, so a call through the "KeyMapUpdated" event keeps
                // writes as they were.
                GlobalVar.EnabledConfigUpdate = previousUpdateState;
                // The cache now holds the value read from the table, which KeyMapGet uses as its
                // fallback for slot 0.
                _keyMapBuffer[0] = KeyMapA;
            }
            else
            {
                RaisePropertyChanged(nameof(KeyMapA));
            }

            // Each remaining slot goes to UpdateKeyMapProperty with its buffer index, current
            // value, property name and the same language and platform snapshot taken above.
            UpdateKeyMapProperty(1, KeyMapB, nameof(KeyMapB), isJapanese, currentPlatform);
            UpdateKeyMapProperty(2, KeyMapX, nameof(KeyMapX), isJapanese, currentPlatform);
            UpdateKeyMapProperty(3, KeyMapY, nameof(KeyMapY), isJapanese, currentPlatform);
            UpdateKeyMapProperty(8, KeyMapL, nameof(KeyMapL), isJapanese, currentPlatform);
            UpdateKeyMapProperty(9, KeyMapR, nameof(KeyMapR), isJapanese, currentPlatform);
            UpdateKeyMapProperty(10, KeyMapZL, nameof(KeyMapZL), isJapanese, currentPlatform);
            UpdateKeyMapProperty(11, KeyMapZR, nameof(KeyMapZR), isJapanese, currentPlatform);
            UpdateKeyMapProperty(4, KeyMapDUp, nameof(KeyMapDUp), isJapanese, currentPlatform);
            UpdateKeyMapProperty(5, KeyMapDDown, nameof(KeyMapDDown), isJapanese, currentPlatform);
            UpdateKeyMapProperty(6, KeyMapDLeft, nameof(KeyMapDLeft), isJapanese, currentPlatform);
            UpdateKeyMapProperty(7, KeyMapDRight, nameof(KeyMapDRight), isJapanese, currentPlatform);
            UpdateKeyMapProperty(12, KeyMapPlus, nameof(KeyMapPlus), isJapanese, currentPlatform);
            UpdateKeyMapProperty(13, KeyMapMinus, nameof(KeyMapMinus), isJapanese, currentPlatform);
            UpdateKeyMapProperty(14, KeyMapHome, nameof(KeyMapHome), isJapanese, currentPlatform);
            UpdateKeyMapProperty(15, KeyMapCapture, nameof(KeyMapCapture), isJapanese, currentPlatform);
            UpdateKeyMapProperty(16, KeyMapLS, nameof(KeyMapLS), isJapanese, currentPlatform);
            UpdateKeyMapProperty(17, KeyMapRS, nameof(KeyMapRS), isJapanese, currentPlatform);
            UpdateKeyMapProperty(18, KeyMapAnalogLUp, nameof(KeyMapAnalogLUp), isJapanese, currentPlatform);
            UpdateKeyMapProperty(19, KeyMapAnalogLDown, nameof(KeyMapAnalogLDown), isJapanese, currentPlatform);
            UpdateKeyMapProperty(20, KeyMapAnalogLLeft, nameof(KeyMapAnalogLLeft), isJapanese, currentPlatform);
            UpdateKeyMapProperty(21, KeyMapAnalogLRight, nameof(KeyMapAnalogLRight), isJapanese, currentPlatform);
            UpdateKeyMapProperty(22, KeyMapAnalogRUp, nameof(KeyMapAnalogRUp), isJapanese, currentPlatform);
            UpdateKeyMapProperty(23, KeyMapAnalogRDown, nameof(KeyMapAnalogRDown), isJapanese, currentPlatform);
            UpdateKeyMapProperty(24, KeyMapAnalogRLeft, nameof(KeyMapAnalogRLeft), isJapanese, currentPlatform);
            UpdateKeyMapProperty(25, KeyMapAnalogRRight, nameof(KeyMapAnalogRRight), isJapanese, currentPlatform);
            UpdateKeyMapProperty(26, KeyMapExButton1, nameof(KeyMapExButton1), isJapanese, currentPlatform);
            UpdateKeyMapProperty(27, KeyMapExButton2, nameof(KeyMapExButton2), isJapanese, currentPlatform);
            UpdateKeyMapProperty(28, KeyMapExButton3, nameof(KeyMapExButton3), isJapanese, currentPlatform);
            UpdateKeyMapProperty(29, KeyMapExButton4, nameof(KeyMapExButton4), isJapanese, currentPlatform);
        }
    }
}
