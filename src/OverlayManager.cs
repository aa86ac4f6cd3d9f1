/*
 * Frames a WPF window with four thin borderless windows placed just outside its left, right, top
 * and bottom edges, filled by default with a nearly transparent color. The strips are built once
 * the target has a window handle: at construction if it is already loaded, otherwise on its
 * SourceInitialized event. After that they follow its LocationChanged and SizeChanged events, hide
 * on minimize, reappear on restore, and are disposed when the target closes. _isOverlayActive
 * stops a second build and lets StartOverlay rebuild after Dispose.
 */
using System;
using System.Windows;
using System.Windows.Media;
using FireBird_Config_Tool.Views;

namespace FireBird_Config_Tool;

public sealed class OverlayManager : IDisposable
{
    private readonly Window _targetWindow;
    /// <summary>
    /// Null until InitializeOverlay runs, and null again after Dispose.
    /// </summary>
    private OverlayWindow _overlayLeft, _overlayRight, _overlayTop, _overlayBottom;
    private readonly double _thickness;
    private readonly Color _overlayColor;
    /// <summary>
    /// True from the end of InitializeOverlay until Dispose clears it.
    /// </summary>
    private bool _isOverlayActive;

    public OverlayManager(Window targetWindow, double thickness = 10d, Color? overlayColor = null)
    {
        _targetWindow = targetWindow ?? throw new ArgumentNullException(nameof(targetWindow));
        _thickness = thickness;
        // The default is black with an alpha of 1 out of 255.
        _overlayColor = overlayColor ?? Color.FromArgb(1, 0, 0, 0);
        if (_targetWindow.IsLoaded) InitializeOverlay();
        else _targetWindow.SourceInitialized += TargetWindowOnSourceInitialized;
    }

    private void TargetWindowOnSourceInitialized(object sender, EventArgs e)
    {
        // Unsubscribing first means the strips are built on the first initialization only.
        _targetWindow.SourceInitialized -= TargetWindowOnSourceInitialized;
        InitializeOverlay();
    }
    
    private void InitializeOverlay()
    {
        if (_isOverlayActive) return;
        _overlayLeft = CreateOverlayWindow();
        _overlayRight = CreateOverlayWindow();
        _overlayTop = CreateOverlayWindow();
        _overlayBottom = CreateOverlayWindow();
        // Positions are set before Show so the strips appear in place.
        UpdateOverlayPosition();
        _overlayLeft.Show();
        _overlayRight.Show();
        _overlayTop.Show();
        _overlayBottom.Show();
        _targetWindow.LocationChanged += TargetWindowOnLayoutChanged;
        _targetWindow.SizeChanged += TargetWindowOnLayoutChanged;
        _targetWindow.StateChanged += TargetWindowOnStateChanged;
        _targetWindow.Closed += TargetWindowOnClosed;
        _isOverlayActive = true;
    }

    private OverlayWindow CreateOverlayWindow()
    {
        return new OverlayWindow
        {
            WindowStyle      = WindowStyle.None,
            AllowsTransparency = true,
            // must have *some* alpha > 0
            Background       = new SolidColorBrush(_overlayColor),
            ShowInTaskbar    = false,
            ResizeMode       = ResizeMode.NoResize,
            IsHitTestVisible = true,
            Owner            = _targetWindow,   // so it tracks its parent’s Z order
            ShowActivated    = false
        };
    }

    private void UpdateOverlayPosition()
    {
        if (_overlayLeft == null) return;
        // Example with thickness 10 and a window at (100,50) sized 400x300: left strip at (90,40)
        // 10x320, right at (500,40) 10x320, top at (100,40) 400x10, bottom at (100,350) 400x10.
        // The side strips cover the corners.
        double left   = _targetWindow.Left;
        double top    = _targetWindow.Top;
        // ActualWidth and ActualHeight give the size as laid out, not the requested size.
        double w      = _targetWindow.ActualWidth;
        double h      = _targetWindow.ActualHeight;

        // left strip
        _overlayLeft.Left   = left - _thickness;
        _overlayLeft.Top    = top  - _thickness;
        _overlayLeft.Width  = _thickness;
        _overlayLeft.Height = h + _thickness*2;

        // right strip
        _overlayRight.Left   = left + w;
        _overlayRight.Top    = top  - _thickness;
        _overlayRight.Width  = _thickness;
        _overlayRight.Height = h + _thickness*2;

        // top strip
        _overlayTop.Left   = left;
        _overlayTop.Top    = top - _thickness;
        _overlayTop.Width  = w;
        _overlayTop.Height = _thickness;

        // bottom strip
        _overlayBottom.Left   = left;
        _overlayBottom.Top    = top + h;
        _overlayBottom.Width  = w;
        _overlayBottom.Height = _thickness;
    }

    private void TargetWindowOnLayoutChanged(object sender, EventArgs e) => UpdateOverlayPosition();
    
    private void TargetWindowOnStateChanged(object sender, EventArgs e)
    {
        if (_targetWindow.WindowState == WindowState.Minimized)
        {
            _overlayLeft.Hide();
            _overlayRight.Hide();
            _overlayTop.Hide();
            _overlayBottom.Hide();
        }
        else
        {
            _overlayLeft.Show();
            _overlayRight.Show();
            _overlayTop.Show();
            _overlayBottom.Show();
            // Repositioning after showing makes the strips match the window's bounds in its new
            // state.
            UpdateOverlayPosition();
        }
    }

    private void TargetWindowOnClosed(object sender, EventArgs e) => Dispose();

    public void StartOverlay()
    {
        // After Dispose this builds fresh strips. It does nothing while the target is not loaded.
        if (!_isOverlayActive && _targetWindow.IsLoaded) InitializeOverlay();
    }
    
    public void Dispose()
    {
        // A window whose handle never came must not build the strips after this.
        _targetWindow.SourceInitialized -= TargetWindowOnSourceInitialized;
        // Repeated calls stop here once the strips have been torn down.
        if (!_isOverlayActive) return;

        _isOverlayActive = false;
        _targetWindow.LocationChanged -= TargetWindowOnLayoutChanged;
        _targetWindow.SizeChanged     -= TargetWindowOnLayoutChanged;
        _targetWindow.StateChanged    -= TargetWindowOnStateChanged;
        _targetWindow.Closed          -= TargetWindowOnClosed;

        _overlayLeft?.Close();
        _overlayRight?.Close();
        _overlayTop?.Close();
        _overlayBottom?.Close();
        
        // With the fields cleared, UpdateOverlayPosition does nothing and StartOverlay can create
        // new strips.
        _overlayLeft = _overlayRight = _overlayTop = _overlayBottom = null;
    }
}
