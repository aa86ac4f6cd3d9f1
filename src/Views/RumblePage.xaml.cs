/*
 * Code-behind for the rumble page. It binds to the shared main view model with config updates off
 * while the XAML loads, and registers itself as GlobalVar.CurrentRumblePage. Its reset button
 * sends ResetCommand with 45, then reloads config with the same value.
 */
using System.Windows;
using System.Windows.Controls;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.ViewModels;
using ModernWpf.Controls;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// RumblePage.xaml の相互作用ロジック
    /// </summary>
    public partial class RumblePage : ModernWpf.Controls.Page
    {
        public RumblePage()
        {
            GlobalVar.EnabledConfigUpdate = false;
            InitializeComponent();

            DataContext = GlobalVar.Main.MWVM;
            GlobalVar.EnabledConfigUpdate = true;
            GlobalVar.CurrentRumblePage = this;
        }

        private void ResetMotorBaseOnClick(object sender, RoutedEventArgs e)
        {
            ConnectionInterface.SetData(FireBirdOption.ResetCommand, 45);
            GlobalVar.Main.MWVM.ConfigReload(45);
        }
    }
}
