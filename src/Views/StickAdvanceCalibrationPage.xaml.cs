/*
 * Code-behind for the advanced stick settings page, which uses the main window's view model as its
 * DataContext. Each reset button sends a reset command and then reloads the same id: 4 for left
 * and 5 for right.
 */
using FireBird_Config_Tool.Models;
using System.Windows;
using System.Windows.Controls;

namespace FireBird_Config_Tool.Views;

public partial class StickAdvanceCalibrationPage : Page
{
    public StickAdvanceCalibrationPage()
    {
        //加载数据时关闭更改刷新功能,防止数据乱套
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;
        // Stores this instance globally once loading has finished, replacing any instance stored
        // there earlier.
        GlobalVar.CurrentStickAdvanceCalibrationPage = this;
    }

    /// <summary>
    /// 摇杆高级设置部分的reset
    /// </summary>
    private void JoystickConfigResetAdvancedLBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 4);
        GlobalVar.Main.MWVM.ConfigReload(4);
    }

    private void JoystickConfigResetAdvancedRBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 5);
        GlobalVar.Main.MWVM.ConfigReload(5);
    }
}
