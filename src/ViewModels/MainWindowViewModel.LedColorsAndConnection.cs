/*
 * Presents the controller's static and reactive LED colors as WPF brushes, and passes connection
 * state and commands through to a device communication service. Each color is stored as a GRB
 * value in an indexed slot of FireBirdConfigs.led_color or FireBirdConfigs.reactive_color, and one
 * brush property can write several slots at once. A color setter converts the brush, returns early
 * if the first slot already matches, writes its slots, pushes the arrays to the device only while
 * GlobalVar.EnabledConfigUpdate is set, and then raises change notification. The service is
 * created on first access, and its PropertyChanged events are relayed to the view model, where
 * they drive firmware update checks, disconnect handling and the connect toggle's state.
 * Refreshing the language resources re-raises every localized text property so bindings read the
 * new strings.
 */
using Livet;
using Livet.Commands;
using FireBird_Config_Tool.Models;
using static FireBird_Config_Tool.Models.Util;
using System;
using System.Windows.Threading;
using FireBird_Config_Tool.Services;

namespace FireBird_Config_Tool.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Static color shared by led_color slots 24 and 25. The getter reads only slot 24, so slot
        /// 25 just follows whatever is written here.
        /// </summary>
        public System.Windows.Media.Brush StaticBLedColor
        {
            get
            {
                // Boards with pcb_version below 3 ignore the stored slot. For example, pcb_version
                // 2 always shows the fixed gray, whatever led_color[24] holds.
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    // The constant gray goes through the same ToWpfColor, ColorToGrb and
                    // GrbToBrush path as stored values, so it comes back as the same kind of
                    // brush.
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[24]);
                }
            }
            set
            {
                // On older boards the edit is dropped: nothing is written, the device is not
                // updated and no change notification is raised.
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                // Hard cast: any brush that is not a SolidColorBrush throws InvalidCastException
                // here, before anything is written.
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // Compares against slot 24 only. When the color is unchanged, the setter skips the
                // write, the device push and the notification, so a binding that echoes back the
                // same color causes no traffic.
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[24])) return;
                // Both slots get the same converted value, so the pair always holds one color
                // after a write through this property.
                this.FireBirdConfigs.led_color[24] = BrushToGrb(a);
                this.FireBirdConfigs.led_color[25] = BrushToGrb(a);
                // While EnabledConfigUpdate is false, the arrays still change but UpdateLedColors
                // is not called. The new value stays in FireBirdConfigs until a later push sends
                // it.
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                // Raised after the write, so bindings that re-read the getter see the new slot 24
                // value.
                RaisePropertyChanged("StaticBLedColor");
            }
        }
        /// <summary>
        /// Same gated pattern as StaticBLedColor, for led_color slots 26 and 27. The getter reads
        /// slot 26.
        /// </summary>
        public System.Windows.Media.Brush StaticPlusLedColor
        {
            get
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[26]);
                }
            }
            // Below pcb_version 3 the setter returns before the cast, so even a
            // non-SolidColorBrush value is ignored without an exception.
            set
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // The equality check uses slot 26 alone. If slot 27 differs while 26 matches, the
                // pair is not rewritten.
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[26])) return;
                this.FireBirdConfigs.led_color[26] = BrushToGrb(a);
                this.FireBirdConfigs.led_color[27] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged("StaticPlusLedColor");
            }
        }
        /// <summary>
        /// Gated static color for led_color slots 28 and 29, read back from slot 28.
        /// </summary>
        public System.Windows.Media.Brush StaticMinusLedColor
        {
            get
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[28]);
                }
            }
            set
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // An unchanged color returns before either slot is written or any device update
                // happens.
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[28])) return;
                this.FireBirdConfigs.led_color[28] = BrushToGrb(a);
                this.FireBirdConfigs.led_color[29] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged("StaticMinusLedColor");
            }
        }
        /// <summary>
        /// Gated static color for led_color slots 30 and 31, read back from slot 30.
        /// </summary>
        public System.Windows.Media.Brush StaticCaptureLedColor
        {
            get
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[30]);
                }
            }
            set
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // An equal color on slot 30 ends the setter before any write or notification.
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[30])) return;
                this.FireBirdConfigs.led_color[30] = BrushToGrb(a);
                this.FireBirdConfigs.led_color[31] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged("StaticCaptureLedColor");
            }
        }
        /// <summary>
        /// Gated static color for the single led_color slot 32. Unlike the properties above, it
        /// writes no partner slot.
        /// </summary>
        public System.Windows.Media.Brush StaticLLedColor
        {
            get
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[32]);
                }
            }
            set
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[32])) return;
                // Only slot 32 is written, then the same conditional UpdateLedColors push and
                // notification follow.
                this.FireBirdConfigs.led_color[32] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged("StaticLLedColor");
            }
        }
        /// <summary>
        /// Gated static color for the single led_color slot 33.
        /// </summary>
        public System.Windows.Media.Brush StaticZLLedColor
        {
            get
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87))));
                }
                else
                {
                    return GrbToBrush(this.FireBirdConfigs.led_color[33]);
                }
            }
            set
            {
                if (this.FireBirdConfigs.pcb_version < 3)
                {
                    return;
                }
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.led_color[33])) return;
                // A single-slot write, so this property and StaticLLedColor change independent
                // slots 33 and 32.
                this.FireBirdConfigs.led_color[33] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged("StaticZLLedColor");
            }
        }
        /// <summary>
        /// Reactive colors have no pcb_version gate: every board reads and writes reactive_color
        /// directly. This one spans the four slots 0 through 3, and the getter reads slot 0.
        /// </summary>
        public System.Windows.Media.Brush ReactiveLsLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[0]);
            }
            set
            {
                // Same cast rule as the static colors: a brush that is not a SolidColorBrush
                // throws here.
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // Only slot 0 is compared, so slots 1 to 3 are rewritten only when slot 0 changes.
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[0])) return;
                // All four slots get the same converted value, keeping the group uniform after
                // each edit.
                this.FireBirdConfigs.reactive_color[0] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[1] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[2] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[3] = BrushToGrb(a);
                // Reactive edits go through UpdateReactiveColor rather than UpdateLedColors, under
                // the same EnabledConfigUpdate gate.
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveLsLedColor");
            }
        }
        /// <summary>
        /// Reactive color for the four slots 4 through 7, read back from slot 4.
        /// </summary>
        public System.Windows.Media.Brush ReactiveRsLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[4]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // Slot 4 alone decides whether the four-slot write happens.
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[4])) return;
                this.FireBirdConfigs.reactive_color[4] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[5] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[6] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[7] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveRsLedColor");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 8. No other slot is touched.
        /// </summary>
        public System.Windows.Media.Brush ReactivePlayerLedColor1
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[8]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[8])) return;
                // Writes slot 8 only, then does the conditional push and the notification.
                this.FireBirdConfigs.reactive_color[8] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactivePlayerLedColor1");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 9.
        /// </summary>
        public System.Windows.Media.Brush ReactivePlayerLedColor2
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[9]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[9])) return;
                this.FireBirdConfigs.reactive_color[9] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactivePlayerLedColor2");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 10.
        /// </summary>
        public System.Windows.Media.Brush ReactivePlayerLedColor3
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[10]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[10])) return;
                this.FireBirdConfigs.reactive_color[10] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactivePlayerLedColor3");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 11, the last of the four one-slot player entries 8
        /// to 11.
        /// </summary>
        public System.Windows.Media.Brush ReactivePlayerLedColor4
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[11]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[11])) return;
                this.FireBirdConfigs.reactive_color[11] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactivePlayerLedColor4");
            }
        }
        /// <summary>
        /// Reactive color for slots 12 and 13, read back from slot 12.
        /// </summary>
        public System.Windows.Media.Brush ReactiveHomeLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[12]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[12])) return;
                this.FireBirdConfigs.reactive_color[12] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[13] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveHomeLedColor");
            }
        }
        /// <summary>
        /// Reactive color for the four slots 14 through 17, read back from slot 14.
        /// </summary>
        public System.Windows.Media.Brush ReactiveDPadLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[14]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                // Only slot 14 is compared before all four slots are overwritten.
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[14])) return;
                this.FireBirdConfigs.reactive_color[14] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[15] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[16] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[17] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveDPadLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 18 and 19, read back from slot 18.
        /// </summary>
        public System.Windows.Media.Brush ReactiveYLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[18]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[18])) return;
                this.FireBirdConfigs.reactive_color[18] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[19] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveYLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 20 and 21, read back from slot 20.
        /// </summary>
        public System.Windows.Media.Brush ReactiveXLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[20]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[20])) return;
                this.FireBirdConfigs.reactive_color[20] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[21] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveXLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 22 and 23, read back from slot 22.
        /// </summary>
        public System.Windows.Media.Brush ReactiveALedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[22]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[22])) return;
                this.FireBirdConfigs.reactive_color[22] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[23] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveALedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 24 and 25, read back from slot 24. These indices are in
        /// reactive_color, so it does not share storage with StaticBLedColor's led_color slots.
        /// </summary>
        public System.Windows.Media.Brush ReactiveBLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[24]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[24])) return;
                this.FireBirdConfigs.reactive_color[24] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[25] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveBLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 26 and 27, read back from slot 26.
        /// </summary>
        public System.Windows.Media.Brush ReactivePlusLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[26]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[26])) return;
                this.FireBirdConfigs.reactive_color[26] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[27] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactivePlusLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 28 and 29, read back from slot 28.
        /// </summary>
        public System.Windows.Media.Brush ReactiveMinusLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[28]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[28])) return;
                this.FireBirdConfigs.reactive_color[28] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[29] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveMinusLedColor");
            }
        }
        /// <summary>
        /// Reactive color for slots 30 and 31, read back from slot 30.
        /// </summary>
        public System.Windows.Media.Brush ReactiveCaptureLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[30]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[30])) return;
                this.FireBirdConfigs.reactive_color[30] = BrushToGrb(a);
                this.FireBirdConfigs.reactive_color[31] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveCaptureLedColor");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 34. Indices 32 and 33 belong to ReactiveLLedColor
        /// and ReactiveZLLedColor further down, so the order of properties here does not follow
        /// slot order.
        /// </summary>
        public System.Windows.Media.Brush ReactiveRLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[34]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[34])) return;
                this.FireBirdConfigs.reactive_color[34] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveRLedColor");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 35, the highest reactive_color index this file uses.
        /// </summary>
        public System.Windows.Media.Brush ReactiveZRLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[35]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[35])) return;
                this.FireBirdConfigs.reactive_color[35] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveZRLedColor");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 32.
        /// </summary>
        public System.Windows.Media.Brush ReactiveLLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[32]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[32])) return;
                this.FireBirdConfigs.reactive_color[32] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveLLedColor");
            }
        }
        /// <summary>
        /// Single-slot reactive color at index 33.
        /// </summary>
        public System.Windows.Media.Brush ReactiveZLLedColor
        {
            get
            {
                return GrbToBrush(this.FireBirdConfigs.reactive_color[33]);
            }
            set
            {
                System.Windows.Media.SolidColorBrush a = (System.Windows.Media.SolidColorBrush)value;
                if (ComparisonGrb(a, this.FireBirdConfigs.reactive_color[33])) return;
                this.FireBirdConfigs.reactive_color[33] = BrushToGrb(a);
                if (GlobalVar.EnabledConfigUpdate) this.FireBirdConfigs.UpdateReactiveColor();
                RaisePropertyChanged("ReactiveZLLedColor");
            }
        }
        #region Connection
        /// <summary>
        /// The ??= operator creates the command on first access and returns that same instance
        /// afterwards, so every binding shares one command object.
        /// </summary>
        public ViewModelCommand CDCDeviceReloadCommand
        {
            get
            {
                return _CDCDeviceReloadCommand ??= new ViewModelCommand(() =>
                {
                    DeviceCommunicationService.CDCDeviceReload();
                });
            }
        }
        /// <summary>
        /// Lazily created and cached like the reload command. It runs CDCConnect on the service.
        /// </summary>
        public ViewModelCommand CDCConnectCommand
        {
            get
            {
                return _CDCConnectCommand ??= new ViewModelCommand(() =>
                {
                    DeviceCommunicationService.CDCConnect();
                });
            }
        }
        /// <summary>
        /// One command serves as both connect and disconnect. The label comes from
        /// ConnectToggleContent, which reads the same ControllerConnected flag.
        /// </summary>
        public ViewModelCommand ToggleConnectionCommand
        {
            get
            {
                return _ToggleConnectionCommand ??= new ViewModelCommand(() =>
                {
                    // When connected, the disconnect path runs CDCDeviceReload, not a separate
                    // disconnect call. When not connected, it runs CDCConnect.
                    if (ControllerConnected)
                    {
                        DeviceCommunicationService.CDCDeviceReload();
                    }
                    else
                    {
                        DeviceCommunicationService.CDCConnect();
                    }
                });
            }
        }

        /// <summary>
        /// True only when the controller is neither connected nor connecting. For example,
        /// connecting=true with connected=false gives false.
        /// </summary>
        public bool ConnectButtonEnable
        {
            get
            {
                return !(ControllerConnected || ControllerConnecting);
            }
        }

        /// <summary>
        /// The "Common.Disconnect" resource is shown while connected and "Common.Connect"
        /// otherwise. It is re-raised on connection changes and language refreshes.
        /// </summary>
        public string ConnectToggleContent
        {
            get
            {
                string resourceKey = ControllerConnected ? "Common.Disconnect" : "Common.Connect";
                return LanguageResourceService.GetResource(resourceKey);
            }
        }

        public bool ConnectToggleEnabled
        {
            get
            {
                // The checks run in order. Browser-only mode disables the toggle even while
                // connected, and a connected controller enables it even if ControllerConnecting is
                // also set.
                if (IsBrowserToolOnly) return false;
                if (ControllerConnected) return true;
                // When not connected, the toggle needs at least one listed device and no
                // connection in progress. A null or empty list gives false, and one item with
                // ControllerConnecting false gives true.
                string[]? items = DeviceCommunicationService?.CDCItems;
                return items != null && items.Length > 0 && !ControllerConnecting;
            }
        }
        #endregion

        #region Device Communication

        /// <summary>
        /// Lazily creates the service, attaches the relay handler and then calls Initialize.
        /// Subscribing first means any change notifications raised during Initialize already reach
        /// the handler.
        /// </summary>
        public IDeviceCommunicationService DeviceCommunicationService
        {
            get
            {
                if (_deviceCommunicationService == null)
                {
                    _deviceCommunicationService = new DeviceCommunicationService();
                    _deviceCommunicationService.PropertyChanged += (sender, args) =>
                    {
                        // This notification is consumed here and turned into a color reload. It is
                        // not re-raised on the view model.
                        if (args.PropertyName == "ReloadProConColors")
                        {
                            ProfileManagementService.ReloadProConColors();
                        }
                        else
                        {
                            // Re-raises the service's property name unchanged. This works for
                            // bindings because the view model has pass-through properties with the
                            // same names, such as ControllerConnected and CDCItems.
                            RaisePropertyChanged(args.PropertyName);
                            // These three inputs feed ConnectToggleEnabled and
                            // ConnectToggleContent, which are computed properties with no
                            // notifications of their own, so they are raised here.
                            if (args.PropertyName == "ControllerConnected" ||
                                args.PropertyName == "ControllerConnecting" ||
                                args.PropertyName == "CDCItems")
                            {
                                RaisePropertyChanged(nameof(ConnectToggleEnabled));
                                RaisePropertyChanged(nameof(ConnectToggleContent));
                            }
                            if (args.PropertyName == "ControllerConnected")
                            {
                                // By now the getter returns the instance already stored in the
                                // field, so this reads the state of the service that raised the
                                // event.
                                if (!DeviceCommunicationService.ControllerConnected)
                                {
                                    // On disconnect the firmware update is disabled and the
                                    // seen-connected flag is cleared, so the next connection
                                    // counts as a fresh one.
                                    FwUpdateEnabled = false;
                                    _wasControllerConnected = false;
                                    HandleControllerDisconnect();
                                    FirmwareUpdateService.RefreshFirmwareUpdateStatus();
                                }
                                else
                                {
                                    // CheckForFirmwareUpdate runs only on the first connected
                                    // notification after a disconnect, and only outside
                                    // browser-only mode. For example, two connected notifications
                                    // in a row trigger one check, because the flag is set after
                                    // the first.
                                    if (!_wasControllerConnected && !IsBrowserToolOnly)
                                    {
                                        FirmwareUpdateService.CheckForFirmwareUpdate();
                                    }
                                    else if (IsBrowserToolOnly)
                                    {
                                        // Controller reconnect while browser mode: just refresh (no prompt).
                                        FirmwareUpdateService.RefreshFirmwareUpdateStatus();
                                    }
                                    // Set on every connected notification, including browser-only
                                    // mode, so a later switch out of browser mode does not trigger
                                    // a check until a disconnect has cleared the flag.
                                    _wasControllerConnected = true;
                                }
                                // Runs for both connect and disconnect, followed by the warning
                                // and reset-all properties whose values depend on connection
                                // state.
                                FirmwareUpdateService.RefreshFirmwareVersion();
                                RaisePropertyChanged(nameof(ShouldShowFirmwareVersionWarning));
                                RaisePropertyChanged(nameof(ShouldShowNoControllerWarning));
                                RaisePropertyChanged(nameof(NoControllerWarningTitleText));
                                RaisePropertyChanged(nameof(NoControllerWarningDescriptionText));
                                RaisePropertyChanged(nameof(CanResetAll));
                            }
                            // Browser-only mode changes the warnings, the reset-all availability,
                            // the toggle state and the firmware info, so each is refreshed here
                            // even though the controller's connection did not change.
                            if (args.PropertyName == "IsBrowserToolOnly")
                            {
                                RaisePropertyChanged(nameof(IsBrowserToolOnly));
                                RaisePropertyChanged(nameof(ShouldShowNoControllerWarning));
                                RaisePropertyChanged(nameof(NoControllerWarningTitleText));
                                RaisePropertyChanged(nameof(NoControllerWarningDescriptionText));
                                RaisePropertyChanged(nameof(CanResetAll));
                                RaisePropertyChanged(nameof(ConnectToggleEnabled));
                                FirmwareUpdateService.RefreshFirmwareVersion();
                                FirmwareUpdateService.RefreshFirmwareUpdateStatus();
                            }
                        }
                    };
                    _deviceCommunicationService.Initialize();
                }
                return _deviceCommunicationService;
            }
            set
            {
                _deviceCommunicationService = value;
            }
        }

        /// <summary>
        /// Pass-through with no notification of its own. A change made through the setter is
        /// announced when the service raises ControllerConnected and the handler above relays it.
        /// Reading this creates the service if it does not exist yet.
        /// </summary>
        public bool ControllerConnected
        {
            get
            {
                return DeviceCommunicationService.ControllerConnected;
            }
            set
            {
                DeviceCommunicationService.ControllerConnected = value;
            }
        }

        /// <summary>
        /// Pass-through to the service's connecting flag. Its notification also arrives through the
        /// relay handler, which then refreshes ConnectToggleEnabled.
        /// </summary>
        public bool ControllerConnecting
        {
            get
            {
                return DeviceCommunicationService.ControllerConnecting;
            }
            set
            {
                DeviceCommunicationService.ControllerConnecting = value;
            }
        }

        /// <summary>
        /// Pass-through to the service's disconnect phase value. This file does not interpret the
        /// number.
        /// </summary>
        public int ControllerDisconnectPhase
        {
            get
            {
                return DeviceCommunicationService.ControllerDisconnectPhase;
            }
            set
            {
                DeviceCommunicationService.ControllerDisconnectPhase = value;
            }
        }


        /// <summary>
        /// Text and selected index of the device list combo box are stored on the service, so they
        /// reflect its state rather than a copy held here.
        /// </summary>
        public string DeviceListComboBox_Text
        {
            get
            {
                return DeviceCommunicationService.DeviceListComboBox_Text;
            }
            set
            {
                DeviceCommunicationService.DeviceListComboBox_Text = value;
            }
        }

        public int DeviceListComboBox_SelectedIndex
        {
            get
            {
                return DeviceCommunicationService.DeviceListComboBox_SelectedIndex;
            }
            set
            {
                DeviceCommunicationService.DeviceListComboBox_SelectedIndex = value;
            }
        }

        /// <summary>
        /// Read-only pass-through. The relay handler re-raises "CDCItems" along with the toggle
        /// properties that depend on the list.
        /// </summary>
        public string[] CDCItems
        {
            get
            {
                return DeviceCommunicationService.CDCItems;
            }
        }

        /// <summary>
        /// Pass-through for the service's DeviceMode value.
        /// </summary>
        public int DeviceMode
        {
            get
            {
                return DeviceCommunicationService.DeviceMode;
            }
            set
            {
                DeviceCommunicationService.DeviceMode = value;
            }
        }

        /// <summary>
        /// Pass-through for the service's SwDeviceMode value.
        /// </summary>
        public int SwDeviceMode
        {
            get
            {
                return DeviceCommunicationService.SwDeviceMode;
            }
            set
            {
                DeviceCommunicationService.SwDeviceMode = value;
            }
        }

        /// <summary>
        /// Thin wrappers that forward each connect or reload request to the same lazily created
        /// service instance.
        /// </summary>
        public void DeviceConnect()
        {
            DeviceCommunicationService.DeviceConnect();
        }

        public void CDCConnect()
        {
            DeviceCommunicationService.CDCConnect();
        }

        public void XInputConnect()
        {
            DeviceCommunicationService.XInputConnect();
        }

        public void CDCDeviceReload()
        {
            DeviceCommunicationService.CDCDeviceReload();
        }

        /// <summary>
        /// Notifies the open key map, sub-key map and color map pages, and resets key configuration
        /// selections. Without a WPF application dispatcher, everything runs at once on the calling
        /// thread, with the reset first.
        /// </summary>
        private void HandleControllerDisconnect()
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                ResetKeyConfigurationSelections();
                GlobalVar.CurrentKeyMapPage?.HandleControllerDisconnected();
                GlobalVar.CurrentSubKeyMapPage?.HandleControllerDisconnected();
                GlobalVar.CurrentColorMapPage?.HandleControllerDisconnected();
                return;
            }

            // BeginInvoke queues the work and returns at once. The page handlers are queued at
            // Render priority, which is higher than Background, so they normally run before the
            // selection reset queued below.
            dispatcher.BeginInvoke(new Action(() =>
            {
                GlobalVar.CurrentKeyMapPage?.HandleControllerDisconnected();
                GlobalVar.CurrentSubKeyMapPage?.HandleControllerDisconnected();
                GlobalVar.CurrentColorMapPage?.HandleControllerDisconnected();
            }), DispatcherPriority.Render);

            // The reset is queued at Background priority and runs after the dispatcher has
            // processed higher-priority work such as the page notifications.
            dispatcher.BeginInvoke(new Action(() =>
            {
                ResetKeyConfigurationSelections();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Private wrapper that asks the service to load CDC devices.
        /// </summary>
        private void CDCDeviceLoad()
        {
            DeviceCommunicationService.CDCDeviceLoad();
        }

        private void DeviceCommunicationCleanup()
        {
            // Reading the property creates and initializes a service if none exists yet, so the ?.
            // only matters when null has been assigned through the setter.
            DeviceCommunicationService?.Cleanup();
        }
        #endregion

        #region Language Resources

        /// <summary>
        /// Created on first access. Unlike the device service, no handler is attached, so changes
        /// inside it are announced only through RefreshLanguageResources.
        /// </summary>
        public ILanguageResourceService LanguageResourceService
        {
            get
            {
                if (_languageResourceService == null)
                {
                    _languageResourceService = new LanguageResourceService();
                }
                return _languageResourceService;
            }
            // Assigning a service replaces the cached one. Text properties keep their old values
            // until RefreshLanguageResources re-raises them.
            set
            {
                _languageResourceService = value;
            }
        }

        /// <summary>
        /// Refresh runs first so that each re-raised getter reads the new language strings. The
        /// tournament button options are rebuilt in between through their own method rather than by
        /// raising a property.
        /// </summary>
        public void RefreshLanguageResources()
        {
            // Every localized property a binding shows needs to appear in the list below, because
            // a property left out keeps its old text until something else raises it.
            LanguageResourceService.Refresh();
            RaisePropertyChanged(nameof(ConnectToggleContent));
            RaisePropertyChanged(nameof(Key_HOME));
            RaisePropertyChanged(nameof(Key_CAPTURE));
            RaisePropertyChanged(nameof(Key_Back1));
            RaisePropertyChanged(nameof(Key_Back2));
            RaisePropertyChanged(nameof(Key_BackButton));
            RaisePropertyChanged(nameof(Key_Back1));
            RaisePropertyChanged(nameof(Key_Back2));
            RaisePropertyChanged(nameof(Key_L3));
            RaisePropertyChanged(nameof(Key_R3));
            RaisePropertyChanged(nameof(Key_LStick));
            RaisePropertyChanged(nameof(Key_RStick));
            RaisePropertyChanged(nameof(Key_SticksGroup));
            RaisePropertyChanged(nameof(Key_OPTIONS));
            RaisePropertyChanged(nameof(Key_SHARE));
            RaisePropertyChanged(nameof(Key_PS));
            RaisePropertyChanged(nameof(Key_TOUCHPAD));
            RaisePropertyChanged(nameof(Key_Rotom));
            RaisePropertyChanged(nameof(TournamentModeTooltip));
            RefreshTournamentDisableButtonOptions();
            RaisePropertyChanged(nameof(TournamentToggleHintText));
            RaisePropertyChanged(nameof(TournamentToggleHintTooltip));
            RaisePropertyChanged(nameof(FirmwareWarningDescriptionText));
            RaisePropertyChanged(nameof(FirmwareWarningCurrentText));
            RaisePropertyChanged(nameof(FwUpdateButtonText));
            RaisePropertyChanged(nameof(FwUpdateV3DialogTitle));
            RaisePropertyChanged(nameof(NoControllerWarningTitleText));
            RaisePropertyChanged(nameof(NoControllerWarningDescriptionText));
        }


        #endregion
    }
}
