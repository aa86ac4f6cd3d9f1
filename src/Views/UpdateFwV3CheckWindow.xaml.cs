/*
 * A modal dialog bound to the main window's view model when one exists, returning true from
 * ShowDialog only through OK. Hyperlink navigation goes through a handler that picks a URL and
 * opens it with the shell. The overlay follows the render-then-dispose lifecycle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MetroRadiance.UI.Controls;
using FireBird_Config_Tool.Models;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Documents; // For Hyperlink

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// UpdateFwV3CheckWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateFwV3CheckWindow : MetroWindow
    {
        private OverlayManager? _overlayManager;

        public UpdateFwV3CheckWindow()
        {
            InitializeComponent();

            // Without a main view model, DataContext is not assigned here.
            if (GlobalVar.Main?.MWVM != null)
            {
                this.DataContext = GlobalVar.Main.MWVM;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BrowserToolLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string? url = e.Uri?.AbsoluteUri;
            // A non-blank string Tag overrides the NavigateUri; a blank or non-string Tag keeps
            // the Uri's absolute form.
            if (sender is Hyperlink hy && hy.Tag is string tagUrl && !string.IsNullOrWhiteSpace(tagUrl))
            {
                url = tagUrl;
            }
            if (!string.IsNullOrWhiteSpace(url))
            {
                OpenUrl(url);
            }
            // Marked handled even when no URL was found, so no further navigation handling runs.
            e.Handled = true;
        }

        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute lets the shell open the URL with its default handler.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Launch failures are shown in a message box instead of propagating.
                MessageBox.Show(this, ex.Message, "URL Open Error");
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            _overlayManager = new OverlayManager(this, 10, Color.FromArgb(1, 0, 0, 0));
        }

        protected override void OnClosed(EventArgs e)
        {
            _overlayManager?.Dispose();
            base.OnClosed(e);
        }
    }
}
