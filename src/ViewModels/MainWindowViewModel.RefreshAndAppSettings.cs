/*
 * Re-reads controller settings, tells data bindings that values have changed, polls live stick and
 * trigger data, and forwards application settings for the main window view model. ComponentRefresh
 * first raises change notifications for properties that do not depend on the page. Unless the tool
 * runs in browser-only mode, it then reloads only the options that belong to
 * GlobalVar.CurrentPageIndex and re-raises that page's properties. ConfigReload and Reset both end
 * in ComponentRefresh, so a reload or a full reset always finishes with the bindings re-reading
 * their values. StickPositionViewUpdate unpacks stick words into display offsets, labels and
 * cached coordinates, and on pages 4 and 9 also draws snapback records and reads trigger values.
 * The settings properties go through a settings service that is created on first use, and
 * Initialize loads settings, may auto-connect, and then starts background processing.
 */
using Livet;
using Livet.Commands;
using Livet.EventListeners;
using Livet.Messaging;
using Livet.Messaging.IO;
using Livet.Messaging.Windows;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using SharpDX.XInput;
using QuickConverter;
using MetroRadiance.UI;
using MetroRadiance.UI.Controls;
using ModernWpf;
using System;
using System.Drawing;
using System.Management;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Properties;

namespace FireBird_Config_Tool.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// The notifications at the top run in every mode and on every page. The switch then calls
        /// FireBirdConfigs.Reload for the options of the current page before raising that page's
        /// properties, so bindings read again only after the reload. A page index outside 0 to 9
        /// matches no case and gets only the common notifications. Adding a bound property to a
        /// page means adding both its Reload call, if it needs a new option, and its
        /// RaisePropertyChanged here.
        /// </summary>
        public void ComponentRefresh()
        {
            RaisePropertyChanged(nameof(AppIcon));
            RaisePropertyChanged(nameof(FirmwareVersionText));
            RaisePropertyChanged(nameof(FirmwareVersionDisplayText));
            RaisePropertyChanged(nameof(IsFirmwareVersionTooLow));
            RaisePropertyChanged(nameof(ShouldShowFirmwareVersionWarning));
            RaisePropertyChanged(nameof(ShouldShowNoControllerWarning));
            RaisePropertyChanged(nameof(NoControllerWarningTitleText));
            RaisePropertyChanged(nameof(NoControllerWarningDescriptionText));
            RaisePropertyChanged(nameof(FirmwareWarningDescriptionText));
            RaisePropertyChanged(nameof(FirmwareWarningCurrentText));
            RaisePropertyChanged(nameof(CanResetAll));
            RaisePropertyChanged(nameof(FwUpdateEnabled));
            RaisePropertyChanged(nameof(FwUpdateButtonText));
            RaisePropertyChanged(nameof(FwUpdateV3DialogTitle));
            RaisePropertyChanged(nameof(MacAddressText));
            RaisePropertyChanged(nameof(NaviEnabled));
            RaisePropertyChanged(nameof(IsFB20));
            RaisePropertyChanged(nameof(IsFB20_v));
            RaisePropertyChanged(nameof(IsFB10_v));
            RaisePropertyChanged(nameof(IsDS4));
            RaisePropertyChanged(nameof(IsNotDS4));
            RaisePropertyChanged(nameof(IsNSPro));
            RaisePropertyChanged(nameof(IsNotNSPro));
            RaisePropertyChanged(nameof(IsGCCPro));
            RaisePropertyChanged(nameof(IsPhob));
            RaisePropertyChanged(nameof(IsDS4_v));
            RaisePropertyChanged(nameof(IsNSPro_v));
            RaisePropertyChanged(nameof(IsNotNSPro_v));
            RaisePropertyChanged(nameof(IsGCCPro_v));
            RaisePropertyChanged(nameof(IsPhob_v));
            RaisePropertyChanged(nameof(IsNotDS4_v));
            RaisePropertyChanged(nameof(TournamentToggleHintText));
            RaisePropertyChanged(nameof(TournamentToggleHintTooltip));
            RaisePropertyChanged(nameof(TournamentModeTooltip));
            RaisePropertyChanged(nameof(LangSelectCmbIndex));

            RaisePropertyChanged(nameof(Key_LStick));
            RaisePropertyChanged(nameof(Key_RStick));
            RaisePropertyChanged(nameof(Key_SticksGroup));

            RaisePropertyChanged(nameof(Key_BackButton));
            RaisePropertyChanged(nameof(Key_Back1));
            RaisePropertyChanged(nameof(Key_Back2));
            // This is called here for every page and again in case 2, so on page 2 it runs twice
            // in one refresh.
            RefreshTournamentDisableButtonOptions();
            RaisePropertyChanged(nameof(Key_MainPlatform));
            RaisePropertyChanged(nameof(Key_MainPlatform2));
            RaisePropertyChanged(nameof(Key_Rotom));
            RaisePropertyChanged(nameof(IsFWUpper));
            // In browser-only mode the common notifications above have already fired, but no
            // FireBirdConfigs.Reload is made and no page-specific property is re-raised.
            if (IsBrowserToolOnly)
            {
                return;
            }
            // Each case reloads only the options its page shows. Other pages keep whatever
            // FireBirdConfigs held from earlier until the user navigates there and this method
            // runs again.
            switch (GlobalVar.CurrentPageIndex)
            {
                case 0:
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig0);
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig1);
                    FireBirdConfigs.Reload((int)FireBirdOption.PsStickConfig0);
                    FireBirdConfigs.Reload((int)FireBirdOption.PsStickConfig1);

                    RaisePropertyChanged(nameof(LxInnerDeadzone));
                    RaisePropertyChanged(nameof(RxInnerDeadzone));
                    RaisePropertyChanged(nameof(LyInnerDeadzone));
                    RaisePropertyChanged(nameof(RyInnerDeadzone));
                    RaisePropertyChanged(nameof(LxOuterDeadzone));
                    RaisePropertyChanged(nameof(LyOuterDeadzone));
                    RaisePropertyChanged(nameof(RxOuterDeadzone));
                    RaisePropertyChanged(nameof(RyOuterDeadzone));
                    RaisePropertyChanged(nameof(LxFlip));
                    RaisePropertyChanged(nameof(RxFlip));
                    RaisePropertyChanged(nameof(LyFlip));
                    RaisePropertyChanged(nameof(RyFlip));
                    RaisePropertyChanged(nameof(LxNeutralCorrection));
                    RaisePropertyChanged(nameof(LyNeutralCorrection));
                    RaisePropertyChanged(nameof(RxNeutralCorrection));
                    RaisePropertyChanged(nameof(RyNeutralCorrection));
                    break;

                case 1:
                    // Reloads every option whose enum value lies between LedConfig and
                    // ReactiveLedColor7, both included. Any LED option that must be reloaded here
                    // has to keep an enum value inside that range.
                    for (int i = (int)FireBirdOption.LedConfig; i <= (int)FireBirdOption.ReactiveLedColor7; i++)
                    {
                        FireBirdConfigs.Reload(i);
                    }
                    RaisePropertyChanged(nameof(LedMode));
                    RaisePropertyChanged(nameof(LedPower1));
                    RaisePropertyChanged(nameof(LedPower2));
                    RaisePropertyChanged(nameof(LedPower3));
                    RaisePropertyChanged(nameof(LedPower4));
                    RaisePropertyChanged(nameof(LedPower5));
                    RaisePropertyChanged(nameof(LedPower6));
                    RaisePropertyChanged(nameof(LedPower7));
                    RaisePropertyChanged(nameof(PlayerLedMode));
                    RaisePropertyChanged(nameof(StaticALedColor));
                    RaisePropertyChanged(nameof(StaticBLedColor));
                    RaisePropertyChanged(nameof(StaticXLedColor));
                    RaisePropertyChanged(nameof(StaticYLedColor));
                    RaisePropertyChanged(nameof(StaticLLedColor));
                    RaisePropertyChanged(nameof(StaticRLedColor));
                    RaisePropertyChanged(nameof(StaticZLLedColor));
                    RaisePropertyChanged(nameof(StaticZRLedColor));
                    RaisePropertyChanged(nameof(StaticPlayerLedColor1));
                    RaisePropertyChanged(nameof(StaticPlayerLedColor2));
                    RaisePropertyChanged(nameof(StaticPlayerLedColor3));
                    RaisePropertyChanged(nameof(StaticPlayerLedColor4));
                    RaisePropertyChanged(nameof(StaticPlusLedColor));
                    RaisePropertyChanged(nameof(StaticMinusLedColor));
                    RaisePropertyChanged(nameof(StaticHomeLedColor));
                    RaisePropertyChanged(nameof(StaticCaptureLedColor));
                    RaisePropertyChanged(nameof(StaticDPadLedColor));
                    RaisePropertyChanged(nameof(StaticLsLedColor));
                    RaisePropertyChanged(nameof(StaticRsLedColor));
                    RaisePropertyChanged(nameof(SpectrumSpeed));
                    RaisePropertyChanged(nameof(BreathingSpeed));
                    RaisePropertyChanged(nameof(BreathingRandom));
                    RaisePropertyChanged(nameof(BreathingColorNum));
                    RaisePropertyChanged(nameof(BreathingColor1));
                    RaisePropertyChanged(nameof(BreathingColor2));
                    RaisePropertyChanged(nameof(BreathingColor3));
                    RaisePropertyChanged(nameof(BreathingColor4));
                    RaisePropertyChanged(nameof(BreathingColor5));
                    RaisePropertyChanged(nameof(BreathingColor6));
                    RaisePropertyChanged(nameof(FireSpeed));
                    RaisePropertyChanged(nameof(FireColor1));
                    RaisePropertyChanged(nameof(FireColor2));
                    RaisePropertyChanged(nameof(ReactiveRandom));
                    RaisePropertyChanged(nameof(ReactiveTime));
                    RaisePropertyChanged(nameof(ReactiveALedColor));
                    RaisePropertyChanged(nameof(ReactiveBLedColor));
                    RaisePropertyChanged(nameof(ReactiveXLedColor));
                    RaisePropertyChanged(nameof(ReactiveYLedColor));
                    RaisePropertyChanged(nameof(ReactiveLLedColor));
                    RaisePropertyChanged(nameof(ReactiveRLedColor));
                    RaisePropertyChanged(nameof(ReactiveZLLedColor));
                    RaisePropertyChanged(nameof(ReactiveZRLedColor));
                    RaisePropertyChanged(nameof(ReactivePlayerLedColor1));
                    RaisePropertyChanged(nameof(ReactivePlayerLedColor2));
                    RaisePropertyChanged(nameof(ReactivePlayerLedColor3));
                    RaisePropertyChanged(nameof(ReactivePlayerLedColor4));
                    RaisePropertyChanged(nameof(ReactivePlusLedColor));
                    RaisePropertyChanged(nameof(ReactiveMinusLedColor));
                    RaisePropertyChanged(nameof(ReactiveHomeLedColor));
                    RaisePropertyChanged(nameof(ReactiveCaptureLedColor));
                    RaisePropertyChanged(nameof(ReactiveDPadLedColor));
                    RaisePropertyChanged(nameof(ReactiveLsLedColor));
                    RaisePropertyChanged(nameof(ReactiveRsLedColor));
                    break;

                case 2:
                    FireBirdConfigs.Reload((int)FireBirdOption.KeyConfigSelect);
                    RaisePropertyChanged(nameof(KeyConfigSelectCmbIndex));
                    RaisePropertyChanged(nameof(KeyConfigSelectedIndex));
                    RaisePropertyChanged(nameof(KeyConfigHostSelectedIndex));
                    RaisePropertyChanged(nameof(TournamentEnable));
                    RaisePropertyChanged(nameof(TournamentToggleEnable));
                    RefreshTournamentDisableButtonOptions();
                    RaisePropertyChanged(nameof(DebounceFirstPress));
                    RaisePropertyChanged(nameof(DebouncePress));
                    RaisePropertyChanged(nameof(DebounceRelease));
                    RaisePropertyChanged(nameof(XInputAbxySwitch));
                    // KeyNames and GyroKeyNames are raised before the two map view updates below,
                    // so the updates run after the name lists have been re-queried.
                    RaisePropertyChanged(nameof(KeyNames));
                    RaisePropertyChanged(nameof(GyroKeyNames));
                    // Both key map views are rebuilt on page 2. Page 8 raises KeyNames but
                    // rebuilds only the gyro key map view.
                    KeyMapViewUpdate();
                    GyroKeyMapViewUpdate();
                    break;

                case 3:
                    FireBirdConfigs.Reload((int)FireBirdOption.RumbleConfig);
                    RaisePropertyChanged(nameof(RumbleMode));
                    RaisePropertyChanged(nameof(RumblePowerR));
                    RaisePropertyChanged(nameof(RumblePowerL));
                    RaisePropertyChanged(nameof(RumblePowerMinR));
                    RaisePropertyChanged(nameof(RumblePowerMinL));
                    break;

                case 4:
                    FireBirdConfigs.Reload((int)FireBirdOption.LsSnapbackConfig);
                    FireBirdConfigs.Reload((int)FireBirdOption.RsSnapbackConfig);
                    RaisePropertyChanged(nameof(LsSnapbackfilter));
                    RaisePropertyChanged(nameof(RsSnapbackfilter));
                    RaisePropertyChanged(nameof(LsSnapbackDetailMode));
                    RaisePropertyChanged(nameof(RsSnapbackDetailMode));
                    RaisePropertyChanged(nameof(LsSnapbackSimpleMode));
                    RaisePropertyChanged(nameof(RsSnapbackSimpleMode));
                    RaisePropertyChanged(nameof(LsSnapbackSensitivity));
                    RaisePropertyChanged(nameof(RsSnapbackSensitivity));
                    RaisePropertyChanged(nameof(LsSnapbackTime));
                    RaisePropertyChanged(nameof(RsSnapbackTime));
                    RaisePropertyChanged(nameof(LsSnapbackRcFilter));
                    RaisePropertyChanged(nameof(RsSnapbackRcFilter));
                    break;

                case 5:
                    FireBirdConfigs.Reload((int)FireBirdOption.UIMode);
                    FireBirdConfigs.Reload((int)FireBirdOption.DeviceMode);
                    FireBirdConfigs.Reload((int)FireBirdOption.HostCheckBypass);
                    RaisePropertyChanged(nameof(ControllerBodyBrush));
                    RaisePropertyChanged(nameof(ControllerButtonBrush));
                    RaisePropertyChanged(nameof(ControllerGripLBrush));
                    RaisePropertyChanged(nameof(ControllerGripRBrush));
                    RaisePropertyChanged(nameof(ControllerImage));
                    RaisePropertyChanged(nameof(DeviceMode));
                    RaisePropertyChanged(nameof(SwDeviceMode));
                    RaisePropertyChanged(nameof(UsbHostCheckEnable));
                    RaisePropertyChanged(nameof(DeviceColorList));
                    RaisePropertyChanged(nameof(CommandEnable));
                    RaisePropertyChanged(nameof(RemapEnable));
                    break;

                case 6:
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig2);
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig3);
                    RaisePropertyChanged(nameof(LsAngle0));
                    RaisePropertyChanged(nameof(LsAngle45));
                    RaisePropertyChanged(nameof(LsAngle90));
                    RaisePropertyChanged(nameof(LsAngle135));
                    RaisePropertyChanged(nameof(LsAngle180));
                    RaisePropertyChanged(nameof(LsAngle225));
                    RaisePropertyChanged(nameof(LsAngle270));
                    RaisePropertyChanged(nameof(LsAngle315));
                    RaisePropertyChanged(nameof(RsAngle0));
                    RaisePropertyChanged(nameof(RsAngle45));
                    RaisePropertyChanged(nameof(RsAngle90));
                    RaisePropertyChanged(nameof(RsAngle135));
                    RaisePropertyChanged(nameof(RsAngle180));
                    RaisePropertyChanged(nameof(RsAngle225));
                    RaisePropertyChanged(nameof(RsAngle270));
                    RaisePropertyChanged(nameof(RsAngle315));
                    break;

                case 7:
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig4);
                    FireBirdConfigs.Reload((int)FireBirdOption.StickConfig5);
                    RaisePropertyChanged(nameof(LsCalibrationSensitivityP1x));
                    RaisePropertyChanged(nameof(LsCalibrationSensitivityP1y));
                    RaisePropertyChanged(nameof(LsCalibrationSensitivityP2x));
                    RaisePropertyChanged(nameof(LsCalibrationSensitivityP2y));
                    RaisePropertyChanged(nameof(RsCalibrationSensitivityP1x));
                    RaisePropertyChanged(nameof(RsCalibrationSensitivityP1y));
                    RaisePropertyChanged(nameof(RsCalibrationSensitivityP2x));
                    RaisePropertyChanged(nameof(RsCalibrationSensitivityP2y));
                    RaisePropertyChanged(nameof(LxScalingSharpeningFactor));
                    RaisePropertyChanged(nameof(LyScalingSharpeningFactor));
                    RaisePropertyChanged(nameof(RxScalingSharpeningFactor));
                    RaisePropertyChanged(nameof(RyScalingSharpeningFactor));
                    RaisePropertyChanged(nameof(LsCurveIndex));
                    RaisePropertyChanged(nameof(RsCurveIndex));
                    RaisePropertyChanged(nameof(LsResolution));
                    RaisePropertyChanged(nameof(RsResolution));
                    RaisePropertyChanged(nameof(LsRcFilter));
                    RaisePropertyChanged(nameof(RsRcFilter));
                    RaisePropertyChanged(nameof(LsLinearCorrectionEnabled));
                    RaisePropertyChanged(nameof(RsLinearCorrectionEnabled));
                    RaisePropertyChanged(nameof(LxMinusDeadzone));
                    RaisePropertyChanged(nameof(LyMinusDeadzone));
                    RaisePropertyChanged(nameof(RxMinusDeadzone));
                    RaisePropertyChanged(nameof(RyMinusDeadzone));
                    RaisePropertyChanged(nameof(LsInputDisableUp));
                    RaisePropertyChanged(nameof(LsInputDisableDown));
                    RaisePropertyChanged(nameof(LsInputDisableLeft));
                    RaisePropertyChanged(nameof(LsInputDisableRight));
                    RaisePropertyChanged(nameof(RsInputDisableUp));
                    RaisePropertyChanged(nameof(RsInputDisableDown));
                    RaisePropertyChanged(nameof(RsInputDisableLeft));
                    RaisePropertyChanged(nameof(RsInputDisableRight));
                    break;

                case 8:
                    FireBirdConfigs.Reload((int)FireBirdOption.GyroConfig0);
                    FireBirdConfigs.Reload((int)FireBirdOption.GyroConfig1);
                    RaisePropertyChanged(nameof(GyroSensitivityX));
                    RaisePropertyChanged(nameof(GyroSensitivityY));
                    RaisePropertyChanged(nameof(GyroSensitivityZ));
                    RaisePropertyChanged(nameof(GyroEnableStick));
                    RaisePropertyChanged(nameof(GyroEnableKeyType));
                    RaisePropertyChanged(nameof(GyroEnableKey1));
                    RaisePropertyChanged(nameof(GyroEnableKey2));
                    RaisePropertyChanged(nameof(GyroEnableKey3));
                    RaisePropertyChanged(nameof(ImuOffsetGx));
                    RaisePropertyChanged(nameof(ImuOffsetGy));
                    RaisePropertyChanged(nameof(ImuOffsetGz));
                    RaisePropertyChanged(nameof(ImuOffsetAx));
                    RaisePropertyChanged(nameof(ImuOffsetAy));
                    RaisePropertyChanged(nameof(ImuOffsetAz));
                    RaisePropertyChanged(nameof(GyroConvertSensitivityX));
                    RaisePropertyChanged(nameof(GyroConvertSensitivityY));
                    RaisePropertyChanged(nameof(GyroConvertDeadzoneX));
                    RaisePropertyChanged(nameof(GyroConvertDeadzoneY));
                    RaisePropertyChanged(nameof(KeyNames));
                    GyroKeyMapViewUpdate();
                    break;

                case 9:
                    FireBirdConfigs.Reload((int)FireBirdOption.TriggerConfig);
                    // The two lower-analog trigger options are reloaded only when firmware_version
                    // is 0x0221 or higher. With older firmware only TriggerConfig is reloaded, and
                    // the lower-analog values keep their earlier contents.
                    if (FireBirdConfigs.firmware_version >= 0x0221)
                        {
                            FireBirdConfigs.Reload((int)FireBirdOption.LTriggerLowerAnalog);
                            FireBirdConfigs.Reload((int)FireBirdOption.RTriggerLowerAnalog);
                        }
                    RaisePropertyChanged(nameof(LTriggerMode));
                    RaisePropertyChanged(nameof(RTriggerMode));
                    RaisePropertyChanged(nameof(LTriggerShowsAnalogSettings));
                    RaisePropertyChanged(nameof(LTriggerShowsRapidSettings));
                    RaisePropertyChanged(nameof(RTriggerShowsAnalogSettings));
                    RaisePropertyChanged(nameof(RTriggerShowsRapidSettings));
                    RaisePropertyChanged(nameof(LTriggerTopDeadZoneMm));
                    RaisePropertyChanged(nameof(LTriggerBottomDeadZoneMm));
                    RaisePropertyChanged(nameof(RTriggerTopDeadZoneMm));
                    RaisePropertyChanged(nameof(RTriggerBottomDeadZoneMm));
                    RaisePropertyChanged(nameof(LTriggerDigitalThreshold));
                    RaisePropertyChanged(nameof(RTriggerDigitalThreshold));
                    RaisePropertyChanged(nameof(RapidLTriggerActuationPointMm));
                    RaisePropertyChanged(nameof(RapidLTriggerDownSensitivityMm));
                    RaisePropertyChanged(nameof(RapidLTriggerUpSensitivityMm));
                    RaisePropertyChanged(nameof(RapidLTriggerBottomDeadZoneMm));
                    RaisePropertyChanged(nameof(RapidRTriggerActuationPointMm));
                    RaisePropertyChanged(nameof(RapidRTriggerDownSensitivityMm));
                    RaisePropertyChanged(nameof(RapidRTriggerUpSensitivityMm));
                    RaisePropertyChanged(nameof(RapidRTriggerBottomDeadZoneMm));
                    RaisePropertyChanged(nameof(LTriggerMin));
                    RaisePropertyChanged(nameof(RTriggerMin));
                    RaisePropertyChanged(nameof(LTriggerMax));
                    RaisePropertyChanged(nameof(RTriggerMax));
                    RaisePropertyChanged(nameof(LTriggerDigital));
                    RaisePropertyChanged(nameof(RTriggerDigital));
                    RaisePropertyChanged(nameof(DigitalTriggerMod));
                    RaisePropertyChanged(nameof(LTriggerRawPercent));
                    RaisePropertyChanged(nameof(RTriggerRawPercent));
                    RaisePropertyChanged(nameof(LTriggerProcessedPercent));
                    RaisePropertyChanged(nameof(RTriggerProcessedPercent));
                    RaisePropertyChanged(nameof(LTriggerRawDistanceLabel));
                    RaisePropertyChanged(nameof(RTriggerRawDistanceLabel));
                    RaisePropertyChanged(nameof(LTriggerProcessedDistanceLabel));
                    RaisePropertyChanged(nameof(RTriggerProcessedDistanceLabel));
                    // The start instruction is written only for a trigger whose calibration is not
                    // running, so a message shown during a running calibration is left in place.
                    // The call passes a resource key together with an English default text.
                    if (!LTriggerCalibrationRunning)
                        LTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Instruction.Start", "Release the trigger before starting calibration.");
                    if (!RTriggerCalibrationRunning)
                        RTriggerCalibrationMessage = GetLocalizedText("Trigger.Calibration.Instruction.Start", "Release the trigger before starting calibration.");
                    break;
            }
        }

        /// <summary>
        /// Returns 0 for a null or blank string, for any string without a "0x" prefix, and for text
        /// after the prefix that does not parse as hex. The prefix test is case-insensitive because
        /// the string is trimmed and lower-cased first. Example: " 0X0221 " becomes "0x0221", the
        /// digits "0221" parse as hex, and the result is 545.
        /// </summary>
        private static int ParseHexVersion(string fwStr)
        {
            if (string.IsNullOrWhiteSpace(fwStr)) return 0;

            fwStr = fwStr.Trim().ToLower();
            if (fwStr.StartsWith("0x"))
            {
                int value;
                if (int.TryParse(fwStr.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value))
                    return value;
            }

            return 0;
        }

        /// <summary>
        /// The default index 255 is passed to FireBirdConfigs.Reload unchanged. ComponentRefresh
        /// then reloads the current page's options once more before notifying. In browser-only mode
        /// this method returns before both calls, so unlike a direct ComponentRefresh, not even the
        /// common notifications fire.
        /// </summary>
        public void ConfigReload(int index = 255)
        {
            if (IsBrowserToolOnly)
            {
                return;
            }
            FireBirdConfigs.Reload(index);
            ComponentRefresh();
        }

        /// <summary>
        /// ResetWaiting stays true from before ResetConfigs until the refresh has finished. The
        /// steps must run in this order: reset, wait, reload the CDC device list, reconnect, and
        /// only then refresh. The refresh therefore reloads options from the reconnected device.
        /// </summary>
        public void Reset()
        {
            UIStateManagementService.ResetWaiting = true;
            //スティック1の表示に戻しておく
            ((ListBoxItem)GlobalVar.Main.NaviView.Items[0]).IsSelected = true;
            FireBirdConfigs.ResetConfigs();
            // Waits 4000 ms between ResetConfigs and reloading the device list, before any
            // reconnect is tried.
            Util.WaitDoEvents(4000);
            DeviceCommunicationService.CDCDeviceReload();
            DeviceCommunicationService.CDCConnect();
            // Page 0 was selected two steps before the reset, so this refresh runs the page 0
            // case, provided that selection has updated GlobalVar.CurrentPageIndex.
            ComponentRefresh();
            UIStateManagementService.ResetWaiting = false;
        }

        /// <summary>
        /// Does nothing in browser-only mode or when ConnectionInterface reports no connection. The
        /// StickValue reply is read as 32-bit words. Words 0 and 1 hold left and right stick X in
        /// the low 16 bits and Y in the high 16 bits. Words 2 and 3 hold the four hall sensor
        /// fields in the same layout. A null reply returns before any field or label changes.
        /// </summary>
        void StickPositionViewUpdate()
        {
            if (IsBrowserToolOnly)
            {                
                return;
            }
            if (ConnectionInterface.Connected())
            {
                // The empty array and the zero values are placeholders. Every one of them is
                // overwritten below before it is used.
                uint[] stickValue = new uint[] { };
                uint stickLX = 0;
                uint stickLY = 0;
                uint stickRX = 0;
                uint stickRY = 0;

                stickValue = ConnectionInterface.GetDataUInt32(FireBirdOption.StickValue);
                if (stickValue == null)
                {
                    return;
                }

                stickLX = (stickValue[0] & 0xFFFF);
                stickLY = ((stickValue[0] >> 16) & 0xFFFF);
                stickRX = (stickValue[1] & 0xFFFF);
                stickRY = ((stickValue[1] >> 16) & 0xFFFF);
                _hallSensorLX = (stickValue[2] & 0xFFFF);
                _hallSensorLY = ((stickValue[2] >> 16) & 0xFFFF);
                _hallSensorRX = (stickValue[3] & 0xFFFF);
                _hallSensorRY = ((stickValue[3] >> 16) & 0xFFFF);

                // Shifting right by 4 turns the 16-bit readings into a 12-bit range of 0 to 4095
                // with 2048 at the center. Example: a raw value of 32768 becomes 2048, and 65535
                // becomes 4095.
                uint convertedLX = (stickLX >> 4);
                uint convertedLY = (stickLY >> 4);
                uint convertedRX = (stickRX >> 4);
                uint convertedRY = (stickRY >> 4);

                // The distance from the 12-bit center is truncated to uint, and dividing by 20.48
                // maps a distance of 2048 to 100. Example: a stick at 12-bit (3072, 2048) is 1024
                // from the center, which gives an LsDistance of 50.
                uint distLPrev = (uint)Util.CalcDistance(2048, 2048, convertedLX, convertedLY);
                uint distRPrev = (uint)Util.CalcDistance(2048, 2048, convertedRX, convertedRY);
                LsDistance = (int)(distLPrev / 20.48);
                RsDistance = (int)(distRPrev / 20.48);

                // The angle comes from the signed offsets from the center. It is treated as
                // degrees, because the lines below convert it with PI / 180.
                double angleLPrev = Util.CalcAngle((int)convertedLX - 2048, (int)convertedLY - 2048);
                double angleRPrev = Util.CalcAngle((int)convertedRX - 2048, (int)convertedRY - 2048);

                // Scales the distance to display units. A distance of 2048 times this factor is
                // exactly 146.
                double magnitude = 0.0712890625;

                // X uses the sine of the angle and Y uses the negated cosine, so the dot offset
                // follows the same angle convention as CalcAngle. The results become "x,y,0,0"
                // strings for LsMargin and RsMargin, formatted with the default ToString.
                double leftX = Math.Sin(angleLPrev * Math.PI / 180) * distLPrev * magnitude;
                double leftY = -(Math.Cos(angleLPrev * Math.PI / 180) * distLPrev) * magnitude;

                double rightX = Math.Sin(angleRPrev * Math.PI / 180) * distRPrev * magnitude;
                double rightY = -(Math.Cos(angleRPrev * Math.PI / 180) * distRPrev) * magnitude;
                LsMargin = leftX.ToString() + "," + leftY.ToString() + ",0,0";
                RsMargin = rightX.ToString() + "," + rightY.ToString() + ",0,0";

                // This rebuilds 12-bit coordinates around 2048 from the angle and distance. Both
                // axes have the opposite sign to the margin offsets above. The terms are signed, so
                // they are truncated as int before the sum is taken as uint.
                _lX = (uint)(2048 - (int)(Math.Sin(angleLPrev * Math.PI / 180) * distLPrev));
                _lY = (uint)(2048 + (int)(Math.Cos(angleLPrev * Math.PI / 180) * distLPrev));
                _rX = (uint)(2048 - (int)(Math.Sin(angleRPrev * Math.PI / 180) * distRPrev));
                _rY = (uint)(2048 + (int)(Math.Cos(angleRPrev * Math.PI / 180) * distRPrev));

                // The numeric labels are built only while page 0 is shown. The offsets, distances
                // and coordinates above are updated on every page.
                if (GlobalVar.CurrentPageIndex == 0)
                {
                    StickPosLabelL = "[" + stickLX.ToString() + ", " + stickLY.ToString() + "]";
                    StickPosLabelR = "[" + stickRX.ToString() + ", " + stickRY.ToString() + "]";
                    // Normalization is 1 minus raw / 32768. A raw value of 0 shows 1.0000, 16384
                    // shows 0.5000, 32768 shows 0.0000 and 65535 shows -1.0000. Each is formatted
                    // with four decimals.
                    StickPosNormalizationLabelL = "[" + (1.0 - (stickLX / (double)32768)).ToString("F4") + ", " + (1.0 - (stickLY / (double)32768)).ToString("F4") + "]";
                    StickPosNormalizationLabelR = "[" + (1.0 - (stickRX / (double)32768)).ToString("F4") + ", " + (1.0 - (stickRY / (double)32768)).ToString("F4") + "]";
                    StickAngleLabelL = "[" + angleLPrev.ToString("F4") + "]";
                    StickAngleLabelR = "[" + angleRPrev.ToString("F4") + "]";
                    // The same distance as above is computed again here, but without the uint
                    // truncation, so the label keeps its fractional part.
                    StickDistanceLabelL = "[" + (Util.CalcDistance(2048, 2048, stickLX >> 4, stickLY >> 4)).ToString("F4") + "]";
                    StickDistanceLabelR = "[" + (Util.CalcDistance(2048, 2048, stickRX >> 4, stickRY >> 4)).ToString("F4") + "]";
                }

                // The snapback records are polled only on page 4 and only with firmware_version
                // 0x0110 or higher. The right stick is handled first. A null right-side count
                // returns from the method, so the left side is also skipped on that tick.
                if (GlobalVar.CurrentPageIndex == 4 && FireBirdConfigs.firmware_version >= 0x0110)
                {
                    uint[] snapbackCountR = ConnectionInterface.GetDataUInt32(FireBirdOption.RsSnapbackCount);
                    if (snapbackCountR == null)
                    {
                        return;
                    }
                    FireBirdConfigs.snapback_record_exe_cnt_r = snapbackCountR[0];
                    // The record is fetched and redrawn only when the device's execution count has
                    // changed since the last poll. An unchanged count costs one small read per
                    // tick. The count is stored once the record is drawn or unchanged; a failed or
                    // short record read is tried again on the next tick.
                    if (_rsSnapbackCountBefore != FireBirdConfigs.snapback_record_exe_cnt_r)
                    {
                        byte[] byteSnapbackArrayR = ConnectionInterface.GetData(FireBirdOption.RsSnapbackRecord);
                        if (byteSnapbackArrayR == null || byteSnapbackArrayR.Length < 128)
                        {
                            return;
                        }
                        // The record is plotted into a 256 by 128 image. Sample i is placed at x =
                        // i * 2, which spans 0 to 254, and at y = byte / 2, which spans 0 to 127.
                        // Example: sample 10 with byte value 200 is drawn at (20, 100). The
                        // horizontal lines are drawn first so the red trace lies on top of them.
                        System.Drawing.Point[] glPointArrayR = new System.Drawing.Point[128];
                        System.Drawing.Bitmap stickImgR = new System.Drawing.Bitmap(256, 128);
                        var g = Graphics.FromImage(stickImgR);

                        g.FillRectangle(Brushes.Black, 0, 0, stickImgR.Width, stickImgR.Height);
                        g.DrawLine(Pens.White, 0, 63, 255, 63);
                        g.DrawLine(Pens.Green, 0, 52, 255, 52);
                        g.DrawLine(Pens.Green, 0, 75, 255, 75);

                        for (int i = 0; i < 128; i++)
                        {
                            glPointArrayR[i] = new System.Drawing.Point(i * 2, byteSnapbackArrayR[i] / 2);

                        }
                        g.DrawLines(Pens.Red, glPointArrayR);
                        g.Dispose();
                        // The GDI bitmap is converted with Util.ToBitmapImage and then disposed.
                        // SnapbackImageR is raised explicitly after it is assigned.
                        SnapbackImageR = Util.ToBitmapImage(stickImgR);
                        stickImgR.Dispose();
                        RaisePropertyChanged(nameof(SnapbackImageR));
                    }
                    _rsSnapbackCountBefore = FireBirdConfigs.snapback_record_exe_cnt_r;

                    uint[] snapbackCountL = ConnectionInterface.GetDataUInt32(FireBirdOption.LsSnapbackCount);
                    if (snapbackCountL == null)
                    {
                        return;
                    }
                    FireBirdConfigs.snapback_record_exe_cnt_l = snapbackCountL[0];
                    // Works like the right stick: the record is read and redrawn only when the
                    // left count has changed. A null or short record leaves _lsSnapbackCountBefore
                    // unchanged, so it is tried again on the next tick.
                    if (_lsSnapbackCountBefore != FireBirdConfigs.snapback_record_exe_cnt_l)
                    {
                        byte[] byteSnapbackArrayL = ConnectionInterface.GetData(FireBirdOption.LsSnapbackRecord);
                        if (byteSnapbackArrayL == null || byteSnapbackArrayL.Length < 128)
                        {
                            return;
                        }
                        System.Drawing.Point[] glPointArrayL = new System.Drawing.Point[128];
                        System.Drawing.Bitmap stickImgL = new System.Drawing.Bitmap(256, 128);
                        var g = Graphics.FromImage(stickImgL);

                        g.FillRectangle(Brushes.Black, 0, 0, stickImgL.Width, stickImgL.Height);
                        g.DrawLine(Pens.White, 0, 63, 255, 63);
                        g.DrawLine(Pens.Green, 0, 52, 255, 52);
                        g.DrawLine(Pens.Green, 0, 75, 255, 75);

                        for (int i = 0; i < 128; i++)
                        {
                            glPointArrayL[i] = new System.Drawing.Point(i * 2, byteSnapbackArrayL[i] / 2);

                        }
                        g.DrawLines(Pens.Red, glPointArrayL);
                        g.Dispose();
                        SnapbackImageL = Util.ToBitmapImage(stickImgL);
                        stickImgL.Dispose();
                        RaisePropertyChanged(nameof(SnapbackImageL));
                    }
                    _lsSnapbackCountBefore = FireBirdConfigs.snapback_record_exe_cnt_l;
                }

                // Live trigger values are read only on page 9 and only with firmware_version
                // 0x0210 or higher. The return below leaves the whole method, which is safe only
                // because this is its last block.
                if (GlobalVar.CurrentPageIndex == 9 && FireBirdConfigs.firmware_version >= 0x0210)
                {
                    // IsDS4 もしくは IsGCCPro のときのみ更新（パケットにないので意味なし）
                    if (!(IsDS4 || IsGCCPro)) return;

                    // ControllerOptionDataパケットを取得
                    byte[] option = ConnectionInterface.GetData(FireBirdOption.ControllerOptionData);

                    // little endian → LSB が先
                    ushort ReadUInt16(int offset) => (ushort)(option[offset] | (option[offset + 1] << 8));

                    // The local ReadUInt16 reads option, so it is called only after the null and
                    // length checks have passed. Offsets 4 and 5 are single bytes, and offsets 6
                    // to 13 form four little-endian words. Example: option[10] = 0x34 and
                    // option[11] = 0x12 give a left corrected value of 0x1234, which is 4660.
                    if (option != null && option.Length >= 14)
                    {
                        byte lOutput = option[4];
                        byte rOutput = option[5];

                        ushort lRawDistance = ReadUInt16(6);
                        ushort rRawDistance = ReadUInt16(8);
                        ushort lCorrectedValue = ReadUInt16(10);
                        ushort rCorrectedValue = ReadUInt16(12);

                        LTriggerOutputValue = lOutput;                                     // output
                        RTriggerOutputValue = rOutput;

                        LTriggerRawDistance = lRawDistance;                                // Setting（距離）
                        RTriggerRawDistance = rRawDistance;

                        LTriggerCorrectedValue = lCorrectedValue;                          // 補正後
                        RTriggerCorrectedValue = rCorrectedValue;

                        // Rounds corrected * 100 / TriggerRawMaxValue to a whole percentage. A
                        // corrected value equal to TriggerRawMaxValue gives 100, and half of it
                        // gives 50. Math.Round uses its default rounding to even, so 2.5 becomes
                        // 2.
                        LTriggerDistance = (int)Math.Round((lCorrectedValue * 100.0) / TriggerRawMaxValue);
                        RTriggerDistance = (int)Math.Round((rCorrectedValue * 100.0) / TriggerRawMaxValue);
                    }
                }
            }




        }

        /// <summary>
        /// The service is created on the first get, and its handler is attached at that moment. The
        /// handler re-raises five service property names as this view model's names, and
        /// LanguageIndex maps to LangSelectCmbIndex. A service assigned through the setter is
        /// returned as is, with no forwarding handler attached. Setting the property to null makes
        /// the next get create and subscribe a new service.
        /// </summary>
        public FireBird_Config_Tool.Services.IApplicationSettingsService ApplicationSettingsService
        {
            get
            {
                if (_applicationSettingsService == null)
                {
                    _applicationSettingsService = new FireBird_Config_Tool.Services.ApplicationSettingsService();
                    _applicationSettingsService.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == nameof(FireBird_Config_Tool.Services.IApplicationSettingsService.DpiScaleX))
                        {
                            RaisePropertyChanged(nameof(DpiScaleX));
                        }
                        else if (args.PropertyName == nameof(FireBird_Config_Tool.Services.IApplicationSettingsService.DpiScaleY))
                        {
                            RaisePropertyChanged(nameof(DpiScaleY));
                        }
                        else if (args.PropertyName == nameof(FireBird_Config_Tool.Services.IApplicationSettingsService.WindowWidth))
                        {
                            RaisePropertyChanged(nameof(WindowWidth));
                        }
                        else if (args.PropertyName == nameof(FireBird_Config_Tool.Services.IApplicationSettingsService.WindowHeight))
                        {
                            RaisePropertyChanged(nameof(WindowHeight));
                        }
                        else if (args.PropertyName == nameof(FireBird_Config_Tool.Services.IApplicationSettingsService.LanguageIndex))
                        {
                            RaisePropertyChanged(nameof(LangSelectCmbIndex));
                        }
                    };
                }

                return _applicationSettingsService;
            }
            set
            {
                _applicationSettingsService = value;
            }
        }

        /// <summary>
        /// The window and DPI properties only pass values through to the service. Their change
        /// notifications come from the forwarding handler in ApplicationSettingsService, not from
        /// these setters.
        /// </summary>
        public double DpiScaleX
        {
            get { return ApplicationSettingsService.DpiScaleX; }
            set
            {
                ApplicationSettingsService.DpiScaleX = value;
            }
        }
        public double DpiScaleY
        {
            get { return ApplicationSettingsService.DpiScaleY; }
            set
            {
                ApplicationSettingsService.DpiScaleY = value;
            }
        }
        public double WindowWidth
        {
            get { return ApplicationSettingsService.WindowWidth; }
            set
            {
                ApplicationSettingsService.WindowWidth = value;
            }
        }
        public double WindowHeight
        {
            get { return ApplicationSettingsService.WindowHeight; }
            set
            {
                ApplicationSettingsService.WindowHeight = value;
            }
        }

        /// <summary>
        /// The index is stored in the service first. Only a value of 0 or more then refreshes
        /// _AppSetting, runs ComponentRefresh and reloads the controller colors. A negative value,
        /// such as the -1 a ComboBox reports when nothing is selected, is stored but triggers no
        /// refresh.
        /// </summary>
        public int LangSelectCmbIndex
        {
            set
            {
                ApplicationSettingsService.LanguageIndex = value;
                if (value >= 0)
                {
                    _AppSetting = ApplicationSettingsService.CurrentSettings;
                    ComponentRefresh();
                    ProConColorReload();
                }
            }
            get { return ApplicationSettingsService.LanguageIndex; }
        }

        /// <summary>
        /// Returns the service's array directly, so the language list and LangSelectCmbIndex share
        /// one source of indexes.
        /// </summary>
        public string[] LangItems { get { return ApplicationSettingsService.AvailableLanguages; } }

        /// <summary>
        /// The service must be initialized before CurrentSettings is read, and _AppSetting must be
        /// set before the AutoConnect check below. Every entry of _keyMapBuffer is cleared to 0.
        /// After the device list is loaded, a connection is opened automatically only when exactly
        /// one port is found and AutoConnect is on. With zero ports or several ports the user
        /// connects by hand. BackgroundProcess is started last, whether or not a connection was
        /// made.
        /// </summary>
        public void Initialize()
        {
            ApplicationSettingsService.Initialize();

            _AppSetting = ApplicationSettingsService.CurrentSettings;
            RaisePropertyChanged(nameof(LangSelectCmbIndex));
            ProConColorReload();
            for (int i = 0; i < _keyMapBuffer.Length; i++)
            {
                _keyMapBuffer[i] = 0;
            }

            DeviceCommunicationService.CDCDeviceLoad();

            if (ConnectionInterface.GetPortNames().Length == 1 && _AppSetting.AutoConnect)
            {
                DeviceCommunicationService.CDCConnect();
            }
            BackgroundProcess();
        }

        /// <summary>
        /// _AppSetting is refreshed from CurrentSettings before saving, so the local copy matches
        /// what the service writes.
        /// </summary>
        public void SaveAppSetting()
        {
            _AppSetting = ApplicationSettingsService.CurrentSettings;
            ApplicationSettingsService.SaveSettings();
        }

        /// <summary>
        /// AppIcon is re-raised after the theme is applied so its binding reads it again. The
        /// accent color methods below raise no notification.
        /// </summary>
        public void ApplyTheme(string themeMode)
        {
            ApplicationSettingsService.ApplyTheme(themeMode);
            RaisePropertyChanged(nameof(AppIcon));
        }

        public void ApplyAccentColor(string accentColor)
        {
            ApplicationSettingsService.ApplyAccentColor(accentColor);
        }

        /// <summary>
        /// Works like ApplyTheme, but the theme comes from the stored settings instead of an
        /// argument, and AppIcon is re-raised in the same way.
        /// </summary>
        public void ApplyThemeFromSettings()
        {
            ApplicationSettingsService.ApplyThemeFromSettings();
            RaisePropertyChanged(nameof(AppIcon));
        }

        public void ApplyAccentColorFromSettings()
        {
            ApplicationSettingsService.ApplyAccentColorFromSettings();
        }
    }
}
