using FireBird_Config_Tool.Models;
using System;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Translates a host selector position into a host index of button_remap2, and a logical button
    /// into its slot in that host's map.
    /// </summary>
    public static class KeyConfigurationHostOrder
    {
        /// <summary>
        /// DualShock 4 allows only position 0; otherwise the range is 0 to NintendoDeviceCount - 1.
        /// With a count of 3, 5 becomes 2 and -1 becomes 0.
        /// </summary>
        public static int ClampSelectionIndex(int selectionIndex, bool isDualShock4)
        {
            int maxSelectableIndex = isDualShock4 ? 0 : DeviceConstants.NintendoDeviceCount - 1;
            return Math.Max(0, Math.Min(maxSelectableIndex, selectionIndex));
        }

        /// <summary>
        /// DualShock 4 always maps to DeviceDualShock4. Otherwise GlobalVar.KeyConfigHostOrder is
        /// used; a missing table, a short table or a negative entry falls back to the position
        /// itself.
        /// </summary>
        public static int GetHostIndex(int selectionIndex, bool isDualShock4)
        {
            int sanitized = ClampSelectionIndex(selectionIndex, isDualShock4);
            if (isDualShock4)
            {
                return DeviceConstants.DeviceDualShock4;
            }

            int[] hostOrder = GlobalVar.KeyConfigHostOrder;
            return hostOrder != null && hostOrder.Length > sanitized && hostOrder[sanitized] >= 0
                ? hostOrder[sanitized]
                : sanitized;
        }

        /// <summary>
        /// A negative host gives -1. Only DevicePC remaps through GlobalVar.ButtonMappingPC; an
        /// index outside that table passes through unchanged.
        /// </summary>
        public static int MapLogicalToPhysicalIndex(int hostIndex, int logicalIndex)
        {
            if (hostIndex < 0)
            {
                return -1;
            }

            if (hostIndex != DeviceConstants.DevicePC)
            {
                return logicalIndex;
            }

            int[] mapping = GlobalVar.ButtonMappingPC;
            return mapping != null && logicalIndex >= 0 && logicalIndex < mapping.Length
                ? mapping[logicalIndex]
                : logicalIndex;
        }
    }
}
