/*
 * Window lifecycle overrides for the main window. An OverlayManager is created once content has
 * first rendered and is disposed on close, after which closing hands over to the view model's
 * FormCloseEvent. Activation changes set MWVM.AppFocus, and FixDpi resets the layout scale to 1:1
 * with high-quality bitmap scaling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FireBird_Config_Tool.ViewModels;
using MetroRadiance.UI.Controls;
using MessageBox = System.Windows.MessageBox;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private OverlayManager _overlayManager;

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e); // 基底クラスのOnContentRenderedを呼び出し
            // Built after the first render, when the window's content exists; OnClosed uses ?.
            // because closing can happen without this having run.
            _overlayManager = new OverlayManager(
                this,
                10,
                Color.FromArgb(1, 0, 0, 0));
        }

        protected override void OnClosed(EventArgs e)
        {
            // The overlay is disposed before the base close logic and before the view model shuts
            // down.
            _overlayManager?.Dispose();
            base.OnClosed(e);
            // Stops the device loops, closes the port and ends the process.
            MWVM?.FormCloseEvent();
        }

        // Live stick polling runs fast only while the window has focus (MWVM.AppFocus).
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The null check makes activation changes do nothing while no view model is set.
            if (MWVM != null) MWVM.AppFocus = true;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (MWVM != null) MWVM.AppFocus = false;
        }

        private void FixDpi()
        {
            var transform = new ScaleTransform(1.0, 1.0);
            LayoutTransform = transform;
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(this, System.Windows.Media.BitmapScalingMode.HighQuality);
        }
    }
}
