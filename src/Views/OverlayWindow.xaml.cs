/*
 * A borderless, click-through overlay window that cannot be resized or shown on the taskbar. Its
 * owner's activation makes it topmost and darkens it, and deactivation only drops the topmost
 * flag. Once its native window exists, it changes a DWM setting that governs the frame's border
 * shadow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// OverlayWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OverlayWindow : Window
    {
        public OverlayWindow()
        {
            this.InitializeComponent();
            this.WindowStyle = WindowStyle.None; // ウィンドウ枠なし
            this.AllowsTransparency = true; // ウィンドウの透過を許可する
            // Alpha 0x01 is 1/255, about 0.4% opacity, so the window starts almost invisible.
            this.Background = new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00)); // 背景を透過させる
            this.ShowInTaskbar = false; // タスクバーに表示しない
            this.ResizeMode = ResizeMode.NoResize; // サイズ調整不可
            this.IsHitTestVisible = false; // マウスイベントを透過させる

            // With zero caption, glass and resize thickness, the chrome leaves no draggable or
            // resizable edges.
            var ch = new WindowChrome()
            {
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(0),
                UseAeroCaptionButtons = false
            };

            WindowChrome.SetWindowChrome(this, ch);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The native handle exists only from this point, so the DWM call cannot run in the
            // constructor.
            this.RemoveDWMBorderShadow();
        }

        private void Owner_Activated(object sender, EventArgs e)
        {
            this.Topmost = true; // 最前面に表示する
            // Alpha 0x80 is 128/255, about 50% black. Deactivation does not reset it.
            this.Background = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
        }

        private void Owner_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = false; // 最前面表示を解除する
        }

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

        private void RemoveDWMBorderShadow()
        {
            // DWMのボーダーシャドウを削除する
            var hWnd = new WindowInteropHelper(this).Handle;

            var att = 2; // DWMWA_NCRENDERING_POLICY
            // The same variable gives both the attribute id and the value written, so 2 is sent as
            // the value.
            DwmSetWindowAttribute(hWnd, att, ref att, Marshal.SizeOf(typeof(int)));
        }
    }
}
