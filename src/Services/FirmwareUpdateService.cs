using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;
using System.Windows;
using System.Windows.Interop;

namespace FireBird_Config_Tool.Services
{
    public partial class FirmwareUpdateService : IFirmwareUpdateService
    {
        /// <summary>
        /// Set only through SetNoCheckFwUpdate; false by default.
        /// </summary>
        private bool _NoCheckFWUpdate;
        /// <summary>
        /// The update button starts enabled.
        /// </summary>
        private bool _FwUpdateEnabled = true;

        public FirmwareUpdateService()
        {
        }

        /// <summary>
        /// "UNKNOWN" is the sentinel CheckForFirmwareUpdate tests for; FirmwareVersionDisplayText
        /// shows "-" for the same case.
        /// </summary>
        public string FirmwareVersionText
        {
            get
            {
                var fv = Util.NormalizeFirmwareVersion(MainWindowViewModel.Temp?.Device?.fw_version, fallbackWhenInvalid: false);
                return string.IsNullOrWhiteSpace(fv) ? "UNKNOWN" : fv;
            }
        }

        public string FirmwareVersionDisplayText
        {
            get
            {
                var fv = Util.NormalizeFirmwareVersion(MainWindowViewModel.Temp?.Device?.fw_version, fallbackWhenInvalid: false);
                return string.IsNullOrWhiteSpace(fv) ? "-" : fv;
            }
        }

        public bool IsFWUpper
        {
            get
            {
                // True only when fw_ver_upper is 1; a missing view model or config reads as false.
                return MainWindowViewModel.Temp?.FireBirdConfigs?.fw_ver_upper == 0x01;
            }
        }

        public bool IsV3UpdateAvailable
        {
            get
            {
                return MainWindowViewModel.Temp?.IsV3UpdateAvailable == true;
            }
        }

        public string LatestV3VersionText
        {
            get
            {
                // Uses NormalizeFirmwareVersion's default for invalid input, unlike the two
                // version texts above, which pass fallbackWhenInvalid: false.
                return Util.NormalizeFirmwareVersion(MainWindowViewModel.Temp?.LatestV3VersionText);
            }
        }

        public bool FwUpdateEnabled
        {
            get { return _FwUpdateEnabled; }
            set
            {
                // Only real changes notify.
                if (_FwUpdateEnabled == value) return;
                _FwUpdateEnabled = value;
                OnPropertyChanged(nameof(FwUpdateEnabled));
            }
        }


        /// <summary>
        /// Changes FwUpdateEnabled only when the version is known, a view model exists and some
        /// update is offered. V3 takes precedence: the Ipager update counts only when no V3 update
        /// is offered. The button is then enabled only with _NoCheckFWUpdate set, and disabled
        /// otherwise.
        /// </summary>
        public void CheckForFirmwareUpdate()
        {
            if (string.IsNullOrEmpty(FirmwareVersionText) || FirmwareVersionText == "UNKNOWN")
                return;

            MainWindowViewModel cur = MainWindowViewModel.Temp;
            if (cur == null)
                return;

            bool needV3Update = cur.IsV3UpdateAvailable;
            bool needIpagerUpdate = !needV3Update && cur.IsIpagerUpdateAvailable;
            if (!needV3Update && !needIpagerUpdate)
                return;

            if (_NoCheckFWUpdate)
            {
                FwUpdateEnabled = true;
            }
            else
            {
                FwUpdateEnabled = false;
            }
        }

        /// <summary>
        /// Enables the button exactly when a V3 or Ipager update is offered. Both branches give the
        /// same result, so _NoCheckFWUpdate does not affect it.
        /// </summary>
        public void RefreshFirmwareUpdateStatus()
        {
            var mw = MainWindowViewModel.Temp;
            if (mw == null)
                return;

            bool needV3Update = mw.IsV3UpdateAvailable;
            bool needIpagerUpdate = !needV3Update && mw.IsIpagerUpdateAvailable;
            
            if (_NoCheckFWUpdate)
            {
                FwUpdateEnabled = needV3Update || needIpagerUpdate;
                return;
            }

            FwUpdateEnabled = needV3Update || needIpagerUpdate;
        }

        public void SetNoCheckFwUpdate(bool value)
        {
            _NoCheckFWUpdate = value;
        }

        public void RefreshFirmwareVersion()
        {
            FirmwareUpdateService_FirmwareVersionBinding();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the check and the call cannot
        /// null it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
