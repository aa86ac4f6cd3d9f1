/*
 * Main-window handlers for loading, side navigation, settings and text reload, plus DoEvents,
 * which lets the dispatcher drain queued work during long setup. Navigation turns the selected
 * item's Tag into an index into _pageObjects and redirects a DS4 away from slot 3. It then records
 * the index in GlobalVar.CurrentPageIndex, shows that page in ContentFrame and clears the frame's
 * back stack.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FireBird_Config_Tool.Models;
using MetroRadiance.UI.Controls;
using MessageBox = System.Windows.MessageBox;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads settings, lists ports, auto-connects and starts polling once the window is shown.
            MWVM.Initialize();
        }

        private void NaviView_OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // ContentFrame can still be null if selection fires while the XAML is being built.
                if (ContentFrame == null)
                {
                    return;
                }

                var selectedItem = (ListBoxItem)NaviView.SelectedItem;
                // A missing item or a Tag that is not an integer falls back to slot 0; for
                // example, Tag "2" selects the KeyMapPage slot.
                var selectedIndex = 0;
                if (selectedItem != null
                    && selectedItem.Tag != null
                    && int.TryParse(selectedItem.Tag.ToString(), out var parsedTagIndex))
                {
                    selectedIndex = int.Parse(selectedItem.Tag.ToString());
                }

                // Keep DS4 on supported pages only.
                try
                {
                    if (MWVM != null && MWVM.IsDS4 && selectedIndex == 3)
                    {
                        // Slot 3 holds RumblePage; a DS4 is sent to slot 0 instead, and the side
                        // list is set to match.
                        selectedIndex = 0;
                        if (NaviView != null)
                        {
                            NaviView.SelectedIndex = 0;
                        }
                    }
                }
                catch
                {
                }

                // Set before navigating, so it already holds the new index while Navigate and
                // ComponentRefresh run.
                GlobalVar.CurrentPageIndex = selectedIndex;
                ContentFrame.Navigate(_pageObjects[selectedIndex]);
                GlobalVar.Main.MWVM.ComponentRefresh();
                // Removing every back entry leaves the frame with no history, so page objects are
                // not also held in its journal.
                while (ContentFrame.CanGoBack)
                {
                    ContentFrame.RemoveBackEntry();
                }
            }
            catch
            {
            }
        }

        private void ReloadPorts_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ConnectButton_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ResetButton_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void FwUpdateButton_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ReloadText_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting -1 and then the old value makes the property change twice, so logic that
            // runs on a change runs even though the final index is unchanged.
            var lengSelectIndexTmp = MWVM.LangSelectCmbIndex;
            MWVM.LangSelectCmbIndex = -1;
            MWVM.LangSelectCmbIndex = lengSelectIndexTmp;
        }

        private void DoEvents()
        {
            //  現在のDispatcherに処理中のイベントがある場合、イベントを処理する
            var frame = new DispatcherFrame();
            var dx = new DispatcherOperationCallback(obj =>
            {
                ((DispatcherFrame)obj).Continue = false;
                return null;
            });
            // The callback is queued at Background priority, below input and render, so
            // higher-priority work already waiting runs first; when it runs it ends the nested
            // frame and PushFrame returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, dx, frame);
            Dispatcher.PushFrame(frame);
        }

        //設定
        private void AppSettings_OnClick(object sender, RoutedEventArgs e)
        {
            GlobalVar.Main.MWVM.TextLangRefresh();
            var setWindow = new AppSettingWindow
            {
                Owner = this
            };
            bool? result = setWindow.ShowDialog();
            // Only an OK result (true) reapplies app text and reloads the settings file into
            // MWVM._AppSetting; the relative path is resolved against the current working
            // directory.
            if (result == true)
            {
                Util.SetAppText();
                string jsonString = File.ReadAllText("./Setting/AppSetting.json");
                MWVM._AppSetting = JsonSerializer.Deserialize<AppSetting>(jsonString);
            }
        }

        private void OptionToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An exception from the save is swallowed, so the toggle keeps its new state
                // either way.
                MWVM.SaveAppSetting();
            }
            catch
            {
            }
        }
    }
}
