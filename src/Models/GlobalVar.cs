using LibUsbDotNet;
using LibUsbDotNet.Main;
using FireBird_Config_Tool.Views;

namespace FireBird_Config_Tool.Models
{
    // Application-wide state shared by the window, pages, view models and services.
    public static class GlobalVar
    {
        public static MainWindow Main;

        // Writes changes through to the device; turned off while pages or config are loading.
        public static bool EnabledConfigUpdate = true;

        public static int CurrentPageIndex;

        // Tool version as three digits: 100 is shown as v1.00.
        public static int ToolVersion = 100;

        // Minimum firmware version this tool needs (BCD word, 0x0215 = Ver.2.15).
        public static int FwVersion = 0x0215;

        private static System.Windows.Forms.ColorDialog _colorDialog;
        // Shared colour picker dialog, created on first use.
        public static System.Windows.Forms.ColorDialog ColorDialog => _colorDialog ??= new System.Windows.Forms.ColorDialog();

        // Pages currently shown, registered by their constructors.
        public static KeyMapPage CurrentKeyMapPage;
        public static SubKeyMapPage CurrentSubKeyMapPage;
        public static ColorMapPage CurrentColorMapPage;
        public static StickCalibrationPage CurrentStickCalibrationPage;
        public static StickAngleCalibrationPage CurrentStickAngleCalibrationPage;
        public static StickAdvanceCalibrationPage CurrentStickAdvanceCalibrationPage;
        public static SnapbackFilterPage CurrentSnapbackFilterPage;
        public static RumblePage CurrentRumblePage;
        public static GyroPage CurrentGyroPage;
        public static DeviceModePage CurrentDeviceModePage;

        // GameCube adapter (WUP-028).
        public static UsbDevice Wup028;
        public static UsbDeviceFinder Wup028Finder = new UsbDeviceFinder(0x057E, 0x0337);
    }
}
