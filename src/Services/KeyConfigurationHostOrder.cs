using FireBird_Config_Tool.Models;
using System;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Translates a host selector position into a host index of button_remap2, and a logical button
    /// into its slot in that host's map.
    /// </summary>
    public static partial class KeyConfigurationHostOrder
    {
    }
}
