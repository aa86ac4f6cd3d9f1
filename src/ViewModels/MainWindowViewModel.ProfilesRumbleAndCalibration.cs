/*
 * Connects the main window's bindings to three services that are created on first use: profile and
 * controller colors, rumble settings, and stick calibration. Each service's PropertyChanged events
 * are re-raised under the same name, so the pass-through properties here update in the view
 * without raising anything themselves. UpdateKeyMapProperty forces a key-map binding to refresh by
 * writing a throwaway value and then the real one. GlobalVar.EnabledConfigUpdate is cleared during
 * those writes and restored afterwards. The rest builds the tournament hint text, with the PS
 * label swapped in on DS4, and exposes trigger-calibration state, range labels and percentages. It
 * also reads each trigger's mode from FireBirdConfigs.analogTriggerSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Livet;
using Livet.Commands;
using Livet.EventListeners;
using Livet.Messaging;
using Livet.Messaging.Windows;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MetroRadiance.UI.Controls;
using SharpDX.XInput;
using Application = System.Windows.Application;
using Button = SharpDX.XInput.GamepadButtonFlags;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using QuickConverter;
using SharpDX;
using ModernWpf;

namespace FireBird_Config_Tool.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Refreshes the key-map property for button slot index. If the buffered value, langBuffer
        /// or platformBuffer differs from the given current values, the property is written twice:
        /// first a temporary value, then the real one, with a notification after each write. A
        /// binding therefore sees a real change even when the final value equals what it last
        /// showed. Only _keyMapBuffer[index] is written back; langBuffer and platformBuffer are not
        /// assigned here. While either of them differs from the passed values, every call takes the
        /// two-step path.
        /// </summary>
        private void UpdateKeyMapProperty(int index, int currentValue, string propertyName, bool currentLangBuffer, byte currentPlatformBuffer)
        {
            if (_keyMapBuffer[index] != currentValue || langBuffer != currentLangBuffer ||
                platformBuffer != currentPlatformBuffer)
            {
                // The temporary value only has to differ from the real one: a new value of 0
                // passes through 1, and any other value passes through 0. KeyMapSet drops 255, so
                // 255 stays as it is.
                var tmpValue = (currentValue == 0) ? 1 : (currentValue == 255) ? 255 : 0;
                // Saves the caller's flag so it is put back exactly as found, not forced to true.
                // This means a caller that had already disabled updates keeps them disabled.
                var priorUpdateFlag = GlobalVar.EnabledConfigUpdate;
                GlobalVar.EnabledConfigUpdate = false;

                // Slot numbers: 1–3 are B/X/Y, 4–7 the D-pad, 8–11 L/R/ZL/ZR, 12–15
                // Plus/Minus/Home/Capture, 16–17 the stick clicks, 18–25 the analog directions and
                // 26–29 the extra buttons. Any other index, including 0, matches no case, so no
                // property is written, but the notifications and the buffer store below still run.
                switch (index)
                {
                    case 1: KeyMapB = tmpValue; break;
                    case 2: KeyMapX = tmpValue; break;
                    case 3: KeyMapY = tmpValue; break;
                    case 8: KeyMapL = tmpValue; break;
                    case 9: KeyMapR = tmpValue; break;
                    case 10: KeyMapZL = tmpValue; break;
                    case 11: KeyMapZR = tmpValue; break;
                    case 4: KeyMapDUp = tmpValue; break;
                    case 5: KeyMapDDown = tmpValue; break;
                    case 6: KeyMapDLeft = tmpValue; break;
                    case 7: KeyMapDRight = tmpValue; break;
                    case 12: KeyMapPlus = tmpValue; break;
                    case 13: KeyMapMinus = tmpValue; break;
                    case 14: KeyMapHome = tmpValue; break;
                    case 15: KeyMapCapture = tmpValue; break;
                    case 16: KeyMapLS = tmpValue; break;
                    case 17: KeyMapRS = tmpValue; break;
                    case 18: KeyMapAnalogLUp = tmpValue; break;
                    case 19: KeyMapAnalogLDown = tmpValue; break;
                    case 20: KeyMapAnalogLLeft = tmpValue; break;
                    case 21: KeyMapAnalogLRight = tmpValue; break;
                    case 22: KeyMapAnalogRUp = tmpValue; break;
                    case 23: KeyMapAnalogRDown = tmpValue; break;
                    case 24: KeyMapAnalogRLeft = tmpValue; break;
                    case 25: KeyMapAnalogRRight = tmpValue; break;
                    case 26: KeyMapExButton1 = tmpValue; break;
                    case 27: KeyMapExButton2 = tmpValue; break;
                    case 28: KeyMapExButton3 = tmpValue; break;
                    case 29: KeyMapExButton4 = tmpValue; break;
                }
                // First notification, sent while the property holds the temporary value, so the
                // view reads something different from the final value.
                RaisePropertyChanged(propertyName);

                // Writes the real value back with the same slot mapping as the first switch; the
                // two switches must stay in step.
                switch (index)
                {
                    case 1: KeyMapB = currentValue; break;
                    case 2: KeyMapX = currentValue; break;
                    case 3: KeyMapY = currentValue; break;
                    case 8: KeyMapL = currentValue; break;
                    case 9: KeyMapR = currentValue; break;
                    case 10: KeyMapZL = currentValue; break;
                    case 11: KeyMapZR = currentValue; break;
                    case 4: KeyMapDUp = currentValue; break;
                    case 5: KeyMapDDown = currentValue; break;
                    case 6: KeyMapDLeft = currentValue; break;
                    case 7: KeyMapDRight = currentValue; break;
                    case 12: KeyMapPlus = currentValue; break;
                    case 13: KeyMapMinus = currentValue; break;
                    case 14: KeyMapHome = currentValue; break;
                    case 15: KeyMapCapture = currentValue; break;
                    case 16: KeyMapLS = currentValue; break;
                    case 17: KeyMapRS = currentValue; break;
                    case 18: KeyMapAnalogLUp = currentValue; break;
                    case 19: KeyMapAnalogLDown = currentValue; break;
                    case 20: KeyMapAnalogLLeft = currentValue; break;
                    case 21: KeyMapAnalogLRight = currentValue; break;
                    case 22: KeyMapAnalogRUp = currentValue; break;
                    case 23: KeyMapAnalogRDown = currentValue; break;
                    case 24: KeyMapAnalogRLeft = currentValue; break;
                    case 25: KeyMapAnalogRRight = currentValue; break;
                    case 26: KeyMapExButton1 = currentValue; break;
                    case 27: KeyMapExButton2 = currentValue; break;
                    case 28: KeyMapExButton3 = currentValue; break;
                    case 29: KeyMapExButton4 = currentValue; break;
                }
                // Second notification, which makes the view read the final value.
                RaisePropertyChanged(propertyName);

                // Stores the value after both writes. If this call matched the current language
                // and platform buffers, a repeat call with the same value then takes the
                // notify-only branch.
                _keyMapBuffer[index] = currentValue;
                // Puts the update flag back only after both writes and notifications, so nothing
                // in between runs with it set.
                GlobalVar.EnabledConfigUpdate = priorUpdateFlag;
            }
            else
            {
                // Nothing differs from the buffers, so a single notification is enough to make the
                // binding re-read.
                RaisePropertyChanged(propertyName);
            }
        }
        #region ProConColorデータ変数
        /// <summary>
        /// Creates the profile service on first read. The PropertyChanged forwarding is attached
        /// before ReloadProConColors, so change events raised while loading already reach the view.
        /// A service assigned through the setter gets neither the forwarding nor the reload.
        /// </summary>
        public IProfileManagementService ProfileManagementService
        {
            get
            {
                if (_profileManagementService == null)
                {
                    _profileManagementService = new ProfileManagementService();
                    _profileManagementService.PropertyChanged += (sender, args) => this.RaisePropertyChanged(args.PropertyName);
                    _profileManagementService.ReloadProConColors();
                }
                return _profileManagementService;
            }
            set { _profileManagementService = value; }
        }
        /// <summary>
        /// Each read goes through the ProfileManagementService getter, so the first of these to be
        /// read creates and loads the service.
        /// </summary>
        public JoyStickCurve[] PresetJoyStickCurves => ProfileManagementService.PresetJoyStickCurves;
        public List<ProConColor> ProConColors => ProfileManagementService.ProConColors;
        public List<ProConColor> UserProConColors => ProfileManagementService.UserProConColors;
        /// <summary>
        /// The selected row in the color list; DeviceColorLoad and DeviceColorDelete act on the
        /// entry the service holds for this index.
        /// </summary>
        public int DeviceColorSelectedIndex
        {
            get => ProfileManagementService.DeviceColorSelectedIndex;
            set => ProfileManagementService.DeviceColorSelectedIndex = value;
        }
        public void DeviceColorDelete() => ProfileManagementService.DeviceColorDelete();
        /// <summary>
        /// Reads the four current brushes, converts each through Util.ToColor and then
        /// Util.ToWpfColor, and hands the four colors to the service to store as one entry.
        /// </summary>
        public void DeviceColorSave()
        {
            var body = Util.ToWpfColor(Util.ToColor(ControllerBodyBrush));
            var button = Util.ToWpfColor(Util.ToColor(ControllerButtonBrush));
            var gripL = Util.ToWpfColor(Util.ToColor(ControllerGripLBrush));
            var gripR = Util.ToWpfColor(Util.ToColor(ControllerGripRBrush));

            ProfileManagementService.DeviceColorSave(body, button, gripL, gripR);
        }
        /// <summary>
        /// Fetches the selected entry. A null result leaves all four brushes unchanged. Otherwise
        /// each part is passed through Util.ColorToGrb and Util.GrbToBrush before it is assigned,
        /// which is the reverse of the path DeviceColorSave uses.
        /// </summary>
        public void DeviceColorLoad()
        {
            var color = ProfileManagementService.DeviceColorLoad(DeviceColorSelectedIndex);
            if (color != null)
            {
                ControllerBodyBrush = Util.GrbToBrush(Util.ColorToGrb(color.Body));
                ControllerButtonBrush = Util.GrbToBrush(Util.ColorToGrb(color.Button));
                ControllerGripLBrush = Util.GrbToBrush(Util.ColorToGrb(color.GripL));
                ControllerGripRBrush = Util.GrbToBrush(Util.ColorToGrb(color.GripR));
            }
        }

        // UserProConColor設定の保存処理
        public void SaveUserProConColors() => ProfileManagementService.SaveUserProConColors();

        /// <summary>
        /// ProConColor設定の読込
        /// </summary>
        private void ProConColorReloadInternal() => ProfileManagementService.ReloadProConColors();
        #endregion

        #region プリセット設定項目

        /// <summary>
        /// Control points of the left stick's preset curve. When LsCurveIndex falls outside
        /// PresetJoyStickCurves, the getters return fixed points: P1 is (30, 30) and P2 is (70,
        /// 70). For example, LsCurveIndex = -1 yields 30, 30, 70, 70 from these four properties.
        /// </summary>
        public int LsP1x
        {
            get
            {
                if (LsCurveIndex < 0 || LsCurveIndex >= PresetJoyStickCurves.Length) return 30;
                return ProfileManagementService.GetPresetCurveP1x(LsCurveIndex);
            }
        }
        public int LsP1y
        {
            get
            {
                if (LsCurveIndex < 0 || LsCurveIndex >= PresetJoyStickCurves.Length) return 30;
                return ProfileManagementService.GetPresetCurveP1y(LsCurveIndex);
            }
        }
        public int LsP2x
        {
            get
            {
                if (LsCurveIndex < 0 || LsCurveIndex >= PresetJoyStickCurves.Length) return 70;
                return ProfileManagementService.GetPresetCurveP2x(LsCurveIndex);
            }
        }
        public int LsP2y
        {
            get
            {
                if (LsCurveIndex < 0 || LsCurveIndex >= PresetJoyStickCurves.Length) return 70;
                return ProfileManagementService.GetPresetCurveP2y(LsCurveIndex);
            }
        }
        /// <summary>
        /// Same lookup as the left stick, driven by RsCurveIndex, with the same 30 and 70 fallbacks
        /// for an out-of-range index.
        /// </summary>
        public int RsP1x
        {
            get
            {
                if (RsCurveIndex < 0 || RsCurveIndex >= PresetJoyStickCurves.Length) return 30;
                return ProfileManagementService.GetPresetCurveP1x(RsCurveIndex);
            }
        }
        public int RsP1y
        {
            get
            {
                if (RsCurveIndex < 0 || RsCurveIndex >= PresetJoyStickCurves.Length) return 30;
                return ProfileManagementService.GetPresetCurveP1y(RsCurveIndex);
            }
        }
        public int RsP2x
        {
            get
            {
                if (RsCurveIndex < 0 || RsCurveIndex >= PresetJoyStickCurves.Length) return 70;
                return ProfileManagementService.GetPresetCurveP2x(RsCurveIndex);
            }
        }
        public int RsP2y
        {
            get
            {
                if (RsCurveIndex < 0 || RsCurveIndex >= PresetJoyStickCurves.Length) return 70;
                return ProfileManagementService.GetPresetCurveP2y(RsCurveIndex);
            }
        }

        #endregion

        #region Rumble functions

        /// <summary>
        /// Creates the rumble service on first read, forwards its PropertyChanged, then calls
        /// Initialize. Initialize runs after the subscription, so its change events reach the view.
        /// A service assigned through the setter is not subscribed or initialized here.
        /// </summary>
        public IRumbleConfigurationService RumbleConfigurationService
        {
            get
            {
                if (_rumbleConfigurationService == null)
                {
                    _rumbleConfigurationService = new RumbleConfigurationService();
                    _rumbleConfigurationService.PropertyChanged += (sender, args) => this.RaisePropertyChanged(args.PropertyName);
                    _rumbleConfigurationService.Initialize();
                }
                return _rumbleConfigurationService;
            }
            set { _rumbleConfigurationService = value; }
        }

        /// <summary>
        /// Pass-through property. This view model raises nothing on set; the view is notified only
        /// if the service raises PropertyChanged with this same name, which the forwarding above
        /// then passes on unchanged.
        /// </summary>
        public int RumbleMode
        {
            get => RumbleConfigurationService.RumbleMode;
            set => RumbleConfigurationService.RumbleMode = value;
        }

        public int RumblePowerL
        {
            get => RumbleConfigurationService.RumblePowerL;
            set => RumbleConfigurationService.RumblePowerL = value;
        }

        public int RumblePowerR
        {
            get => RumbleConfigurationService.RumblePowerR;
            set => RumbleConfigurationService.RumblePowerR = value;
        }

        public int RumblePowerMinL
        {
            get => RumbleConfigurationService.RumblePowerMinL;
            set => RumbleConfigurationService.RumblePowerMinL = value;
        }

        public int RumblePowerMinR
        {
            get => RumbleConfigurationService.RumblePowerMinR;
            set => RumbleConfigurationService.RumblePowerMinR = value;
        }
        #endregion

        #region Calibration

        /// <summary>
        /// Creates the calibration service on first read; unlike the other two services, no
        /// initialize or reload call is made here. Besides plain forwarding, a change to any of the
        /// four stick running flags also raises NaviEnabled and IsCalibrationInProgress, so
        /// bindings on those two re-read them. A service assigned through the setter gets no
        /// forwarding.
        /// </summary>
        public IStickCalibrationService StickCalibrationService
        {
            get
            {
                if (_stickCalibrationService == null)
                {
                    _stickCalibrationService = new StickCalibrationService();
                    _stickCalibrationService.PropertyChanged += (sender, args) =>
                    {
                        RaisePropertyChanged(args.PropertyName);
                        if (args.PropertyName == nameof(LsCalibrationRunning) || 
                            args.PropertyName == nameof(RsCalibrationRunning) ||
                            args.PropertyName == nameof(LsAngleCorrectionRunning) ||
                            args.PropertyName == nameof(RsAngleCorrectionRunning))
                        {
                            RaisePropertyChanged(nameof(NaviEnabled));
                            RaisePropertyChanged(nameof(IsCalibrationInProgress));
                        }
                    };
                }
                return _stickCalibrationService;
            }
            set => _stickCalibrationService = value;
        }

        /// <summary>
        /// Per-angle correction values for the left stick, one property for each 45-degree step
        /// from 0 to 315. Each is a decimal and is held by the service, not here.
        /// </summary>
        public decimal LsAngle0
        {
            get => StickCalibrationService.LsAngle0;
            set => StickCalibrationService.LsAngle0 = value;
        }

        public decimal LsAngle45
        {
            get => StickCalibrationService.LsAngle45;
            set => StickCalibrationService.LsAngle45 = value;
        }

        public decimal LsAngle90
        {
            get => StickCalibrationService.LsAngle90;
            set => StickCalibrationService.LsAngle90 = value;
        }

        public decimal LsAngle135
        {
            get => StickCalibrationService.LsAngle135;
            set => StickCalibrationService.LsAngle135 = value;
        }

        public decimal LsAngle180
        {
            get => StickCalibrationService.LsAngle180;
            set => StickCalibrationService.LsAngle180 = value;
        }

        public decimal LsAngle225
        {
            get => StickCalibrationService.LsAngle225;
            set => StickCalibrationService.LsAngle225 = value;
        }

        public decimal LsAngle270
        {
            get => StickCalibrationService.LsAngle270;
            set => StickCalibrationService.LsAngle270 = value;
        }

        public decimal LsAngle315
        {
            get => StickCalibrationService.LsAngle315;
            set => StickCalibrationService.LsAngle315 = value;
        }

        /// <summary>
        /// Right-stick counterparts of the eight angle values above, also held by the service.
        /// </summary>
        public decimal RsAngle0
        {
            get => StickCalibrationService.RsAngle0;
            set => StickCalibrationService.RsAngle0 = value;
        }

        public decimal RsAngle45
        {
            get => StickCalibrationService.RsAngle45;
            set => StickCalibrationService.RsAngle45 = value;
        }

        public decimal RsAngle90
        {
            get => StickCalibrationService.RsAngle90;
            set => StickCalibrationService.RsAngle90 = value;
        }

        public decimal RsAngle135
        {
            get => StickCalibrationService.RsAngle135;
            set => StickCalibrationService.RsAngle135 = value;
        }

        public decimal RsAngle180
        {
            get => StickCalibrationService.RsAngle180;
            set => StickCalibrationService.RsAngle180 = value;
        }

        public decimal RsAngle225
        {
            get => StickCalibrationService.RsAngle225;
            set => StickCalibrationService.RsAngle225 = value;
        }

        public decimal RsAngle270
        {
            get => StickCalibrationService.RsAngle270;
            set => StickCalibrationService.RsAngle270 = value;
        }

        public decimal RsAngle315
        {
            get => StickCalibrationService.RsAngle315;
            set => StickCalibrationService.RsAngle315 = value;
        }

        /// <summary>
        /// Inner deadzones are held per axis (Lx, Ly, Rx, Ry), so each stick's two axes can be set
        /// independently.
        /// </summary>
        public int LxInnerDeadzone
        {
            get => StickCalibrationService.LxInnerDeadzone;
            set => StickCalibrationService.LxInnerDeadzone = value;
        }

        public int LyInnerDeadzone
        {
            get => StickCalibrationService.LyInnerDeadzone;
            set => StickCalibrationService.LyInnerDeadzone = value;
        }

        public int RxInnerDeadzone
        {
            get => StickCalibrationService.RxInnerDeadzone;
            set => StickCalibrationService.RxInnerDeadzone = value;
        }

        public int RyInnerDeadzone
        {
            get => StickCalibrationService.RyInnerDeadzone;
            set => StickCalibrationService.RyInnerDeadzone = value;
        }

        /// <summary>
        /// Outer deadzones, per axis like the inner ones.
        /// </summary>
        public int LxOuterDeadzone
        {
            get => StickCalibrationService.LxOuterDeadzone;
            set => StickCalibrationService.LxOuterDeadzone = value;
        }

        public int LyOuterDeadzone
        {
            get => StickCalibrationService.LyOuterDeadzone;
            set => StickCalibrationService.LyOuterDeadzone = value;
        }

        public int RxOuterDeadzone
        {
            get => StickCalibrationService.RxOuterDeadzone;
            set => StickCalibrationService.RxOuterDeadzone = value;
        }

        public int RyOuterDeadzone
        {
            get => StickCalibrationService.RyOuterDeadzone;
            set => StickCalibrationService.RyOuterDeadzone = value;
        }

        /// <summary>
        /// Per-axis flip switches, read from and written to the service.
        /// </summary>
        public bool LxFlip
        {
            get => StickCalibrationService.LxFlip;
            set => StickCalibrationService.LxFlip = value;
        }

        public bool LyFlip
        {
            get => StickCalibrationService.LyFlip;
            set => StickCalibrationService.LyFlip = value;
        }

        public bool RxFlip
        {
            get => StickCalibrationService.RxFlip;
            set => StickCalibrationService.RxFlip = value;
        }

        public bool RyFlip
        {
            get => StickCalibrationService.RyFlip;
            set => StickCalibrationService.RyFlip = value;
        }

        /// <summary>
        /// Per-axis neutral correction values held by the service.
        /// </summary>
        public int LxNeutralCorrection
        {
            get => StickCalibrationService.LxNeutralCorrection;
            set => StickCalibrationService.LxNeutralCorrection = value;
        }

        public int LyNeutralCorrection
        {
            get => StickCalibrationService.LyNeutralCorrection;
            set => StickCalibrationService.LyNeutralCorrection = value;
        }

        public int RxNeutralCorrection
        {
            get => StickCalibrationService.RxNeutralCorrection;
            set => StickCalibrationService.RxNeutralCorrection = value;
        }

        public int RyNeutralCorrection
        {
            get => StickCalibrationService.RyNeutralCorrection;
            set => StickCalibrationService.RyNeutralCorrection = value;
        }

        /// <summary>
        /// Writing a running flag goes to the service. If the service raises PropertyChanged for
        /// it, the handler in the getter above also refreshes NaviEnabled and
        /// IsCalibrationInProgress.
        /// </summary>
        public bool LsCalibrationRunning
        {
            get => StickCalibrationService.LsCalibrationRunning;
            set => StickCalibrationService.LsCalibrationRunning = value;
        }

        public bool RsCalibrationRunning
        {
            get => StickCalibrationService.RsCalibrationRunning;
            set => StickCalibrationService.RsCalibrationRunning = value;
        }

        public bool LsAngleCorrectionRunning
        {
            get => StickCalibrationService.LsAngleCorrectionRunning;
            set => StickCalibrationService.LsAngleCorrectionRunning = value;
        }

        public bool RsAngleCorrectionRunning
        {
            get => StickCalibrationService.RsAngleCorrectionRunning;
            set => StickCalibrationService.RsAngleCorrectionRunning = value;
        }

        /// <summary>
        /// Status text for the left stick calibration, owned and updated by the service.
        /// </summary>
        public string LsCalibrationMessage
        {
            get => StickCalibrationService.LsCalibrationMessage;
            set => StickCalibrationService.LsCalibrationMessage = value;
        }

        public string RsCalibrationMessage
        {
            get => StickCalibrationService.RsCalibrationMessage;
            set => StickCalibrationService.RsCalibrationMessage = value;
        }

        /// <summary>
        /// Declared async void so it fits the Action that ViewModelCommand takes. The command
        /// returns before calibration finishes, and an exception from the awaited task is rethrown
        /// on the UI synchronization context rather than handed back to the caller.
        /// </summary>
        public async void LsCalibration() => await StickCalibrationService.LsCalibration();

        public async void RsCalibration() => await StickCalibrationService.RsCalibration();

        public async void LsAngleCorrection() => await StickCalibrationService.LsAngleCorrection();

        public async void RsAngleCorrection() => await StickCalibrationService.RsAngleCorrection();

        /// <summary>
        /// The cancel calls are synchronous pass-throughs; any stopping of a running calibration
        /// happens inside the service.
        /// </summary>
        public void LsCalibrationCancel() => StickCalibrationService.LsCalibrationCancel();

        public void RsCalibrationCancel() => StickCalibrationService.RsCalibrationCancel();

        public void LsAngleCorrectionCancel() => StickCalibrationService.LsAngleCorrectionCancel();

        public void RsAngleCorrectionCancel() => StickCalibrationService.RsAngleCorrectionCancel();

        /// <summary>
        /// Each command is built once on first read and cached in its field. None is given a
        /// can-execute condition.
        /// </summary>
        public ViewModelCommand LsCalibrationCommand
        {
            get
            {
                return _lsCalibrationCommand ?? (_lsCalibrationCommand = new ViewModelCommand(LsCalibration));
            }
        }

        public ViewModelCommand RsCalibrationCommand
        {
            get
            {
                return _rsCalibrationCommand ?? (_rsCalibrationCommand = new ViewModelCommand(RsCalibration));
            }
        }

        public ViewModelCommand LsAngleCorrectionCommand
        {
            get
            {
                return _lsAngleCorrectionCommand ?? (_lsAngleCorrectionCommand = new ViewModelCommand(LsAngleCorrection));
            }
        }

        public ViewModelCommand RsAngleCorrectionCommand
        {
            get
            {
                return _rsAngleCorrectionCommand ?? (_rsAngleCorrectionCommand = new ViewModelCommand(RsAngleCorrection));
            }
        }

        public ViewModelCommand LsCalibrationCancelCommand
        {
            get
            {
                return _lsCalibrationCancelCommand ?? (_lsCalibrationCancelCommand = new ViewModelCommand(LsCalibrationCancel));
            }
        }

        public ViewModelCommand RsCalibrationCancelCommand
        {
            get
            {
                return _rsCalibrationCancelCommand ?? (_rsCalibrationCancelCommand = new ViewModelCommand(RsCalibrationCancel));
            }
        }

        public ViewModelCommand LsAngleCorrectionCancelCommand
        {
            get
            {
                return _lsAngleCorrectionCancelCommand ?? (_lsAngleCorrectionCancelCommand = new ViewModelCommand(LsAngleCorrectionCancel));
            }
        }

        public ViewModelCommand RsAngleCorrectionCancelCommand
        {
            get
            {
                return _rsAngleCorrectionCancelCommand ?? (_rsAngleCorrectionCancelCommand = new ViewModelCommand(RsAngleCorrectionCancel));
            }
        }

        /// <summary>
        /// The bound text and its tooltip both go through BuildTournamentToggleHint, so they get
        /// the same Home-to-PS substitution on a DS4.
        /// </summary>
        public string TournamentToggleHintText => BuildTournamentToggleHint("Tournament.ToggleHint");
        public string TournamentToggleHintTooltip => BuildTournamentToggleHint("Tournament.ToggleHint.Tooltip");

        /// <summary>
        /// Returns an empty string when the resource is missing or empty. When not on a DS4, or
        /// when there is no PS label, the resource text is returned unchanged. Otherwise the Home
        /// label is replaced with the PS label, trying the localized Home label, then "Home", then
        /// "home". Only the first form found is replaced, but every occurrence of that form is.
        /// Example: with the Home label resource "HOME" and the text "Hold HOME", the result is
        /// "Hold " followed by the PS label.
        /// </summary>
        private string BuildTournamentToggleHint(string resourceKey)
        {
            var baseText = LanguageResourceService.GetResource(resourceKey);
            if (string.IsNullOrEmpty(baseText))
            {
                return string.Empty;
            }

            if (!IsDS4)
            {
                return baseText;
            }

            var replacement = LanguageResourceService.GetResource("Common.ButtonLabel.PS");
            if (string.IsNullOrEmpty(replacement))
            {
                return baseText;
            }

            // The localized label is tried first, so a translated button name is matched before
            // the English fallbacks below.
            var homeLabel = LanguageResourceService.GetResource("Common.ButtonLabel.Home");
            if (!string.IsNullOrEmpty(homeLabel) && baseText.Contains(homeLabel))
            {
                return baseText.Replace(homeLabel, replacement);
            }

            // string.Replace is case-sensitive here, which is why "Home" and "home" are tried as
            // separate cases. Any other casing is left unless it equals the localized label.
            if (baseText.Contains("Home"))
            {
                return baseText.Replace("Home", replacement);
            }

            if (baseText.Contains("home"))
            {
                return baseText.Replace("home", replacement);
            }

            return baseText;
        }

        /// <summary>
        /// Start, finish and cancel commands for each trigger, each built once on first read and
        /// cached like the stick commands above.
        /// </summary>
        public ViewModelCommand StartLTriggerCalibrationCommand => _startLTriggerCalibrationCommand ??
                                                                   (_startLTriggerCalibrationCommand = new ViewModelCommand(StartLTriggerCalibration));

        public ViewModelCommand FinishLTriggerCalibrationCommand => _finishLTriggerCalibrationCommand ??
                                                                    (_finishLTriggerCalibrationCommand = new ViewModelCommand(FinishLTriggerCalibration));

        public ViewModelCommand CancelLTriggerCalibrationCommand => _cancelLTriggerCalibrationCommand ??
                                                                    (_cancelLTriggerCalibrationCommand = new ViewModelCommand(CancelLTriggerCalibration));

        public ViewModelCommand StartRTriggerCalibrationCommand => _startRTriggerCalibrationCommand ??
                                                                   (_startRTriggerCalibrationCommand = new ViewModelCommand(StartRTriggerCalibration));

        public ViewModelCommand FinishRTriggerCalibrationCommand => _finishRTriggerCalibrationCommand ??
                                                                    (_finishRTriggerCalibrationCommand = new ViewModelCommand(FinishRTriggerCalibration));

        public ViewModelCommand CancelRTriggerCalibrationCommand => _cancelRTriggerCalibrationCommand ??
                                                                    (_cancelRTriggerCalibrationCommand = new ViewModelCommand(CancelRTriggerCalibration));

        /// <summary>
        /// True while the left trigger is being calibrated. The private setter exits early when the
        /// value is unchanged. Otherwise it notifies the flag and every property derived from it:
        /// NaviEnabled, IsCalibrationInProgress, the range label (empty when not running) and the
        /// panel visibility.
        /// </summary>
        public bool LTriggerCalibrationRunning
        {
            get => _lTriggerCalibrationRunning;
            private set
            {
                if (_lTriggerCalibrationRunning == value) return;
                _lTriggerCalibrationRunning = value;
                RaisePropertyChanged(nameof(LTriggerCalibrationRunning));
                RaisePropertyChanged(nameof(NaviEnabled));
                RaisePropertyChanged(nameof(IsCalibrationInProgress));
                RaisePropertyChanged(nameof(LTriggerCalibrationRangeLabel));
                RaisePropertyChanged(nameof(LTriggerCalibrationRunningVisibility));
            }
        }

        /// <summary>
        /// Right-trigger counterpart, raising the same set of dependent notifications for the R
        /// properties.
        /// </summary>
        public bool RTriggerCalibrationRunning
        {
            get => _rTriggerCalibrationRunning;
            private set
            {
                if (_rTriggerCalibrationRunning == value) return;
                _rTriggerCalibrationRunning = value;
                RaisePropertyChanged(nameof(RTriggerCalibrationRunning));
                RaisePropertyChanged(nameof(NaviEnabled));
                RaisePropertyChanged(nameof(IsCalibrationInProgress));
                RaisePropertyChanged(nameof(RTriggerCalibrationRangeLabel));
                RaisePropertyChanged(nameof(RTriggerCalibrationRunningVisibility));
            }
        }

        /// <summary>
        /// When no message is stored (null or empty), the getter returns the localized start
        /// instruction, or its English fallback. The setter compares against the stored field, not
        /// against that fallback text.
        /// </summary>
        public string LTriggerCalibrationMessage
        {
            get => string.IsNullOrEmpty(_lTriggerCalibrationMessage)
                ? GetLocalizedText("Trigger.Calibration.Instruction.Start", "Release the trigger before starting calibration.")
                : _lTriggerCalibrationMessage;
            private set
            {
                if (_lTriggerCalibrationMessage == value) return;
                _lTriggerCalibrationMessage = value;
                RaisePropertyChanged(nameof(LTriggerCalibrationMessage));
            }
        }

        /// <summary>
        /// Right-trigger message, with the same fallback to the start instruction as the left one.
        /// </summary>
        public string RTriggerCalibrationMessage
        {
            get => string.IsNullOrEmpty(_rTriggerCalibrationMessage)
                ? GetLocalizedText("Trigger.Calibration.Instruction.Start", "Release the trigger before starting calibration.")
                : _rTriggerCalibrationMessage;
            private set
            {
                if (_rTriggerCalibrationMessage == value) return;
                _rTriggerCalibrationMessage = value;
                RaisePropertyChanged(nameof(RTriggerCalibrationMessage));
            }
        }

        /// <summary>
        /// Empty unless calibration is running. A minimum still equal to ushort.MaxValue is shown
        /// as 0. Example: min 65535 and max 0 format as "Min: 0 / Max: 0" with the fallback format.
        /// This label is only announced from the running-flag setter.
        /// </summary>
        public string LTriggerCalibrationRangeLabel
        {
            get
            {
                if (!LTriggerCalibrationRunning) return string.Empty;
                var format = GetLocalizedText("Trigger.Calibration.Range", "Min: {0} / Max: {1}");
                return string.Format(format,
                    _lTriggerCalibrationMin == ushort.MaxValue ? 0 : _lTriggerCalibrationMin,
                    _lTriggerCalibrationMax);
            }
        }

        public string RTriggerCalibrationRangeLabel
        {
            get
            {
                if (!RTriggerCalibrationRunning) return string.Empty;
                var format = GetLocalizedText("Trigger.Calibration.Range", "Min: {0} / Max: {1}");
                return string.Format(format,
                    _rTriggerCalibrationMin == ushort.MaxValue ? 0 : _rTriggerCalibrationMin,
                    _rTriggerCalibrationMax);
            }
        }

        /// <summary>
        /// Collapsed whenever calibration is not running, so the calibration panel takes no layout
        /// space.
        /// </summary>
        public Visibility LTriggerCalibrationRunningVisibility =>
            LTriggerCalibrationRunning ? Visibility.Visible : Visibility.Collapsed;

        public Visibility RTriggerCalibrationRunningVisibility =>
            RTriggerCalibrationRunning ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Raw distance as a percentage of TriggerRawMaxValue, passed through ClampPercent.
        /// </summary>
        public double LTriggerRawPercent => ClampPercent(LTriggerRawDistance / TriggerRawMaxValue * 100.0);

        public double RTriggerRawPercent => ClampPercent(RTriggerRawDistance / TriggerRawMaxValue * 100.0);

        /// <summary>
        /// Multiplies by 100.0 before dividing, so the division is done in double whatever the
        /// operand types. Example: a corrected value of 300 with a maximum of 1000 gives 30000.0 /
        /// 1000 = 30.0 before clamping.
        /// </summary>
        public double LTriggerProcessedPercent => ClampPercent(LTriggerCorrectedValue * 100.0 / TriggerRawMaxValue);

        public double RTriggerProcessedPercent => ClampPercent(RTriggerCorrectedValue * 100.0 / TriggerRawMaxValue);

        /// <summary>
        /// Both raw labels use the localized format or the English fallback. The percentage is
        /// formatted to one decimal place.
        /// </summary>
        public string LTriggerRawDistanceLabel =>
            string.Format(GetLocalizedText("Trigger.RawValue.Label", "Raw: {0} ({1:0.0}%)"),
                LTriggerRawDistance, LTriggerRawPercent);

        public string RTriggerRawDistanceLabel =>
            string.Format(GetLocalizedText("Trigger.RawValue.Label", "Raw: {0} ({1:0.0}%)"),
                RTriggerRawDistance, RTriggerRawPercent);

        /// <summary>
        /// Converts the corrected value to millimetres through ConvertRuntimeRawToDisplayMm and
        /// shows two decimals; for example, 1.5 becomes "1.50". ToString and string.Format use the
        /// current culture, so the decimal separator follows the system locale.
        /// </summary>
        public string LTriggerProcessedDistanceLabel
        {
            get
            {
                var mmValue = ConvertRuntimeRawToDisplayMm(LTriggerCorrectedValue);
                var displayValue = mmValue.ToString("0.00");
                return string.Format(GetLocalizedText("Trigger.ProcessedValue.Label", "Processed: {0} mm ({1:0.0}%)"),
                    displayValue, LTriggerProcessedPercent);
            }
        }

        public string RTriggerProcessedDistanceLabel
        {
            get
            {
                var mmValue = ConvertRuntimeRawToDisplayMm(RTriggerCorrectedValue);
                var displayValue = mmValue.ToString("0.00");
                return string.Format(GetLocalizedText("Trigger.ProcessedValue.Label", "Processed: {0} mm ({1:0.0}%)"),
                    displayValue, RTriggerProcessedPercent);
            }
        }

        /// <summary>
        /// Reads slot 0 of analogTriggerSettings. A null FireBirdConfigs or a null array gives mode
        /// 0. Writes go through SetTriggerMode with the left slot instead of touching the array
        /// directly.
        /// </summary>
        public int LTriggerMode
        {
            get => FireBirdConfigs?.analogTriggerSettings?[0] ?? 0;
            set => SetTriggerMode(TriggerSlot.Left, value);
        }

        /// <summary>
        /// Right trigger, read from slot 1 of the same array, with the same 0 fallback.
        /// </summary>
        public int RTriggerMode
        {
            get => FireBirdConfigs?.analogTriggerSettings?[1] ?? 0;
            set => SetTriggerMode(TriggerSlot.Right, value);
        }

        /// <summary>
        /// Mode 0 shows the analog settings and mode 1 the rapid settings. Any other mode value
        /// shows neither group.
        /// </summary>
        public bool LTriggerShowsAnalogSettings => LTriggerMode == 0;

        public bool LTriggerShowsRapidSettings => LTriggerMode == 1;

        public bool RTriggerShowsAnalogSettings => RTriggerMode == 0;

        public bool RTriggerShowsRapidSettings => RTriggerMode == 1;
        #endregion
    }

}
