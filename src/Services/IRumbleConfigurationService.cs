/*
 * Contract for int rumble settings: a mode, plus left and right power and left and right minimum
 * power. It extends INotifyPropertyChanged so that bound controls track changes.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public interface IRumbleConfigurationService : INotifyPropertyChanged
    {
        // Rumble
        int RumbleMode { get; set; }
        int RumblePowerL { get; set; }
        int RumblePowerR { get; set; }

        // RumbleMin
        int RumblePowerMinL { get; set; }
        int RumblePowerMinR { get; set; }
        
        // Initialize method for loading immediately
        void Initialize();
    }
}
