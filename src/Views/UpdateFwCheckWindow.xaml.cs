/*
 * Works like the app-update dialog. OK sets DialogResult to true, and Cancel leaves it unset so
 * ShowDialog returns false. The overlay exists from the first render until the window closes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MetroRadiance.UI.Controls;

namespace FireBird_Config_Tool.Views
{
    public partial class UpdateFwCheckWindow : MetroWindow
    {
        private OverlayManager? _overlayManager;

        /// <summary>
        /// A null (indeterminate) check state counts as unchecked.
        /// </summary>
        public bool SkipCheckBoxChecked => SkipCheckBox.IsChecked.GetValueOrDefault();

        public UpdateFwCheckWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window already ends ShowDialog, and the explicit
            // Close is harmless.
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            _overlayManager = new OverlayManager(this, 10, Color.FromArgb(1, 0, 0, 0)); // near-transparent
        }

        protected override void OnClosed(EventArgs e)
        {
            _overlayManager?.Dispose();
            base.OnClosed(e);
        }
    }
}
