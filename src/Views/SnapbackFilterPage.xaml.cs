/*
 * Code-behind for a page bound to the main window's shared view model. Its left and right reset
 * buttons each send a reset command id to the device and then reload that same id.
 */
using System.Windows;
using FireBird_Config_Tool.Models;
using ModernWpf.Controls;

namespace FireBird_Config_Tool.Views;

public partial class SnapbackFilterPage : Page
{
    public SnapbackFilterPage()
    {
        //加载数据时关闭更改刷新功能,防止数据乱套
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;
        GlobalVar.CurrentSnapbackFilterPage = this;
    }

    /// <summary>
    /// 回弹过滤部分的reset
    /// </summary>
    private void JoystickConfigResetSnapbackLBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 37);
        GlobalVar.Main.MWVM.ConfigReload(37);
    }

    private void JoystickConfigResetSnapbackRBaseOnClick(object sender, RoutedEventArgs e)
    {
        // The right button uses id 38 for both the reset command and the reload, matching the 37
        // used on the left.
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 38);
        GlobalVar.Main.MWVM.ConfigReload(38);
    }
}
