/*
 * Contract for connecting to a controller by device, by CDC port or by XInput. It tracks the
 * connecting and connected state and a numeric disconnect phase, and it reloads or loads the CDC
 * port list. It also exposes hall-sensor and LX/LY/RX/RY readings as unsigned values. It extends
 * INotifyPropertyChanged for binding.
 */
using System.ComponentModel;

namespace FireBird_Config_Tool.Services
{
    public interface IConnectionManagementService : INotifyPropertyChanged
    {
        // Connection state
        bool ControllerConnecting { get; set; }
        bool ControllerConnected { get; set; }
        int ControllerDisconnectPhase { get; set; }

        // CDC Port management
        string[] CDCItems { get; set; }
        string[] CdcPorts { get; }

        // Device combo box settings
        int DeviceListComboBox_SelectedIndex { get; set; }
        string DeviceListComboBox_Text { get; set; }

        // Connection methods
        void DeviceConnect();
        void CDCConnect();
        void XInputConnect();

        // CDC Device management
        void CDCDeviceReload();
        void CDCDeviceLoad();

        // Stick position view
        void StickPositionViewUpdate();
        uint HallSensorLX { get; }
        uint HallSensorLY { get; }
        uint HallSensorRX { get; }
        uint HallSensorRY { get; }
        uint LX { get; }
        uint LY { get; }
        uint RX { get; }
        uint RY { get; }
    }
}
