/*
 * Exposes device-dependent UI state and edits analog and rapid trigger settings by reading and
 * writing 16-bit little-endian fields in the byte arrays of FireBirdConfigs. Display flags and
 * command switches pass through to a lazily created UI state service, whose change notifications
 * are re-raised on this view model. Millimetre properties convert between stored raw steps and
 * display values through one unit per platform and one display step. Each setter changes the
 * bytes, pushes them to the device when config updates are enabled and firmware allows, then
 * raises its own and its dependent property names. Calibration runs as Begin, then
 * TrackTriggerCalibrationSample for each sample, then Complete, which applies or discards the min
 * and max it collected.
 */
namespace FireBird_Config_Tool.ViewModels
{
    using System;
using System.Windows;
    using FireBird_Config_Tool.Services;
    using Livet;
    using System.Windows.Media;

    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Selects the left or right trigger, which chooses the byte offsets and property names
        /// used by the helpers below.
        /// </summary>
        private enum TriggerSlot
        {
            Left,
            Right
        }

        /// <summary>
        /// Picks the top or bottom dead zone field within a trigger's analog block.
        /// </summary>
        private enum AnalogDistanceKind
        {
            Top,
            Bottom
        }

        /// <summary>
        /// Picks one of four 2-byte fields in a trigger's rapid block, at offsets 0, 2, 4 and 6 in
        /// the order listed.
        /// </summary>
        private enum RapidDistanceKind
        {
            Actuation,
            DownSensitivity,
            UpSensitivity,
            BottomDeadZone
        }

        public IUIStateManagementService UIStateManagementService
        {
            get
            {
                // The service is created on first read, and every pass-through property below goes
                // through this getter.
                if (_uiStateManagementService == null)
                {
                    _uiStateManagementService = new UIStateManagementService();
                    // Forwards each service property change under the same name, which works
                    // because the pass-through properties here share their names with the
                    // service's properties.
                    _uiStateManagementService.PropertyChanged += (sender, args) =>
                    {
                        RaisePropertyChanged(args.PropertyName);
                        // The tournament hint texts depend on the device flags, so they are
                        // refreshed whenever one of these four changes.
                        if (args.PropertyName == "IsDS4" || args.PropertyName == "IsNotDS4" ||
                            args.PropertyName == "IsDS4_v" || args.PropertyName == "IsNotDS4_v")
                        {
                            RaisePropertyChanged("TournamentToggleHintText");
                            RaisePropertyChanged("TournamentToggleHintTooltip");
                        }
                    };
                    // Called after the handler is attached, so any notifications raised during
                    // Initialize already reach the view.
                    _uiStateManagementService.Initialize();
                }
                return _uiStateManagementService;
            }
            // An instance assigned here is used as is; the forwarding handler is attached only to
            // the instance the getter creates.
            set { _uiStateManagementService = value; }
        }

        public bool IsDS4 => UIStateManagementService.IsDS4;
        public bool IsNotDS4 => UIStateManagementService.IsNotDS4;
        public bool IsNSPro => UIStateManagementService.IsNSPro;
        public bool IsNotNSPro => UIStateManagementService.IsNotNSPro;
        public bool IsPhob => UIStateManagementService.IsPhob;
        public bool IsGCCPro => UIStateManagementService.IsGCCPro;
        public bool IsFB20 => UIStateManagementService.IsFB20;

        public Visibility IsFWUpper_v => UIStateManagementService.IsFWUpper_v;
        public Visibility IsDS4_v => UIStateManagementService.IsDS4_v;
        public Visibility IsNotDS4_v => UIStateManagementService.IsNotDS4_v;
        public Visibility IsNSPro_v => UIStateManagementService.IsNSPro_v;
        public Visibility IsNotNSPro_v => UIStateManagementService.IsNotNSPro_v;
        public Visibility IsPhob_v => UIStateManagementService.IsPhob_v;
        public Visibility IsGCCPro_v => UIStateManagementService.IsGCCPro_v;
        public Visibility IsFB20_v => UIStateManagementService.IsFB20_v;
        public Visibility IsFB10_v => UIStateManagementService.IsFB10_v;

        public bool NaviEnabled => UIStateManagementService.NaviEnabled;
        /// <summary>
        /// Immutable pair of a numeric value and its display label.
        /// </summary>
        public sealed class TournamentDisableButtonOption
        {
            public TournamentDisableButtonOption(int value, string label)
            {
                Value = value;
                Label = label;
            }

            public int Value { get; }
            public string Label { get; }
        }
        public bool AppFocus
        {
            get { return UIStateManagementService.AppFocus; }
            set { UIStateManagementService.AppFocus = value; }
        }
        public bool ResetWaiting
        {
            get { return UIStateManagementService.ResetWaiting; }
            set { UIStateManagementService.ResetWaiting = value; }
        }
        public bool CommandEnable
        {
            get { return UIStateManagementService.CommandEnable; }
            set { UIStateManagementService.CommandEnable = value; }
        }


        public bool RemapEnable
        {
            get { return UIStateManagementService.RemapEnable; }
            set { UIStateManagementService.RemapEnable = value; }
        }

        public bool UsbHostCheckEnable
        {
            get { return UIStateManagementService.UsbHostCheckEnable; }
            set { UIStateManagementService.UsbHostCheckEnable = value; }
        }

        public int LTriggerCorrectedValue
        {
            get { return _lTriggerCorrectedValue; }
            set
            {
                // Clamps before the equality test, so repeating an out-of-range value that clamps
                // to the current one raises nothing.
                int clamped = ClampInt(value, 0, (int)TriggerRawMaxValue);
                if (_lTriggerCorrectedValue == clamped)
                {
                    return;
                }

                _lTriggerCorrectedValue = clamped;
                // The percent, distance label and brush are all derived from this value, so they
                // are refreshed together with it.
                RaisePropertyChanged("LTriggerCorrectedValue");
                RaisePropertyChanged("LTriggerProcessedPercent");
                RaisePropertyChanged("LTriggerProcessedDistanceLabel");
                RaisePropertyChanged("LTriggerProcessedBrush");
            }
        }

        public int RTriggerCorrectedValue
        {
            get { return _rTriggerCorrectedValue; }
            set
            {
                int clamped = ClampInt(value, 0, (int)TriggerRawMaxValue);
                if (_rTriggerCorrectedValue == clamped)
                {
                    return;
                }

                _rTriggerCorrectedValue = clamped;
                RaisePropertyChanged("RTriggerCorrectedValue");
                RaisePropertyChanged("RTriggerProcessedPercent");
                RaisePropertyChanged("RTriggerProcessedDistanceLabel");
                RaisePropertyChanged("RTriggerProcessedBrush");
            }
        }

        public int LTriggerOutputValue
        {
            get { return _lTriggerOutputValue; }
            set
            {
                // Output is kept in 0 to 255, and IsTriggerActive compares it against 128 when the
                // trigger is not in mode 0.
                int clamped = ClampInt(value, 0, 255);
                if (_lTriggerOutputValue == clamped)
                {
                    return;
                }

                _lTriggerOutputValue = clamped;
                RaisePropertyChanged("LTriggerOutputValue");
                RaisePropertyChanged("LTriggerProcessedBrush");
            }
        }

        public int RTriggerOutputValue
        {
            get { return _rTriggerOutputValue; }
            set
            {
                int clamped = ClampInt(value, 0, 255);
                if (_rTriggerOutputValue == clamped)
                {
                    return;
                }

                _rTriggerOutputValue = clamped;
                RaisePropertyChanged("RTriggerOutputValue");
                RaisePropertyChanged("RTriggerProcessedBrush");
            }
        }

        public double LTriggerTopDeadZoneMm
        {
            // Reads the stored raw steps and converts them, so the value shown is always aligned
            // down to the display step.
            get { return ConvertConfigRawToDisplayMm(ReadAnalogDistanceRaw(TriggerSlot.Left, AnalogDistanceKind.Top)); }
            set { SetAnalogDistance(TriggerSlot.Left, AnalogDistanceKind.Top, value); }
        }

        public double LTriggerBottomDeadZoneMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadAnalogDistanceRaw(TriggerSlot.Left, AnalogDistanceKind.Bottom)); }
            set { SetAnalogDistance(TriggerSlot.Left, AnalogDistanceKind.Bottom, value); }
        }

        public double RTriggerTopDeadZoneMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadAnalogDistanceRaw(TriggerSlot.Right, AnalogDistanceKind.Top)); }
            set { SetAnalogDistance(TriggerSlot.Right, AnalogDistanceKind.Top, value); }
        }

        public double RTriggerBottomDeadZoneMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadAnalogDistanceRaw(TriggerSlot.Right, AnalogDistanceKind.Bottom)); }
            set { SetAnalogDistance(TriggerSlot.Right, AnalogDistanceKind.Bottom, value); }
        }

        public int LTriggerDigitalThreshold
        {
            // Byte 10 of the analog block holds the left threshold, read as 0 while no config is
            // loaded.
            get { return FireBirdConfigs?.analogTriggerSettings?[10] ?? 0; }
            set { SetDigitalThreshold(TriggerSlot.Left, value); }
        }

        public int RTriggerDigitalThreshold
        {
            get { return FireBirdConfigs?.analogTriggerSettings?[11] ?? 0; }
            set { SetDigitalThreshold(TriggerSlot.Right, value); }
        }

        public double RapidLTriggerActuationPointMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Left, RapidDistanceKind.Actuation)); }
            set { SetRapidDistance(TriggerSlot.Left, RapidDistanceKind.Actuation, value); }
        }

        public double RapidLTriggerDownSensitivityMm
        {
            // Floors the displayed value at RapidSensitivityMinMm, so a stored 0 still shows the
            // minimum.
            get { return Math.Max(ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Left, RapidDistanceKind.DownSensitivity)), RapidSensitivityMinMm); }
            set { SetRapidDistance(TriggerSlot.Left, RapidDistanceKind.DownSensitivity, value); }
        }

        public double RapidLTriggerUpSensitivityMm
        {
            get { return Math.Max(ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Left, RapidDistanceKind.UpSensitivity)), RapidSensitivityMinMm); }
            set { SetRapidDistance(TriggerSlot.Left, RapidDistanceKind.UpSensitivity, value); }
        }

        public double RapidLTriggerBottomDeadZoneMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Left, RapidDistanceKind.BottomDeadZone)); }
            set { SetRapidDistance(TriggerSlot.Left, RapidDistanceKind.BottomDeadZone, value); }
        }

        public double RapidRTriggerActuationPointMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Right, RapidDistanceKind.Actuation)); }
            set { SetRapidDistance(TriggerSlot.Right, RapidDistanceKind.Actuation, value); }
        }

        public double RapidRTriggerDownSensitivityMm
        {
            get { return Math.Max(ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Right, RapidDistanceKind.DownSensitivity)), RapidSensitivityMinMm); }
            set { SetRapidDistance(TriggerSlot.Right, RapidDistanceKind.DownSensitivity, value); }
        }

        public double RapidRTriggerUpSensitivityMm
        {
            get { return Math.Max(ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Right, RapidDistanceKind.UpSensitivity)), RapidSensitivityMinMm); }
            set { SetRapidDistance(TriggerSlot.Right, RapidDistanceKind.UpSensitivity, value); }
        }

        public double RapidRTriggerBottomDeadZoneMm
        {
            get { return ConvertConfigRawToDisplayMm(ReadRapidDistanceRaw(TriggerSlot.Right, RapidDistanceKind.BottomDeadZone)); }
            set { SetRapidDistance(TriggerSlot.Right, RapidDistanceKind.BottomDeadZone, value); }
        }

        private void StartLTriggerCalibration()
        {
            BeginTriggerCalibration(TriggerSlot.Left);
        }

        private void StartRTriggerCalibration()
        {
            BeginTriggerCalibration(TriggerSlot.Right);
        }

        private void FinishLTriggerCalibration()
        {
            CompleteTriggerCalibration(TriggerSlot.Left, true);
        }

        private void FinishRTriggerCalibration()
        {
            CompleteTriggerCalibration(TriggerSlot.Right, true);
        }

        private void CancelLTriggerCalibration()
        {
            CompleteTriggerCalibration(TriggerSlot.Left, false);
        }

        private void CancelRTriggerCalibration()
        {
            CompleteTriggerCalibration(TriggerSlot.Right, false);
        }

        /// <summary>
        /// Clears the collected range before marking the run active, so samples from an earlier run
        /// cannot mix into this one.
        /// </summary>
        private void BeginTriggerCalibration(TriggerSlot slot)
        {
            ResetCalibrationRange(slot);
            string message = GetLocalizedText("Trigger.Calibration.Instruction.Active",
                "Press the trigger fully, release it, then press Finish.");

            if (slot == TriggerSlot.Left)
            {
                LTriggerCalibrationMessage = message;
                LTriggerCalibrationRunning = true;
            }
            else
            {
                RTriggerCalibrationMessage = message;
                RTriggerCalibrationRunning = true;
            }
        }

        /// <summary>
        /// Does nothing if no run is active, so a second Finish or a Cancel after Finish changes
        /// nothing.
        /// </summary>
        private void CompleteTriggerCalibration(TriggerSlot slot, bool apply)
        {
            if (slot == TriggerSlot.Left)
            {
                if (!LTriggerCalibrationRunning)
                {
                    return;
                }

                LTriggerCalibrationRunning = false;
                // Min still at ushort.MaxValue means no sample arrived, so the limits are kept and
                // the no-input message is shown.
                if (apply && _lTriggerCalibrationMin != ushort.MaxValue)
                {
                    LTriggerMin = _lTriggerCalibrationMin;
                    LTriggerMax = _lTriggerCalibrationMax;
                    LTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Completed", "Calibration completed.");
                }
                else if (!apply)
                {
                    LTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Cancelled", "Calibration cancelled.");
                }
                else
                {
                    LTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.NoSample", "Calibration aborted: no input detected.");
                }
            }
            else
            {
                if (!RTriggerCalibrationRunning)
                {
                    return;
                }

                RTriggerCalibrationRunning = false;
                if (apply && _rTriggerCalibrationMin != ushort.MaxValue)
                {
                    RTriggerMin = _rTriggerCalibrationMin;
                    RTriggerMax = _rTriggerCalibrationMax;
                    RTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Completed", "Calibration completed.");
                }
                else if (!apply)
                {
                    RTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Cancelled", "Calibration cancelled.");
                }
                else
                {
                    RTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.NoSample", "Calibration aborted: no input detected.");
                }
            }
        }

        private void ResetCalibrationRange(TriggerSlot slot)
        {
            if (slot == TriggerSlot.Left)
            {
                // Min starts at the top of the range and max at 0, so the first sample becomes
                // both min and max.
                _lTriggerCalibrationMin = ushort.MaxValue;
                _lTriggerCalibrationMax = 0;
                RaisePropertyChanged("LTriggerCalibrationRangeLabel");
            }
            else
            {
                _rTriggerCalibrationMin = ushort.MaxValue;
                _rTriggerCalibrationMax = 0;
                RaisePropertyChanged("RTriggerCalibrationRangeLabel");
            }
        }

        private void SetTriggerMode(TriggerSlot slot, int value)
        {
            if (FireBirdConfigs?.analogTriggerSettings == null)
            {
                return;
            }

            // Mode is clamped to 0 to 2 and stored in byte 0 for left or byte 1 for right; for
            // example, 5 is stored as 2.
            byte newValue = (byte)ClampInt(value, 0, 2);
            int modeIndex = slot == TriggerSlot.Left ? 0 : 1;
            if (FireBirdConfigs.analogTriggerSettings[modeIndex] == newValue)
            {
                return;
            }

            FireBirdConfigs.analogTriggerSettings[modeIndex] = newValue;
            // Without both conditions only the in-memory bytes change and nothing is sent to the
            // device.
            if (Models.GlobalVar.EnabledConfigUpdate && HasExtendedTriggerSupport())
            {
                FireBirdConfigs.UpdateAnalogTriggerSettings();
            }

            // Mode decides which settings panels are shown and how the brush is computed, so all
            // four names are raised.
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerMode" : "RTriggerMode");
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerShowsAnalogSettings" : "RTriggerShowsAnalogSettings");
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerShowsRapidSettings" : "RTriggerShowsRapidSettings");
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerProcessedBrush" : "RTriggerProcessedBrush");
        }

        private void SetAnalogDistance(TriggerSlot slot, AnalogDistanceKind kind, double mm)
        {
            if (FireBirdConfigs?.analogTriggerSettings == null)
            {
                return;
            }

            // Compares at stored resolution: an entry that converts to the raw value already
            // stored causes no write, no device update and no notification.
            ushort raw = ConvertDisplayMmToConfigRaw(mm);
            if (ReadAnalogDistanceRaw(slot, kind) == raw)
            {
                return;
            }

            WriteAnalogDistanceRaw(slot, kind, raw);
            if (Models.GlobalVar.EnabledConfigUpdate && HasExtendedTriggerSupport())
            {
                FireBirdConfigs.UpdateAnalogTriggerSettings();
            }

            // Raising the property makes the view read back the converted value, so an entry that
            // is not on the display step snaps to the aligned value.
            RaisePropertyChanged(GetAnalogPropertyName(slot, kind));
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerProcessedBrush" : "RTriggerProcessedBrush");
        }

        private void SetDigitalThreshold(TriggerSlot slot, int value)
        {
            if (FireBirdConfigs?.analogTriggerSettings == null)
            {
                return;
            }

            // Threshold is a percentage from 0 to 100 kept in one byte, index 10 for left and 11
            // for right.
            value = ClampInt(value, 0, 100);
            int index = slot == TriggerSlot.Left ? 10 : 11;
            if (FireBirdConfigs.analogTriggerSettings[index] == value)
            {
                return;
            }

            FireBirdConfigs.analogTriggerSettings[index] = (byte)value;
            if (Models.GlobalVar.EnabledConfigUpdate && HasExtendedTriggerSupport())
            {
                FireBirdConfigs.UpdateAnalogTriggerSettings();
            }

            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerDigitalThreshold" : "RTriggerDigitalThreshold");
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerProcessedBrush" : "RTriggerProcessedBrush");
        }

        private void SetRapidDistance(TriggerSlot slot, RapidDistanceKind kind, double mm)
        {
            if (FireBirdConfigs?.rapidTriggerSettings == null)
            {
                return;
            }

            // Sensitivities are raised to their minimum before conversion, matching what the
            // getters show.
            if (kind == RapidDistanceKind.DownSensitivity || kind == RapidDistanceKind.UpSensitivity)
            {
                mm = Math.Max(mm, RapidSensitivityMinMm);
            }

            ushort raw = ConvertDisplayMmToConfigRaw(mm);
            if (ReadRapidDistanceRaw(slot, kind) == raw)
            {
                return;
            }

            WriteRapidDistanceRaw(slot, kind, raw);
            if (Models.GlobalVar.EnabledConfigUpdate && HasExtendedTriggerSupport())
            {
                // Rapid fields are pushed with UpdateRapidTriggerSettings, not the analog update
                // used by the other setters.
                FireBirdConfigs.UpdateRapidTriggerSettings();
            }

            RaisePropertyChanged(GetRapidPropertyName(slot, kind));
            RaisePropertyChanged(slot == TriggerSlot.Left ? "LTriggerProcessedBrush" : "RTriggerProcessedBrush");
        }

        /// <summary>
        /// Analog block layout: left top at bytes 2-3, left bottom 4-5, right top 6-7, right bottom
        /// 8-9; for example, right bottom with bytes 0x2C, 0x01 reads as 0x012C, which is 300.
        /// </summary>
        private ushort ReadAnalogDistanceRaw(TriggerSlot slot, AnalogDistanceKind kind)
        {
            if (FireBirdConfigs?.analogTriggerSettings == null)
            {
                return 0;
            }

            int start = slot == TriggerSlot.Left ? 2 : 6;
            if (kind == AnalogDistanceKind.Bottom)
            {
                start += 2;
            }

            return (ushort)(FireBirdConfigs.analogTriggerSettings[start] | (FireBirdConfigs.analogTriggerSettings[start + 1] << 8));
        }

        private void WriteAnalogDistanceRaw(TriggerSlot slot, AnalogDistanceKind kind, ushort value)
        {
            if (FireBirdConfigs?.analogTriggerSettings == null)
            {
                return;
            }

            int start = slot == TriggerSlot.Left ? 2 : 6;
            if (kind == AnalogDistanceKind.Bottom)
            {
                start += 2;
            }

            // Low byte first, matching the little-endian read in ReadAnalogDistanceRaw.
            FireBirdConfigs.analogTriggerSettings[start] = (byte)(value & 0xFF);
            FireBirdConfigs.analogTriggerSettings[start + 1] = (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Rapid block layout: left fields start at 0 and right at 8, each 8 bytes holding
        /// actuation, down sensitivity, up sensitivity and bottom dead zone in that order.
        /// </summary>
        private ushort ReadRapidDistanceRaw(TriggerSlot slot, RapidDistanceKind kind)
        {
            if (FireBirdConfigs?.rapidTriggerSettings == null)
            {
                return 0;
            }

            int start = slot == TriggerSlot.Left ? 0 : 8;
            // Actuation has no case because it sits at the block start.
            switch (kind)
            {
                case RapidDistanceKind.DownSensitivity:
                    start += 2;
                    break;
                case RapidDistanceKind.UpSensitivity:
                    start += 4;
                    break;
                case RapidDistanceKind.BottomDeadZone:
                    start += 6;
                    break;
            }

            return (ushort)(FireBirdConfigs.rapidTriggerSettings[start] | (FireBirdConfigs.rapidTriggerSettings[start + 1] << 8));
        }

        private void WriteRapidDistanceRaw(TriggerSlot slot, RapidDistanceKind kind, ushort value)
        {
            if (FireBirdConfigs?.rapidTriggerSettings == null)
            {
                return;
            }

            int start = slot == TriggerSlot.Left ? 0 : 8;
            switch (kind)
            {
                case RapidDistanceKind.DownSensitivity:
                    start += 2;
                    break;
                case RapidDistanceKind.UpSensitivity:
                    start += 4;
                    break;
                case RapidDistanceKind.BottomDeadZone:
                    start += 6;
                    break;
            }

            // Low byte first, matching ReadRapidDistanceRaw.
            FireBirdConfigs.rapidTriggerSettings[start] = (byte)(value & 0xFF);
            FireBirdConfigs.rapidTriggerSettings[start + 1] = (byte)((value >> 8) & 0xFF);
        }

        public Brush LTriggerProcessedBrush => GetTriggerBrush(TriggerSlot.Left);
        public Brush RTriggerProcessedBrush => GetTriggerBrush(TriggerSlot.Right);

        /// <summary>
        /// Red when the trigger is not active and lime green when it is.
        /// </summary>
        private Brush GetTriggerBrush(TriggerSlot slot)
        {
            if (!IsTriggerActive(slot))
            {
                return Brushes.Red;
            }

            return Brushes.LimeGreen;
        }

        /// <summary>
        /// Mode 0 compares the processed percent with the digital threshold: with a threshold of
        /// 40, 39.5 percent is inactive and 40 is active. Every other mode uses the output value
        /// instead, active from 128 upward.
        /// </summary>
        private bool IsTriggerActive(TriggerSlot slot)
        {
            int mode = slot == TriggerSlot.Left ? LTriggerMode : RTriggerMode;
            if (mode == 0)
            {
                double percent = slot == TriggerSlot.Left ? LTriggerProcessedPercent : RTriggerProcessedPercent;
                int digitalThreshold = slot == TriggerSlot.Left ? LTriggerDigitalThreshold : RTriggerDigitalThreshold;
                return percent >= digitalThreshold;
            }

            int outputValue = slot == TriggerSlot.Left ? LTriggerOutputValue : RTriggerOutputValue;
            return outputValue >= 128;
        }

        /// <summary>
        /// The returned strings must match the property names exactly, because the change
        /// notifications are raised by name.
        /// </summary>
        private string GetAnalogPropertyName(TriggerSlot slot, AnalogDistanceKind kind)
        {
            if (slot == TriggerSlot.Left)
            {
                return kind == AnalogDistanceKind.Top ? "LTriggerTopDeadZoneMm" : "LTriggerBottomDeadZoneMm";
            }

            return kind == AnalogDistanceKind.Top ? "RTriggerTopDeadZoneMm" : "RTriggerBottomDeadZoneMm";
        }

        private string GetRapidPropertyName(TriggerSlot slot, RapidDistanceKind kind)
        {
            if (slot == TriggerSlot.Left)
            {
                switch (kind)
                {
                    case RapidDistanceKind.Actuation: return "RapidLTriggerActuationPointMm";
                    case RapidDistanceKind.DownSensitivity: return "RapidLTriggerDownSensitivityMm";
                    case RapidDistanceKind.UpSensitivity: return "RapidLTriggerUpSensitivityMm";
                    // Any kind not matched above falls through to the bottom dead zone name.
                    default: return "RapidLTriggerBottomDeadZoneMm";
                }
            }

            switch (kind)
            {
                case RapidDistanceKind.Actuation: return "RapidRTriggerActuationPointMm";
                case RapidDistanceKind.DownSensitivity: return "RapidRTriggerDownSensitivityMm";
                case RapidDistanceKind.UpSensitivity: return "RapidRTriggerUpSensitivityMm";
                default: return "RapidRTriggerBottomDeadZoneMm";
            }
        }

        /// <summary>
        /// Samples are ignored unless that trigger's calibration is running; for example, samples
        /// 120, 3400 and 80 leave min 80 and max 3400.
        /// </summary>
        private void TrackTriggerCalibrationSample(TriggerSlot slot, int rawValue)
        {
            // Clamped into the ushort range so the value fits the calibration fields.
            ushort clampedRaw = (ushort)ClampInt(rawValue, 0, ushort.MaxValue);

            if (slot == TriggerSlot.Left && LTriggerCalibrationRunning)
            {
                if (clampedRaw < _lTriggerCalibrationMin)
                {
                    _lTriggerCalibrationMin = clampedRaw;
                }

                if (clampedRaw > _lTriggerCalibrationMax)
                {
                    _lTriggerCalibrationMax = clampedRaw;
                }

                RaisePropertyChanged("LTriggerCalibrationRangeLabel");
            }
            else if (slot == TriggerSlot.Right && RTriggerCalibrationRunning)
            {
                if (clampedRaw < _rTriggerCalibrationMin)
                {
                    _rTriggerCalibrationMin = clampedRaw;
                }

                if (clampedRaw > _rTriggerCalibrationMax)
                {
                    _rTriggerCalibrationMax = clampedRaw;
                }

                RaisePropertyChanged("RTriggerCalibrationRangeLabel");
            }
        }

        /// <summary>
        /// Maps a live reading linearly onto the full travel, TriggerRangeSteps times the unit,
        /// rounded to 2 decimals; a reading of half TriggerRawMaxValue gives half the travel.
        /// </summary>
        private double ConvertRuntimeRawToDisplayMm(int raw)
        {
            double unitMm = GetTriggerDistanceUnit();
            double travelMm = TriggerRangeSteps * unitMm;
            raw = ClampInt(raw, 0, (int)TriggerRawMaxValue);
            return Math.Round(raw / TriggerRawMaxValue * travelMm, 2);
        }

        private double ConvertConfigRawToDisplayMm(ushort raw)
        {
            double unitMm = GetTriggerDistanceUnit();
            double rawMm = raw * unitMm;
            // Raw steps times the unit, floored to the display step; the 1e-6 keeps a product that
            // lands just under a step boundary from dropping one step. With, say, a unit of 0.5 mm
            // and a step of 1 mm, raw 6 shows as 3.0.
            double aligned = Math.Floor((rawMm + 1e-6) / TriggerDisplayStepMm) * TriggerDisplayStepMm;
            if (aligned < 0.0)
            {
                aligned = 0.0;
            }

            // Capped at the full travel so an oversized stored value never shows beyond the range.
            double maxMm = TriggerRangeSteps * unitMm;
            if (aligned > maxMm)
            {
                aligned = maxMm;
            }

            return Math.Round(aligned, 2);
        }

        private ushort ConvertDisplayMmToConfigRaw(double mm)
        {
            double unitMm = GetTriggerDistanceUnit();
            double maxMm = TriggerRangeSteps * unitMm;
            // NaN and negative entries become 0 and entries past the travel become the travel, via
            // ClampDouble.
            mm = ClampDouble(mm, 0.0, maxMm);

            // Aligns down to the display step first, so with a unit of 0.5 mm and a step of 1 mm
            // an entry of 3.7 becomes 3.0 and then raw 6.
            double aligned = Math.Floor((mm + 1e-6) / TriggerDisplayStepMm) * TriggerDisplayStepMm;
            if (aligned <= 0.0)
            {
                return 0;
            }

            // Ceiling keeps raw times unit at or above the aligned value, and the result is capped
            // at TriggerRangeSteps.
            double raw = Math.Ceiling(aligned / unitMm);
            return (ushort)ClampInt((int)raw, 0, (int)TriggerRangeSteps);
        }

        /// <summary>
        /// Platform 2 uses GameCubeTriggerUnitMm; every other platform, and the case with no config
        /// loaded, uses DefaultTriggerUnitMm.
        /// </summary>
        private double GetTriggerDistanceUnit()
        {
            if (FireBirdConfigs == null)
            {
                return DefaultTriggerUnitMm;
            }

            switch (FireBirdConfigs.platform)
            {
                case 2:
                    return GameCubeTriggerUnitMm;
                default:
                    return DefaultTriggerUnitMm;
            }
        }

        private static int ClampInt(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private static double ClampDouble(double value, double min, double max)
        {
            // NaN compares false with both bounds, so it is mapped to min explicitly.
            if (double.IsNaN(value)) return min;
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private static double ClampPercent(double value)
        {
            if (double.IsNaN(value)) return 0.0;
            return ClampDouble(value, 0.0, 100.0);
        }

        /// <summary>
        /// Device writes for trigger settings are gated on firmware_version being at least 545.
        /// </summary>
        private bool HasExtendedTriggerSupport()
        {
            return FireBirdConfigs != null && FireBirdConfigs.firmware_version >= 545;
        }

        /// <summary>
        /// Returns the fallback when no application is running, so these calls also work outside a
        /// running app.
        /// </summary>
        private static string GetLocalizedText(string key, string fallback)
        {
            if (Application.Current == null)
            {
                return fallback;
            }

            // Looks in the application's resource dictionary first, then falls back to
            // TryFindResource, where only a non-empty string is accepted.
            if (Application.Current.Resources.Contains(key))
            {
                string text = Application.Current.Resources[key] as string;
                if (text != null)
                {
                    return text;
                }
            }

            string found = Application.Current.TryFindResource(key) as string;
            if (!string.IsNullOrEmpty(found))
            {
                return found;
            }

            return fallback;
        }
    }
}
