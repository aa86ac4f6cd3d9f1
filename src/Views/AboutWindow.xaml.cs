/*
 * Code-behind for a modal About dialog. The constructor binds to the main window's view model when
 * it exists, picks a logo for the current theme and fills in the version text. Button handlers
 * either open fixed web addresses through the shared OpenUrl helper or close the dialog with a
 * true result.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using FireBird_Config_Tool.Models;
using ModernWpf;

namespace FireBird_Config_Tool.Views
{
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            // 直接 GlobalVar.Main を参照する。
            if (GlobalVar.Main?.MWVM != null)
            {
                // Left unset when the main window or its view model is null, so bindings in the
                // dialog then have no source.
                DataContext = GlobalVar.Main.MWVM;
            }

            SetLogoByTheme();
            VersionText.Text = GetVersionString();
        }

        private void SetLogoByTheme()
        {
            try
            {
                var theme = ThemeManager.Current?.ApplicationTheme;
                // 初期値は Dark ロゴ（黒背景向け）
                var uri = new Uri("pack://application:,,,/fb_logo_dark.png");
                // Only an explicit Light theme swaps the logo; a null ThemeManager or theme keeps
                // the dark image.
                if (theme == ApplicationTheme.Light)
                {
                    uri = new Uri("pack://application:,,,/fb_logo_light.png");
                }
                LogoImage.Source = new BitmapImage(uri);
            }
            catch
            {
                // ロゴ取得に失敗しても About ダイアログ自体は表示する
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            OpenUrl(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink from navigating by itself, since
            // OpenUrl has already opened the address.
            e.Handled = true;
        }

        private string GetVersionString()
        {
            try
            {
                // D3 pads to at least three digits, and the first three characters become
                // major.minor, so 123 gives "Version : 1.23" and 7 becomes "005", shown as 0.05.
                var tmpver = FireBird_Config_Tool.Models.GlobalVar.ToolVersion.ToString("D3");
                return $"Version : {tmpver[0]}.{tmpver[1]}{tmpver[2]}";
            }
            catch
            {
                return "Version :";
            }
        }

        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute hands the address to the shell's default handler; any failure
                // shows in a message box owned by this dialog instead of propagating.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "URL Open Error");
            }
        }

        private void AboutManual_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://manual.example/entry/2023/12/19/024328");
        }

        private void AboutDiscord_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://discord.gg/ExampleInvite");
        }

        private void AboutOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
