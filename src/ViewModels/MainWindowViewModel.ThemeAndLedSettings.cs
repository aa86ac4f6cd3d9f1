/*
 * Bindable properties for the main window's theme choice and the controller's LED settings. The
 * three theme flags all derive from one ThemeMode string in
 * ApplicationSettingsService.CurrentSettings. Selecting one saves that string, applies the theme
 * and re-raises all three flags. The LED properties read and write fields of FireBirdConfigs,
 * converting bools to 0/1 bytes and brushes to GRB values. Each setter returns early when nothing
 * changed, sends the matching Update call only while GlobalVar.EnabledConfigUpdate is true, then
 * raises PropertyChanged. The static-color properties choose slots in led_color by pcb_version,
 * and below 3 most of them show a fixed color and reject writes.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using Livet;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;

namespace FireBird_Config_Tool.ViewModels
{
    using static Util;

    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// True when the stored ThemeMode is "Light", ignoring case, so "light" also matches. A
        /// null CurrentSettings reads as false, because the null-conditional yields null and
        /// string.Equals(null, "Light") is false.
        /// </summary>
        public bool ThemeIsLight
        {
            get
            {
                return string.Equals(ApplicationSettingsService.CurrentSettings?.ThemeMode, "Light", StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                // A false value is ignored, so a mode can only be changed by choosing another one.
                // Clearing this flag on its own never leaves ThemeMode unset or changes the theme.
                if (!value) return;
                ApplicationSettingsService.CurrentSettings.ThemeMode = "Light";
                // The mode is saved before ApplyTheme runs, so the stored setting already holds
                // "Light" when the theme is applied.
                SaveAppSetting();
                ApplyTheme("Light");
                // All three flags are raised because each getter compares the same ThemeMode
                // string. Without this, the previously selected option would still read as checked
                // in the view.
                RaisePropertyChanged("ThemeIsLight");
                RaisePropertyChanged("ThemeIsDark");
                RaisePropertyChanged("ThemeIsSystem");
            }
        }

        /// <summary>
        /// True when ThemeMode equals "Dark", ignoring case. This uses the same null handling as
        /// ThemeIsLight.
        /// </summary>
        public bool ThemeIsDark
        {
            get
            {
                return string.Equals(ApplicationSettingsService.CurrentSettings?.ThemeMode, "Dark", StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                // As with ThemeIsLight, a false value leaves the setting and theme untouched.
                if (!value) return;
                ApplicationSettingsService.CurrentSettings.ThemeMode = "Dark";
                SaveAppSetting();
                ApplyTheme("Dark");
                RaisePropertyChanged("ThemeIsLight");
                RaisePropertyChanged("ThemeIsDark");
                RaisePropertyChanged("ThemeIsSystem");
            }
        }

        /// <summary>
        /// True when ThemeMode equals "System", ignoring case.
        /// </summary>
        public bool ThemeIsSystem
        {
            get
            {
                return string.Equals(ApplicationSettingsService.CurrentSettings?.ThemeMode, "System", StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                // Only a true value is acted on, so unchecking this option never clears the stored
                // mode.
                if (!value) return;
                ApplicationSettingsService.CurrentSettings.ThemeMode = "System";
                SaveAppSetting();
                // No fixed theme name is passed here. ApplyThemeFromSettings is called after
                // ThemeMode has been set to "System" and saved, unlike the Light and Dark setters,
                // which pass their own name to ApplyTheme.
                ApplyThemeFromSettings();
                RaisePropertyChanged("ThemeIsLight");
                RaisePropertyChanged("ThemeIsDark");
                RaisePropertyChanged("ThemeIsSystem");
            }
        }

        /// <summary>
        /// Reloads the language resources, then raises PropertyChanged for each localized text
        /// property so that bindings read them again. A new localized property shows stale text
        /// after a language switch unless it is added to this list.
        /// </summary>
        public void TextLangRefresh()
        {
            RefreshLanguageResources();
            RaisePropertyChanged("KeyNamesSFC");
            RaisePropertyChanged("KeyNamesFC");
            RaisePropertyChanged("KeyNamesN64");
            RaisePropertyChanged("KeyNamesNGC");
            RaisePropertyChanged("KeyNamesPC");
            RaisePropertyChanged("KeyNames");
            RaisePropertyChanged("GyroKeyNames");
            // The gyro key map view is refreshed through GyroSettingsService, not by a property
            // notification. It is called after GyroKeyNames is raised.
            GyroSettingsService.UpdateGyroKeyMapView();
            RaisePropertyChanged("KeyNamesPlayStation");
            RaisePropertyChanged("KeyNamesPS3");
            RaisePropertyChanged("KeyNamesSwitch");
            RaisePropertyChanged("Key_START");
            RaisePropertyChanged("Key_SELECT");
            RaisePropertyChanged("Key_CAPTURE");

            // These notifications cover status and device texts: calibration messages, device list
            // text, MAC address, firmware version and update button or dialog texts.
            RaisePropertyChanged("LsCalibrationMessage");
            RaisePropertyChanged("RsCalibrationMessage");
            RaisePropertyChanged("DeviceListComboBox_Text");
            RaisePropertyChanged("MacAddressText");
            RaisePropertyChanged("FirmwareVersionText");
            RaisePropertyChanged("FirmwareVersionDisplayText");
            RaisePropertyChanged("FwUpdateButtonText");
            RaisePropertyChanged("FwUpdateV3DialogTitle");

        }
        /// <summary>
        /// Creates a ColorAndLedService on the first get and reuses it afterwards. The setter lets
        /// another IColorAndLedService be put in its place. Setting null makes the next get create
        /// a fresh default instance.
        /// </summary>
        public IColorAndLedService ColorAndLedService
        {
            get
            {
                if (_colorAndLedService == null) _colorAndLedService = new ColorAndLedService();
                return _colorAndLedService;
            }
            set => _colorAndLedService = value;
        }

        
        /// <summary>
        /// Inverted mapping: true means player_led_mode is 0x00 and false writes 0x01. Any stored
        /// byte other than 0x00 reads as false, so a device value of 0x02 shows as false.
        /// </summary>
        public bool PlayerLedMode {
            get {
                return this.FireBirdConfigs.player_led_mode == 0x00;
            }
            set{
                // Compares against the byte that would be written. Re-setting the current state
                // therefore sends no update and raises no notification.
                if (this.FireBirdConfigs.player_led_mode == ((!value) ? (byte)0x01 : (byte)0x00)) return;
                this.FireBirdConfigs.player_led_mode = (!value) ? (byte)0x01 : (byte)0x00;
                // The device is written only while GlobalVar.EnabledConfigUpdate is true.
                // Otherwise only the in-memory config changes, and the notification is still
                // raised below.
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdatePlayerLedMode();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Exposes the byte led_mode as an int for binding. The equality check runs on the int
        /// before the cast.
        /// </summary>
        public int LedMode {
            get {
                return this.FireBirdConfigs.led_mode;
            }
            set{
                if (this.FireBirdConfigs.led_mode == value) return;
                // The cast keeps only the low 8 bits in the default unchecked context. For
                // example, 300 is stored as 44.
                this.FireBirdConfigs.led_mode = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedMode();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// LedPower1 through LedPower7 map to led_power indices 0 through 6. Each setter makes the
        /// same UpdateLedPower call whichever index changed.
        /// </summary>
        public int LedPower1
        {
            get
            {
                return this.FireBirdConfigs.led_power[0];
            }
            set{
                if (this.FireBirdConfigs.led_power[0] == value) return;
                // Values above 255 keep only their low byte when cast.
                this.FireBirdConfigs.led_power[0] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 1 of led_power, handled the same way as LedPower1.
        /// </summary>
        public int LedPower2
        {
            get
            {
                return this.FireBirdConfigs.led_power[1];
            }
            set{
                if (this.FireBirdConfigs.led_power[1] == value) return;
                this.FireBirdConfigs.led_power[1] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 2 of led_power.
        /// </summary>
        public int LedPower3
        {
            get
            {
                return this.FireBirdConfigs.led_power[2];
            }
            set{
                if (this.FireBirdConfigs.led_power[2] == value) return;
                this.FireBirdConfigs.led_power[2] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 3 of led_power.
        /// </summary>
        public int LedPower4
        {
            get
            {
                return this.FireBirdConfigs.led_power[3];
            }
            set{
                if (this.FireBirdConfigs.led_power[3] == value) return;
                this.FireBirdConfigs.led_power[3] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 4 of led_power.
        /// </summary>
        public int LedPower5
        {
            get
            {
                return this.FireBirdConfigs.led_power[4];
            }
            set{
                if (this.FireBirdConfigs.led_power[4] == value) return;
                this.FireBirdConfigs.led_power[4] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 5 of led_power.
        /// </summary>
        public int LedPower6
        {
            get
            {
                return this.FireBirdConfigs.led_power[5];
            }
            set{
                if (this.FireBirdConfigs.led_power[5] == value) return;
                this.FireBirdConfigs.led_power[5] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 6 of led_power, the last one exposed here.
        /// </summary>
        public int LedPower7
        {
            get
            {
                return this.FireBirdConfigs.led_power[6];
            }
            set{
                if (this.FireBirdConfigs.led_power[6] == value) return;
                this.FireBirdConfigs.led_power[6] = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedPower();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Byte spectrum_speed exposed as an int. Changes are sent with UpdateSpectrumSpeed.
        /// </summary>
        public int SpectrumSpeed {
            get {
                return this.FireBirdConfigs.spectrum_speed;
            }
            set{
                if (this.FireBirdConfigs.spectrum_speed == value) return;
                this.FireBirdConfigs.spectrum_speed = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateSpectrumSpeed();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Byte breathing_speed exposed as an int. Changes are sent with UpdateBreathingSpeed.
        /// </summary>
        public int BreathingSpeed {
            get {
                return this.FireBirdConfigs.breathing_speed;
            }
            set{
                if (this.FireBirdConfigs.breathing_speed == value) return;
                this.FireBirdConfigs.breathing_speed = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingSpeed();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Direct mapping, unlike PlayerLedMode: true is 0x01 and false is 0x00. Any stored byte
        /// other than 0x01 reads as false.
        /// </summary>
        public bool BreathingRandom {
            get {
                return this.FireBirdConfigs.breathing_random == 0x01;
            }
            set{
                // The check compares the target byte, so setting the current state again is a
                // no-op.
                if (this.FireBirdConfigs.breathing_random == ((value) ? (byte)0x01 : (byte)0x00)) return;
                this.FireBirdConfigs.breathing_random = (value) ? (byte)0x01 : (byte)0x00;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingRandom();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Byte breathing_color_num exposed as an int. Whether it limits which of the six breathing
        /// colors are used is not decided here.
        /// </summary>
        public int BreathingColorNum {
            get {
                return this.FireBirdConfigs.breathing_color_num;
            }
            set{
                if (this.FireBirdConfigs.breathing_color_num == value) return;
                this.FireBirdConfigs.breathing_color_num = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColorNum();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// BreathingColor1 through BreathingColor6 map to breathing_color indices 0 through 5. The
        /// getter builds a brush from the stored GRB value. The setter converts the brush back with
        /// BrushToGrb.
        /// </summary>
        public Brush BreathingColor1
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[0]);
            }
            set{
                // ComparisonGrb decides whether the brush already matches the stored GRB value. A
                // match returns before anything is written or sent.
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[0])) return;
                this.FireBirdConfigs.breathing_color[0] = BrushToGrb(value);
                // Any of the six breathing colors triggers the same UpdateBreathingColor call.
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 1 of breathing_color.
        /// </summary>
        public Brush BreathingColor2
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[1]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[1])) return;
                this.FireBirdConfigs.breathing_color[1] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 2 of breathing_color.
        /// </summary>
        public Brush BreathingColor3
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[2]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[2])) return;
                this.FireBirdConfigs.breathing_color[2] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 3 of breathing_color.
        /// </summary>
        public Brush BreathingColor4
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[3]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[3])) return;
                this.FireBirdConfigs.breathing_color[3] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 4 of breathing_color.
        /// </summary>
        public Brush BreathingColor5
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[4]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[4])) return;
                this.FireBirdConfigs.breathing_color[4] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 5 of breathing_color, the last one exposed here.
        /// </summary>
        public Brush BreathingColor6
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.breathing_color[5]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.breathing_color[5])) return;
                this.FireBirdConfigs.breathing_color[5] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateBreathingColor();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Byte fire_speed exposed as an int. Changes are sent with UpdateFireSpeed.
        /// </summary>
        public int FireSpeed {
            get {
                return this.FireBirdConfigs.fire_speed;
            }
            set{
                if (this.FireBirdConfigs.fire_speed == value) return;
                this.FireBirdConfigs.fire_speed = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateFireSpeed();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// FireColor1 and FireColor2 map to fire_color indices 0 and 1. Both send UpdateFireColor.
        /// </summary>
        public Brush FireColor1
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.fire_color[0]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.fire_color[0])) return;
                this.FireBirdConfigs.fire_color[0] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateFireColor();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Index 1 of fire_color, with the same compare, convert and update steps as FireColor1.
        /// </summary>
        public Brush FireColor2
        {
            get {
                return GrbToBrush(this.FireBirdConfigs.fire_color[1]);
            }
            set{
                if (ComparisonGrb(value, this.FireBirdConfigs.fire_color[1])) return;
                this.FireBirdConfigs.fire_color[1] = BrushToGrb(value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateFireColor();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Byte reactive_time exposed as an int. Changes are sent with UpdateReactiveTime.
        /// </summary>
        public int ReactiveTime {
            get {
                return this.FireBirdConfigs.reactive_time;
            }
            set{
                if (this.FireBirdConfigs.reactive_time == value) return;
                this.FireBirdConfigs.reactive_time = (byte)value;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateReactiveTime();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// True only when reactive_random is exactly 0x01. Writing stores 0x01 or 0x00.
        /// </summary>
        public bool ReactiveRandom {
            get {
                return this.FireBirdConfigs.reactive_random == 0x01;
            }
            set{
                if (this.FireBirdConfigs.reactive_random == (value ? (byte)0x01 : (byte)0x00)) return;
                this.FireBirdConfigs.reactive_random = value ? (byte)0x01 : (byte)0x00;
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateReactiveRandom();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Left-stick LED color. With pcb_version below 3, the getter returns a fixed color built
        /// from ARGB 255,89,87,87 instead of reading led_color. From version 3, it reads slot 0.
        /// </summary>
        public Brush StaticLsLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[0]);
            }
            set {
                // Older boards reject the write without storing or notifying, so the view keeps
                // showing the fixed color.
                if (this.FireBirdConfigs.pcb_version < 3) return;
                // The value is cast to SolidColorBrush, so any other brush type throws
                // InvalidCastException here.
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[0])) return;
                // One color fills slots 0 to 3. The getter reads only slot 0, so the four slots
                // stay equal only while they are set through this property.
                this.FireBirdConfigs.led_color[0] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[1] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[2] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[3] = BrushToGrb((SolidColorBrush)value);
                // UpdateLedColors sends the color table. Every static-color setter in this file
                // uses this same call.
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Right-stick counterpart of StaticLsLedColor. It shows the fixed color below pcb_version
        /// 3 and otherwise reads slot 4.
        /// </summary>
        public Brush StaticRsLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[4]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[4])) return;
                // Slots 4 to 7 all receive the same color.
                this.FireBirdConfigs.led_color[4] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[5] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[6] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[7] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Player LEDs work on every board version. The slot moves by 8 on version 3 and later, so
        /// pcb_version 2 uses slot 0 and pcb_version 3 uses slot 8.
        /// </summary>
        public Brush StaticPlayerLedColor1 {
            get {
                int offset = 0;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 8;
                return GrbToBrush(this.FireBirdConfigs.led_color[0 + offset]);
            }
            set {
                int offset = 0;
                // The setter must compute the same offset as the getter, or it would write a slot
                // the getter never reads.
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 8;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[0 + offset])) return;
                this.FireBirdConfigs.led_color[0 + offset] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Player LED 2 uses slot 1 before pcb_version 3 and slot 9 from version 3.
        /// </summary>
        public Brush StaticPlayerLedColor2 {
            get {
                int offset = 1;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 9;
                return GrbToBrush(this.FireBirdConfigs.led_color[0 + offset]);
            }
            set {
                int offset = 1;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 9;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[0 + offset])) return;
                this.FireBirdConfigs.led_color[0 + offset] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Player LED 3 uses slot 2 before pcb_version 3 and slot 10 from version 3.
        /// </summary>
        public Brush StaticPlayerLedColor3 {
            get {
                int offset = 2;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 10;
                return GrbToBrush(this.FireBirdConfigs.led_color[0 + offset]);
            }
            set {
                int offset = 2;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 10;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[0 + offset])) return;
                this.FireBirdConfigs.led_color[0 + offset] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Player LED 4 uses slot 3 before pcb_version 3 and slot 11 from version 3.
        /// </summary>
        public Brush StaticPlayerLedColor4 {
            get {
                int offset = 3;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 11;
                return GrbToBrush(this.FireBirdConfigs.led_color[0 + offset]);
            }
            set {
                int offset = 3;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 11;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[0 + offset])) return;
                this.FireBirdConfigs.led_color[0 + offset] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Home LED color. The getter reads slot 4 before pcb_version 3 and slot 12 from version 3.
        /// </summary>
        public Brush StaticHomeLedColor {
            get {
                int offset = 4;
                if (this.FireBirdConfigs.pcb_version >= 3) offset = 12;
                return GrbToBrush(this.FireBirdConfigs.led_color[offset]);
            }
            set {
                // Version 3 and later boards write the color into both slots 12 and 13. Older
                // boards write only slot 4. Each branch has its own equality check against the
                // slot the getter reads.
                if (this.FireBirdConfigs.pcb_version >= 3)
                {
                    if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[12])) return;
                    this.FireBirdConfigs.led_color[12] = BrushToGrb((SolidColorBrush)value);
                    this.FireBirdConfigs.led_color[13] = BrushToGrb((SolidColorBrush)value);
                    if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                }
                else
                {
                    if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[4])) return;
                    this.FireBirdConfigs.led_color[4] = BrushToGrb((SolidColorBrush)value);
                    if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                }
                // Reached from either branch after a change, so the notification is raised
                // whatever the board version.
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// D-pad LED color. It shows the fixed color below pcb_version 3. From version 3, it reads
        /// slot 14 and writes slots 14 to 17.
        /// </summary>
        public Brush StaticDPadLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[14]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[14])) return;
                this.FireBirdConfigs.led_color[14] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[15] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[16] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[17] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
                // Without this, a Share swatch would keep showing its old color after the D-pad
                // color changes.
                RaisePropertyChanged(nameof(StaticShareLedColor));
            }
        }
        
        /// <summary>
        /// Share reads and writes the same slots 14–17 as StaticDPadLedColor, so each setter
        /// raises both.
        /// </summary>
        public Brush StaticShareLedColor {
            // Same reads and fixed-color fallback as StaticDPadLedColor's getter, so both always
            // show one value.
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[14]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;         
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[14])) return;
                this.FireBirdConfigs.led_color[14] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[15] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[16] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[17] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
                // Mirrors the D-pad setter so that both swatches refresh together.
                RaisePropertyChanged(nameof(StaticDPadLedColor));
            }
        }
        
        /// <summary>
        /// R button LED: a single slot, 34, from pcb_version 3. Below that, it shows the fixed
        /// color and ignores writes.
        /// </summary>
        public Brush StaticRLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[34]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;  
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[34])) return;
                this.FireBirdConfigs.led_color[34] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// ZR button LED: a single slot, 35, with the same version gate as StaticRLedColor.
        /// </summary>
        public Brush StaticZRLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[35]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return; 
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[35])) return;
                this.FireBirdConfigs.led_color[35] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// X button LED. It reads slot 20 and writes slots 20 and 21 from pcb_version 3.
        /// </summary>
        public Brush StaticXLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[20]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[20])) return;
                this.FireBirdConfigs.led_color[20] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[21] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Y button LED. It reads slot 18 and writes slots 18 and 19, which sit before X's slots in
        /// the table.
        /// </summary>
        public Brush StaticYLedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[18]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[18])) return;
                this.FireBirdConfigs.led_color[18] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[19] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// A button LED. It reads slot 22 and writes slots 22 and 23 from pcb_version 3. Below
        /// version 3 it shows the fixed color and rejects writes.
        /// </summary>
        public Brush StaticALedColor {
            get {
                return this.FireBirdConfigs.pcb_version < 3 ? GrbToBrush(ColorToGrb(ToWpfColor(System.Drawing.Color.FromArgb(255, 89, 87, 87)))) : GrbToBrush(this.FireBirdConfigs.led_color[22]);
            }
            set {
                if (this.FireBirdConfigs.pcb_version < 3) return;
                if (ComparisonGrb((SolidColorBrush)value, this.FireBirdConfigs.led_color[22])) return;
                this.FireBirdConfigs.led_color[22] = BrushToGrb((SolidColorBrush)value);
                this.FireBirdConfigs.led_color[23] = BrushToGrb((SolidColorBrush)value);
                if(GlobalVar.EnabledConfigUpdate)this.FireBirdConfigs.UpdateLedColors();
                RaisePropertyChanged();
            }
        }
    }
}
