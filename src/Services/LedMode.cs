/*
 * Five LED modes; Off is 0, so a default LedMode value means Off.
 */
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public enum LedMode
    {
        Off,
        Static,
        Breathing,
        Spectrum,
        Reactive
    }
}
