using System.ComponentModel;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Holds the connect state plus Initialize and Cleanup lifecycle calls. Its connection members
    /// repeat those of IConnectionManagementService.
    /// </summary>
    public interface IDeviceCommunicationService : INotifyPropertyChanged
    {
        // Properties
        bool ControllerConnected { get; set; }
        bool ControllerConnecting { get; set; }
        /// <summary>
        /// ConnectButtonEnable has no setter, so the implementation derives it instead of callers
        /// assigning it.
        /// </summary>
        bool ConnectButtonEnable { get; }
        int ControllerDisconnectPhase { get; set; }
        bool IsBrowserToolOnly { get; set; }

        // Device connection management
        string DeviceListComboBox_Text { get; set; }
        int DeviceListComboBox_SelectedIndex { get; set; }
        string[] CDCItems { get; }

        // Device mode (Switch mode or PS4mode)
        int DeviceMode { get; set; }

        // Switch device mode
        int SwDeviceMode { get; set; }

        // Disconnect / Connect methods
        void DeviceConnect();
        void CDCConnect();
        void XInputConnect();

        // CDC Device management
        void CDCDeviceReload();
        void CDCDeviceLoad();

        // Initialize method for sub-interface initializations
        void Initialize();
        // Cleanup/Dispose method
        void Cleanup();
    }
}
