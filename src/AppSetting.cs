namespace FireBird_Config_Tool
{
    /// <summary>
    /// Serialized as JSON to ./Setting/AppSetting.json; each Skip flag, once true, suppresses its
    /// update prompt.
    /// </summary>
    public class AppSetting
    {
        public string SelectedLanguage { get; set; }
        public bool SkipToolUpdateCheck { get; set; }
        public bool SkipFirmwareUpdateCheck { get; set; }
        // True unless a file says otherwise, as in the service's defaults.
        public bool AutoConnect { get; set; } = true;
        public string ThemeMode { get; set; }
        public string AccentColor { get; set; }
    }
}
