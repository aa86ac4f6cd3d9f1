/*
 * Code-behind for the basic stick calibration page, bound to the main window's shared view model.
 * Four reset handlers cover left and right basic calibration and deadzone calibration. Each sends
 * its reset command id to the device and then asks the view model to reload that same id.
 */
using FireBird_Config_Tool.Models;
using System.Windows;
using System.Windows.Controls;

namespace FireBird_Config_Tool.Views;

public partial class StickCalibrationPage : Page
{
    public StickCalibrationPage()
    {
        //加载数据时关闭更改刷新功能,防止数据乱套
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;
        // Registered last, after the update flag is back on, replacing any page stored there
        // earlier.
        GlobalVar.CurrentStickCalibrationPage = this;
    }

    /// <summary>
    /// 摇杆校准部分的reset
    /// </summary>
    private void JoystickConfigResetBasicLBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 0);//reset左摇杆基本校准
        GlobalVar.Main.MWVM.ConfigReload(0);
    }

    private void JoystickConfigResetBasicRBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 1);//reset右摇杆基本校准
        GlobalVar.Main.MWVM.ConfigReload(1);
    }

    /// <summary>
    /// 死区校准部分的reset
    /// </summary>
    private void JoystickConfigResetBasic2LBaseOnClick(object sender, RoutedEventArgs e)
    {
        // The reload must use the same id as the reset command: 53 here and 54 on the right.
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 53);
        GlobalVar.Main.MWVM.ConfigReload(53);
    }

    private void JoystickConfigResetBasic2RBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 54);
        GlobalVar.Main.MWVM.ConfigReload(54);
    }
}
