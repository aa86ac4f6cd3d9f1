/*
 * Keeps a local copy of the controller's settings in public fields, sends single settings to the
 * device, and reads groups of them back. Each Update method returns at once unless
 * ConnectionInterface reports a connection; otherwise it passes one field, or a trimmed copy of
 * it, to ConnectionInterface.SetData under its FireBirdOption key. Reload works in the other
 * direction: it overwrites fields from GetData, GetDataUInt32 and GetDataFloat reads, chosen by a
 * group index, the cached firmware_version and the cached platform. Only Reload(0xfe) refreshes
 * firmware_version and platform, so it must run before a full Reload() if the firmware-gated and
 * platform-gated reads are to use current values.
 */
using System;
using System.Threading.Tasks;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool
{
    /// <summary>
    /// The fields are the shared state. Outside code edits them, the Update methods send them, and
    /// Reload replaces them. Reload often assigns the array that GetData returns straight into an
    /// array field, so after a reload that array's length is the length of the device reply, not
    /// the length in the initializer below.
    /// </summary>
    public class FireBirdConfigs
    {
        /// <summary>
        /// Holds six zero bytes until Reload(0xfe) replaces it with the MacAddress reply. No Update
        /// method sends it.
        /// </summary>
        public byte[] mac_address = new byte[6];
        /// <summary>
        /// The flat key table that UpdateKeyMaps sends in one piece. No branch of Reload reads it
        /// back, unlike button_remap2.
        /// </summary>
        public byte[] button_remap = new byte[30];
        /// <summary>
        /// Each of the three entries starts at 65535 (0xFFFF), and so do the three entries in each
        /// of the next three arrays. UpdateLxThreshold and its siblings send them whole. Reload
        /// never reads any threshold back, so these defaults stay until code assigns new values.
        /// </summary>
        public uint[] lx_threshold = {65535, 65535, 65535};
        public uint[] ly_threshold = {65535, 65535, 65535};
        public uint[] rx_threshold = {65535, 65535, 65535};
        public uint[] ry_threshold = {65535, 65535, 65535};
        public float[] l_angles = new float[8];
        public float[] r_angles = new float[8];
        /// <summary>
        /// Eight floats per stick. Reload(0x02) and Reload(0x03) replace these arrays with
        /// GetDataFloat results on any firmware version and any platform.
        /// </summary>
        public float[] l_angle_corrections = new float[8];
        public float[] r_angle_corrections = new float[8];
        /// <summary>
        /// Each array starts with four entries of 65535. UpdateLsStantingDistances and
        /// UpdateRsStantingDistances send them, and Reload never refreshes them.
        /// </summary>
        public uint[] l_stanting_distances = {65535, 65535, 65535, 65535};
        public uint[] r_stanting_distances = {65535, 65535, 65535, 65535};
        /// <summary>
        /// Starts with 36 entries. Reload(0x28) replaces it only when platform is 0. For firmware
        /// below 516, UpdateLedColors sends only its first 32 entries.
        /// </summary>
        public uint[] led_color = new uint[36];
        public byte[] led_mode_unuse = new byte[32];
        public byte[] led_data1 = new byte[32];
        public byte[] led_data2 = new byte[32];
        public byte[] led_data3 = new byte[32];
        public byte[] led_data4 = new byte[32];
        /// <summary>
        /// The 64 bytes are sent whole by UpdateSwProUserCalibration and are never read back by
        /// Reload.
        /// </summary>
        public byte[] switch_user_calibration = new byte[64];
        /// <summary>
        /// This field and the three below hold three bytes each, and all four are refreshed
        /// together by Reload(0x2F).
        /// </summary>
        public byte[] switch_controller_color = new byte[3];
        public byte[] switch_button_color = new byte[3];
        public byte[] switch_l_grip_color = new byte[3];
        public byte[] switch_r_grip_color = new byte[3];
        /// <summary>
        /// Four words per stick. Reload and the Update methods both choose between the LsDeadZone
        /// and LsDeadZoneNew keys at firmware 528.
        /// </summary>
        public uint[] l_deadzone = new uint[4];
        public uint[] r_deadzone = new uint[4];
        /// <summary>
        /// Thirty-two words per stick, sent whole by the Update...StantingDistances2 methods and
        /// never read back.
        /// </summary>
        public uint[] l_stanting_distances_2 = new uint[32];
        public uint[] r_stanting_distances_2 = new uint[32];
        /// <summary>
        /// Indexed as [key map][host][key]. The outer array exists once field initializers run, and
        /// the constructor fills in the inner levels.
        /// </summary>
        public byte[][][] button_remap2 = new byte[5][][];
        /// <summary>
        /// Builds the full 5 × 8 × 32 table, so UpdateKeyMapsV2 can index map 0–4, host 0–7 and key
        /// 0–31 without null checks. This works because field initializers have already created the
        /// five-slot outer array before this body runs.
        /// </summary>
        public FireBirdConfigs()
        {
            for (int i = 0; i < 5; i++)
            {
                button_remap2[i] = new byte[8][];

                for (int j = 0; j < 8; j++)
                {
                    button_remap2[i][j] = new byte[32];
                }
            }
        }
        /// <summary>
        /// Seven bytes. On firmware below 516, UpdateLedPower sends only the first five.
        /// Reload(0x27) replaces the array on platform 0 with firmware 277 or later.
        /// </summary>
        public byte[] led_power = new byte[7];

        /// <summary>
        /// breathing_color is refreshed by Reload(0x2A), fire_color by Reload(0x2B) and
        /// reactive_color by Reload(0x2C). In each case the reply array replaces the field, and
        /// only on platform 0 with firmware 277 or later.
        /// </summary>
        public uint[] breathing_color = new uint[6];
        public uint[] fire_color = new uint[2];
        public uint[] reactive_color = new uint[36];
        /// <summary>
        /// Sixteen bytes per stick. Reload(0x04) and Reload(0x05) refresh them from firmware 528.
        /// These are separate from the single-byte lx_sensitivity family.
        /// </summary>
        public byte[] lCalibrationSensitivity = new byte[16];
        public byte[] rCalibrationSensitivity = new byte[16];
        /// <summary>
        /// The sharpening factors and the minus dead zones below hold two words per stick and are
        /// reloaded under 0x04 and 0x05 from firmware 528.
        /// </summary>
        public uint[] lScalingSharpeningFactor = new uint[2];
        public uint[] rScalingSharpeningFactor = new uint[2];
        public byte[] gyroSensitivity = new byte[3];
        public uint[] lMinusDeadZone = new uint[2];
        public uint[] rMinusDeadZone = new uint[2];
        /// <summary>
        /// Neither the calibration corrections nor the calibration neutrals are read back by
        /// Reload. Only the matching Update methods use them.
        /// </summary>
        public byte[] lsCalibrationCorrection = new byte[2];
        public byte[] rsCalibrationCorrection = new byte[2];
        public uint[] lsCalibrationNeutral = new uint[2];
        public uint[] rsCalibrationNeutral = new uint[2];
        /// <summary>
        /// Six words, refreshed by Reload(0x30) from firmware 528.
        /// </summary>
        public uint[] triggerValue = new uint[6];

        /// <summary>
        /// Reload keeps the length of these two arrays. It copies into them in place, and only when
        /// the reply holds at least 16 or 24 bytes.
        /// </summary>
        public byte[] analogTriggerSettings = new byte[16];
        public byte[] rapidTriggerSettings = new byte[24];

        /// <summary>
        /// Determines which interface Connected() queries. In this class only ConnectViaXInputAsync
        /// assigns it.
        /// </summary>
        public ConnectionMode connectionMode;
        /// <summary>
        /// Cached by Reload(0xfe). While it is still 0, every firmware-gated read in Reload is
        /// skipped, and the Update methods that branch on it take their lower-version path: trimmed
        /// LED arrays, the old dead-zone keys, and a Reset with no payload.
        /// </summary>
        public uint firmware_version;
        /// <summary>
        /// Read only during the 0xfe pass, and only for firmware 277 or later, as the first byte of
        /// the reply.
        /// </summary>
        public uint pcb_version;
        public byte usb_mode;
        public uint l_smoothing;
        public uint r_smoothing;
        public byte l_snapbackfix_mode;
        public float l_snapbackfix_angle_range;
        public uint l_snapbackfix_distance_range;
        public uint l_snapbackfix_smoothing;
        public uint l_snapbackfix_sampling_count;
        public byte r_snapbackfix_mode;
        public float r_snapbackfix_angle_range;
        public uint r_snapbackfix_distance_range;
        public uint r_snapbackfix_smoothing;
        public uint r_snapbackfix_sampling_count;
        public byte rumble_power;
        public byte player_led_mode;
        public byte lx_sensitivity;
        public byte ly_sensitivity;
        public byte rx_sensitivity;
        public byte ry_sensitivity;
        public bool rumbleFixed = false;
        public byte rumble_mode;
        public uint snapback_record_exe_cnt_l;
        public uint snapback_record_exe_cnt_r;
        public byte l_snapbackfilter;
        public byte r_snapbackfilter;
        public byte input_disable = 0;
        public byte snapback_mode = 0;
        public byte l_snapback_sensitivity = 0;
        public byte r_snapback_sensitivity = 0;
        public byte l_snapback_time = 0;
        public byte r_snapback_time = 0;
        public byte l_snapback_rc_filter = 0;
        public byte r_snapback_rc_filter = 0;
        public byte linear_correction = 0;
        /// <summary>
        /// Read only in the 0xfe pass from firmware 277. UpdateCheckUsbHost sends it back under the
        /// CheckUsbHost key.
        /// </summary>
        public byte check_sw_pc;
        public byte rumble_power_l;
        public byte rumble_power_r;
        public byte rumble_power_l_min;
        public byte rumble_power_r_min;
        public byte tournament_toggle_enable;
        public byte tournament_enable;
        public byte tournament_disable_buttons;
        /// <summary>
        /// Refreshed under groups 0x06 and 0x34 from firmware 277, and sent by
        /// UpdateKeyMapsSelector.
        /// </summary>
        public byte keyconfig_selected;
        public byte sw_usb_mode;
        public byte led_mode;
        public byte spectrum_speed;
        public byte breathing_speed;
        public byte breathing_random;
        public byte breathing_color_num;
        public byte fire_speed;
        public byte reactive_time;
        public byte reactive_random;

        public byte commandEnable;

        /// <summary>
        /// Stored as int but sent as a single byte, and reloaded from the first reply byte, so a
        /// value that has been through a reload lies in 0–255.
        /// </summary>
        public int lCurveIndex;
        public int rCurveIndex;
        /// <summary>
        /// Like the curve indexes, these are int fields sent as one byte. Reload fills them from
        /// firmware 535 under 0x04 and 0x05.
        /// </summary>
        public int lsResolution;
        public int rsResolution;
        /// <summary>
        /// Stored as short and sent as uint. Reload casts the reply back to short, which keeps only
        /// its low 16 bits.
        /// </summary>
        public short lRcFilter;
        public short rRcFilter;
        public int lsPhase;
        public int rsPhase;

        /// <summary>
        /// Set from the first byte of the Platform reply during Reload(0xfe). A value of 0 enables
        /// the LED reads. A value of 3 limits the key-map reads to hosts 0, 6 and 7.
        /// </summary>
        public int platform;

        public byte gyro_enable_stick;
        public byte gyro_enable_key_type;
        public byte gyro_enable_key_1;
        public byte gyro_enable_key_2;
        public byte gyro_enable_key_3;

        /// <summary>
        /// Each offset is sent as a sign-extended uint by its Update method and is never read back
        /// by Reload.
        /// </summary>
        public short imu_offset_gx;
        public short imu_offset_gy;
        public short imu_offset_gz;
        public short imu_offset_ax;
        public short imu_offset_ay;
        public short imu_offset_az;

        public byte gyro_convert_sensitivity_x;
        public byte gyro_convert_sensitivity_y;
        public byte gyro_convert_deadzone_x;
        public byte gyro_convert_deadzone_y;

        public byte debounce_first_press;
        public byte debounce_press;
        public byte debounce_release;

        public byte xinput_abxy_switch;

        public byte digital_trigger_mod;

        public byte l_x_flip;
        public byte l_y_flip;
        public byte r_x_flip;
        public byte r_y_flip;

        /// <summary>
        /// Signed values sent as uint. Reload from firmware 535 keeps the low 16 bits of the reply
        /// and casts them back to short.
        /// </summary>
        public short l_x_neutral_correction;
        public short l_y_neutral_correction;
        public short r_x_neutral_correction;
        public short r_y_neutral_correction;

        /// <summary>
        /// Refreshed under group 0x2E from firmware 531 and sent by UpdateUsbHostCheckEnable.
        /// </summary>
        public byte usb_host_chack_enable;

        public byte l_resolution;
        public byte r_resolution;

        /// <summary>
        /// Returns true only when XInputInterface reports a device and AuthenticateAsync succeeds.
        /// In that case it switches connectionMode and runs a full Reload. Reload itself returns at
        /// once unless ConnectionInterface reports a connection, so on a true result the fields may
        /// still be unchanged.
        /// </summary>
        public async Task<bool> ConnectViaXInputAsync()
        {
            if (XInputInterface.Connected())
            {
                if (await XInputInterface.AuthenticateAsync())
                {
                    connectionMode = ConnectionMode.XInput;
                    Reload();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispatches on connectionMode. Any mode other than CDC or XInput counts as disconnected.
        /// Every Update method below calls ConnectionInterface.Connected() directly, which is the
        /// check this method uses for CDC.
        /// </summary>
        public bool Connected()
        {
            switch (connectionMode)
            {
                case ConnectionMode.CDC:
                    return ConnectionInterface.Connected();
                case ConnectionMode.XInput:
                    return XInputInterface.Connected();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends the reactive colour table. Reload(0x2C) reads it back on platform 0 from firmware
        /// 277.
        /// </summary>
        public void UpdateReactiveColor()
        {
            if (!ConnectionInterface.Connected()) return;

            // Trimmed for firmware below 516 as in UpdateLedColors.
            if (firmware_version < 516)
            {
                // The copy takes the first 32 entries, so reactive_color must hold at least 32 or
                // Array.Copy throws. With the initial 36 entries, entries 32–35 are left out.
                var reactiveColorTmp = new uint[32];
                Array.Copy(reactive_color, reactiveColorTmp, reactiveColorTmp.Length);
                ConnectionInterface.SetData(FireBirdOption.ReactiveColor, reactiveColorTmp);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.ReactiveColor, reactive_color);
            }
        }

        /// <summary>
        /// Sends one byte. Reload(0x2C) refreshes it together with reactive_time and
        /// reactive_color.
        /// </summary>
        public void UpdateReactiveRandom()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ReactiveRandom, reactive_random);
        }

        public void UpdateReactiveTime()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ReactiveTime, reactive_time);
        }

        /// <summary>
        /// fire_color and fire_speed are refreshed together by Reload(0x2B) on platform 0.
        /// </summary>
        public void UpdateFireColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.FireColor, fire_color);
        }

        public void UpdateFireSpeed()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.FireSpeed, fire_speed);
        }

        /// <summary>
        /// Sends every entry of breathing_color. After a reload that means as many entries as the
        /// device returned, not necessarily six.
        /// </summary>
        public void UpdateBreathingColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.BreathingColor, breathing_color);
        }

        /// <summary>
        /// Belongs to group 0x2A, which reloads all four breathing settings at once on platform 0
        /// from firmware 277.
        /// </summary>
        public void UpdateBreathingColorNum()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.BreathingColorNum, breathing_color_num);
        }

        public void UpdateBreathingRandom()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.BreathingRandom, breathing_random);
        }

        public void UpdateBreathingSpeed()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.BreathingSpeed, breathing_speed);
        }

        /// <summary>
        /// Reload(0x29) reads spectrum_speed back, and it is the only field in that group.
        /// </summary>
        public void UpdateSpectrumSpeed()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SpectrumSpeed, spectrum_speed);
        }

        /// <summary>
        /// led_mode shares group 0x27 with player_led_mode and led_power, and Reload reads all
        /// three only on platform 0.
        /// </summary>
        public void UpdateLedMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LedMode, led_mode);
        }

        /// <summary>
        /// Reload(0x2E) refreshes sw_usb_mode together with usb_mode and usb_host_chack_enable.
        /// </summary>
        public void UpdateSwUsbMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwUsbMode, sw_usb_mode);
        }

        public void UpdateLedPower()
        {
            if (!ConnectionInterface.Connected()) return;

            // Firmware below 516 takes only five LED power bytes. led_power must then hold at
            // least five entries, or Array.Copy throws.
            if (firmware_version < 516)
            {
                var ledPowerTmp = new byte[5];
                Array.Copy(led_power, ledPowerTmp, ledPowerTmp.Length);
                ConnectionInterface.SetData(FireBirdOption.LedPower, ledPowerTmp);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.LedPower, led_power);
            }
        }

        /// <summary>
        /// Sends a single byte of button_remap2, picked by map, host and key index. Host 5 goes
        /// through KeyMapsSetter2 without a host argument, which matches Reload: Reload fills slot
        /// 5 from KeyMapsSetter2 and the other hosts from KeyMapsSetter. With the constructor's
        /// table, for example, (2, 5, 10) sends button_remap2[2][5][10] through KeyMapsSetter2 with
        /// 2 and 10. Indexes outside the table throw IndexOutOfRangeException.
        /// </summary>
        public void UpdateKeyMapsV2(int keyMapsSelectedIndex, int hostSelectedIndex, int keySelectedIndex)
        {
            if (!ConnectionInterface.Connected()) return;

            if(hostSelectedIndex == 5)
            {
                ConnectionInterface.SetData(FireBirdOption.KeyMapsSetter2, keyMapsSelectedIndex, keySelectedIndex, button_remap2[keyMapsSelectedIndex][hostSelectedIndex][keySelectedIndex]);
            }else
            {
                ConnectionInterface.SetData(FireBirdOption.KeyMapsSetter, keyMapsSelectedIndex, hostSelectedIndex, keySelectedIndex, button_remap2[keyMapsSelectedIndex][hostSelectedIndex][keySelectedIndex]);
            }
        }

        /// <summary>
        /// Sends keyconfig_selected. Reload refreshes it under group 0x06 or 0x34 from firmware
        /// 277.
        /// </summary>
        public void UpdateKeyMapsSelector()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.KeyMapsSelector, keyconfig_selected);
        }

        /// <summary>
        /// The left and right rumble powers are reloaded together under group 0x2D from firmware
        /// 277.
        /// </summary>
        public void UpdateRumblePowerL()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumblePowerL, rumble_power_l);
        }

        public void UpdateRumblePowerR()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumblePowerR, rumble_power_r);
        }

        /// <summary>
        /// check_sw_pc is refreshed only by the 0xfe identity pass, not by a full Reload().
        /// </summary>
        public void UpdateCheckUsbHost()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.CheckUsbHost, check_sw_pc);
        }

        /// <summary>
        /// usb_mode is one of the few settings Reload reads on any firmware version, under group
        /// 0x2E.
        /// </summary>
        public void UpdateUsbMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.UsbMode, usb_mode);
        }

        /// <summary>
        /// Sends the flat button_remap table. The per-key path is UpdateKeyMapsV2.
        /// </summary>
        public void UpdateKeyMaps()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.KeyMaps, button_remap);
        }

        /// <summary>
        /// The four threshold arrays are each sent whole, three words apiece if nothing has
        /// replaced them.
        /// </summary>
        public void UpdateLxThreshold()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LxThreshold, lx_threshold);
        }
        public void UpdateLyThreshold()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LyThreshold, ly_threshold);
        }
        public void UpdateRxThreshold()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RxThreshold, rx_threshold);
        }
        public void UpdateRyThreshold()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RyThreshold, ry_threshold);
        }

        /// <summary>
        /// Sends the eight correction angles as floats. Reload(0x02) reads them back.
        /// </summary>
        public void UpdateLsAngleCorrections()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsAngleCorrections, l_angle_corrections);
        }

        public void UpdateRsAngleCorrections()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsAngleCorrections, r_angle_corrections);
        }

        /// <summary>
        /// Sends the four-entry distance array. Nothing in Reload refreshes it.
        /// </summary>
        public void UpdateLsStantingDistances()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsStantingDistances, l_stanting_distances);
        }

        public void UpdateRsStantingDistances()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsStantingDistances, r_stanting_distances);
        }

        /// <summary>
        /// Sends the 32-entry second distance table, which is also never refreshed by Reload.
        /// </summary>
        public void UpdateLsStantingDistances2()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsStantingDistances2, l_stanting_distances_2);
        }

        public void UpdateRsStantingDistances2()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsStantingDistances2, r_stanting_distances_2);
        }

        public void UpdateLsDeadZone()
        {
            if (!ConnectionInterface.Connected()) return;

            // Uses the same 528 boundary (written 33 * 16 in Reload) that Reload uses to choose
            // LsDeadZoneNew over LsDeadZone, so a value read under one key is written back under
            // that same key.
            if(firmware_version >= 528)
            {
                ConnectionInterface.SetData(FireBirdOption.LsDeadZoneNew, l_deadzone);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.LsDeadZone, l_deadzone);
            }
        }
        /// <summary>
        /// Right-stick counterpart of UpdateLsDeadZone, with the same 528 key choice.
        /// </summary>
        public void UpdateRsDeadZone()
        {
            if (!ConnectionInterface.Connected()) return;

            if (firmware_version >= 528)
            {
                ConnectionInterface.SetData(FireBirdOption.RsDeadZoneNew, r_deadzone);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.RsDeadZone, r_deadzone);
            }
        }
        /// <summary>
        /// Sends l_smoothing as a uint. Reload never reads the smoothing values back.
        /// </summary>
        public void UpdateLsSmoothing()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSmoothing, l_smoothing);
        }

        /// <summary>
        /// Sends the single-byte lx_sensitivity, which Reload never reads. The 16-byte
        /// lCalibrationSensitivity goes through UpdateLsSensitivity instead.
        /// </summary>
        public void UpdateLxSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LxSensitivity, lx_sensitivity);
        }
        public void UpdateLySensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LySensitivity, ly_sensitivity);
        }
        public void UpdateRxSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RxSensitivity, rx_sensitivity);
        }
        public void UpdateRySensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RySensitivity, ry_sensitivity);
        }

        public void UpdateRsSmoothing()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSmoothing, r_smoothing);
        }

        /// <summary>
        /// The l_snapbackfix_* and r_snapbackfix_* values are sent one at a time, each with its own
        /// type: the mode as a byte, the angle range as a float, and the rest as uint. Reload never
        /// reads any of them back.
        /// </summary>
        public void UpdateLsSnapBackFixMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapBackFixMode, l_snapbackfix_mode);
        }

        public void UpdateRsSnapBackFixMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapBackFixMode, r_snapbackfix_mode);
        }

        public void UpdateLsSnapBackFixAngleRange()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapBackFixAngleRange, l_snapbackfix_angle_range);
        }

        public void UpdateRsSnapBackFixAngleRange()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapBackFixAngleRange, r_snapbackfix_angle_range);
        }

        public void UpdateLsSnapBackFixDistanceRange()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapBackFixDistanceRange, l_snapbackfix_distance_range);
        }

        public void UpdateRsSnapBackFixDistanceRange()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapBackFixDistanceRange, r_snapbackfix_distance_range);
        }

        public void UpdateLsSnapBackFixSmoothing()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapBackFixSmoothing, l_snapbackfix_smoothing);
        }
        public void UpdateRsSnapBackFixSmoothing()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapBackFixSmoothing, r_snapbackfix_smoothing);
        }
        /// <summary>
        /// Sends l_snapbackfix_sampling_count under the LsSnapBackFixSamplingRate key.
        /// </summary>
        public void UpdateLsSnapBackFixSamplingRate()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapBackFixSamplingRate, l_snapbackfix_sampling_count);
        }
        public void UpdateRsSnapBackFixSamplingRate()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapBackFixSamplingRate, r_snapbackfix_sampling_count);
        }

        /// <summary>
        /// Sends the single rumble_power byte, which Reload never reads. It is separate from the
        /// left and right pair.
        /// </summary>
        public void UpdateRumblePower()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumblePower, rumble_power);
        }

        /// <summary>
        /// Below firmware 516 only the first 32 entries of led_color are sent. Reload(0x28) swaps
        /// in the reply array, so this copy needs that reply to have at least 32 entries.
        /// </summary>
        public void UpdateLedColors()
        {
            if (!ConnectionInterface.Connected()) return;

            if (firmware_version < 516)
            {
                var ledColorTmp = new uint[32];
                Array.Copy(led_color, ledColorTmp, ledColorTmp.Length);
                ConnectionInterface.SetData(FireBirdOption.LedColors, ledColorTmp);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.LedColors, led_color);
            }
        }

        /// <summary>
        /// Reload(0x27) reads player_led_mode back only on platform 0, with no firmware gate.
        /// </summary>
        public void UpdatePlayerLedMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.PlayerLedMode, player_led_mode);
        }

        /// <summary>
        /// Sends all 64 calibration bytes in one call.
        /// </summary>
        public void UpdateSwProUserCalibration()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwProUserCalibration, switch_user_calibration);
        }

        /// <summary>
        /// The four colour setters each send three bytes. Reload(0x2F) refreshes all four colours
        /// at once on any firmware version.
        /// </summary>
        public void UpdateSwProPadColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwProPadColor, switch_controller_color);
        }
        public void UpdateSwProButtonColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwProButtonColor, switch_button_color);
        }
        public void UpdateSwProLGripColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwProLGripColor, switch_l_grip_color);
        }
        public void UpdateSwProRGripColor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SwProRGripColor, switch_r_grip_color);
        }
        /// <summary>
        /// Reload reads rumble_mode only from firmware 261, under group 0x2D.
        /// </summary>
        public void UpdateRumbleMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumbleMode, rumble_mode);
        }

        /// <summary>
        /// The snap-back filters are read back from firmware 263, left under 0x25 and right under
        /// 0x26.
        /// </summary>
        public void UpdateLsSnapbackFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapbackFilter, l_snapbackfilter);
        }

        public void UpdateRsSnapbackFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapbackFilter, r_snapbackfilter);
        }

        /// <summary>
        /// Reload refreshes input_disable under either stick group, 0x04 or 0x05, from firmware
        /// 535.
        /// </summary>
        public void UpdateInputDisable()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.InputDisable, input_disable);
        }

        /// <summary>
        /// snapback_mode is shared by both sticks, so Reload reads it under 0x25 or 0x26.
        /// </summary>
        public void UpdateSnapbackMode()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SnapbackMode, snapback_mode);
        }

        /// <summary>
        /// Sensitivity and time are reloaded per stick from firmware 535. The RC filter bytes
        /// follow from firmware 545.
        /// </summary>
        public void UpdateLsSnapbackSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapbackSensitivity, l_snapback_sensitivity);
        }

        public void UpdateRsSnapbackSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapbackSensitivity, r_snapback_sensitivity);
        }

        public void UpdateLsSnapbackTime()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapbackTime, l_snapback_time);
        }

        public void UpdateRsSnapbackTime()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapbackTime, r_snapback_time);
        }

        /// <summary>
        /// Reload reads this value only from firmware 545, and it leaves the field unchanged if the
        /// reply is empty or null.
        /// </summary>
        public void UpdateLsSnapbackRcFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSnapbackRcFilter, l_snapback_rc_filter);
        }

        public void UpdateRsSnapbackRcFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSnapbackRcFilter, r_snapback_rc_filter);
        }

        /// <summary>
        /// linear_correction is reloaded under 0x04 or 0x05 from firmware 545, with the same
        /// empty-reply guard.
        /// </summary>
        public void UpdateStickLinearCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.StickLinearCorrection, linear_correction);
        }

        /// <summary>
        /// The minimum rumble powers are reloaded under 0x2D from firmware 521.
        /// </summary>
        public void UpdateRumblePowerMinL()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumblePowerMinL, rumble_power_l_min);
        }

        public void UpdateRumblePowerMinR()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RumblePowerMinR, rumble_power_r_min);
        }

        /// <summary>
        /// Both tournament flags are reloaded under 0x06 or 0x34 from firmware 521.
        /// </summary>
        public void UpdateTournamentEnable()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.TournamentEnable, tournament_enable);
        }

        public void UpdateTournamentToggleEnable()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.TournamentToggleEnable, tournament_toggle_enable);
        }

        /// <summary>
        /// tournament_disable_buttons is reloaded only from firmware 545, and an empty reply keeps
        /// the old value.
        /// </summary>
        public void UpdateTournamentDisableButtons()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.TournamentDisableButtons, tournament_disable_buttons);
        }

        /// <summary>
        /// commandEnable is read back by Reload(0x31) from firmware 528.
        /// </summary>
        public void UpdateKeyCommandEnable()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ConfigKeyCommandEnable, commandEnable);
        }

        /// <summary>
        /// Sends the whole 16-byte calibration sensitivity array, not the single-byte
        /// lx_sensitivity.
        /// </summary>
        public void UpdateLsSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSensitivity, lCalibrationSensitivity);
        }
        public void UpdateRsSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSensitivity, rCalibrationSensitivity);
        }

        /// <summary>
        /// Sends both words of the sharpening factor. Reload refreshes them under 0x04 and 0x05
        /// from firmware 528.
        /// </summary>
        public void UpdateLsSharpeningFactor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsSharpeningFactor, lScalingSharpeningFactor);
        }
        public void UpdateRsSharpeningFactor()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsSharpeningFactor, rScalingSharpeningFactor);
        }
        /// <summary>
        /// In the default unchecked context, (uint) on a negative short sign-extends, so -2 goes
        /// out as 0xFFFFFFFE. Reload's (short) cast keeps the low 16 bits, which turns that back
        /// into -2.
        /// </summary>
        public void UpdateLsRcFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsRcFilter, (uint)lRcFilter);
        }
        public void UpdateRsRcFilter()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsRcFilter, (uint)rRcFilter);
        }
        /// <summary>
        /// Sends three bytes. Reload(0x32) refreshes them from firmware 528.
        /// </summary>
        public void UpdateGyroSensitivity()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroSensitivity, gyroSensitivity);
        }
        /// <summary>
        /// Sends two words per stick, reloaded under 0x04 and 0x05 from firmware 528.
        /// </summary>
        public void UpdateLsMinusDeadZone()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsMinusDeadZone, lMinusDeadZone);
        }
        public void UpdateRsMinusDeadZone()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsMinusDeadZone, rMinusDeadZone);
        }
        /// <summary>
        /// The calibration corrections and neutrals are write-only from this class's point of view,
        /// because Reload has no branch for them.
        /// </summary>
        public void UpdateLsCalibrationCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsCalibrateCorrection, lsCalibrationCorrection);
        }
        public void UpdateRsCalibrationCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsCalibrateCorrection, rsCalibrationCorrection);
        }
        public void UpdateLsCalibrationNeutral()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsCalibrationNeutral, lsCalibrationNeutral);
        }
        public void UpdateRsCalibrationNeutral()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsCalibrationNeutral, rsCalibrationNeutral);
        }
        /// <summary>
        /// The (byte) cast keeps only the low 8 bits, so 257 would go out as 1. Reload stores the
        /// first reply byte, which keeps reloaded values in 0–255.
        /// </summary>
        public void UpdateLsCurveIndex()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsCurveIndex, (byte)lCurveIndex);
        }
        public void UpdateRsCurveIndex()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsCurveIndex, (byte)rCurveIndex);
        }
        /// <summary>
        /// Same byte narrowing as the curve index. Reload reads resolutions only from firmware 535.
        /// </summary>
        public void UpdateLsResolution()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LsResolution, (byte)lsResolution);
        }
        public void UpdateRsResolution()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RsResolution, (byte)rsResolution);
        }
        /// <summary>
        /// Sends the six trigger words. Reload(0x30) reads them from firmware 528.
        /// </summary>
        public void UpdateTriggerValue()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.TriggerValue, triggerValue);
        }

        /// <summary>
        /// Sends all 16 bytes. Reload(0x7E) refreshes them in place from firmware 545 when the
        /// reply is long enough.
        /// </summary>
        public void UpdateAnalogTriggerSettings()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.AnalogTriggerSettings, analogTriggerSettings);
        }

        /// <summary>
        /// Sends all 24 bytes. Reload(0x7F) refreshes them under the same rules as the analog
        /// settings.
        /// </summary>
        public void UpdateRapidTriggerSettings()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RapidTriggerSettings, rapidTriggerSettings);
        }

        /// <summary>
        /// The five gyro-enable bytes and the four gyro-convert bytes are all reloaded by
        /// Reload(0x33) from firmware 529.
        /// </summary>
        public void UpdateGyroEnableStick()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroEnableStick, gyro_enable_stick);
        }
        public void UpdateGyroEnableKeyType()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroEnableKeyType, gyro_enable_key_type);
        }
        public void UpdateGyroEnableKey1()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroEnableKey1, gyro_enable_key_1);
        }
        public void UpdateGyroEnableKey2()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroEnableKey2, gyro_enable_key_2);
        }
        public void UpdateGyroEnableKey3()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroEnableKey3, gyro_enable_key_3);
        }
        /// <summary>
        /// Each IMU offset is sign-extended to uint, so -1 goes out as 0xFFFFFFFF. Nothing reads
        /// these offsets back.
        /// </summary>
        public void UpdateImuOffsetGx()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetGx, (uint)imu_offset_gx);
        }
        public void UpdateImuOffsetGy()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetGy, (uint)imu_offset_gy);
        }
        public void UpdateImuOffsetGz()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetGz, (uint)imu_offset_gz);
        }
        public void UpdateImuOffsetAx()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetAx, (uint)imu_offset_ax);
        }
        public void UpdateImuOffsetAy()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetAy, (uint)imu_offset_ay);
        }
        public void UpdateImuOffsetAz()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.ImuOffsetAz, (uint)imu_offset_az);
        }
        /// <summary>
        /// Sends one byte per axis. Group 0x33 reloads them from firmware 529.
        /// </summary>
        public void UpdateGyroConvertSensitivityX()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroConvertSensitivityX, gyro_convert_sensitivity_x);
        }
        public void UpdateGyroConvertSensitivityY()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroConvertSensitivityY, gyro_convert_sensitivity_y);
        }
        public void UpdateGyroConvertDeadzoneX()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroConvertDeadzoneX, gyro_convert_deadzone_x);
        }
        public void UpdateGyroConvertDeadzoneY()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.GyroConvertDeadzoneY, gyro_convert_deadzone_y);
        }

        /// <summary>
        /// The three debounce bytes are reloaded under 0x06 or 0x34 from firmware 529.
        /// </summary>
        public void UpdateDebounceFirstPress()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.DebounceFirstPress, debounce_first_press);
        }

        public void UpdateDebouncePress()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.DebouncePress, debounce_press);
        }

        public void UpdateDebounceRelease()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.DebounceRelease, debounce_release);
        }

        /// <summary>
        /// xinput_abxy_switch is reloaded with the debounce values under 0x06 or 0x34.
        /// </summary>
        public void UpdateXInputAbxySwitch()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.XInputAbxySwitch, xinput_abxy_switch);
        }
        /// <summary>
        /// digital_trigger_mod shares group 0x30 with triggerValue but needs firmware 531.
        /// </summary>
        public void UpdateDigitalTriggerMod()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.DigitalTriggerMod, digital_trigger_mod);
        }
        /// <summary>
        /// The axis flips are reloaded from firmware 531, left under 0x35 and right under 0x36.
        /// </summary>
        public void UpdateLxFlip()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LxFlip, l_x_flip);
        }
        public void UpdateLyFlip()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LyFlip, l_y_flip);
        }
        public void UpdateRxFlip()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RxFlip, r_x_flip);
        }
        public void UpdateRyFlip()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RyFlip, r_y_flip);
        }
        /// <summary>
        /// Sign-extends the short. Reload masks the reply with 0xFFFF before casting back, so
        /// 0xFFFFFFFF and 0x0000FFFF both read back as -1.
        /// </summary>
        public void UpdateLxNeutralCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LxNeutralCorrection, (uint)l_x_neutral_correction);
        }
        public void UpdateLyNeutralCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.LyNeutralCorrection, (uint)l_y_neutral_correction);
        }
        public void UpdateRxNeutralCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RxNeutralCorrection, (uint)r_x_neutral_correction);
        }
        public void UpdateRyNeutralCorrection()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.RyNeutralCorrection, (uint)r_y_neutral_correction);
        }
        /// <summary>
        /// usb_host_chack_enable is reloaded under group 0x2E from firmware 531.
        /// </summary>
        public void UpdateUsbHostCheckEnable()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.UsbHostCheckEnable, usb_host_chack_enable);
        }
        /// <summary>
        /// Sends SoftReset with no payload and leaves every local field as it is.
        /// </summary>
        public void SoftwareReset()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.SoftReset);
        }
        /// <summary>
        /// Sends Bootloader with no payload, under the same connection check as the setters.
        /// </summary>
        public void StartBootloader()
        {
            if (!ConnectionInterface.Connected()) return;
            ConnectionInterface.SetData(FireBirdOption.Bootloader);
        }
        /// <summary>
        /// Firmware below 274, which includes an uncached firmware_version of 0, gets the Reset key
        /// with no payload. From 274 onward the same key carries a fixed pair of uint words. Local
        /// fields keep their old values until the next Reload.
        /// </summary>
        public void ResetConfigs()
        {
            if (!ConnectionInterface.Connected()) return;

            if(firmware_version < 274)
            {
                ConnectionInterface.SetData(FireBirdOption.Reset);
            }
            else
            {
                ConnectionInterface.SetData(FireBirdOption.Reset, new uint[] { 0x55aabeef, 0xcafedead });
            }
        }

        /// <summary>
        /// Refreshes fields from the device. An index of 0xff reads every group. An index of 0xfe
        /// reads only identity values: platform, firmware_version, mac_address and, from firmware
        /// 277, pcb_version and check_sw_pc. Any other index reads just the groups whose checks
        /// name it. Every read after the first few sits behind a firmware threshold, so while
        /// firmware_version is still 0, Reload() refreshes only the ungated groups.
        /// </summary>
        public void Reload(int index = 0xff)
        {
            try {
                // Returns before fast_mode is touched when the main view model reports
                // browser-tool-only use. A null Main or MWVM counts as false, and the reload
                // continues.
                if (GlobalVar.Main?.MWVM?.IsBrowserToolOnly ?? false) return;
                if (!ConnectionInterface.Connected()) return;
                // Stays on for the whole pass. Both the normal end and the catch set it back to
                // false.
                ConnectionInterface.fast_mode = true;
                if (index == 0xfe)
                {
                    // Setting 1 before the read matters: if the Platform read throws, the catch
                    // leaves platform at 1, so every platform == 0 LED read stays skipped from
                    // then on.
                    platform = 1;
                    platform = ConnectionInterface.GetData(FireBirdOption.Platform)[0];
                    // Read before any firmware gate, so this same 0xfe call's pcb_version and
                    // check_sw_pc reads compare against the fresh value.
                    firmware_version = ConnectionInterface.GetDataUInt32(FireBirdOption.FirmWareVersion)[0];
                    mac_address = ConnectionInterface.GetData(FireBirdOption.MacAddress);
                }
                // Index values are group numbers shared by several fields. For example,
                // Reload(0x2E) refreshes usb_mode here and, on newer firmware, sw_usb_mode and
                // usb_host_chack_enable further down.
                if (index == 0xff || index == 0x2E)
                {
                    usb_mode = ConnectionInterface.GetData(FireBirdOption.UsbMode)[0];
                }
                // The angle corrections have no firmware or platform gate.
                if (index == 0xff || index == 0x02)
                {
                    l_angle_corrections = ConnectionInterface.GetDataFloat(FireBirdOption.LsAngleCorrections);
                }
                if (index == 0xff || index == 0x03)
                {
                    r_angle_corrections = ConnectionInterface.GetDataFloat(FireBirdOption.RsAngleCorrections);
                }
                if (index == 0xff || index == 0x28)
                {
                    // On any platform other than 0, led_color keeps its previous contents.
                    if (platform == 0)
                    {
                        led_color = ConnectionInterface.GetDataUInt32(FireBirdOption.LedColors);
                    }
                }
                if (index == 0xff || index == 0x27)
                {
                    if (platform == 0)
                    {
                        player_led_mode = ConnectionInterface.GetData(FireBirdOption.PlayerLedMode)[0];
                    }
                }
                // Group 0x2F reads the four three-byte colour sets one after another.
                if (index == 0xff || index == 0x2F)
                {
                    switch_controller_color = ConnectionInterface.GetData(FireBirdOption.SwProPadColor);
                }
                if (index == 0xff || index == 0x2F)
                {
                    switch_button_color = ConnectionInterface.GetData(FireBirdOption.SwProButtonColor);
                }
                if (index == 0xff || index == 0x2F)
                {
                    switch_l_grip_color = ConnectionInterface.GetData(FireBirdOption.SwProLGripColor);
                }
                if (index == 0xff || index == 0x2F)
                {
                    switch_r_grip_color = ConnectionInterface.GetData(FireBirdOption.SwProRGripColor);
                }
                // Below firmware 261 rumble_mode is not read. Firmware 263 adds the two snap-back
                // filters below.
                if (firmware_version >= 261)
                {
                    if (index == 0xff || index == 0x2D)
                    {
                        rumble_mode = ConnectionInterface.GetData(FireBirdOption.RumbleMode)[0];
                    }
                }
                if (firmware_version >= 263)
                {
                    if (index == 0xff || index == 0x25)
                    {
                        l_snapbackfilter = ConnectionInterface.GetData(FireBirdOption.LsSnapbackFilter)[0];
                    }
                    if (index == 0xff || index == 0x26)
                    {
                        r_snapbackfilter = ConnectionInterface.GetData(FireBirdOption.RsSnapbackFilter)[0];
                    }
                }
                // Everything from here to the end of the try needs firmware 277 or later, so on
                // older firmware the pass ends after the snap-back filters.
                if (firmware_version >= 277)
                {
                    // These two values are read only in the 0xfe pass, never in a full 0xff pass.
                    if (index == 0xfe)
                    {
                        pcb_version = ConnectionInterface.GetData(FireBirdOption.PcbVersion)[0];
                    }
                    if (index == 0xfe)
                    {
                        check_sw_pc = ConnectionInterface.GetData(FireBirdOption.CheckUsbHost)[0];
                    }
                    if (index == 0xff || index == 0x2D)
                    {
                        rumble_power_l = ConnectionInterface.GetData(FireBirdOption.RumblePowerL)[0];
                    }
                    if (index == 0xff || index == 0x2D)
                    {
                        rumble_power_r = ConnectionInterface.GetData(FireBirdOption.RumblePowerR)[0];
                    }
                    // 0x034 is the same value as 0x34, which is 52.
                    if (index == 0xff || index == 0x06 || index == 0x034)
                    {
                        keyconfig_selected = ConnectionInterface.GetData(FireBirdOption.KeyMapsSelector)[0];
                    }
                    // Runs for a full pass, for group 0x34, for any index from 7 to 36 decimal
                    // (0x07–0x24), or for 0x3D–0x46. No other check names 20, so Reload(20)
                    // refreshes only button_remap2.
                    if (index == 0xff || index == 0x34 || (index >= 7 && index <= 36) || (index >= 0x3D && index <= 0x46))
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            // Host slot 5 is left out here and handled below with KeyMapsSetter2.
                            // Platform 3 reads only hosts 0, 6 and 7 and leaves the other rows as
                            // they were.
                            foreach (int j in new int[] { 0, 1, 2, 3, 4, 6, 7 })
                            {
                                if (platform == 3 && !(j == 0 || j == 6 || j == 7)) continue;
                                var keyMap = ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter, i, j);
                                // A null reply keeps the previous row instead of storing null, so
                                // UpdateKeyMapsV2 can still index that row.
                                if (keyMap != null) button_remap2[i][j] = keyMap;
                            }

                            // 32 * 16 + 8 is 520.
                            if (firmware_version >= 32*16 + 8)
                            {
                                var keyMap2 = ConnectionInterface.GetData(FireBirdOption.KeyMapsSetter2, i);
                                if (keyMap2 != null) button_remap2[i][5] = keyMap2;
                            }
                            else
                            {
                                // Below firmware 520, slot 5 is reset to 32 zero bytes on every
                                // pass, replacing any local edits to it.
                                button_remap2[i][5] = new byte[32];
                            }
                        }
                    }
                    if (index == 0xff || index == 0x27)
                    {
                        if (platform == 0)
                        {
                            // The reply array replaces led_power, and UpdateLedPower's five-byte
                            // copy then depends on the reply's length.
                            led_power = ConnectionInterface.GetData(FireBirdOption.LedPower);
                        }
                    }
                    if (index == 0xff || index == 0x2E)
                    {
                        sw_usb_mode = ConnectionInterface.GetData(FireBirdOption.SwUsbMode)[0];
                    }
                    if (index == 0xff || index == 0x27)
                    {
                        if (platform == 0)
                        {
                            led_mode = ConnectionInterface.GetData(FireBirdOption.LedMode)[0];
                        }
                    }
                    if (index == 0xff || index == 0x29)
                    {
                        if (platform == 0)
                        {
                            spectrum_speed = ConnectionInterface.GetData(FireBirdOption.SpectrumSpeed)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2A)
                    {
                        if (platform == 0)
                        {
                            breathing_speed = ConnectionInterface.GetData(FireBirdOption.BreathingSpeed)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2A)
                    {
                        if (platform == 0)
                        {
                            breathing_random = ConnectionInterface.GetData(FireBirdOption.BreathingRandom)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2A)
                    {
                        if (platform == 0)
                        {
                            breathing_color_num = ConnectionInterface.GetData(FireBirdOption.BreathingColorNum)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2A)
                    {
                        if (platform == 0)
                        {
                            // breathing_color takes the reply array, so its length is whatever the
                            // device returns.
                            breathing_color = ConnectionInterface.GetDataUInt32(FireBirdOption.BreathingColor);
                        }
                    }
                    if (index == 0xff || index == 0x2B)
                    {
                        if (platform == 0)
                        {
                            fire_speed = ConnectionInterface.GetData(FireBirdOption.FireSpeed)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2B)
                    {
                        if (platform == 0)
                        {
                            fire_color = ConnectionInterface.GetDataUInt32(FireBirdOption.FireColor);
                        }
                    }
                    if (index == 0xff || index == 0x2C)
                    {
                        if (platform == 0)
                        {
                            reactive_time = ConnectionInterface.GetData(FireBirdOption.ReactiveTime)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2C)
                    {
                        if (platform == 0)
                        {
                            reactive_random = ConnectionInterface.GetData(FireBirdOption.ReactiveRandom)[0];
                        }
                    }
                    if (index == 0xff || index == 0x2C)
                    {
                        if (platform == 0)
                        {
                            // Replacing reactive_color here sets the length that
                            // UpdateReactiveColor later copies from.
                            reactive_color = ConnectionInterface.GetDataUInt32(FireBirdOption.ReactiveColor);
                        }
                    }

                    // 32 * 16 + 9 is 521.
                    if (firmware_version >= 32 * 16 + 9)
                    {
                        if (index == 0xff || index == 0x2D)
                        {
                            rumble_power_l_min = ConnectionInterface.GetData(FireBirdOption.RumblePowerMinL)[0];
                        }
                        if (index == 0xff || index == 0x2D)
                        {
                            rumble_power_r_min = ConnectionInterface.GetData(FireBirdOption.RumblePowerMinR)[0];
                        }
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            tournament_enable = ConnectionInterface.GetData(FireBirdOption.TournamentEnable)[0];
                        }
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            tournament_toggle_enable = ConnectionInterface.GetData(FireBirdOption.TournamentToggleEnable)[0];
                        }

                        // 34 * 16 + 1 is 545.
                        if(firmware_version >= 34 * 16 + 1)
                        {
                            if (index == 0xff || index == 0x06 || index == 0x034)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.TournamentDisableButtons);
                                // Unlike the [0] reads above, a null or empty reply here keeps the
                                // old value instead of throwing into the catch.
                                if (_data != null && _data.Length > 0) tournament_disable_buttons = _data[0];
                            }
                        }
                    }

                    // 33 * 16 is 528, the same boundary the dead-zone setters use. The else branch
                    // below reads the dead zones with the older keys instead.
                    if (firmware_version >= 33 * 16)
                    {
                        if (index == 0xff || index == 0x31)
                        {
                            commandEnable = ConnectionInterface.GetData(FireBirdOption.ConfigKeyCommandEnable)[0];
                        }
                        if (index == 0xff || index == 0x04)
                        {
                            lCalibrationSensitivity = ConnectionInterface.GetData(FireBirdOption.LsSensitivity);
                        }
                        if (index == 0xff || index == 0x05)
                        {
                            rCalibrationSensitivity = ConnectionInterface.GetData(FireBirdOption.RsSensitivity);
                        }
                        if (index == 0xff || index == 0x04)
                        {
                            lScalingSharpeningFactor = ConnectionInterface.GetDataUInt32(FireBirdOption.LsSharpeningFactor);
                        }
                        if (index == 0xff || index == 0x05)
                        {
                            rScalingSharpeningFactor = ConnectionInterface.GetDataUInt32(FireBirdOption.RsSharpeningFactor);
                        }
                        if (index == 0xff || index == 0x04)
                        {
                            // The (short) cast keeps the low 16 bits of the word, so 0xFFFFFFFE
                            // becomes -2.
                            lRcFilter = (short)ConnectionInterface.GetDataUInt32(FireBirdOption.LsRcFilter)[0];
                        }
                        if (index == 0xff || index == 0x05)
                        {
                            rRcFilter = (short)ConnectionInterface.GetDataUInt32(FireBirdOption.RsRcFilter)[0];
                        }
                        if (index == 0xff || index == 0x32)
                        {
                            gyroSensitivity = ConnectionInterface.GetData(FireBirdOption.GyroSensitivity);
                        }



                        if (index == 0xff || index == 0x35)
                        {
                            // From firmware 528 the dead zones come from the New keys, matching
                            // UpdateLsDeadZone and UpdateRsDeadZone.
                            l_deadzone = ConnectionInterface.GetDataUInt32(FireBirdOption.LsDeadZoneNew);
                        }
                        if (index == 0xff || index == 0x36)
                        {
                            r_deadzone = ConnectionInterface.GetDataUInt32(FireBirdOption.RsDeadZoneNew);
                        }
                        if (index == 0xff || index == 0x04)
                        {
                            lMinusDeadZone = ConnectionInterface.GetDataUInt32(FireBirdOption.LsMinusDeadZone);
                        }
                        if (index == 0xff || index == 0x05)
                        {
                            rMinusDeadZone = ConnectionInterface.GetDataUInt32(FireBirdOption.RsMinusDeadZone);
                        }

                        
                        {
                            if (index == 0xff || index == 0x04)
                            {
                                // Only the first reply byte is stored, so lCurveIndex ends up
                                // between 0 and 255.
                                lCurveIndex = ConnectionInterface.GetData(FireBirdOption.LsCurveIndex)[0];
                            }
                            if (index == 0xff || index == 0x05)
                            {
                                rCurveIndex = ConnectionInterface.GetData(FireBirdOption.RsCurveIndex)[0];
                            }
                            if (index == 0xff || index == 0x30)
                            {
                                triggerValue = ConnectionInterface.GetDataUInt32(FireBirdOption.TriggerValue);
                            }
                        }
                        
                    }
                    else
                    {
                        // Firmware from 277 up to 527 reads the dead zones through the old keys
                        // and skips every other 528-gated read.
                        if (index == 0xff || index == 0x35)
                        {
                            l_deadzone = ConnectionInterface.GetDataUInt32(FireBirdOption.LsDeadZone);
                        }
                        if (index == 0xff || index == 0x36)
                        {
                            r_deadzone = ConnectionInterface.GetDataUInt32(FireBirdOption.RsDeadZone);
                        }
                    }

                    // 33 * 16 + 1 is 529. This block covers debounce, the ABXY switch and all
                    // gyro-enable and gyro-convert bytes.
                    if (firmware_version >= 33 * 16 + 1)
                    {
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            debounce_first_press = ConnectionInterface.GetData(FireBirdOption.DebounceFirstPress)[0];
                        }
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            debounce_press = ConnectionInterface.GetData(FireBirdOption.DebouncePress)[0];
                        }
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            debounce_release = ConnectionInterface.GetData(FireBirdOption.DebounceRelease)[0];
                        }
                        if (index == 0xff || index == 0x06 || index == 0x034)
                        {
                            xinput_abxy_switch = ConnectionInterface.GetData(FireBirdOption.XInputAbxySwitch)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_enable_stick = ConnectionInterface.GetData(FireBirdOption.GyroEnableStick)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_enable_key_type = ConnectionInterface.GetData(FireBirdOption.GyroEnableKeyType)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_enable_key_1 = ConnectionInterface.GetData(FireBirdOption.GyroEnableKey1)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_enable_key_2 = ConnectionInterface.GetData(FireBirdOption.GyroEnableKey2)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_enable_key_3 = ConnectionInterface.GetData(FireBirdOption.GyroEnableKey3)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_convert_sensitivity_x = ConnectionInterface.GetData(FireBirdOption.GyroConvertSensitivityX)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_convert_sensitivity_y = ConnectionInterface.GetData(FireBirdOption.GyroConvertSensitivityY)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_convert_deadzone_x = ConnectionInterface.GetData(FireBirdOption.GyroConvertDeadzoneX)[0];
                        }
                        if (index == 0xff || index == 0x33)
                        {
                            gyro_convert_deadzone_y = ConnectionInterface.GetData(FireBirdOption.GyroConvertDeadzoneY)[0];
                        }
                    }
                    // 33 * 16 + 3 is 531.
                    if (firmware_version >= 33 * 16 + 3)
                    {
                        if (index == 0xff || index == 0x30)
                        {
                            digital_trigger_mod = ConnectionInterface.GetData(FireBirdOption.DigitalTriggerMod)[0];
                        }

                        if (index == 0xff || index == 0x35)
                        {
                            l_x_flip = ConnectionInterface.GetData(FireBirdOption.LxFlip)[0];
                        }
                        if (index == 0xff || index == 0x35)
                        {
                            l_y_flip = ConnectionInterface.GetData(FireBirdOption.LyFlip)[0];
                        }
                        if (index == 0xff || index == 0x36)
                        {
                            r_x_flip = ConnectionInterface.GetData(FireBirdOption.RxFlip)[0];
                        }
                        if (index == 0xff || index == 0x36)
                        {
                            r_y_flip = ConnectionInterface.GetData(FireBirdOption.RyFlip)[0];
                        }

                        if (index == 0xff || index == 0x2E)
                        {
                            usb_host_chack_enable = ConnectionInterface.GetData(FireBirdOption.UsbHostCheckEnable)[0];
                        }
                    }

                    // 33 * 16 + 7 is 535.
                    if (firmware_version >= 33 * 16 + 7)
                    {
                        if (index == 0xff || index == 0x04)
                        {
                            lsResolution = ConnectionInterface.GetData(FireBirdOption.LsResolution)[0];
                        }
                        if (index == 0xff || index == 0x05)
                        {
                            rsResolution = ConnectionInterface.GetData(FireBirdOption.RsResolution)[0];
                        }
                        // Either stick group refreshes input_disable.
                        if (index == 0xff || index == 0x04 || index == 0x05)
                        {
                            input_disable = ConnectionInterface.GetData(FireBirdOption.InputDisable)[0];
                        }

                        if (index == 0xff || index == 0x25 || index == 0x26)
                        {
                            snapback_mode = ConnectionInterface.GetData(FireBirdOption.SnapbackMode)[0];
                        }
                        if (index == 0xff || index == 0x25)
                        {
                            l_snapback_sensitivity = ConnectionInterface.GetData(FireBirdOption.LsSnapbackSensitivity)[0];
                        }
                        if (index == 0xff || index == 0x26)
                        {
                            r_snapback_sensitivity = ConnectionInterface.GetData(FireBirdOption.RsSnapbackSensitivity)[0];
                        }
                        if (index == 0xff || index == 0x25)
                        {
                            l_snapback_time = ConnectionInterface.GetData(FireBirdOption.LsSnapbackTime)[0];
                        }
                        if (index == 0xff || index == 0x26)
                        {
                            r_snapback_time = ConnectionInterface.GetData(FireBirdOption.RsSnapbackTime)[0];
                        }
                        // These three reads also need 545 and use the same empty-reply guard as
                        // tournament_disable_buttons.
                        if (firmware_version >= 34 * 16 + 1)
                        {
                            if (index == 0xff || index == 0x04 || index == 0x05)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.StickLinearCorrection);
                                if (_data != null && _data.Length > 0) linear_correction = _data[0];
                            }
                            if (index == 0xff || index == 0x25)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.LsSnapbackRcFilter);
                                if (_data != null && _data.Length > 0) l_snapback_rc_filter = _data[0];
                            }
                            if (index == 0xff || index == 0x26)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.RsSnapbackRcFilter);
                                if (_data != null && _data.Length > 0) r_snapback_rc_filter = _data[0];
                            }
                        }

                        if (index == 0xff || index == 0x35)
                        {
                            var _data = ConnectionInterface.GetDataUInt32(FireBirdOption.LxNeutralCorrection);
                            // Masking with 0xFFFF before the cast makes 0xFFFFFFFF and 0x0000FFFF
                            // both give -1, so sign-extended and zero-extended replies load the
                            // same value.
                            if (_data != null && _data.Length > 0) l_x_neutral_correction = (short)(_data[0] & 0xFFFF);
                            _data = ConnectionInterface.GetDataUInt32(FireBirdOption.LyNeutralCorrection);
                            if (_data != null && _data.Length > 0) l_y_neutral_correction = (short)(_data[0] & 0xFFFF);
                        }
                        if (index == 0xff || index == 0x36)
                        {
                            var _data = ConnectionInterface.GetDataUInt32(FireBirdOption.RxNeutralCorrection);
                            if (_data != null && _data.Length > 0) r_x_neutral_correction = (short)(_data[0] & 0xFFFF);
                            _data = ConnectionInterface.GetDataUInt32(FireBirdOption.RyNeutralCorrection);
                            if (_data != null && _data.Length > 0) r_y_neutral_correction = (short)(_data[0] & 0xFFFF);
                        }

                        if (firmware_version >= 34 * 16 + 1)
                        {
                            if (index == 0xff || index == 0x7E)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.AnalogTriggerSettings);
                                // Copies only when the reply is at least 16 bytes. A shorter reply
                                // leaves analogTriggerSettings untouched, and any bytes past the
                                // sixteenth are ignored.
                                if (_data != null && _data.Length >= analogTriggerSettings.Length) Array.Copy(_data, analogTriggerSettings, analogTriggerSettings.Length);
                            }
                            if (index == 0xff || index == 0x7F)
                            {
                                var _data = ConnectionInterface.GetData(FireBirdOption.RapidTriggerSettings);
                                // Same rule as the analog settings, with a length of 24 bytes.
                                if (_data != null && _data.Length >= rapidTriggerSettings.Length) Array.Copy(_data, rapidTriggerSettings, rapidTriggerSettings.Length);
                            }
                        }
                    }
                }
                // Reached only when every selected read succeeded.
                ConnectionInterface.fast_mode = false;
            }
            catch
            {
                // Any exception from a read lands here, for example indexing [0] of a null or
                // empty reply. The remaining groups are skipped, fields already assigned keep
                // their new values, and fast_mode is still cleared.
                ConnectionInterface.fast_mode = false;
            }
        }


    }
}
