/*
 * Shows the icon's tooltip on hover and keeps it open while the pointer is over either the icon or
 * the tooltip itself. When a tooltip is about to open, the control adopts an existing ToolTip or
 * wraps plain content in its own, makes it stay open, and hooks mouse-leave on both elements.
 * Leaving either one starts a 250 ms timer, whose tick closes the tooltip only if the pointer is
 * over neither. Unloading closes the tooltip, detaches the handlers and drops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FireBird_Config_Tool
{
    public partial class InfoIcon : UserControl
    {
        private ToolTip _attachedToolTip;
        private DispatcherTimer _tooltipCloseTimer;

        public InfoIcon()
        {
            InitializeComponent();

            AddHandler(ToolTipService.ToolTipOpeningEvent,
                       new ToolTipEventHandler(OnToolTipOpening));

            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_attachedToolTip != null)
            {
                // With StaysOpen only the timer would close it, and the timer goes below.
                _attachedToolTip.IsOpen = false;
                _attachedToolTip.Opened     -= ToolTip_OnOpened;
                _attachedToolTip.Closed     -= ToolTip_OnClosed;
                _attachedToolTip.MouseLeave -= Any_MouseLeave;
                _attachedToolTip = null;
            }
            MouseLeave -= Any_MouseLeave;

            _tooltipCloseTimer?.Stop();
            _tooltipCloseTimer = null;
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // When the ToolTip property already holds a ToolTip, WPF opens it itself, so the event
            // is left unhandled and only the stay-open behaviour is added.
            if (ToolTip is ToolTip existingTt)
            {
                EnsureToolTipBehavior(existingTt);
                _attachedToolTip = existingTt;
                return;
            }

            object content = ToolTip;
            if (content == null || content == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Reusing the ToolTip from an earlier hover keeps a single instance for this control.
            var tt = _attachedToolTip ?? new ToolTip
            {
                PlacementTarget = this,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse
            };

            tt.Content = content;
            EnsureToolTipBehavior(tt);

            _attachedToolTip = tt;
            // Marking the event handled stops WPF from opening its own tooltip next to the one
            // opened here.
            e.Handled = true;
            tt.IsOpen = true;
        }

        private void EnsureToolTipBehavior(ToolTip tt)
        {
            tt.StaysOpen = true;

            // Removing before adding keeps each handler attached once, even though this runs on
            // every opening.
            tt.Opened     -= ToolTip_OnOpened;
            tt.Closed     -= ToolTip_OnClosed;
            tt.MouseLeave -= Any_MouseLeave;

            tt.Opened     += ToolTip_OnOpened;
            tt.Closed     += ToolTip_OnClosed;
            tt.MouseLeave += Any_MouseLeave;

            MouseLeave -= Any_MouseLeave;
            MouseLeave += Any_MouseLeave;

            if (_tooltipCloseTimer == null)
            {
                _tooltipCloseTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250),
                                                         DispatcherPriority.Normal,
                                                         TooltipCloseTimer_Tick,
                                                         Dispatcher);
            }
            // Stopping here keeps a countdown left over from an earlier leave from closing the
            // newly opened tooltip.
            _tooltipCloseTimer.Stop();
        }

        private void ToolTip_OnOpened(object sender, RoutedEventArgs e) => _tooltipCloseTimer?.Stop();
        private void ToolTip_OnClosed(object sender, RoutedEventArgs e) => _tooltipCloseTimer?.Stop();

        private void Any_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stop then Start restarts the full 250 ms, so moving from the icon onto the tooltip
            // within that time keeps it open.
            _tooltipCloseTimer?.Stop();
            _tooltipCloseTimer?.Start();
        }

        private void TooltipCloseTimer_Tick(object sender, EventArgs e)
        {
            _tooltipCloseTimer?.Stop();
            var tt = _attachedToolTip;
            if (tt == null) return;

            // If the pointer has come back, nothing closes and the timer stays stopped until the
            // next leave.
            if (!IsMouseOver && !tt.IsMouseOver)
            {
                tt.IsOpen = false;
            }
        }
    }
}
