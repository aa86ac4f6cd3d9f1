/*
 * Two static boolean flags, lsCancel and rsCancel, shared application-wide and defaulting to
 * false.
 */
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using FireBird_Config_Tool.Services;

namespace FireBird_Config_Tool.Models
{
    public static class StickCalibration
    {
        public static bool lsCancel;
        public static bool rsCancel;
    }
}
