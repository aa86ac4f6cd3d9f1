/*
 * Contract exposing the firmware version text, update-availability flags, and the latest V3
 * version and file name. It also has methods to check for updates and to refresh the version and
 * the status. It extends INotifyPropertyChanged for binding.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;

namespace FireBird_Config_Tool.Services
{
    public interface IFirmwareUpdateService : INotifyPropertyChanged
    {
        // Properties
        string FirmwareVersionText { get; }
        string FirmwareVersionDisplayText { get; }
        bool IsFWUpper { get; }
        bool FwUpdateEnabled { get; set; }

        // V3 Update
        bool IsV3UpdateAvailable { get; }
        string LatestV3VersionText { get; }
        string LatestV3FileName { get; }

        // Methods
        void CheckForFirmwareUpdate();
        void RefreshFirmwareVersion();
        void RefreshFirmwareUpdateStatus();
    }
}
