namespace FireBird_Config_Tool.Models
{
    // Named by `using static` in MainWindowViewModel.4.cs; no members are used.
    public static class ConfigVar
    {
        public static class FireBirdConfig
        {
        }

        public static class AppSetting
        {
        }
    }
}
