/*
 * Holds the firmware update service's no-check flag, set through SetNoCheckFwUpdate, and an
 * update-enabled flag that starts true; the constructor does no other setup.
 */
using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;
using System.Windows;
using System.Windows.Interop;

namespace FireBird_Config_Tool.Services
{
    public partial class FirmwareUpdateService
    {
        private bool _NoCheckFWUpdate;
        private bool _FwUpdateEnabled = true;

        public FirmwareUpdateService()
        {
        }

        public void SetNoCheckFwUpdate(bool value)
        {
            _NoCheckFWUpdate = value;
        }
    }
}
