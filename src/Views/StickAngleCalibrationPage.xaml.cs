/*
 * Code-behind for the stick angle calibration page, bound to the main window's shared view model.
 * Its two reset handlers send reset command 2 or 3 to the device, then reload that same id into
 * the view model.
 */
using FireBird_Config_Tool.Models;
using System.Windows;
using System.Windows.Controls;

namespace FireBird_Config_Tool.Views;

public partial class StickAngleCalibrationPage : Page
{
    public StickAngleCalibrationPage()
    {
        //加载数据时关闭更改刷新功能,防止数据乱套
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        // Updates are re-enabled only after DataContext is set, so the view model is bound while
        // config updates are still off.
        GlobalVar.EnabledConfigUpdate = true;
        GlobalVar.CurrentStickAngleCalibrationPage = this;
    }

    /// <summary>
    /// 摇杆角度校准部分的reset
    /// </summary>
    private void JoystickConfigResetAngleLBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 2);
        GlobalVar.Main.MWVM.ConfigReload(2);
    }

    private void JoystickConfigResetAngleRBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 3);
        GlobalVar.Main.MWVM.ConfigReload(3);
    }
}
