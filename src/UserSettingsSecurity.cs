namespace FireBird_Config_Tool
{
    /// <summary>
    /// Held by MainWindowViewModel (field userSettingsSecurity); no member of it is used.
    /// </summary>
    public class UserSettingsSecurity
    {
    }
}
