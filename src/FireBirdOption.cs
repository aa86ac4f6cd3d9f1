/*
 * Gives each device option or command a fixed int value, so callers can name an option instead of
 * a raw number. Through ResetCommand's group, the low byte rises strictly from 0x00 to 0x83, then
 * from 0xE0 to 0xFF. Many entries add 0x10000, 0x20000 or 0x40000 on top of that byte. The last
 * group holds config-block numbers that share values with some earlier options, so a value alone
 * cannot always say which name was meant.
 */
namespace FireBird_Config_Tool
{
    /// <summary>
    /// An int base is needed because values such as 0x40041 do not fit in a byte or short.
    /// </summary>
    public enum FireBirdOption : int
    {
        /// <summary>
        /// With 0x10000 added, this value differs from StickConfig0 (0x00) even though both have a
        /// low byte of 0x00.
        /// </summary>
        FirmWareVersion = 0x10000,
        /// <summary>
        /// UsbMode (0x01) equals StickConfig1, so the two compare equal and cannot both be case
        /// labels in one switch.
        /// </summary>
        UsbMode = 0x01,
        LxThreshold = 0x10002,
        LyThreshold = 0x10003,
        RxThreshold = 0x10004,
        RyThreshold = 0x10005,
        LsAngleCorrections = 0x20006,
        RsAngleCorrections = 0x20007,
        LsSmoothing = 0x10008,
        RsSmoothing = 0x10009,
        LsSnapBackFixMode = 0x0A,
        LsSnapBackFixAngleRange = 0x2000B,
        LsSnapBackFixDistanceRange = 0x1000C,
        LsSnapBackFixSmoothing = 0x1000D,
        LsSnapBackFixSamplingRate = 0x1000E,

        RsSnapBackFixMode = 0x0F,
        RsSnapBackFixAngleRange = 0x20010,
        RsSnapBackFixDistanceRange = 0x20011,
        RsSnapBackFixSmoothing = 0x10012,
        RsSnapBackFixSamplingRate = 0x10013,


        /// <summary>
        /// No entry has a low byte from 0x16 to 0x1A, so numbering jumps from 0x15 here to 0x1B.
        /// </summary>
        RumblePower = 0x14,
        LedColors = 0x10015,
        PlayerLedMode = 0x1B,
        SwProUserCalibration = 0x1C,
        SwProPadColor = 0x1D,
        SwProButtonColor = 0x1E,
        SwProLGripColor = 0x1F,
        SwProRGripColor = 0x20,
        LsStantingDistances = 0x10021,
        RsStantingDistances = 0x10022,
        KeyMaps = 0x23,
        LsDeadZone = 0x10024,
        RsDeadZone = 0x10025,
        LxSensitivity = 0x26,
        LySensitivity = 0x27,
        RxSensitivity = 0x28,
        RySensitivity = 0x29,
        RumbleMode = 0x2A,
        LsStantingDistances2 = 0x1002B,
        RsStantingDistances2 = 0x1002C,
        LsSnapbackFilter = 0x2D,
        RsSnapbackFilter = 0x2E,
        CheckUsbHost = 0x2F,
        RumblePowerL = 0x30,
        RumblePowerR = 0x31,
        KeyMapsSelector = 0x32,
        /// <summary>
        /// Only this entry and KeyMapsSetter2 add 0x40000 to their low byte.
        /// </summary>
        KeyMapsSetter = 0x40033,
        LedPower = 0x34,
        SwUsbMode = 0x35,
        LedMode = 0x36,
        SpectrumSpeed = 0x37,
        BreathingSpeed = 0x38,
        BreathingRandom = 0x39,
        BreathingColorNum = 0x3A,
        BreathingColor = 0x1003B,
        FireSpeed = 0x3C,
        FireColor = 0x1003D,
        ReactiveTime = 0x3E,
        ReactiveRandom = 0x3F,
        ReactiveColor = 0x10040,
        KeyMapsSetter2 = 0x40041,
        RumblePowerMinL = 0x42,
        RumblePowerMinR = 0x43,
        TournamentToggleEnable = 0x44,
        TournamentEnable = 0x45,
        ConfigKeyCommandEnable = 0x46,
        LsSensitivity = 0x47,
        RsSensitivity = 0x48,
        LsDeadZoneNew = 0x10049,
        RsDeadZoneNew = 0x1004A,
        LsSharpeningFactor = 0x1004B,
        RsSharpeningFactor = 0x1004C,
        LsRcFilter = 0x1004D,
        RsRcFilter = 0x1004E,
        GyroSensitivity = 0x4F,
        LsMinusDeadZone = 0x10050,
        RsMinusDeadZone = 0x10051,
        LsCalibrateCorrection = 0x52,
        RsCalibrateCorrection = 0x53,
        LsCalibrationNeutral = 0x10054,
        RsCalibrationNeutral = 0x10055,
        LsCurveIndex = 0x56,
        RsCurveIndex = 0x57,
        TriggerValue = 0x10058,
        DebounceFirstPress = 0x59,
        DebouncePress = 0x5A,
        DebounceRelease = 0x5B,
        XInputAbxySwitch = 0x5C,
        GyroEnableStick = 0x5D,
        GyroEnableKeyType = 0x5E,
        GyroEnableKey1 = 0x5F,
        GyroEnableKey2 = 0x60,
        GyroEnableKey3 = 0x61,
        ImuOffsetGx = 0x10062,
        ImuOffsetGy = 0x10063,
        ImuOffsetGz = 0x10064,
        ImuOffsetAx = 0x10065,
        ImuOffsetAy = 0x10066,
        ImuOffsetAz = 0x10067,
        GyroConvertSensitivityX = 0x68,
        GyroConvertSensitivityY = 0x69,
        GyroConvertDeadzoneX = 0x6A,
        GyroConvertDeadzoneY = 0x6B,
        DigitalTriggerMod = 0x6C,
        LxFlip = 0x6D,
        LyFlip = 0x6E,
        RxFlip = 0x6F,
        RyFlip = 0x70,
        UsbHostCheckEnable = 0x71,
        LsResolution = 0x72,
        RsResolution = 0x73,
        LxNeutralCorrection = 0x10074,
        LyNeutralCorrection = 0x10075,
        RxNeutralCorrection = 0x10076,
        RyNeutralCorrection = 0x10077,
        InputDisable = 0x78,
        SnapbackMode = 0x79,
        LsSnapbackSensitivity = 0x7A,
        RsSnapbackSensitivity = 0x7B,
        LsSnapbackTime = 0x7C,
        RsSnapbackTime = 0x7D,
        AnalogTriggerSettings = 0x7E,
        RapidTriggerSettings = 0x7F,
        StickLinearCorrection = 0x80,
        LsSnapbackRcFilter = 0x81,
        RsSnapbackRcFilter = 0x82,
        TournamentDisableButtons = 0x83,

        /// <summary>
        /// No entry is named for values 0x84 to 0xDF.
        /// </summary>
        ResetCommand = 0xE0,
        StickValue = 0x100EC,
        CalibrationCommand = 0xED,
        GyroCalibrationCommand = 0xEE,
        ControllerOptionData = 0xEF,
        ControllerRawData = 0xF0,
        ControllerData = 0xF1,

        LsSnapbackRecord = 0xF2,
        LsSnapbackCount = 0x100F3,

        RsSnapbackRecord = 0xF4,
        RsSnapbackCount = 0x100F5,


        StorageSize = 0x100F6,
        RumbleFixed = 0xF7,
        MacAddress = 0xF8,
        PcbVersion = 0xF9,
        Platform = 0xFA,


        /// <summary>
        /// No entry uses 0xFB or 0xFC.
        /// </summary>
        SoftReset = 0xFD,
        Bootloader = 0xFE,
        Reset = 0xFF,

        // FireBirdConfigs.Reload block indices (config groups), not device options; they reuse
        // numbers of the options above.
        StickConfig0 = 0x00,
        StickConfig1 = 0x01,
        StickConfig2 = 0x02,
        StickConfig3 = 0x03,
        StickConfig4 = 0x04,
        StickConfig5 = 0x05,
        KeyConfigSelect = 0x34, // also rereads the key maps (0x06 would skip them)
        LsSnapbackConfig = 0x25,
        /// <summary>
        /// This equals LxSensitivity (0x26), and LedConfig equals LySensitivity; ToString on a
        /// shared value may return either name, so log or parse by name with care.
        /// </summary>
        RsSnapbackConfig = 0x26,
        LedConfig = 0x27,
        ReactiveLedColor7 = 0x2C,
        RumbleConfig = 0x2D,
        DeviceMode = 0x2E,
        UIMode = 0x2F,
        TriggerConfig = 0x30,
        HostCheckBypass = 0x31,
        GyroConfig0 = 0x32,
        GyroConfig1 = 0x33,
        PsStickConfig0 = 0x35,
        PsStickConfig1 = 0x36,
        /// <summary>
        /// These equal AnalogTriggerSettings and RapidTriggerSettings, so a value read back cannot
        /// tell them apart.
        /// </summary>
        LTriggerLowerAnalog = 0x7E,
        RTriggerLowerAnalog = 0x7F,
    }
}
