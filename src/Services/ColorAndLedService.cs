/*
 * Holds the controller colour schemes and LED settings that the configuration screens bind to, and
 * forwards each LED change to the device configuration held by the main view model.
 * ReloadProConColors rebuilds the built-in schemes in memory, while user schemes persist as
 * indented JSON in a settings file. DeviceColorList holds the built-ins followed by the user
 * schemes, so an index at or beyond the built-in count addresses a user scheme; until
 * ReloadProConColors runs, both lists are empty and no index selects anything. Every LED setter
 * stores its value, writes it to the device configuration only while GlobalVar.EnabledConfigUpdate
 * is set, and then raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Text.Json;
using FireBird_Config_Tool.Models;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Service for managing color and LED settings
    /// </summary>
    public class ColorAndLedService : IColorAndLedService, INotifyPropertyChanged
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Built-in schemes, refilled in a fixed order on each reload.
        /// </summary>
        private readonly List<ProConColor> _proConColors;
        /// <summary>
        /// User schemes; the only colour list written to disk.
        /// </summary>
        private readonly List<ProConColor> _userProConColors;
        /// <summary>
        /// Names shown in the picker, rebuilt by UpdateDeviceColorList whenever either list
        /// changes; its indices are the ones LoadDeviceColor and DeleteDeviceColor take.
        /// </summary>
        private readonly List<string> _deviceColorList;
        /// <summary>
        /// Keyed 1 to 7, one entry per LED, matching the range SetLedPower accepts. All keys are
        /// created in the constructor, so in-range lookups never miss.
        /// </summary>
        private readonly Dictionary<int, int> _ledPowers;
        /// <summary>
        /// Keyed 1 to 10 and preset to black, matching the range SetBreathingColor accepts.
        /// </summary>
        private readonly Dictionary<int, Color> _breathingColors;

        /// <summary>
        /// Relative to the process's current working directory, like the application settings file.
        /// </summary>
        private const string UserColorsPath = "./Setting/UserProConColors.json";
        private const string SettingsDirectory = "./Setting";

        // Private fields for properties with change notifications
        private int _deviceColorSelectedIndex;
        /// <summary>
        /// Colours of the scheme being edited; LoadDeviceColor fills them from a scheme and
        /// SaveDeviceColor copies them into a new user scheme.
        /// </summary>
        private Color _controllerBodyColor;
        private Color _controllerButtonColor;
        private Color _controllerGripLColor;
        private Color _controllerGripRColor;
        /// <summary>
        /// LED values that the Update methods below write into the device configuration; each
        /// starts at its type's default value until it is set.
        /// </summary>
        private LedMode _ledMode;
        private int _breathingSpeed;
        private bool _breathingRandom;
        private int _breathingColorCount;
        private int _reactiveTime;
        private bool _reactiveRandom;
        private Color _reactiveColor;
        private int _spectrumSpeed;
        private bool _playerLedMode;

        public ColorAndLedService()
            : this(new FileSystemWrapper())
        {
        }

        /// <summary>
        /// Tests pass a fake file system, and null throws. Nothing is loaded here, so the colour
        /// lists stay empty until ReloadProConColors runs.
        /// </summary>
        public ColorAndLedService(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _proConColors = new List<ProConColor>();
            _userProConColors = new List<ProConColor>();
            _deviceColorList = new List<string>();
            _ledPowers = new Dictionary<int, int>();
            _breathingColors = new Dictionary<int, Color>();

            // Initialize LED powers
            for (int i = 1; i <= 7; i++)
                _ledPowers[i] = 0;

            // Initialize breathing colors
            for (int i = 1; i <= 10; i++)
                _breathingColors[i] = Colors.Black;
        }

        #region Device Color Management

        /// <summary>
        /// Live lists rather than copies: callers see later reloads and edits, and changes a caller
        /// makes to them skip both saving and the DeviceColorList rebuild.
        /// </summary>
        public List<ProConColor> ProConColors => _proConColors;
        public List<ProConColor> UserProConColors => _userProConColors;
        public List<string> DeviceColorList => _deviceColorList;

        public int DeviceColorSelectedIndex
        {
            get => _deviceColorSelectedIndex;
            set
            {
                // The equality check stops repeated assignments, such as UpdateDeviceColorList
                // restoring the same index, from raising PropertyChanged.
                if (_deviceColorSelectedIndex != value)
                {
                    _deviceColorSelectedIndex = value;
                    OnPropertyChanged(nameof(DeviceColorSelectedIndex));
                }
            }
        }

        /// <summary>
        /// Color is a struct compared by value, so assigning an identical colour raises nothing;
        /// the other three colour setters work the same way.
        /// </summary>
        public Color ControllerBodyColor
        {
            get => _controllerBodyColor;
            set
            {
                if (_controllerBodyColor != value)
                {
                    _controllerBodyColor = value;
                    OnPropertyChanged(nameof(ControllerBodyColor));
                }
            }
        }

        public Color ControllerButtonColor
        {
            get => _controllerButtonColor;
            set
            {
                if (_controllerButtonColor != value)
                {
                    _controllerButtonColor = value;
                    OnPropertyChanged(nameof(ControllerButtonColor));
                }
            }
        }

        public Color ControllerGripLColor
        {
            get => _controllerGripLColor;
            set
            {
                if (_controllerGripLColor != value)
                {
                    _controllerGripLColor = value;
                    OnPropertyChanged(nameof(ControllerGripLColor));
                }
            }
        }

        public Color ControllerGripRColor
        {
            get => _controllerGripRColor;
            set
            {
                if (_controllerGripRColor != value)
                {
                    _controllerGripRColor = value;
                    OnPropertyChanged(nameof(ControllerGripRColor));
                }
            }
        }

        /// <summary>
        /// Both lists are cleared before they are refilled, so reloading never duplicates entries;
        /// the user list only once its file has been read. The built-ins are added in the same
        /// order for both languages, so a given index selects the same colours whatever the
        /// language.
        /// </summary>
        public void ReloadProConColors(bool isJapanese)
        {
            _proConColors.Clear();

            // Create built-in color schemes
            if (isJapanese)
            {
                // Names differ by language, but the colour values match the English entries one
                // for one.
                _proConColors.Add(new ProConColor("ノーマル",
                    Color.FromRgb(50, 50, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(68, 68, 68),
                    Color.FromRgb(68, 68, 68)));
                _proConColors.Add(new ProConColor("スプラトゥーン2",
                    Color.FromRgb(49, 50, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(30, 220, 0),
                    Color.FromRgb(255, 50, 120)));
                _proConColors.Add(new ProConColor("スプラトゥーン3",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(100, 85, 245),
                    Color.FromRgb(195, 250, 5)));
                _proConColors.Add(new ProConColor("ゼノブレイド",
                    Color.FromRgb(50, 49, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(254, 61, 42),
                    Color.FromRgb(254, 61, 42)));
                _proConColors.Add(new ProConColor("スマブラ",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(255, 255, 255)));
                _proConColors.Add(new ProConColor("ゼルダ",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(68, 68, 68),
                    Color.FromRgb(255, 255, 255)));
            }
            else
            {
                _proConColors.Add(new ProConColor("Normal",
                    Color.FromRgb(50, 50, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(68, 68, 68),
                    Color.FromRgb(68, 68, 68)));
                _proConColors.Add(new ProConColor("Splatoon 2",
                    Color.FromRgb(49, 50, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(30, 220, 0),
                    Color.FromRgb(255, 50, 120)));
                _proConColors.Add(new ProConColor("Splatoon 3",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(100, 85, 245),
                    Color.FromRgb(195, 250, 5)));
                _proConColors.Add(new ProConColor("Xenoblade",
                    Color.FromRgb(50, 49, 50),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(254, 61, 42),
                    Color.FromRgb(254, 61, 42)));
                _proConColors.Add(new ProConColor("Smash Bros.",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(255, 255, 255),
                    Color.FromRgb(255, 255, 255)));
                _proConColors.Add(new ProConColor("Zelda",
                    Color.FromRgb(45, 45, 45),
                    Color.FromRgb(230, 230, 230),
                    Color.FromRgb(68, 68, 68),
                    Color.FromRgb(255, 255, 255)));
            }

            // Load user templates
            if (!_fileSystem.DirectoryExists(SettingsDirectory))
            {
                // With no settings folder there is nothing to read, so the current user list is
                // written out instead, which creates the folder and file; on the first reload that
                // list is empty.
                SaveUserProConColors();
            }
            else
            {
                try
                {
                    // A folder without the file is left alone: nothing is written and the user
                    // list keeps its contents.
                    if (_fileSystem.FileExists(UserColorsPath))
                    {
                        var json = _fileSystem.ReadAllText(UserColorsPath);
                        // A file holding the JSON literal null deserializes to null and just
                        // clears the list; malformed JSON throws before the Clear and lands in the
                        // catch.
                        var userColors = JsonSerializer.Deserialize<List<ProConColor>>(json);
                        _userProConColors.Clear();
                        if (userColors != null)
                        {
                            _userProConColors.AddRange(userColors);
                        }
                    }
                }
                catch
                {
                    // On a read or parse failure the user list still holds what it held, and
                    // that is written back over the unreadable file.
                    SaveUserProConColors();
                }
            }

            // Rebuilt last, so the picker reflects both refreshed lists.
            UpdateDeviceColorList();
        }

        /// <summary>
        /// Creates the folder if needed and overwrites the whole file. Failures are swallowed, so a
        /// caller cannot tell whether the write succeeded.
        /// </summary>
        public void SaveUserProConColors()
        {
            try
            {
                if (!_fileSystem.DirectoryExists(SettingsDirectory))
                {
                    _fileSystem.CreateDirectory(SettingsDirectory);
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(_userProConColors, options);
                _fileSystem.WriteAllText(UserColorsPath, json);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The index runs over the combined list: with six built-ins, index 7 loads user scheme
        /// offset 1 (7 - 6). A negative or past-the-end index leaves the colours unchanged.
        /// </summary>
        public void LoadDeviceColor(int index)
        {
            if (index < 0)
                return;

            ProConColor selectedColor;

            if (index >= _proConColors.Count)
            {
                var offset = index - _proConColors.Count;
                if (offset >= _userProConColors.Count)
                    return;
                selectedColor = _userProConColors[offset];
            }
            else
            {
                selectedColor = _proConColors[index];
            }

            // Each assignment raises its own PropertyChanged only if that colour differs.
            ControllerBodyColor = selectedColor.Body;
            ControllerButtonColor = selectedColor.Button;
            ControllerGripLColor = selectedColor.GripL;
            ControllerGripRColor = selectedColor.GripR;
        }

        public void SaveDeviceColor(bool isJapanese)
        {
            // The number is the count plus one, so with two user schemes the new one is numbered
            // 3. It depends only on the count, so after a deletion a new name can repeat an
            // existing one.
            var name = isJapanese ? $"ユーザー定義{_userProConColors.Count + 1}" : $"User defined {_userProConColors.Count + 1}";
            _userProConColors.Add(new ProConColor(
                name,
                ControllerBodyColor,
                ControllerButtonColor,
                ControllerGripLColor,
                ControllerGripRColor));

            // Saved before the list rebuild; the new scheme lands at the end of DeviceColorList,
            // and the selection is not moved to it.
            SaveUserProConColors();
            UpdateDeviceColorList();
        }

        /// <summary>
        /// Built-in schemes cannot be deleted: with six built-ins, index 2 gives offset -4 and
        /// returns early. With six built-ins and one user scheme, deleting index 6 removes offset
        /// 0.
        /// </summary>
        public void DeleteDeviceColor(int index)
        {
            var offset = index - _proConColors.Count;
            if (offset < 0 || offset >= _userProConColors.Count)
                return;

            _userProConColors.RemoveAt(offset);
            SaveUserProConColors();
            UpdateDeviceColorList();

            // Update selection; a deleted last entry moves it back onto the list
            if ((DeviceColorSelectedIndex > index || DeviceColorSelectedIndex >= _deviceColorList.Count) && DeviceColorSelectedIndex > 0)
            {
                // A selection after the deleted entry moves down one so it stays on the same
                // scheme; the greater-than-zero check keeps it from going below zero.
                DeviceColorSelectedIndex--;
            }
        }

        /// <summary>
        /// Reassigns the saved selection after raising DeviceColorList. An unchanged index raises
        /// nothing, so this only takes effect if a DeviceColorList handler changed
        /// DeviceColorSelectedIndex in between.
        /// </summary>
        private void UpdateDeviceColorList()
        {
            var currentSelection = DeviceColorSelectedIndex;
            _deviceColorList.Clear();
            _deviceColorList.AddRange(_proConColors.Select(c => c.Name));
            _deviceColorList.AddRange(_userProConColors.Select(c => c.Name));
            OnPropertyChanged(nameof(DeviceColorList));
            DeviceColorSelectedIndex = currentSelection;
        }

        #endregion

        #region LED Settings

        /// <summary>
        /// Like every LED setter here, it updates the device configuration before raising
        /// PropertyChanged, so handlers run after the write.
        /// </summary>
        public LedMode LedMode
        {
            get => _ledMode;
            set
            {
                if (_ledMode != value)
                {
                    _ledMode = value;
                    UpdateLedMode();
                    OnPropertyChanged(nameof(LedMode));
                }
            }
        }

        /// <summary>
        /// LED numbers run from 1 to 7, and others are ignored. The change name is built from the
        /// number, so LED 3 raises "LedPower3".
        /// </summary>
        public void SetLedPower(int ledNumber, int power)
        {
            if (ledNumber < 1 || ledNumber > 7)
                return;

            // Power is not range-checked here; UpdateLedPower casts it to byte, so in the default
            // unchecked context 256 becomes 0.
            if (_ledPowers[ledNumber] != power)
            {
                _ledPowers[ledNumber] = power;
                UpdateLedPower();
                OnPropertyChanged($"LedPower{ledNumber}");
            }
        }

        /// <summary>
        /// An out-of-range number reads as 0 rather than throwing.
        /// </summary>
        public int GetLedPower(int ledNumber)
        {
            if (ledNumber < 1 || ledNumber > 7)
                return 0;

            return _ledPowers[ledNumber];
        }

        public int BreathingSpeed
        {
            get => _breathingSpeed;
            set
            {
                if (_breathingSpeed != value)
                {
                    _breathingSpeed = value;
                    UpdateBreathingSpeed();
                    OnPropertyChanged(nameof(BreathingSpeed));
                }
            }
        }

        public bool BreathingRandom
        {
            get => _breathingRandom;
            set
            {
                if (_breathingRandom != value)
                {
                    _breathingRandom = value;
                    UpdateBreathingRandom();
                    OnPropertyChanged(nameof(BreathingRandom));
                }
            }
        }

        /// <summary>
        /// Stored and sent as given, without a check against the ten slots SetBreathingColor
        /// accepts.
        /// </summary>
        public int BreathingColorCount
        {
            get => _breathingColorCount;
            set
            {
                if (_breathingColorCount != value)
                {
                    _breathingColorCount = value;
                    UpdateBreathingColorCount();
                    OnPropertyChanged(nameof(BreathingColorCount));
                }
            }
        }

        /// <summary>
        /// Indices run from 1 to 10, and others are ignored; a change raises "BreathingColor"
        /// followed by the index, such as "BreathingColor4".
        /// </summary>
        public void SetBreathingColor(int index, Color color)
        {
            if (index < 1 || index > 10)
                return;

            if (_breathingColors[index] != color)
            {
                _breathingColors[index] = color;
                UpdateBreathingColors();
                OnPropertyChanged($"BreathingColor{index}");
            }
        }

        /// <summary>
        /// An out-of-range index reads as black.
        /// </summary>
        public Color GetBreathingColor(int index)
        {
            if (index < 1 || index > 10)
                return Colors.Black;

            return _breathingColors[index];
        }

        /// <summary>
        /// Cast to byte when written to the device, like the speed values.
        /// </summary>
        public int ReactiveTime
        {
            get => _reactiveTime;
            set
            {
                if (_reactiveTime != value)
                {
                    _reactiveTime = value;
                    UpdateReactiveTime();
                    OnPropertyChanged(nameof(ReactiveTime));
                }
            }
        }

        public bool ReactiveRandom
        {
            get => _reactiveRandom;
            set
            {
                if (_reactiveRandom != value)
                {
                    _reactiveRandom = value;
                    UpdateReactiveRandom();
                    OnPropertyChanged(nameof(ReactiveRandom));
                }
            }
        }

        public Color ReactiveColor
        {
            get => _reactiveColor;
            set
            {
                if (_reactiveColor != value)
                {
                    _reactiveColor = value;
                    UpdateReactiveColor();
                    OnPropertyChanged(nameof(ReactiveColor));
                }
            }
        }

        public int SpectrumSpeed
        {
            get => _spectrumSpeed;
            set
            {
                if (_spectrumSpeed != value)
                {
                    _spectrumSpeed = value;
                    UpdateSpectrumSpeed();
                    OnPropertyChanged(nameof(SpectrumSpeed));
                }
            }
        }

        public bool PlayerLedMode
        {
            get => _playerLedMode;
            set
            {
                if (_playerLedMode != value)
                {
                    _playerLedMode = value;
                    UpdatePlayerLedMode();
                    OnPropertyChanged(nameof(PlayerLedMode));
                }
            }
        }

        #region LED Update Methods

        /// <summary>
        /// GlobalVar.EnabledConfigUpdate gates every device write, so while it is false a setter
        /// only updates this service and its bindings. While it is true, GlobalVar.Main.MWVM must
        /// already exist, because it is used without a null check.
        /// </summary>
        private void UpdateLedMode()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // The enum's underlying value is written as the mode byte, and the field is set
                // before UpdateLedMode is called.
                GlobalVar.Main.MWVM.FireBirdConfigs.led_mode = (byte)_ledMode;
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLedMode();
            }
        }

        private void UpdateLedPower()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // Copies all seven powers, not just the one that changed: dictionary keys 1 to 7
                // go to array slots 0 to 6.
                for (int i = 0; i < 7; i++)
                {
                    GlobalVar.Main.MWVM.FireBirdConfigs.led_power[i] = (byte)_ledPowers[i + 1];
                }
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLedPower();
            }
        }

        private void UpdateBreathingSpeed()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                GlobalVar.Main.MWVM.FireBirdConfigs.breathing_speed = (byte)_breathingSpeed;
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateBreathingSpeed();
            }
        }

        private void UpdateBreathingRandom()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // The flag is written to the device configuration as 1 or 0.
                GlobalVar.Main.MWVM.FireBirdConfigs.breathing_random = (byte)(_breathingRandom ? 1 : 0);
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateBreathingRandom();
            }
        }

        private void UpdateBreathingColorCount()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                GlobalVar.Main.MWVM.FireBirdConfigs.breathing_color_num = (byte)_breathingColorCount;
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateBreathingColorNum();
            }
        }

        private void UpdateBreathingColors()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // Calls the device update without copying any colour values from this service.
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateBreathingColor();
            }
        }

        private void UpdateReactiveTime()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                GlobalVar.Main.MWVM.FireBirdConfigs.reactive_time = (byte)_reactiveTime;
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateReactiveTime();
            }
        }

        private void UpdateReactiveRandom()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                GlobalVar.Main.MWVM.FireBirdConfigs.reactive_random = (byte)(_reactiveRandom ? 1 : 0);
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateReactiveRandom();
            }
        }

        private void UpdateReactiveColor()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // Like the breathing colours, only the update call is made here, with no field
                // copied first.
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateReactiveColor();
            }
        }

        private void UpdateSpectrumSpeed()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // The speed goes into the configuration byte before UpdateSpectrumSpeed is called.
                GlobalVar.Main.MWVM.FireBirdConfigs.spectrum_speed = (byte)_spectrumSpeed;
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdateSpectrumSpeed();
            }
        }

        private void UpdatePlayerLedMode()
        {
            if (GlobalVar.EnabledConfigUpdate)
            {
                // The flag is written as 1 or 0, as for the random settings.
                GlobalVar.Main.MWVM.FireBirdConfigs.player_led_mode = (byte)(_playerLedMode ? 1 : 0);
                GlobalVar.Main.MWVM.FireBirdConfigs.UpdatePlayerLedMode();
            }
        }

        #endregion

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread with whatever name the setter passes, including the built
        /// "LedPowerN" and "BreathingColorN" names.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
