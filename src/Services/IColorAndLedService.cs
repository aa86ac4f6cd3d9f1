/*
 * Contract for controller color and LED settings. It covers built-in and user ProCon color lists,
 * a device color list with a selected index, and four colors for body, buttons and the two grips.
 * It also holds the LED mode, with parameters for breathing, reactive and spectrum. Several
 * methods take an isJapanese flag, so list text depends on the language.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;

namespace FireBird_Config_Tool.Services
{
    public interface IColorAndLedService : INotifyPropertyChanged
    {
        // Color Management
        List<ProConColor> ProConColors { get; }
        List<ProConColor> UserProConColors { get; }
        List<string> DeviceColorList { get; }
        int DeviceColorSelectedIndex { get; set; }
        void ReloadProConColors(bool isJapanese);
        void SaveUserProConColors();

        // Device Colors
        Color ControllerBodyColor { get; set; }
        Color ControllerButtonColor { get; set; }
        Color ControllerGripLColor { get; set; }
        Color ControllerGripRColor { get; set; }
        void LoadDeviceColor(int index);
        void SaveDeviceColor(bool isJapanese);
        void DeleteDeviceColor(int index);

        // LED Configuration
        LedMode LedMode { get; set; }
        /// <summary>
        /// SetLedPower and GetLedPower are a pair addressed by the same int ledNumber.
        /// </summary>
        void SetLedPower(int ledNumber, int power);
        int GetLedPower(int ledNumber);

        // Breathing
        int BreathingSpeed { get; set; }
        bool BreathingRandom { get; set; }
        int BreathingColorCount { get; set; }
        /// <summary>
        /// Breathing colors are addressed by index, and GetBreathingColor reads back the same slot.
        /// </summary>
        void SetBreathingColor(int index, Color color);
        Color GetBreathingColor(int index);

        // Reactive
        int ReactiveTime { get; set; }
        bool ReactiveRandom { get; set; }
        Color ReactiveColor { get; set; }

        // Spectrum
        int SpectrumSpeed { get; set; }

        // General
        bool PlayerLedMode { get; set; }
    }
}
