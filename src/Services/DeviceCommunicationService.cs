/*
 * Tracks the controller connection and the device list for the UI, and drives connecting and
 * disconnecting through the static ConnectionInterface. CDCDeviceLoad fills parallel arrays of
 * display texts and port strings. CDCConnect opens the port at the selected index and hands off to
 * DeviceConnect, which reads the firmware version and config on a background task. Disconnecting
 * goes through CDCDeviceReload, which uses ControllerDisconnectPhase as a guard so connecting and
 * reloading do not overlap. The USB mode properties read and write the shared config object
 * reached through GlobalVar.Main.MWVM, and every state change is published through PropertyChanged
 * for binding.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FireBird_Config_Tool.Models;
using LibUsbDotNet;
using LibUsbDotNet.Internal;
using MetroRadiance.UI;

namespace FireBird_Config_Tool.Services
{
    public class DeviceCommunicationService : IDeviceCommunicationService, INotifyPropertyChanged
    {
        /// <summary>
        /// The connected, connecting and browser-only flags all feed ConnectButtonEnable, so each
        /// of their setters also raises a change for that derived property.
        /// </summary>
        private bool _controllerConnected;
        private bool _controllerConnecting;
        /// <summary>
        /// 0 means idle; CDCDeviceReload sets 1 while it waits, 3 while it tears down, and 0 again
        /// when done. Any nonzero value makes CDCConnect and a second reload return at once.
        /// </summary>
        private int _controllerDisconnectPhase;
        private bool _isBrowserToolOnly;
        private string _deviceListComboBox_Text = "";
        private int _deviceListComboBox_SelectedIndex;
        /// <summary>
        /// Parallel to _cdcPorts: entry i is the display text for the port string at entry i. Both
        /// are replaced together in CDCDeviceLoad, and both start empty so the index checks work
        /// before the first load.
        /// </summary>
        private string[] _cdcItems = new string[0];
        private string[] _cdcPorts = new string[0];

        public bool ControllerConnected
        {
            get { return _controllerConnected; }
            // Raises the change even when the value is unchanged, unlike IsBrowserToolOnly.
            set 
            { 
                _controllerConnected = value; 
                OnPropertyChanged("ControllerConnected");
                OnPropertyChanged("ConnectButtonEnable");
            }
        }

        public bool ControllerConnecting
        {
            get { return _controllerConnecting; }
            set 
            { 
                _controllerConnecting = value; 
                OnPropertyChanged("ControllerConnecting");
                OnPropertyChanged("ConnectButtonEnable");
            }
        }

        /// <summary>
        /// True only when idle: not connected, not mid-connect and not in browser-only mode. It has
        /// no field and is recomputed on each read.
        /// </summary>
        public bool ConnectButtonEnable
        {
            get { return !ControllerConnected && !ControllerConnecting && !IsBrowserToolOnly; }
        }

        public int ControllerDisconnectPhase
        {
            get { return _controllerDisconnectPhase; }
            set { _controllerDisconnectPhase = value; OnPropertyChanged("ControllerDisconnectPhase"); }
        }

        public bool IsBrowserToolOnly
        {
            get { return _isBrowserToolOnly; }
            set
            {
                if (_isBrowserToolOnly != value)
                {
                    _isBrowserToolOnly = value;
                    OnPropertyChanged("IsBrowserToolOnly");
                    OnPropertyChanged("ConnectButtonEnable");
                }
            }
        }

        public string DeviceListComboBox_Text
        {
            get { return _deviceListComboBox_Text; }
            set { if(value != _deviceListComboBox_Text) { _deviceListComboBox_Text = value; OnPropertyChanged("DeviceListComboBox_Text"); } }
        }

        public int DeviceListComboBox_SelectedIndex
        {
            get { return _deviceListComboBox_SelectedIndex; }
            set { if (value != _deviceListComboBox_SelectedIndex) { _deviceListComboBox_SelectedIndex = value; OnPropertyChanged("DeviceListComboBox_SelectedIndex"); } }
        }

        public string[] CDCItems
        {
            get { return _cdcItems; }
        }

        /// <summary>
        /// Returns 0 when the config chain is not reachable. The setter stores the value as a byte
        /// and pushes it to the device only while GlobalVar.EnabledConfigUpdate is set.
        /// DeviceConnect clears that flag in browser-only mode, so there the change stays in the
        /// local config.
        /// </summary>
        public int DeviceMode
        {
            get { return GlobalVar.Main?.MWVM?.FireBirdConfigs?.usb_mode ?? 0; }
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null) return;
                var configs = GlobalVar.Main.MWVM.FireBirdConfigs;
                if (configs.usb_mode != value)
                {
                    configs.usb_mode = (byte)value;
                    if (GlobalVar.EnabledConfigUpdate)
                        configs.UpdateUsbMode();
                    OnPropertyChanged("DeviceMode");
                }
            }
        }

        /// <summary>
        /// Maps between the stored sw_usb_mode and a UI index that skips stored value 1. Stored 0
        /// reads as 0, stored 2 as 1 and stored 3 as 2; writing 0 stores 0 and writing 1 stores 2.
        /// Stored 1 also reads as 0, and the setter never writes it.
        /// </summary>
        public int SwDeviceMode
        {
            get
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null) return 0;
                int ret = GlobalVar.Main.MWVM.FireBirdConfigs.sw_usb_mode;
                if (ret > 0) ret--;
                return ret;
            }
            set
            {
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs == null) return;
                var configs = GlobalVar.Main.MWVM.FireBirdConfigs;
                int storedMode = value;
                if (storedMode > 0) storedMode++;
                if (configs.sw_usb_mode != storedMode)
                {
                    configs.sw_usb_mode = (byte)storedMode;
                    if (GlobalVar.EnabledConfigUpdate)
                        configs.UpdateSwUsbMode();
                    OnPropertyChanged("SwDeviceMode");
                }
            }
        }

        public void Initialize()
        {
            CDCDeviceLoad();
        }

        /// <summary>
        /// Closes the connection only if one is open.
        /// </summary>
        public void Cleanup()
        {
            if (!ConnectionInterface.Connected())
                return;

            ConnectionInterface.Close();
        }

        /// <summary>
        /// Runs the connect work on a background task and returns at once, so callers see
        /// ControllerConnecting stay true until the task's finally block clears it. Property
        /// setters run on that task's thread, while ComponentRefresh and the accent changes are
        /// marshalled to the UI thread through the dispatcher.
        /// </summary>
        public void DeviceConnect()
        {

            Task.Factory.StartNew(() =>
            {
                try
                {
                    IsBrowserToolOnly = false;
                    GlobalVar.EnabledConfigUpdate = true;
                    // The version is written into the config before the branch, so the version
                    // display is filled in both browser-only and normal mode.
                    uint? fwVer = ConnectionInterface.TryGetFirmwareVersionLegacyFirst(200);
                    if (fwVer != null)
                    {
                        if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                            GlobalVar.Main.MWVM.FireBirdConfigs.firmware_version = (uint)fwVer;
                    }

                    // 0x0300 以降の場合はブラウザ専用モードとして動作させる。
                    if (fwVer != null && fwVer >= 0x0300)
                    {
                        IsBrowserToolOnly = true;
                        GlobalVar.EnabledConfigUpdate = false;

                        ControllerConnected = true;
                        ControllerConnecting = false;
                        Application.Current.Dispatcher.Invoke(() => GlobalVar.Main.MWVM.ComponentRefresh());
                        return;
                    }

                    // Normal mode only: the full config is reloaded from the device. The
                    // browser-only branch above returns before this and leaves EnabledConfigUpdate
                    // false.
                    GlobalVar.Main.MWVM.FireBirdConfigs.Reload(0xfe);
                    if (ShouldTreatAsDs4Board())
                    {
                        GlobalVar.Main.MWVM.FireBirdConfigs.platform = 3;
                    }
                    ControllerConnected = true;
                    ControllerConnecting = false;
                    Application.Current.Dispatcher.Invoke(() => GlobalVar.Main.MWVM.ComponentRefresh());
                }
                finally
                {
                    // Runs on success, on early return and on exceptions, so the accent always
                    // follows the platform value left in the config: purple for platform 3,
                    // OrangeRed otherwise.
                    if (GlobalVar.Main.MWVM.FireBirdConfigs.platform == 3)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ThemeService.Current.ChangeAccent(Accent.FromColor(Color.FromArgb(0xFF, 0x8F, 0x1C, 0xFF)));
                            App.ColorPalette.Accent = ThemeService.Current.Accent.Color;
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ThemeService.Current.ChangeAccent(Accent.FromColor(Colors.OrangeRed));
                            App.ColorPalette.Accent = ThemeService.Current.Accent.Color;
                        });
                    }
                    ControllerConnecting = false;
                }
            });
            return;
        }

        public void XInputConnect()
        {
            // Any exception clears only ControllerConnecting; a failed authentication clears both
            // flags.
            try
            {
                ConnectionInterface.ConnectionMethod = ConnectionMethod.XInput;
                ConnectionInterface.Open("");

                if (ConnectionInterface.XInputAuthenticated())
                {
                    DeviceConnect();
                }
                else
                {
                    ControllerConnecting = false;
                    ControllerConnected = false;
                }
            }
            catch
            {
                ControllerConnecting = false;
            }
        }

        /// <summary>
        /// Refuses while a reload is running, when the selection is outside _cdcPorts, or while a
        /// connect is already in progress. Only past these checks is ControllerConnecting set,
        /// which disables the connect button until DeviceConnect's task or a failure path here
        /// clears it.
        /// </summary>
        public void CDCConnect()
        {
            if (ControllerDisconnectPhase != 0)
                return;

            int index = DeviceListComboBox_SelectedIndex;
            if (index < 0)
                return;
            if (index >= _cdcPorts.Length)
                return;
            if (ControllerConnecting)
                return;

            ControllerConnecting = true;

            try
            {
                // The port string chooses the transport: the literal "XInput", a "LibUSB:" prefix,
                // or else a port name opened over CDC.
                if (_cdcPorts[index] == "XInput")
                {
                    XInputConnect();
                }
                else if (_cdcPorts[index].StartsWith("LibUSB:"))
                {
                    ConnectionInterface.ConnectionMethod = ConnectionMethod.LibUSB;
                    // For "LibUSB:a:b", the text "a:b" after the prefix is passed to Open; with
                    // fewer than three parts an empty string is passed.
                    string[] parts = _cdcPorts[index].Split(':');
                    if (parts.Length >= 3)
                        ConnectionInterface.Open(parts[1] + ":" + parts[2]);
                    else
                        ConnectionInterface.Open("");

                    if(ConnectionInterface.Connected())
                    {
                        DeviceConnect();
                    }
                    else
                    {
                        ControllerConnecting = false;
                    }
                }
                else
                {
                    ConnectionInterface.ConnectionMethod = ConnectionMethod.CDC;
                    ConnectionInterface.Open(_cdcPorts[index]);

                    if (ConnectionInterface.Connected())
                    {
                        DeviceConnect();
                    }
                    else
                    {
                        ControllerConnecting = false;
                    }
                }
            }
            catch
            {
                ControllerConnecting = false;
            }
        }

        /// <summary>
        /// Blocks the calling thread. It sets phase 1 and polls every 100 ms until other code moves
        /// the phase off 1 or 5000 ms pass, then sets phase 3 and tears the connection down. Each
        /// UI step has its own try so one failure does not stop the rest. The phase returns to 0
        /// only at the end, after the device list is reloaded.
        /// </summary>
        public void CDCDeviceReload()
        {
            if (ControllerDisconnectPhase != 0)
                return;

            ControllerDisconnectPhase = 1;

            IsBrowserToolOnly = false;
            int deadline = Environment.TickCount + 5000;
            while (ControllerDisconnectPhase == 1 && Environment.TickCount < deadline)
                System.Threading.Thread.Sleep(100);
            ControllerDisconnectPhase = 3;

            try { ConnectionInterface.Close(); } catch { }
            ControllerConnecting = false;
            ControllerConnected = false;

            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var nv = GlobalVar.Main?.NaviView;
                    if (nv == null) return;
                    // Selects the first navigation item only when the list is non-empty and that
                    // item is a ListBoxItem.
                    if (nv.Items.Count == 0) return;
                    var first = nv.Items[0] as System.Windows.Controls.ListBoxItem;
                    if (first != null)
                        first.IsSelected = true;
                });
            }
            catch { }

            try { Application.Current.Dispatcher.Invoke(() => GlobalVar.Main?.MWVM?.ComponentRefresh()); } catch { }
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ThemeService.Current.ChangeAccent(Accent.FromColor(Colors.DimGray));
                    App.ColorPalette.Accent = ThemeService.Current.Accent.Color;
                });
            }
            catch { }

            CDCDeviceLoad();
            try { OnPropertyChanged("ReloadProConColors"); } catch { }
            ControllerDisconnectPhase = 0;
        }

        /// <summary>
        /// Returns the port string, not the display text, for the selected index, or null when the
        /// index is out of range.
        /// </summary>
        private string GetSelectedPortName()
        {
            int selectedIndex = DeviceListComboBox_SelectedIndex;
            if (selectedIndex < 0 || selectedIndex >= _cdcPorts.Length)
                return null;

            return _cdcPorts[selectedIndex];
        }

        /// <summary>
        /// For CDC, true when the selected port is among those ComPortNames returns for the two ID
        /// strings, compared ignoring case. For LibUSB, true when the port string contains "JEDI
        /// PCB". XInput, no selection or any exception give false. DeviceConnect then sets platform
        /// to 3.
        /// </summary>
        private bool ShouldTreatAsDs4Board()
        {
            try
            {
                string port = GetSelectedPortName();
                if (string.IsNullOrEmpty(port))
                    return false;

                if (ConnectionInterface.ConnectionMethod == ConnectionMethod.CDC)
                {
                    return ConnectionInterface.ComPortNames("2E8A", "10E5").Any(p => string.Equals(p, port, StringComparison.OrdinalIgnoreCase));
                }
                else if (ConnectionInterface.ConnectionMethod == ConnectionMethod.LibUSB)
                {
                    return port.IndexOf("JEDI PCB", StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch { }

            return false;
        }


        /// <summary>
        /// The current text is read before the lists change so the same entry can be reselected
        /// afterwards. When the port and name arrays differ in length, the method returns before
        /// updating anything and the old lists stay.
        /// </summary>
        public void CDCDeviceLoad()
        {
            string selectedText = DeviceListComboBox_Text;

            string[] ports = ConnectionInterface.GetPortNames();
            string[] names = ConnectionInterface.GetDeviceNames();

            if (ports.Length != names.Length)
                return;

            string[] items = new string[ports.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // XInput and LibUSB entries show only the device name; other ports append the
                // port, e.g. name "Pad" on "COM5" gives "Pad(COM5)".
                if (ports[i] == "XInput")
                {
                    items[i] = names[i];
                }
                else if (ports[i].StartsWith("LibUSB:"))
                {
                    items[i] = names[i];
                }
                else
                {
                    items[i] = names[i] + "(" + ports[i] + ")";
                }
            }

            _cdcItems = items;
            _cdcPorts = ports;
            OnPropertyChanged("CDCItems");

            // The earlier selection is kept by its text: if that display text is in the new list,
            // its index is selected, else index 0. An empty list leaves the index as it was.
            if (items.Length != 0)
            {
                if (items.Contains(selectedText))
                {
                    DeviceListComboBox_SelectedIndex = Array.IndexOf(items, selectedText);
                }
                else
                {
                    DeviceListComboBox_SelectedIndex = 0;
                }
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Handlers run on the thread that changed the property, which for DeviceConnect is the
            // background task.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
