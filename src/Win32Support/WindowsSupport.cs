using System;
using System.Runtime.InteropServices;

namespace FireBird_Config_Tool.Win32Support
{
    /// <summary>
    /// Win32 queries used by the background polling loop.
    /// </summary>
    public static class WindowsSupport
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        // True when the foreground window belongs to this process.
        public static bool Focus
        {
            get
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out uint processId);
                return processId == (uint)Environment.ProcessId;
            }
        }
    }
}
