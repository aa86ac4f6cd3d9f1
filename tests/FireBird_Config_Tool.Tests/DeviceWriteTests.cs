/*
 * Drives the FireBirdConfigs Update methods against the test device and checks the payload stored
 * under each option number, with one test for each group of settings. Each test fills the config
 * fields, calls the matching Update methods in turn, then compares the stored bytes with the
 * fields serialised by Bytes. The first argument of StoredAfter always equals the number of writes
 * the test made. The theories pin the firmware-dependent branches: how many LED entries are sent,
 * which options hold the dead zones, and whether a reset carries a payload.
 */
using System.Linq;
using FireBird_Config_Tool.Services;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    // One test a group of settings or a command the program writes: the fields the view model or
    // service sets, the FireBirdConfigs Update it calls, and what the controller stand-in stored;
    // then the firmware branches.
    public class DeviceWriteTests : StandInTest
    {
        [Fact]
        public void LedColoursAndEffects()
        {
            // The colours run from 0x102030 to 0x102053 and each differs in its low byte, so a
            // shifted or truncated array would not compare equal.
            for (int i = 0; i < 36; i++) Cfg.led_color[i] = 0x102030u + (uint)i;
            Cfg.UpdateLedColors();
            Cfg.led_mode = 2;
            Cfg.UpdateLedMode();
            Cfg.led_power = new byte[] { 10, 20, 30, 40, 50, 60, 70 };
            Cfg.UpdateLedPower();
            Cfg.breathing_color = new uint[] { 1, 2, 3, 4, 5, 0xFFFFFF };
            Cfg.UpdateBreathingColor();
            Cfg.reactive_color[35] = 0xABCDEF;
            Cfg.UpdateReactiveColor();

            // The 36 colours go out as little-endian uint32 values, 144 bytes, under option 0x15,
            // and each of the other four groups lands under its own option.
            Assert.Equal(Bytes(Cfg.led_color), StoredAfter(5, 0x15));
            Assert.Equal(new byte[] { 2 }, Dev.Stored(0x36));
            Assert.Equal(Cfg.led_power, Dev.Stored(0x34));
            Assert.Equal(Bytes(Cfg.breathing_color), Dev.Stored(0x3B));
            Assert.Equal(Bytes(Cfg.reactive_color), Dev.Stored(0x40));
        }

        /// <summary>
        /// Firmware 516 takes all 36 colours and all 7 power bytes, and 515 is cut back; together
        /// the two cases bracket the cut-off.
        /// </summary>
        [Theory]
        [InlineData(515u, 32, 5)] // older firmware takes 32 colours and 5 power bytes
        [InlineData(516u, 36, 7)]
        public void LedArraysFollowFirmware(uint firmware, int colours, int powerBytes)
        {
            Cfg.firmware_version = firmware;
            // Colour i is 0x010000 * i + 1, for example 0x230001 for i = 35, so every dropped tail
            // entry differs from every kept one.
            for (int i = 0; i < 36; i++) Cfg.led_color[i] = 0x010000u * (uint)i + 1;
            Cfg.led_power = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
            // Reversing makes the reactive array start with entry 35, so the check shows that the
            // head of the reactive array is sent, not the head of the LED array.
            Cfg.reactive_color = Cfg.led_color.Reverse().ToArray();
            Cfg.UpdateLedColors();
            Cfg.UpdateLedPower();
            Cfg.UpdateReactiveColor();

            Assert.Equal(Bytes(Cfg.led_color.Take(colours).ToArray()), StoredAfter(3, 0x15));
            Assert.Equal(Cfg.led_power.Take(powerBytes).ToArray(), Dev.Stored(0x34));
            Assert.Equal(Bytes(Cfg.reactive_color.Take(colours).ToArray()), Dev.Stored(0x40));
            // Three frames for three Update calls show that each truncated array goes out in a
            // single write.
            Assert.Equal(3, Dev.Received.Count); // one write each
        }

        [Fact]
        public void KeyMapRemapAndProfileSelect()
        {
            // Second tab of the default host order, as KeyMapSet resolves it.
            int host = KeyConfigurationHostOrder.GetHostIndex(1, false);
            Cfg.button_remap2[2][host][4] = 9;
            Cfg.UpdateKeyMapsV2(2, host, 4);
            Cfg.keyconfig_selected = 3;
            Cfg.UpdateKeyMapsSelector();

            // Option 0x33 carries the key set and the host slot as selectors, and button 4 of the
            // stored map reads back 9.
            Assert.Equal(9, StoredAfter(2, 0x33, 2, host)[4]);
            Assert.Equal(new byte[] { 3 }, Dev.Stored(0x32));
        }

        [Fact]
        public void KeyMapOfHost5GoesThroughSetter2()
        {
            // Host slot 5 is written through option 0x41, whose frame carries only the key set, so
            // the stored map is looked up with set 1 alone.
            Cfg.button_remap2[1][5][7] = 0x21;
            Cfg.UpdateKeyMapsV2(1, 5, 7);

            Assert.Equal(0x21, StoredAfter(1, 0x41, 1)[7]);
        }

        [Theory]
        [InlineData(528u, 0x49, 0x4A)] // the New options, the ones Reload reads from 528
        [InlineData(527u, 0x24, 0x25)]
        public void DeadZonesGoWhereTheFirmwareReadsThem(uint firmware, int lsOption, int rsOption)
        {
            // From 528 the dead zones go to options 0x49 and 0x4A, while 527 still uses 0x24 and
            // 0x25.
            Cfg.firmware_version = firmware;
            Cfg.l_deadzone = new uint[] { 100, 200, 300, 400 };
            Cfg.UpdateLsDeadZone();
            Cfg.r_deadzone = new uint[] { 5, 6, 7, 8 };
            Cfg.UpdateRsDeadZone();

            Assert.Equal(Bytes(Cfg.l_deadzone), StoredAfter(2, lsOption));
            Assert.Equal(Bytes(Cfg.r_deadzone), Dev.Stored(rsOption));
        }

        [Fact]
        public void AngleCorrections()
        {
            for (int i = 0; i < 8; i++)
            {
                // The left corrections run from -3 to 7.5 in steps of 1.5 and the right ones from
                // 0 to -1.75, so negative and fractional values both go out as raw little-endian
                // floats.
                Cfg.l_angle_corrections[i] = i * 1.5f - 3f;
                Cfg.r_angle_corrections[i] = -i * 0.25f;
            }
            Cfg.UpdateLsAngleCorrections();
            Cfg.UpdateRsAngleCorrections();

            Assert.Equal(Bytes(Cfg.l_angle_corrections), StoredAfter(2, 0x06));
            Assert.Equal(Bytes(Cfg.r_angle_corrections), Dev.Stored(0x07));
        }

        [Fact]
        public void StickFlipsAndNeutralCorrection()
        {
            Cfg.l_x_flip = 1;
            Cfg.UpdateLxFlip();
            Cfg.r_y_flip = 1;
            Cfg.UpdateRyFlip();
            Cfg.l_x_neutral_correction = -3; // sign-extended to 32 bits
            Cfg.UpdateLxNeutralCorrection();
            Cfg.r_y_neutral_correction = 300;
            Cfg.UpdateRyNeutralCorrection();

            Assert.Equal(new byte[] { 1 }, StoredAfter(4, 0x6D));
            Assert.Equal(new byte[] { 1 }, Dev.Stored(0x70));
            // -3 is 0xFFFFFFFD, sent low byte first.
            Assert.Equal(new byte[] { 0xFD, 0xFF, 0xFF, 0xFF }, Dev.Stored(0x74));
            // 300 is 0x012C, which goes out as 2C 01 00 00.
            Assert.Equal(new byte[] { 0x2C, 0x01, 0, 0 }, Dev.Stored(0x77));
        }

        [Fact]
        public void CurveAndSharpening()
        {
            Cfg.lCurveIndex = 2;
            Cfg.UpdateLsCurveIndex();
            // Sixteen sensitivity bytes, 10, 20 and so on up to 160, are stored exactly as given.
            Cfg.lCalibrationSensitivity = Enumerable.Range(1, 16).Select(i => (byte)(i * 10)).ToArray();
            Cfg.UpdateLsSensitivity();
            Cfg.rScalingSharpeningFactor = new uint[] { 150, 30 };
            Cfg.UpdateRsSharpeningFactor();
            Cfg.lRcFilter = -3;
            Cfg.UpdateLsRcFilter();

            Assert.Equal(new byte[] { 2 }, StoredAfter(4, 0x56));
            Assert.Equal(Cfg.lCalibrationSensitivity, Dev.Stored(0x47));
            // The two sharpening values, 150 and 30, go out as two little-endian uint32s, 8 bytes
            // in all.
            Assert.Equal(Bytes(150u, 30u), Dev.Stored(0x4C));
            // The RC filter -3 goes out as 32 bits, the same FD FF FF FF as the neutral
            // correction.
            Assert.Equal(new byte[] { 0xFD, 0xFF, 0xFF, 0xFF }, Dev.Stored(0x4D));
        }

        [Fact]
        public void SnapbackFilter()
        {
            Cfg.l_snapbackfilter = 1;
            Cfg.UpdateLsSnapbackFilter();
            Cfg.snapback_mode = 2;
            Cfg.UpdateSnapbackMode();
            Cfg.r_snapback_sensitivity = 40;
            Cfg.UpdateRsSnapbackSensitivity();
            Cfg.l_snapback_time = 12;
            Cfg.UpdateLsSnapbackTime();
            Cfg.r_snapback_rc_filter = 5;
            Cfg.UpdateRsSnapbackRcFilter();

            // Each snapback setting is one byte under its own option, and the options are
            // scattered: 0x2D, 0x79, 0x7B, 0x7C and 0x82.
            Assert.Equal(new byte[] { 1 }, StoredAfter(5, 0x2D));
            Assert.Equal(new byte[] { 2 }, Dev.Stored(0x79));
            Assert.Equal(new byte[] { 40 }, Dev.Stored(0x7B));
            Assert.Equal(new byte[] { 12 }, Dev.Stored(0x7C));
            Assert.Equal(new byte[] { 5 }, Dev.Stored(0x82));
        }

        [Fact]
        public void TriggerSettingsAndValues()
        {
            // Six uint32 trigger values make a 24-byte payload, and the trailing zeros are sent
            // too.
            Cfg.triggerValue = new uint[] { 120, 3900, 140, 3880, 0, 0 };
            Cfg.UpdateTriggerValue();
            for (int i = 0; i < 16; i++) Cfg.analogTriggerSettings[i] = (byte)(i + 1);
            Cfg.UpdateAnalogTriggerSettings();
            // The rapid trigger settings are 24 bytes and the analog ones 16, and each is stored
            // as given.
            for (int i = 0; i < 24; i++) Cfg.rapidTriggerSettings[i] = (byte)(2 * i);
            Cfg.UpdateRapidTriggerSettings();
            Cfg.digital_trigger_mod = 1;
            Cfg.UpdateDigitalTriggerMod();

            Assert.Equal(Bytes(Cfg.triggerValue), StoredAfter(4, 0x58));
            Assert.Equal(Cfg.analogTriggerSettings, Dev.Stored(0x7E));
            Assert.Equal(Cfg.rapidTriggerSettings, Dev.Stored(0x7F));
            Assert.Equal(new byte[] { 1 }, Dev.Stored(0x6C));
        }

        [Fact]
        public void Gyro()
        {
            Cfg.gyroSensitivity = new byte[] { 40, 100, 150 }; // UI -60, 0, 50 (+100)
            Cfg.UpdateGyroSensitivity();
            Cfg.gyro_enable_stick = 1;
            Cfg.UpdateGyroEnableStick();
            Cfg.gyro_enable_key_1 = 7;
            Cfg.UpdateGyroEnableKey1();
            Cfg.imu_offset_gx = -5;
            Cfg.UpdateImuOffsetGx();
            Cfg.gyro_convert_deadzone_x = 3;
            Cfg.UpdateGyroConvertDeadzoneX();

            // The stored bytes equal the field, so UpdateGyroSensitivity adds no offset of its
            // own.
            Assert.Equal(new byte[] { 40, 100, 150 }, StoredAfter(5, 0x4F));
            Assert.Equal(new byte[] { 1 }, Dev.Stored(0x5D));
            Assert.Equal(new byte[] { 7 }, Dev.Stored(0x5F));
            // The IMU offset -5 goes out as 32 bits, FB FF FF FF.
            Assert.Equal(new byte[] { 0xFB, 0xFF, 0xFF, 0xFF }, Dev.Stored(0x62));
            Assert.Equal(new byte[] { 3 }, Dev.Stored(0x6A));
        }

        [Fact]
        public void Rumble()
        {
            Cfg.rumble_mode = 1;
            Cfg.UpdateRumbleMode();
            Cfg.rumble_power_l = 80;
            Cfg.UpdateRumblePowerL();
            Cfg.rumble_power_r = 70;
            Cfg.UpdateRumblePowerR();
            Cfg.rumble_power_l_min = 10;
            Cfg.UpdateRumblePowerMinL();
            Cfg.rumble_power_r_min = 20;
            Cfg.UpdateRumblePowerMinR();

            // Rumble mode, both powers and both minimum powers are single bytes, each under its
            // own option.
            Assert.Equal(new byte[] { 1 }, StoredAfter(5, 0x2A));
            Assert.Equal(new byte[] { 80 }, Dev.Stored(0x30));
            Assert.Equal(new byte[] { 70 }, Dev.Stored(0x31));
            Assert.Equal(new byte[] { 10 }, Dev.Stored(0x42));
            Assert.Equal(new byte[] { 20 }, Dev.Stored(0x43));
        }

        [Fact]
        public void DeviceAndUsbModeAndReconnect()
        {
            Cfg.usb_mode = 3;
            Cfg.UpdateUsbMode();
            Cfg.sw_usb_mode = 2; // SwDeviceMode 1 skips stored 1
            Cfg.UpdateSwUsbMode();
            Cfg.SoftwareReset();

            Assert.Equal(new byte[] { 3 }, StoredAfter(3, 0x01));
            Assert.Equal(new byte[] { 2 }, Dev.Stored(0x35));
            // SoftwareReset is the third frame and carries no payload, only the length 1 and the
            // command 0xFD.
            Assert.Equal(new byte[] { 0x01, 0xFD }, Dev.Received[2]);
        }

        [Fact]
        public void SwitchProColours()
        {
            Cfg.switch_controller_color = new byte[] { 0x32, 0x33, 0x34 };
            Cfg.UpdateSwProPadColor();
            Cfg.switch_button_color = new byte[] { 0xFF, 0x00, 0x10 };
            Cfg.UpdateSwProButtonColor();
            Cfg.switch_l_grip_color = new byte[] { 1, 2, 3 };
            Cfg.UpdateSwProLGripColor();
            Cfg.switch_r_grip_color = new byte[] { 4, 5, 6 };
            Cfg.UpdateSwProRGripColor();

            Assert.Equal(Cfg.switch_controller_color, StoredAfter(4, 0x1D));
            Assert.Equal(Cfg.switch_button_color, Dev.Stored(0x1E));
            Assert.Equal(Cfg.switch_l_grip_color, Dev.Stored(0x1F));
            Assert.Equal(Cfg.switch_r_grip_color, Dev.Stored(0x20));
        }

        [Theory]
        [InlineData(274u, new byte[] { 0xEF, 0xBE, 0xAA, 0x55, 0xAD, 0xDE, 0xFE, 0xCA })]
        [InlineData(273u, new byte[0])] // older firmware: bare Reset command
        public void ResetConfigs(uint firmware, byte[] payload)
        {
            // From 274 ResetConfigs sends an 8-byte payload under 0xFF, while the 273 case stores
            // the bare command with nothing after it.
            Cfg.firmware_version = firmware;
            Cfg.ResetConfigs();

            Assert.Equal(payload, StoredAfter(1, 0xFF));
        }

        [Fact]
        public void FirmwareUpdateStartsBootloader()
        {
            Cfg.StartBootloader();

            // WaitForFrames must succeed before the first frame is inspected; the frame is the
            // bare command 0xFE, in the same form as SoftwareReset's 0xFD.
            Assert.True(Dev.WaitForFrames(1));
            Assert.Equal(new byte[] { 0x01, 0xFE }, Dev.Received[0]);
        }
    }
}
