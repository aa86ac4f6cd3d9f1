/*
 * Code-behind for the LED colour-map page, which binds to the shared main view model and lets the
 * user pick LED colours, apply one colour to a whole group, and send reset commands. While the
 * page is loaded it listens to ThemeService for accent changes and to the view model for
 * controller connection changes. Tab highlighting is tracked per MetroTabControl in _beforeItems:
 * the tab painted last is repainted to its default look before the newly selected tab gets the
 * accent background. Subscriptions made in OnLoaded are undone in OnUnloaded, and two flags keep
 * repeated Loaded or Unloaded events from adding or removing a handler twice.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Services;
using MetroRadiance.UI;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Linq;

// ReSharper disable once RedundantNameQualifier
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;
using MahApps.Metro.Controls;
using System.Collections.Generic;

namespace FireBird_Config_Tool.Views;

public partial class ColorMapPage
{
    /// <summary>
    /// True between SubscribeThemeService and UnsubscribeThemeService, so the accent handler is
    /// attached at most once.
    /// </summary>
    private bool _isThemeSubscribed;
    /// <summary>
    /// True while MainViewModelOnPropertyChanged is attached to the view model that was current
    /// when it was subscribed.
    /// </summary>
    private bool _isViewModelSubscribed;

    /// <summary>
    /// Holds GlobalVar.EnabledConfigUpdate false while the XAML is built and bound to the shared
    /// view model, then sets it true again before publishing the page in GlobalVar.
    /// </summary>
    public ColorMapPage()
    {
        GlobalVar.EnabledConfigUpdate = false;
        InitializeComponent();
        DataContext = GlobalVar.Main.MWVM;
        GlobalVar.EnabledConfigUpdate = true;
        GlobalVar.CurrentColorMapPage = this;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Opens the shared GlobalVar.ColorDialog; on OK the chosen A, R, G and B bytes are copied into
    /// a WPF colour on the clicked button, and on cancel the button keeps its colour.
    /// </summary>
    private void ColorPickerButton4_OnOnClicked(ColorPickerButton2.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    /// <summary>
    /// Same flow as the handler above, for the other picker button type.
    /// </summary>
    private void ColorPickerButton1_OnOnClicked(ColorPickerButton.OnClickedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        e.ColorPickerButton.CurrentColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));
    }

    /// <summary>
    /// Registers the main tab control first so that UpdateAllTabHighlights has at least that
    /// control to paint with the current accent.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        RegisterTabControl(ColorMapTabControl);
        SubscribeThemeService();
        SubscribeViewModel();
        UpdateAllTabHighlights();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnsubscribeThemeService();
        UnsubscribeViewModel();
    }

    private void SubscribeThemeService()
    {
        if (_isThemeSubscribed)
        {
            return;
        }

        ThemeService.Current.PropertyChanged += ThemeServiceOnPropertyChanged;
        _isThemeSubscribed = true;
    }

    private void UnsubscribeThemeService()
    {
        if (!_isThemeSubscribed)
        {
            return;
        }

        ThemeService.Current.PropertyChanged -= ThemeServiceOnPropertyChanged;
        _isThemeSubscribed = false;
    }

    /// <summary>
    /// Ignores every property except Accent, then queues the repaint with BeginInvoke so it runs on
    /// this page's UI thread whichever thread raised the event.
    /// </summary>
    private void ThemeServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ThemeService.Current.Accent))
        {
            return;
        }

        Dispatcher.BeginInvoke((Action)UpdateAllTabHighlights);
    }

    /// <summary>
    /// Does nothing if already subscribed or if no main view model exists yet; in the second case
    /// the flag stays false and a later Loaded can try again.
    /// </summary>
    private void SubscribeViewModel()
    {
        if (_isViewModelSubscribed)
        {
            return;
        }

        var viewModel = GlobalVar.Main?.MWVM;
        if (viewModel == null)
        {
            return;
        }

        viewModel.PropertyChanged += MainViewModelOnPropertyChanged;
        _isViewModelSubscribed = true;
    }

    /// <summary>
    /// Clears the flag even when the view model has since become null, so the next Loaded
    /// subscribes afresh.
    /// </summary>
    private void UnsubscribeViewModel()
    {
        if (!_isViewModelSubscribed)
        {
            return;
        }

        var viewModel = GlobalVar.Main?.MWVM;
        if (viewModel != null)
        {
            viewModel.PropertyChanged -= MainViewModelOnPropertyChanged;
        }

        _isViewModelSubscribed = false;
    }

    /// <summary>
    /// Reacts only to ControllerConnected changes, moving the tab selection back to the first tab
    /// when the controller is gone.
    /// </summary>
    private void MainViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainWindowViewModel.ControllerConnected))
        {
            return;
        }

        // The value is read again inside the queued action, so a reconnect that lands before the
        // action runs leaves the selection untouched.
        Dispatcher.BeginInvoke((Action)(() =>
        {
            var viewModel = GlobalVar.Main?.MWVM;
            if (viewModel is { ControllerConnected: false })
            {
                ResetTabSelection();
            }
        }));
    }

    /// <summary>
    /// Returns early when the control is missing or has no tabs, since index 0 would not exist.
    /// </summary>
    private void ResetTabSelection()
    {
        if (ColorMapTabControl == null || ColorMapTabControl.Items.Count == 0)
        {
            return;
        }

        ColorMapTabControl.SelectedIndex = 0;
        // Setting an index that is already 0 changes no selection, so the highlight is refreshed
        // here directly.
        UpdateTabHighlight(ColorMapTabControl);
    }

    /// <summary>
    /// Entry point for other code to reset the page on disconnect; registering first lets it work
    /// even if OnLoaded has not run.
    /// </summary>
    internal void HandleControllerDisconnected()
    {
        RegisterTabControl(ColorMapTabControl);
        ResetTabSelection();
    }

    /// <summary>
    /// Maps each tab control to the tab it highlighted last, or null when none is painted;
    /// UpdateTabHighlight reads and replaces each entry.
    /// </summary>
    private readonly Dictionary<MetroTabControl, MetroTabItem> _beforeItems = new();

    /// <summary>
    /// Any MetroTabControl wired to this handler is registered on its first selection change, so
    /// nested tab controls are tracked as well.
    /// </summary>
    private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var tabControl = (MetroTabControl)sender;
        RegisterTabControl(tabControl);
        UpdateTabHighlight(tabControl);
    }

    /// <summary>
    /// Adds the control with a null entry, meaning nothing is painted yet; a control already
    /// present keeps its entry.
    /// </summary>
    private void RegisterTabControl(MetroTabControl tabControl)
    {
        if (tabControl == null)
        {
            return;
        }

        if (!_beforeItems.ContainsKey(tabControl))
        {
            _beforeItems.Add(tabControl, null);
        }
    }

    private void UpdateAllTabHighlights()
    {
        // Walks a copy of the keys because UpdateTabHighlight writes to the dictionary during the
        // loop.
        foreach (var tabControl in _beforeItems.Keys.ToList())
        {
            UpdateTabHighlight(tabControl);
        }
    }

    /// <summary>
    /// Example: with tab A painted and tab B just selected, A gets a transparent background and the
    /// default foreground, B gets the accent background, and the entry becomes B.
    /// </summary>
    private void UpdateTabHighlight(MetroTabControl tabControl)
    {
        if (tabControl == null)
        {
            return;
        }

        if (!_beforeItems.ContainsKey(tabControl))
        {
            _beforeItems.Add(tabControl, null);
        }

        if (_beforeItems[tabControl] != null)
        {
            _beforeItems[tabControl].Background = System.Windows.Media.Brushes.Transparent;
            // Foreground falls back from the ForegroundBrushKey resource to the control's
            // Foreground and then to white.
            var defaultForeground = TryFindResource("ForegroundBrushKey") as System.Windows.Media.Brush
                ?? tabControl.Foreground
                ?? System.Windows.Media.Brushes.White;
            _beforeItems[tabControl].Foreground = defaultForeground;
        }

        // When the selection is not a MetroTabItem, nothing is painted and the entry becomes null,
        // so the next call restores nothing.
        if (tabControl.SelectedItem is not MetroTabItem selectedItem)
        {
            _beforeItems[tabControl] = null;
            return;
        }

        // A null accent colour leaves the selected tab transparent instead of coloured.
        if (ThemeService.Current.Accent.Color != null)
        {
            var color = ThemeService.Current.Accent.Color.Value;
            selectedItem.Background = new SolidColorBrush(color);
        }
        else
        {
            selectedItem.Background = System.Windows.Media.Brushes.Transparent;
        }

        selectedItem.Foreground = TryFindResource("TabControlSelectedForegroundBrushKey") as System.Windows.Media.Brush
            ?? System.Windows.Media.Brushes.White;

        _beforeItems[tabControl] = selectedItem;
    }

    /// <summary>
    /// Writes the picked brush to all 19 static LED colour properties with the flag off, then sends
    /// them together with one UpdateLedColors call.
    /// </summary>
    private void StaticApplyAll_OnClick(object sender, RoutedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));

        GlobalVar.EnabledConfigUpdate = false;

        GlobalVar.Main.MWVM.StaticALedColor = brush;
        GlobalVar.Main.MWVM.StaticBLedColor = brush;
        GlobalVar.Main.MWVM.StaticXLedColor = brush;
        GlobalVar.Main.MWVM.StaticYLedColor = brush;
        GlobalVar.Main.MWVM.StaticDPadLedColor = brush;
        GlobalVar.Main.MWVM.StaticLsLedColor = brush;
        GlobalVar.Main.MWVM.StaticRsLedColor = brush;
        GlobalVar.Main.MWVM.StaticPlayerLedColor1 = brush;
        GlobalVar.Main.MWVM.StaticPlayerLedColor2 = brush;
        GlobalVar.Main.MWVM.StaticPlayerLedColor3 = brush;
        GlobalVar.Main.MWVM.StaticPlayerLedColor4 = brush;
        GlobalVar.Main.MWVM.StaticHomeLedColor = brush;
        GlobalVar.Main.MWVM.StaticPlusLedColor = brush;
        GlobalVar.Main.MWVM.StaticMinusLedColor = brush;
        GlobalVar.Main.MWVM.StaticCaptureLedColor = brush;
        GlobalVar.Main.MWVM.StaticLLedColor = brush;
        GlobalVar.Main.MWVM.StaticRLedColor = brush;
        GlobalVar.Main.MWVM.StaticZLLedColor = brush;
        GlobalVar.Main.MWVM.StaticZRLedColor = brush;

        GlobalVar.EnabledConfigUpdate = true;

        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateLedColors();
    }

    /// <summary>
    /// Same pattern as StaticApplyAll_OnClick for the 19 reactive colour properties, finished by
    /// one UpdateReactiveColor call.
    /// </summary>
    private void ReactiveApplyAll_OnClick(object sender, RoutedEventArgs e)
    {
        var colorPicker = GlobalVar.ColorDialog;

        if (colorPicker.ShowDialog() != DialogResult.OK) return;

        var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorPicker.Color.A, colorPicker.Color.R, colorPicker.Color.G, colorPicker.Color.B));

        GlobalVar.EnabledConfigUpdate = false;

        GlobalVar.Main.MWVM.ReactiveALedColor = brush;
        GlobalVar.Main.MWVM.ReactiveBLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveXLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveYLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveDPadLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveLsLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveRsLedColor = brush;
        GlobalVar.Main.MWVM.ReactivePlayerLedColor1 = brush;
        GlobalVar.Main.MWVM.ReactivePlayerLedColor2 = brush;
        GlobalVar.Main.MWVM.ReactivePlayerLedColor3 = brush;
        GlobalVar.Main.MWVM.ReactivePlayerLedColor4 = brush;
        GlobalVar.Main.MWVM.ReactiveHomeLedColor = brush;
        GlobalVar.Main.MWVM.ReactivePlusLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveMinusLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveCaptureLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveLLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveRLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveZLLedColor = brush;
        GlobalVar.Main.MWVM.ReactiveZRLedColor = brush;

        GlobalVar.EnabledConfigUpdate = true;

        GlobalVar.Main.MWVM.FireBirdConfigs.UpdateReactiveColor();
    }

    /// <summary>
    /// Each reset handler sends ResetCommand with a code and then reloads the configuration with
    /// that same code.
    /// </summary>
    private void LedResetGlobalBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 39);
        GlobalVar.Main.MWVM.ConfigReload(39);
    }

    private void LedResetStaticBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 40);
        GlobalVar.Main.MWVM.ConfigReload(40);
    }

    private void LedResetSpectrumBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 41);
        GlobalVar.Main.MWVM.ConfigReload(41);
    }

    private void LedResetBreathingBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 42);
        GlobalVar.Main.MWVM.ConfigReload(42);
    }

    private void LedResetFireBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 43);
        GlobalVar.Main.MWVM.ConfigReload(43);
    }

    private void LedResetReactiveBaseOnClick(object sender, RoutedEventArgs e)
    {
        ConnectionInterface.SetData(FireBirdOption.ResetCommand, 44);
        GlobalVar.Main.MWVM.ConfigReload(44);
    }
}
