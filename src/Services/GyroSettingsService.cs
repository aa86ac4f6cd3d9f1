using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Thin wrapper over MWVM.FireBirdConfigs. Changes are sent to the device only while
    /// GlobalVar.EnabledConfigUpdate is set.
    /// </summary>
    public partial class GyroSettingsService
    {
        public GyroSettingsService()
        {
        }

        /// <summary>
        /// The main window's view model; null until the main window exists.
        /// </summary>
        private MainWindowViewModel MWVM => GlobalVar.Main?.MWVM;
    }
}
