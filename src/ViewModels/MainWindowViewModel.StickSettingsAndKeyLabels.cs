/*
 * Exposes controller settings held in FireBirdConfigs as bindable view-model properties: stick
 * curve points, sharpening factors, dead zones, body and button colors, snapback options, IMU
 * offsets, debounce timings and button labels. A typical setter writes the value into the matching
 * FireBirdConfigs field. It then calls that field's FireBirdConfigs update method only when
 * GlobalVar.EnabledConfigUpdate is true, and raises a change notification. Many setters return
 * early when the value is unchanged, which skips both the update call and the notification. The
 * color setters differ: they call their update method whatever the flag says and also re-notify
 * ControllerImage. The label getters choose their text from UIStateManagementService.IsDS4 and
 * LanguageResourceService.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using FireBird_Config_Tool.Models;
using Livet;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace FireBird_Config_Tool.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
// RsCalibration sensitivity accessors that use ProfileManagementService for preset curves
        public int RsCalibrationSensitivityP2x
        {
            // Indexes below 5 select a preset curve supplied by ProfileManagementService. Indexes
            // 5 and up read the custom curves in rCalibrationSensitivity, which use four bytes per
            // curve, with P2x at offset 2. For example, RsCurveIndex 6 reads element 2 + (1 * 4) =
            // 6.
            get
            {
                return RsCurveIndex < 5 
                    ? ProfileManagementService.GetPresetCurveP2x(RsCurveIndex)
                    : FireBirdConfigs.rCalibrationSensitivity[2 + ((RsCurveIndex - 5) * 4)];
            }
            // Writes are ignored while a preset curve (index below 5) is selected, so presets
            // cannot be edited here, and no notification is raised in that case. The int is cast
            // to byte without clamping, so 300 is stored as 44.
            set
            {
                if (RsCurveIndex >= 5)
                {
                    FireBirdConfigs.rCalibrationSensitivity[2 + ((RsCurveIndex - 5) * 4)] = (byte)value;
                    // The flag lets the stored byte change without the update call; the
                    // notification below is raised either way.
                    if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSensitivity();
                    RaisePropertyChanged();
                }
            }
        }
        public int RsCalibrationSensitivityP2y
        {
            get
            {
                // P2y sits at offset 3 of each four-byte custom curve, so RsCurveIndex 5 reads
                // element 3 and RsCurveIndex 7 reads element 11.
                return RsCurveIndex < 5 
                    ? ProfileManagementService.GetPresetCurveP2y(RsCurveIndex)
                    : FireBirdConfigs.rCalibrationSensitivity[3 + ((RsCurveIndex - 5) * 4)];
            }
            set
            {
                // Same rule as P2x: only custom curves (index 5 and up) accept writes, and values
                // above 255 wrap when cast to byte.
                if (RsCurveIndex >= 5)
                {
                    FireBirdConfigs.rCalibrationSensitivity[3 + ((RsCurveIndex - 5) * 4)] = (byte)value;
                    if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSensitivity();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Element 0 holds the left X factor and element 1 the left Y factor. Both axes go through
        /// the same UpdateLsSharpeningFactor call. There is no equality check, so every assignment
        /// calls the update method (when the flag allows) and raises a notification, even with an
        /// unchanged value.
        /// </summary>
        public uint LxScalingSharpeningFactor
        {
            get
            {
                return FireBirdConfigs.lScalingSharpeningFactor[0];
            }
            set
            {
                FireBirdConfigs.lScalingSharpeningFactor[0] = value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSharpeningFactor();
                RaisePropertyChanged();
            }
        }

        public uint LyScalingSharpeningFactor
        {
            get
            {
                return FireBirdConfigs.lScalingSharpeningFactor[1];
            }
            set
            {
                FireBirdConfigs.lScalingSharpeningFactor[1] = value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSharpeningFactor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Right-stick counterpart of the left sharpening pair: element 0 is X, element 1 is Y, and
        /// both use UpdateRsSharpeningFactor.
        /// </summary>
        public uint RxScalingSharpeningFactor
        {
            get
            {
                return FireBirdConfigs.rScalingSharpeningFactor[0];
            }
            set
            {
                FireBirdConfigs.rScalingSharpeningFactor[0] = value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSharpeningFactor();
                RaisePropertyChanged();
            }
        }

        public uint RyScalingSharpeningFactor
        {
            get
            {
                return FireBirdConfigs.rScalingSharpeningFactor[1];
            }
            set
            {
                FireBirdConfigs.rScalingSharpeningFactor[1] = value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSharpeningFactor();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The int view sits over uint storage. A negative value wraps when cast, so -1 is stored
        /// as 4294967295, and a stored value above int.MaxValue reads back negative. This setter
        /// and the other three dead-zone setters do not call RaisePropertyChanged.
        /// </summary>
        public int LxMinusDeadzone
        {
            get
            {
                return (int)FireBirdConfigs.lMinusDeadZone[0];
            }
            set
            {
                FireBirdConfigs.lMinusDeadZone[0] = (uint)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsMinusDeadZone();
            }
        }

        /// <summary>
        /// Left Y dead zone is element 1; it shares UpdateLsMinusDeadZone with the X axis.
        /// </summary>
        public int LyMinusDeadzone
        {
            get
            {
                return (int)FireBirdConfigs.lMinusDeadZone[1];
            }
            set
            {
                FireBirdConfigs.lMinusDeadZone[1] = (uint)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsMinusDeadZone();
            }
        }

        /// <summary>
        /// Right-stick dead zones use rMinusDeadZone, with X at element 0 and Y at element 1, and
        /// call UpdateRsMinusDeadZone.
        /// </summary>
        public int RxMinusDeadzone
        {
            get
            {
                return (int)FireBirdConfigs.rMinusDeadZone[0];
            }
            set
            {
                FireBirdConfigs.rMinusDeadZone[0] = (uint)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsMinusDeadZone();
            }
        }

        public int RyMinusDeadzone
        {
            get
            {
                return (int)FireBirdConfigs.rMinusDeadZone[1];
            }
            set
            {
                FireBirdConfigs.rMinusDeadZone[1] = (uint)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsMinusDeadZone();
            }
        }
        
        /// <summary>
        /// Each read builds a new opaque SolidColorBrush from the three RGB bytes in
        /// switch_controller_color; alpha is fixed at 255.
        /// </summary>
        public Brush ControllerBodyBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, FireBirdConfigs.switch_controller_color[0], FireBirdConfigs.switch_controller_color[1], FireBirdConfigs.switch_controller_color[2]));
            }
            set
            {
                // The direct cast throws InvalidCastException if the bound value is any brush
                // other than a SolidColorBrush. The incoming alpha is ignored.
                SolidColorBrush color = (SolidColorBrush)value;
                // Matching RGB returns before the update call and notifications. Because of this,
                // re-assigning the same color through the binding sends nothing.
                if (color.Color.R == FireBirdConfigs.switch_controller_color[0] &&
                    color.Color.G == FireBirdConfigs.switch_controller_color[1] &&
                    color.Color.B == FireBirdConfigs.switch_controller_color[2]) return;
                FireBirdConfigs.switch_controller_color[0] = color.Color.R;
                FireBirdConfigs.switch_controller_color[1] = color.Color.G;
                FireBirdConfigs.switch_controller_color[2] = color.Color.B;
                // Unlike the other setters in this class, the color push is not gated by
                // GlobalVar.EnabledConfigUpdate.
                FireBirdConfigs.UpdateSwProPadColor();
                RaisePropertyChanged();
                // ControllerImage is built from all four brushes, so any color change has to
                // re-notify it for the preview to redraw.
                RaisePropertyChanged(nameof(ControllerImage));
            }
        }
        
        /// <summary>
        /// Button color follows the same pattern over switch_button_color and calls
        /// UpdateSwProButtonColor.
        /// </summary>
        public Brush ControllerButtonBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, FireBirdConfigs.switch_button_color[0], FireBirdConfigs.switch_button_color[1], FireBirdConfigs.switch_button_color[2]));
            }
            set
            {
                SolidColorBrush color = (SolidColorBrush)value;
                if (color.Color.R == FireBirdConfigs.switch_button_color[0] &&
                    color.Color.G == FireBirdConfigs.switch_button_color[1] &&
                    color.Color.B == FireBirdConfigs.switch_button_color[2]) return;
                FireBirdConfigs.switch_button_color[0] = color.Color.R;
                FireBirdConfigs.switch_button_color[1] = color.Color.G;
                FireBirdConfigs.switch_button_color[2] = color.Color.B;
                FireBirdConfigs.UpdateSwProButtonColor();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ControllerImage));
            }
        }
        
        /// <summary>
        /// Left grip color follows the same pattern over switch_l_grip_color.
        /// </summary>
        public Brush ControllerGripLBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, FireBirdConfigs.switch_l_grip_color[0], FireBirdConfigs.switch_l_grip_color[1], FireBirdConfigs.switch_l_grip_color[2]));
            }
            set
            {
                SolidColorBrush color = (SolidColorBrush)value;
                if (color.Color.R == FireBirdConfigs.switch_l_grip_color[0] &&
                    color.Color.G == FireBirdConfigs.switch_l_grip_color[1] &&
                    color.Color.B == FireBirdConfigs.switch_l_grip_color[2]) return;
                FireBirdConfigs.switch_l_grip_color[0] = color.Color.R;
                FireBirdConfigs.switch_l_grip_color[1] = color.Color.G;
                FireBirdConfigs.switch_l_grip_color[2] = color.Color.B;
                FireBirdConfigs.UpdateSwProLGripColor();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ControllerImage));
            }
        }
        
        /// <summary>
        /// Right grip color follows the same pattern over switch_r_grip_color.
        /// </summary>
        public Brush ControllerGripRBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, FireBirdConfigs.switch_r_grip_color[0], FireBirdConfigs.switch_r_grip_color[1], FireBirdConfigs.switch_r_grip_color[2]));
            }
            set
            {
                SolidColorBrush color = (SolidColorBrush)value;
                if (color.Color.R == FireBirdConfigs.switch_r_grip_color[0] &&
                    color.Color.G == FireBirdConfigs.switch_r_grip_color[1] &&
                    color.Color.B == FireBirdConfigs.switch_r_grip_color[2]) return;
                FireBirdConfigs.switch_r_grip_color[0] = color.Color.R;
                FireBirdConfigs.switch_r_grip_color[1] = color.Color.G;
                FireBirdConfigs.switch_r_grip_color[2] = color.Color.B;
                FireBirdConfigs.UpdateSwProRGripColor();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ControllerImage));
            }
        }
        
    /// <summary>
    /// Builds the preview on every read by converting the four brushes back to colors and passing
    /// them to Util.GetProConImage. Nothing is cached; the color setters raise this property so the
    /// binding reads it again.
    /// </summary>
    public System.Windows.Media.Imaging.BitmapImage ControllerImage
        {
            get
            {
                return Util.ToBitmapImage(Util.GetProConImage(
                    Util.ToColor(ControllerBodyBrush),
                    Util.ToColor(ControllerButtonBrush),
                    Util.ToColor(ControllerGripLBrush),
                    Util.ToColor(ControllerGripRBrush)
                ));
            }
        }
        
        /// <summary>
        /// The equality check compares the int before it is cast to byte. With 0 stored, assigning
        /// 256 passes the check, stores (byte)256 = 0, and still calls the update and raises a
        /// notification.
        /// </summary>
        public int LsSnapbackfilter
        {
            get => FireBirdConfigs.l_snapbackfilter;
            set
            {
                if (FireBirdConfigs.l_snapbackfilter == value) return;
                FireBirdConfigs.l_snapbackfilter = (byte)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSnapbackFilter();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Right-stick snapback filter, with the same compare-then-cast behavior as the left one.
        /// </summary>
        public int RsSnapbackfilter
        {
            get => FireBirdConfigs.r_snapbackfilter;
            set
            {
                if (FireBirdConfigs.r_snapbackfilter == value) return;
                FireBirdConfigs.r_snapbackfilter = (byte)value;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSnapbackFilter();
                RaisePropertyChanged();
            }
        }

        // Bit helpers
        private static bool GetBit(byte v, int bit) => (v & (1 << bit)) != 0;
        /// <summary>
        /// Turning a bit on ORs in its mask; turning it off ANDs with the complement. For example,
        /// v = 0b0101 with bit 2 off gives 0b0001, and with bit 1 on gives 0b0111.
        /// </summary>
        private static byte SetBit(byte v, int bit, bool on) => on ? (byte)(v | (1 << bit)) : (byte)(v & ~(1 << bit));

        // Map FireBirdConfigs.linear_correction: bit0=LS, bit1=RS
        public bool LsLinearCorrectionEnabled
        {
            // Bit 0 of linear_correction holds the left-stick flag.
            get => GetBit(FireBirdConfigs.linear_correction, 0);
            set
            {
                // The new byte is computed first so that an unchanged flag returns before the
                // update call. SetBit preserves the other bit, so the left and right flags share
                // the byte without overwriting each other.
                byte nv = SetBit(FireBirdConfigs.linear_correction, 0, value);
                if (FireBirdConfigs.linear_correction == nv) return;
                FireBirdConfigs.linear_correction = nv;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateStickLinearCorrection();
                RaisePropertyChanged();
            }
        }
        public bool RsLinearCorrectionEnabled
        {
            // Bit 1 of the same byte holds the right-stick flag, and it goes through the same
            // UpdateStickLinearCorrection call.
            get => GetBit(FireBirdConfigs.linear_correction, 1);
            set
            {
                byte nv = SetBit(FireBirdConfigs.linear_correction, 1, value);
                if (FireBirdConfigs.linear_correction == nv) return;
                FireBirdConfigs.linear_correction = nv;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateStickLinearCorrection();
                RaisePropertyChanged();
            }
        }

        // input_disable bits: L Up=bit0, Down=bit1, Left=bit2, Right=bit3; R uses bits 4..7 in the same order.
        public bool LsInputDisableUp
        {
            get => GetBit(FireBirdConfigs.input_disable, 0);
            // Each direction setter does a read-modify-write on the shared input_disable byte and
            // keeps the other seven bits. For example, with 0x10 stored (right Up disabled),
            // setting LsInputDisableUp true stores 0x11 and calls UpdateInputDisable once.
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 0, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool LsInputDisableDown
        {
            get => GetBit(FireBirdConfigs.input_disable, 1);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 1, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool LsInputDisableLeft
        {
            get => GetBit(FireBirdConfigs.input_disable, 2);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 2, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool LsInputDisableRight
        {
            get => GetBit(FireBirdConfigs.input_disable, 3);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 3, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool RsInputDisableUp
        {
            get => GetBit(FireBirdConfigs.input_disable, 4);
            // The right-stick directions start at bit 4, so right Up is mask 0x10 and right Right
            // (bit 7) is mask 0x80.
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 4, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool RsInputDisableDown
        {
            get => GetBit(FireBirdConfigs.input_disable, 5);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 5, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool RsInputDisableLeft
        {
            get => GetBit(FireBirdConfigs.input_disable, 6);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 6, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }
        public bool RsInputDisableRight
        {
            get => GetBit(FireBirdConfigs.input_disable, 7);
            set { byte nv = SetBit(FireBirdConfigs.input_disable, 7, value); if (FireBirdConfigs.input_disable==nv) return; FireBirdConfigs.input_disable = nv; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateInputDisable(); RaisePropertyChanged(); }
        }

        public bool LsSnapbackDetailMode
        {
            // Bit 0x01 of snapback_mode marks left-stick detail mode, and a clear bit means simple
            // mode. The right stick uses 0x02 in the same byte.
            get => ((FireBirdConfigs.snapback_mode & 0x01) != 0);
            set
            {
                // Only the left bit is touched, so the right-stick mode stored in the same byte
                // survives. For example, 0x02 with this set true becomes 0x03.
                byte nv = value ? (byte)(FireBirdConfigs.snapback_mode | 0x01) : (byte)(FireBirdConfigs.snapback_mode & ~0x01);
                if (FireBirdConfigs.snapback_mode == nv) return;
                FireBirdConfigs.snapback_mode = nv;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateSnapbackMode();
                RaisePropertyChanged();
                // Simple mode is just the inverse of detail mode, with no storage of its own, so
                // it has to be re-notified whenever detail mode changes.
                RaisePropertyChanged(nameof(LsSnapbackSimpleMode));
            }
        }
        public bool RsSnapbackDetailMode
        {
            get => ((FireBirdConfigs.snapback_mode & 0x02) != 0);
            set
            {
                // The right-stick bit 0x02 is set or cleared the same way, leaving bit 0x01
                // untouched.
                byte nv = value ? (byte)(FireBirdConfigs.snapback_mode | 0x02) : (byte)(FireBirdConfigs.snapback_mode & ~0x02);
                if (FireBirdConfigs.snapback_mode == nv) return;
                FireBirdConfigs.snapback_mode = nv;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateSnapbackMode();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(RsSnapbackSimpleMode));
            }
        }

        public bool LsSnapbackSimpleMode
        {
            // Derived from detail mode; reading it never touches FireBirdConfigs directly.
            get => !LsSnapbackDetailMode;
            set
            {
                // Simple ON => Detail OFF
                bool newDetail = !value;
                if (LsSnapbackDetailMode == newDetail) return;
                // Assigning through the detail setter performs the write and the update call, and
                // raises both Detail and Simple. The line that follows raises Simple a second
                // time.
                LsSnapbackDetailMode = newDetail;
                RaisePropertyChanged(nameof(LsSnapbackSimpleMode));
            }
        }
        public bool RsSnapbackSimpleMode
        {
            get => !RsSnapbackDetailMode;
            set
            {
                bool newDetail = !value;
                if (RsSnapbackDetailMode == newDetail) return;
                // Right-stick counterpart: the detail setter does the work, and this setter only
                // inverts the value.
                RsSnapbackDetailMode = newDetail;
                RaisePropertyChanged(nameof(RsSnapbackSimpleMode));
            }
        }

        public int LsSnapbackSensitivity
        {
            get => FireBirdConfigs.l_snapback_sensitivity;
            set
            {
                // The value is clamped to 0..200 before the byte cast, so it cannot wrap: 250
                // stores 200 and -5 stores 0. The equality check runs after clamping, so an
                // out-of-range value that clamps to the current value returns early.
                byte v = (byte)Math.Max(0, Math.Min(200, value));
                if (FireBirdConfigs.l_snapback_sensitivity == v) return;
                FireBirdConfigs.l_snapback_sensitivity = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSnapbackSensitivity();
                RaisePropertyChanged();
            }
        }
        public int RsSnapbackSensitivity
        {
            get => FireBirdConfigs.r_snapback_sensitivity;
            set
            {
                // Same 0..200 clamp and post-clamp comparison for the right stick.
                byte v = (byte)Math.Max(0, Math.Min(200, value));
                if (FireBirdConfigs.r_snapback_sensitivity == v) return;
                FireBirdConfigs.r_snapback_sensitivity = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSnapbackSensitivity();
                RaisePropertyChanged();
            }
        }
        public int LsSnapbackTime
        {
            get => FireBirdConfigs.l_snapback_time;
            set
            {
                // Snapback time uses the same 0..200 range as sensitivity.
                byte v = (byte)Math.Max(0, Math.Min(200, value));
                if (FireBirdConfigs.l_snapback_time == v) return;
                FireBirdConfigs.l_snapback_time = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSnapbackTime();
                RaisePropertyChanged();
            }
        }
        public int RsSnapbackTime
        {
            get => FireBirdConfigs.r_snapback_time;
            set
            {
                byte v = (byte)Math.Max(0, Math.Min(200, value));
                if (FireBirdConfigs.r_snapback_time == v) return;
                FireBirdConfigs.r_snapback_time = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSnapbackTime();
                RaisePropertyChanged();
            }
        }
        public int LsSnapbackRcFilter
        {
            get => FireBirdConfigs.l_snapback_rc_filter;
            set
            {
                // The RC filter range is narrower, 0..100; for example, 150 is stored as 100.
                byte v = (byte)Math.Max(0, Math.Min(100, value));
                if (FireBirdConfigs.l_snapback_rc_filter == v) return;
                FireBirdConfigs.l_snapback_rc_filter = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateLsSnapbackRcFilter();
                RaisePropertyChanged();
            }
        }
        public int RsSnapbackRcFilter
        {
            get => FireBirdConfigs.r_snapback_rc_filter;
            set
            {
                // Right-stick RC filter, clamped to 0..100 like the left one.
                byte v = (byte)Math.Max(0, Math.Min(100, value));
                if (FireBirdConfigs.r_snapback_rc_filter == v) return;
                FireBirdConfigs.r_snapback_rc_filter = v;
                if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateRsSnapbackRcFilter();
                RaisePropertyChanged();
            }
        }

        public int ImuOffsetAx
        {
            get => FireBirdConfigs.imu_offset_ax;
            // The comparison uses the int before it is cast to short. Values outside -32768..32767
            // wrap, so 40000 is stored as -25536.
            set { if (FireBirdConfigs.imu_offset_ax == value) return; FireBirdConfigs.imu_offset_ax = (short)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateImuOffsetAx(); RaisePropertyChanged(); }
        }
        public int ImuOffsetAy
        {
            get => FireBirdConfigs.imu_offset_ay;
            // Same short storage and cast behavior as the X axis, using UpdateImuOffsetAy.
            set { if (FireBirdConfigs.imu_offset_ay == value) return; FireBirdConfigs.imu_offset_ay = (short)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateImuOffsetAy(); RaisePropertyChanged(); }
        }
        public int ImuOffsetAz
        {
            get => FireBirdConfigs.imu_offset_az;
            // Same short storage and cast behavior, using UpdateImuOffsetAz.
            set { if (FireBirdConfigs.imu_offset_az == value) return; FireBirdConfigs.imu_offset_az = (short)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateImuOffsetAz(); RaisePropertyChanged(); }
        }

        public int DebounceFirstPress
        {
            get => FireBirdConfigs.debounce_first_press;
            // Debounce timings are stored as bytes with no clamp, so 256 is compared as unequal,
            // then stored as 0.
            set { if (FireBirdConfigs.debounce_first_press == value) return; FireBirdConfigs.debounce_first_press = (byte)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateDebounceFirstPress(); RaisePropertyChanged(); }
        }
        public int DebouncePress
        {
            get => FireBirdConfigs.debounce_press;
            // Same byte cast and unclamped storage as the first-press timing.
            set { if (FireBirdConfigs.debounce_press == value) return; FireBirdConfigs.debounce_press = (byte)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateDebouncePress(); RaisePropertyChanged(); }
        }
        public int DebounceRelease
        {
            get => FireBirdConfigs.debounce_release;
            // Same byte cast and unclamped storage as the other debounce timings.
            set { if (FireBirdConfigs.debounce_release == value) return; FireBirdConfigs.debounce_release = (byte)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateDebounceRelease(); RaisePropertyChanged(); }
        }

        public int XInputAbxySwitch
        {
            get => FireBirdConfigs.xinput_abxy_switch;
            // Stored as a byte with no clamp; the int comparison runs before the cast.
            set { if (FireBirdConfigs.xinput_abxy_switch == value) return; FireBirdConfigs.xinput_abxy_switch = (byte)value; if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateXInputAbxySwitch(); RaisePropertyChanged(); }
        }
        public bool DigitalTriggerMod
        {
            // Any nonzero stored byte reads as true.
            get => FireBirdConfigs.digital_trigger_mod != 0;
            // The setter normalizes its write to 1 or 0. With 2 stored, setting true returns early
            // and leaves 2 in place.
            set { if ((FireBirdConfigs.digital_trigger_mod != 0) == value) return; FireBirdConfigs.digital_trigger_mod = (byte)(value ? 1 : 0); if (GlobalVar.EnabledConfigUpdate) FireBirdConfigs.UpdateDigitalTriggerMod(); RaisePropertyChanged(); }
        }

        /// <summary>
        /// Backing fields for these labels are assigned outside this file. The setters have no
        /// equality check, so every assignment raises a notification.
        /// </summary>
        public string StickPosLabelL { get => _stickPosLabelL; set { _stickPosLabelL = value; RaisePropertyChanged(); } }
        public string StickPosNormalizationLabelL { get => _stickPosNormalizationLabelL; set { _stickPosNormalizationLabelL = value; RaisePropertyChanged(); } }
        public string StickAngleLabelL { get => _stickAngleLabelL; set { _stickAngleLabelL = value; RaisePropertyChanged(); } }
        public string StickDistanceLabelL { get => _stickDistanceLabelL; set { _stickDistanceLabelL = value; RaisePropertyChanged(); } }

        /// <summary>
        /// The right-stick label set mirrors the left one.
        /// </summary>
        public string StickPosLabelR { get => _stickPosLabelR; set { _stickPosLabelR = value; RaisePropertyChanged(); } }
        public string StickPosNormalizationLabelR { get => _stickPosNormalizationLabelR; set { _stickPosNormalizationLabelR = value; RaisePropertyChanged(); } }
        public string StickAngleLabelR { get => _stickAngleLabelR; set { _stickAngleLabelR = value; RaisePropertyChanged(); } }
        public string StickDistanceLabelR { get => _stickDistanceLabelR; set { _stickDistanceLabelR = value; RaisePropertyChanged(); } }

        public string Key_A
        {
            // Computed on each read from IsDS4, with no stored state.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "〇";

                //for Switch Pro Controllers
                return "A";
            }
        }
        public string Key_B
        {
            // Same IsDS4 switch as Key_A, with no stored state.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "✕";

                //for Switch Pro Controllers
                return "B";
            }
        }
        public string Key_X
        {
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "△";

                //for Switch Pro Controllers
                return "X";
            }
        }
        public string Key_Y
        {
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "□";

                //for Switch Pro Controllers
                return "Y";
            }
        }
        public string Key_L
        {
            // The shoulder labels follow the same IsDS4 switch; the DS4 names carry a trailing
            // digit.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "L1";

                //for Switch Pro Controllers
                return "L";
            }
        }
        public string Key_R
        {
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "R1";

                //for Switch Pro Controllers
                return "R";
            }
        }
        public string Key_ZL
        {
            // The trigger labels follow the same IsDS4 switch.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "L2";

                //for Switch Pro Controllers
                return "ZL";
            }
        }
        public string Key_ZR
        {
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return "R2";

                //for Switch Pro Controllers
                return "ZR";
            }
        }
        public string Key_Back1
        {
            // On DS4, Back1 maps to the right back button's resource; on Switch Pro it maps to
            // extra button 1.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return LanguageResourceService.GetResource("DS4.BackButtons.Right");

                //for Switch Pro Controllers
                return LanguageResourceService.GetResource("KeyConfiguration.Common.Extra.Button1");
            }
        }
        public string Key_Back2
        {
            // On DS4, Back2 maps to the left back button's resource; on Switch Pro it maps to
            // extra button 2.
            get
            {
                //for DS4
                if (UIStateManagementService.IsDS4)
                    return LanguageResourceService.GetResource("DS4.BackButtons.Left");

                //for Switch Pro Controllers
                return LanguageResourceService.GetResource("KeyConfiguration.Common.Extra.Button2");
            }
        }
        public string Key_HOME
        {
            get
            {
                // Uses the same resource key for both controller types, with no fallback text.
                return LanguageResourceService.GetResource("Common.ButtonLabel.Home");
            }
        }
        public string Key_CAPTURE
        {
            get
            {
                // A missing or whitespace-only resource falls back to a hard-coded literal, chosen
                // by Util.IsJp between a Japanese label and "Capture".
                var captureLabel = LanguageResourceService.GetResource("Common.ButtonLabel.Capture");
                if (string.IsNullOrWhiteSpace(captureLabel))
                    captureLabel = Util.IsJp() ? "キャプチャ" : "Capture";
                return captureLabel;
            }
        }
        public string Key_START
        {
            get
            {
                // The fallback is an English literal with no language check, unlike Key_CAPTURE.
                var startLabel = LanguageResourceService.GetResource("Common.ButtonLabel.Start");
                if (string.IsNullOrWhiteSpace(startLabel))
                    return "START";
                return startLabel;
            }
        }
        public string Key_SELECT
        {
            get
            {
                // Same English-only fallback rule as Key_START.
                var selectLabel = LanguageResourceService.GetResource("Common.ButtonLabel.Select");
                if (string.IsNullOrWhiteSpace(selectLabel))
                    return "SELECT";
                return selectLabel;
            }
        }
        public string Key_PLUS
        {
            get
            {
                // Fixed full-width characters, not looked up through LanguageResourceService.
                return "＋";
            }
        }
        public string Key_MINUS
        {
            get
            {
                return "－";
            }
        }

        public string Key_OPTIONS
        {
            get
            {
                // This getter has no whitespace fallback, unlike Capture, Start and Select, so it
                // returns whatever GetResource gives.
                return LanguageResourceService.GetResource("Common.ButtonLabel.OPTIONS");
            }
        }
    }
}
