/*
 * Maps between positions in a key list and host indices. Each entry of an order array is the host
 * shown at that position, with separate orders for DS4 and the default controller. Inputs out of
 * range are clamped or normalized to host 5 rather than rejected.
 */
namespace FireBird_Config_Tool.Services
{
    static partial class KeyConfigurationHostOrder
    {
        /// <summary>
        /// Position i in the default list shows host DefaultOrder[i]. Each host from 0 to 7 appears
        /// exactly once, so every normalized host has a position.
        /// </summary>
        private static readonly int[] DefaultOrder =
        {
            5,0,4,3,2,1,6,7
        };

        /// <summary>
        /// The DS4 list holds only four hosts. Hosts 1 to 4 have no position here and map back to
        /// position 0.
        /// </summary>
        private static readonly int[] Ds4Order =
        {
            5,6,7,0
        };

        public static int[] GetOrder(bool isDs4)
        {
            return isDs4 ? Ds4Order : DefaultOrder;
        }

        public static int ClampSelectionIndex(int selectionIndex, bool isDs4)
        {
            var order = GetOrder(isDs4);
            if (order.Length == 0)
            {
                return 0;
            }
            if (selectionIndex < 0)
            {
                return 0;
            }
            if (selectionIndex >= order.Length)
            {
                return order.Length - 1;
            }
            return selectionIndex;
        }

        public static int GetHostIndex(int selectionIndex, bool isDs4)
        {
            var order = GetOrder(isDs4);
            if (order.Length == 0)
            {
                // This guard falls back to host 5 when the order is empty, the same default that
                // NormalizeHostIndex uses.
                return 5;
            }
            // Clamping makes a position past the end select the last host: position 10 on DS4
            // clamps to 3 and gives host 0.
            var safeIndex = ClampSelectionIndex(selectionIndex, isDs4);
            return order[safeIndex];
        }

        public static int GetSelectionIndexByHost(int hostIndex, bool isDs4)
        {
            var order = GetOrder(isDs4);
            hostIndex = NormalizeHostIndex(hostIndex);
            // This is a linear search. Host 3 gives position 3 in the default order, but with DS4
            // it is absent and gives 0. A host outside 0 to 7 first becomes 5, which sits at
            // position 0 in both orders.
            for (var i = 0; i < order.Length; i++)
            {
                if (order[i] == hostIndex)
                {
                    return i;
                }
            }
            return 0;
        }

        public static int NormalizeHostIndex(int hostIndex)
        {
            return hostIndex < 0 || hostIndex > 7 ? 5 : hostIndex;
        }

        public static int MapLogicalToPhysicalIndex(int hostIndex, int logicalIndex)
        {
            return logicalIndex;
        }
    }
}
