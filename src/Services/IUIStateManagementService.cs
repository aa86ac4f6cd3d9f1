/*
 * Contract exposing read-only device-type booleans (IsDS4, IsNSPro, IsPhob, IsGCCPro, IsFB20 and
 * the negations), matching Visibility values for XAML binding, and application state flags.
 * IsFB10_v and IsFWUpper_v have no bool counterpart here. Of the state flags, NaviEnabled is the
 * only one that is read-only. It extends INotifyPropertyChanged so that views can track these
 * values.
 */
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FireBird_Config_Tool.Services
{
    public interface IUIStateManagementService : INotifyPropertyChanged
    {
        // Device mode state
        bool IsDS4 { get; }
        bool IsNotDS4 { get; }
        bool IsNSPro { get; }
        bool IsNotNSPro { get; }
        bool IsPhob { get; }
        bool IsGCCPro { get; }
        bool IsFB20 { get; }

        // Visibility properties
        Visibility IsFWUpper_v { get; }
        Visibility IsDS4_v { get; }
        Visibility IsNotDS4_v { get; }
        Visibility IsNSPro_v { get; }
        Visibility IsNotNSPro_v { get; }
        Visibility IsPhob_v { get; }
        Visibility IsGCCPro_v { get; }
        Visibility IsFB20_v { get; }
        Visibility IsFB10_v { get; }

        // Application state
        bool NaviEnabled { get; }
        bool AppFocus { get; set; }
        bool ResetWaiting { get; set; }
        bool CommandEnable { get; set; }
        bool RemapEnable { get; set; }
        bool UsbHostCheckEnable { get; set; }

        // Initialize method for subscription service
        void Initialize();
    }
}
