/*
 * Works out the firmware version texts and whether a firmware update can be offered for the
 * connected controller. RefreshFirmwareVersion re-announces the version properties so bindings
 * re-read them. CheckForFirmwareUpdate and RefreshFirmwareUpdateStatus run one shared check that
 * compares the device version with the latest version reported by Util. The result lands in
 * FwUpdateEnabled and the V3 fields, which ResetUpdateState clears on every failure path. Only
 * CheckForFirmwareUpdate may show the update prompt.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Views;

namespace FireBird_Config_Tool.Services
{
    partial class FirmwareUpdateService : IFirmwareUpdateService, INotifyPropertyChanged
    {
        /// <summary>
        /// Can only become true while a controller is connected, because the setter ANDs the value
        /// with ControllerConnected.
        /// </summary>
        private bool _fwUpdateEnabled;
        /// <summary>
        /// The three V3 fields are set together through SetV3UpdateInfo and cleared together by
        /// ResetUpdateState.
        /// </summary>
        private bool _isV3UpdateAvailable;
        private string _latestV3VersionText = "";
        private string _latestV3FileName = "";

        /// <summary>
        /// "0x0000" doubles as the not-connected marker that UpdateFirmwareUpdateState checks. A
        /// connected device that reports version 0 gives the same text.
        /// </summary>
        public string FirmwareVersionText
        {
            get 
            {
                if (GlobalVar.Main?.MWVM?.ControllerConnected != true)
                    return "0x0000";
                
                if (GlobalVar.Main?.MWVM?.FireBirdConfigs != null)
                    return "0x" + GlobalVar.Main.MWVM.FireBirdConfigs.firmware_version.ToString("X4");
                
                return "0x0000";
            }
        }

        public string FirmwareVersionDisplayText
        {
            get
            {
                if (GlobalVar.Main?.MWVM?.ControllerConnected != true)
                    return "Ver.-.--";

                // A zero version shows the placeholder. Otherwise each byte holds two decimal
                // digits, so a version of 0x0215 gives major 2 and minor 15, shown as "Ver.2.15".
                uint ver = GlobalVar.Main?.MWVM?.FireBirdConfigs?.firmware_version ?? 0;
                if (ver == 0)
                    return "Ver.-.--";

                int major = BcdToInt((int)((ver >> 8) & 0xFF)); // BCD 上位バイト
                int minor = BcdToInt((int)(ver & 0xFF));        // BCD 下位バイト

                return $"Ver.{major}.{minor:00}";
            }
        }


        /// <summary>
        /// False when disconnected or in browser-only mode; otherwise compares the device version
        /// with GlobalVar.FwVersion.
        /// </summary>
        public bool IsFWUpper
        {
            get 
            {
                if (GlobalVar.Main?.MWVM?.ControllerConnected != true)
                    return false;
                if (GlobalVar.Main?.MWVM?.IsBrowserToolOnly ?? false)
                    return false;
                return GlobalVar.Main?.MWVM?.FireBirdConfigs != null && GlobalVar.Main.MWVM.FireBirdConfigs.firmware_version >= GlobalVar.FwVersion;
            }
        }

        public bool FwUpdateEnabled
        {
            get { return _fwUpdateEnabled; }
            set 
            { 
                bool newValue = value & (GlobalVar.Main?.MWVM?.ControllerConnected ?? false);
                if (_fwUpdateEnabled != newValue)
                {
                    _fwUpdateEnabled = newValue;
                    OnPropertyChanged("FwUpdateEnabled");
                }
            }
        }

        public bool IsV3UpdateAvailable
        {
            get { return _isV3UpdateAvailable; }
        }

        public string LatestV3VersionText
        {
            get { return _latestV3VersionText; }
        }

        public string LatestV3FileName
        {
            get { return _latestV3FileName; }
        }

        public void CheckForFirmwareUpdate()
        {
            UpdateFirmwareUpdateState(allowPrompt: true);
        }

        public void RefreshFirmwareUpdateStatus()
        {
            UpdateFirmwareUpdateState(allowPrompt: false);
        }

        /// <summary>
        /// The checks run in order. No connection or a zero version, browser-only mode, and no
        /// network each reset the state without a lookup. If the latest version is newer than the
        /// device's, a regular update is enabled and the V3 info is cleared; the prompt appears
        /// only when allowed and the device is at least GlobalVar.FwVersion. Otherwise, when the
        /// latest version parsed to a positive number, the V3 file name is looked up, and its
        /// parsed version decides whether the V3 update is offered.
        /// </summary>
        private void UpdateFirmwareUpdateState(bool allowPrompt)
        {
            if (FirmwareVersionText == "0x0000")
            {
                ResetUpdateState();
                return;
            }

            if (GlobalVar.Main?.MWVM?.IsBrowserToolOnly ?? false)
            {
                ResetUpdateState();
                return;
            }

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                ResetUpdateState();
                return;
            }

            try
            {
                string latestVersion = Util.GetLatestFirmwareVersion();
                if (string.IsNullOrEmpty(latestVersion))
                {
                    ResetUpdateState();
                    return;
                }

                int latestFwVersion = ParseHexVersion(latestVersion);
                uint currentFwVersion = GlobalVar.Main?.MWVM?.FireBirdConfigs?.firmware_version ?? 0;

                // The int and the uint are both widened to long for this comparison, so a parse
                // result of 0 never counts as newer.
                if (latestFwVersion > currentFwVersion)
                {
                    SetV3UpdateInfo("", "", false);
                    FwUpdateEnabled = true;

                    uint minimumCompatibleVersion = (uint)GlobalVar.FwVersion;
                    if (allowPrompt && currentFwVersion >= minimumCompatibleVersion)
                    {
                        UpdateChecker.CheckAndPromptForFirmwareUpdate();
                    }
                    return;
                }

                if (latestFwVersion <= 0)
                {
                    ResetUpdateState();
                    return;
                }

                string latestV3FirmwareFileName = Util.GetLatestFirmwareV3FileName();
                string latestV3FirmwareVersion;
                if (Util.TryParseFirmwareVersionFromFileName(latestV3FirmwareFileName, out latestV3FirmwareVersion))
                {
                    SetV3UpdateInfo(latestV3FirmwareVersion, latestV3FirmwareFileName, true);
                    FwUpdateEnabled = true;
                }
                else
                {
                    ResetUpdateState();
                }
            }
            catch
            {
                ResetUpdateState();
            }
        }

        /// <summary>
        /// Only "0x"-prefixed hex is accepted after trimming and lowercasing, e.g. " 0x0215 " gives
        /// 0x215. Anything without the prefix, invalid hex, null or blank gives 0.
        /// </summary>
        private static int ParseHexVersion(string fwStr)
        {
            if (string.IsNullOrWhiteSpace(fwStr)) return 0;

            fwStr = fwStr.Trim().ToLower();
            if (fwStr.StartsWith("0x"))
            {
                fwStr = fwStr.Substring(2);
                if (int.TryParse(fwStr, System.Globalization.NumberStyles.HexNumber, null, out int hex))
                    return hex;
            }

            // 旧形式（v.x.xx）は考慮しない
            return 0;
        }

        /// <summary>
        /// Holds no logic of its own; it only raises the three version properties.
        /// </summary>
        public void RefreshFirmwareVersion()
        {
            OnPropertyChanged("FirmwareVersionText");
            OnPropertyChanged("FirmwareVersionDisplayText");
            OnPropertyChanged("IsFWUpper");
        }

        private void ResetUpdateState()
        {
            SetV3UpdateInfo("", "", false);
            FwUpdateEnabled = false;
        }

        /// <summary>
        /// Each field raises its change only when it differs, and null texts are stored as "".
        /// </summary>
        private void SetV3UpdateInfo(string versionText, string fileName, bool isAvailable)
        {
            if (_latestV3VersionText != versionText)
            {
                _latestV3VersionText = versionText ?? "";
                OnPropertyChanged("LatestV3VersionText");
            }

            if (_latestV3FileName != fileName)
            {
                _latestV3FileName = fileName ?? "";
                OnPropertyChanged("LatestV3FileName");
            }

            if (_isV3UpdateAvailable != isAvailable)
            {
                _isV3UpdateAvailable = isAvailable;
                OnPropertyChanged("IsV3UpdateAvailable");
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
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Splits a byte into its two 4-bit digits, e.g. 0x15 gives 1*10+5 = 15. Nibbles above 9
        /// are not rejected.
        /// </summary>
        private static int BcdToInt(int b)
        {
            return ((b >> 4) & 0x0F) * 10 + (b & 0x0F);
        }
    }
}
