/*
 * Builds the main window's language menu from the view model's LangItems and switches language
 * when an entry is clicked. Each entry stores its index in Tag and is checked when that index
 * equals LangSelectCmbIndex. Clicking sets the index, refreshes text through TextLangRefresh and
 * rebuilds the menu so the check mark moves.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        private void BuildLanguageMenu()
        {
            // Any exception while building is swallowed, leaving whatever entries were added
            // before it.
            try
            {
                if (LanguageMenu == null)
                {
                    return;
                }

                // The menu is rebuilt from scratch on each call, so old entries and their Click
                // handlers leave with the old items.
                LanguageMenu.Items.Clear();

                string[] items = MWVM.LangItems;
                for (int i = 0; i < items.Length; i++)
                {
                    var languageMenuItem = new MenuItem
                    {
                        Header = items[i],
                        IsCheckable = true,
                        IsChecked = i == MWVM.LangSelectCmbIndex,
                        Tag = i
                    };
                    languageMenuItem.Click += LanguageMenuItem_Click;
                    LanguageMenu.Items.Add(languageMenuItem);
                }
            }
            catch
            {
            }
        }

        private void LanguageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem languageMenuItem
                && languageMenuItem.Tag is int index)
            {
                MWVM.LangSelectCmbIndex = index;
                MWVM.TextLangRefresh();
                BuildLanguageMenu();
            }
        }
    }
}
