/*
 * Menu handlers on the main window for help links, the About dialog and the theme choice. Links go
 * through OpenUrl, which hands the address to the shell so the system's default handler opens it,
 * and shows any failure in a message box. Theme items only set one of the view model's
 * ThemeIsLight, ThemeIsDark or ThemeIsSystem flags.
 */
using System;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using FireBird_Config_Tool.ViewModels;
using ModernWpf;
using ModernWpf.Controls;
using MetroRadiance.UI.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        private void OpenManual_OnClick(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://docs.example/manual");
        }

        private void OpenDiscord_OnClick(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://discord.gg/exampleinvite");
        }

        private void FirmwareWarningManualLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (sender is Hyperlink hyperlink)
            {
                // The address comes from the hyperlink's Tag, not its NavigateUri; a blank or
                // missing Tag opens nothing.
                string url = hyperlink.Tag as string;
                if (!string.IsNullOrWhiteSpace(url))
                {
                    OpenUrl(url);
                }
            }

            // Marked handled on every path, including when no address is found, so the routed
            // event goes no further.
            e.Handled = true;
        }

        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute lets a URL be passed as FileName; without it the start would try
                // to run the URL as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The error box is owned by this window, and the exception goes no further.
                MessageBox.Show(this, ex.Message, "URL Open Error");
            }
        }

        private void About_OnClick(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as owner, so the main window is blocked until the
            // dialog closes.
            new AboutWindow
            {
                Owner = this
            }.ShowDialog();
        }

        private void ThemeLight_Click(object sender, RoutedEventArgs e)
        {
            MWVM.ThemeIsLight = true;
        }

        private void ThemeDark_Click(object sender, RoutedEventArgs e)
        {
            MWVM.ThemeIsDark = true;
        }

        private void ThemeSystem_Click(object sender, RoutedEventArgs e)
        {
            MWVM.ThemeIsSystem = true;
        }
    }
}
