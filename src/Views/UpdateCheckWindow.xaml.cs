/*
 * A modal dialog that returns true from ShowDialog only through OK. Cancel closes without setting
 * DialogResult, so ShowDialog returns false. The skip check box state stays readable after
 * closing. An overlay is attached after the first render and disposed on close.
 */
using System;
using MetroRadiance.UI.Controls;
using System.Windows;
using System.Windows.Media;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// UpdateCheckWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateCheckWindow : MetroWindow
    {
        private OverlayManager? _overlayManager;

        /// <summary>
        /// GetValueOrDefault maps an indeterminate (null) check state to false.
        /// </summary>
        public bool SkipCheckBoxChecked => SkipCheckBox.IsChecked.GetValueOrDefault();

        public UpdateCheckWindow()
        {
            InitializeComponent();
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

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // If the window closes before its first render, this field is still null, which the
            // null-conditional dispose in OnClosed allows for.
            _overlayManager = new OverlayManager(this, 10, Color.FromArgb(1, 0, 0, 0));
        }

        protected override void OnClosed(EventArgs e)
        {
            _overlayManager?.Dispose();
            base.OnClosed(e);
        }
    }
}
