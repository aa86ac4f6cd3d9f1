/*
 * Code-behind for the key-mapping page. It binds to the shared main view model, fills five frames
 * with their own SubKeyMapPage, and keeps the selected tab of each registered MetroTabControl
 * painted in the theme accent colour. _beforeItems remembers the item last painted for each tab
 * control, so the next change can unpaint it. Subscriptions to ThemeService and the view model are
 * made on Loaded and dropped on Unloaded. An accent change repaints every registered tab control,
 * and a controller disconnect returns the key-map tabs to the first tab. Tab selection is written
 * to the view model as KeyConfigSelectedIndex, shifted down by one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.ViewModels;
using MahApps.Metro.Controls;
using ModernWpf.Controls;
using MetroRadiance.UI;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// KeyMapPage.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyMapPage : ModernWpf.Controls.Page
    {
        /// <summary>
        /// For each tab control, the MetroTabItem currently painted as selected, or null when none
        /// is; keys are added by RegisterTabControl or UpdateTabHighlight and never removed.
        /// </summary>
        private readonly Dictionary<MetroTabControl, MetroTabItem> _beforeItems = new Dictionary<MetroTabControl, MetroTabItem>();
        /// <summary>
        /// These two guards make repeated Loaded events attach each handler once, and make Unloaded
        /// detach only what was attached.
        /// </summary>
        private bool _isThemeSubscribed;
        private bool _isViewModelSubscribed;

        /// <summary>
        /// Last value sent to KeyConfigSelectedIndex, already shifted by one; -1 stands for the
        /// first tab.
        /// </summary>
        private int _mwvm_KeyConfigSelectedIndex = -1;

        public KeyMapPage()
        {
            // The flag stays false while the XAML loads and the view model becomes DataContext, so
            // anything reading it during initial binding sees updates off; it is switched back on
            // afterwards.
            GlobalVar.EnabledConfigUpdate = false;
            InitializeComponent();

            // GlobalVar.Main must already be assigned when this page is constructed, or this line
            // throws.
            DataContext = GlobalVar.Main.MWVM;
            GlobalVar.EnabledConfigUpdate = true;
            GlobalVar.CurrentKeyMapPage = this;

            // Each frame gets its own SubKeyMapPage instance; none of the five is shared.
            KeyMapFrame.Navigate(new SubKeyMapPage());
            KeyMapFrame2.Navigate(new SubKeyMapPage());
            KeyMapFrame3.Navigate(new SubKeyMapPage());
            KeyMapFrame4.Navigate(new SubKeyMapPage());
            KeyMapFrame5.Navigate(new SubKeyMapPage());

            // Subscribing waits for Loaded so handlers exist only while the page is in the visual
            // tree; navigating away raises Unloaded and drops them, and coming back raises Loaded
            // again.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The main tab control is registered first so UpdateAllTabHighlights paints it even
            // before any selection change.
            RegisterTabControl(KeyMapTabControl);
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

        private void ThemeServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only accent changes matter here; other theme properties leave the tab brushes as
            // they are.
            if (e.PropertyName != nameof(ThemeService.Current.Accent))
            {
                return;
            }

            // Queued on the page's dispatcher so brushes are changed on the UI thread, whichever
            // thread raised the event.
            Dispatcher.BeginInvoke(new Action(UpdateAllTabHighlights));
        }

        private void SubscribeViewModel()
        {
            if (_isViewModelSubscribed)
            {
                return;
            }

            // With no main window or view model yet, the flag stays false and a later Loaded tries
            // again.
            MainWindowViewModel viewModel = GlobalVar.Main?.MWVM;
            if (viewModel == null)
            {
                return;
            }

            viewModel.PropertyChanged += MainViewModelOnPropertyChanged;
            _isViewModelSubscribed = true;
        }

        private void UnsubscribeViewModel()
        {
            if (!_isViewModelSubscribed)
            {
                return;
            }

            MainWindowViewModel viewModel = GlobalVar.Main?.MWVM;
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= MainViewModelOnPropertyChanged;
            }

            // The flag is cleared even when the view model is gone, so a later SubscribeViewModel
            // can attach afresh.
            _isViewModelSubscribed = false;
        }

        private void MainViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainWindowViewModel.ControllerConnected))
            {
                return;
            }

            // ControllerConnected is read again when the queued action runs, so a reconnect before
            // then means no reset.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindowViewModel viewModel = GlobalVar.Main?.MWVM;
                if (viewModel != null && !viewModel.ControllerConnected)
                {
                    ResetTabSelection();
                }
            }));
        }

        private void ResetTabSelection()
        {
            if (KeyMapTabControl == null || KeyMapTabControl.Items.Count == 0)
            {
                return;
            }

            // Clearing the cache to -1 first means that, if the SelectionChanged handler runs for
            // this change, tab 0 maps to -1, matches the cache and only repaints. The explicit
            // repaint below covers the case where tab 0 was already selected and no event fires.
            _mwvm_KeyConfigSelectedIndex = -1;
            KeyMapTabControl.SelectedIndex = 0;
            UpdateTabHighlight(KeyMapTabControl);
        }

        /// <summary>
        /// Same reset as a disconnect seen through the view model, but callable directly; it does
        /// nothing while the tab control has no items.
        /// </summary>
        internal void HandleControllerDisconnected()
        {
            RegisterTabControl(KeyMapTabControl);
            ResetTabSelection();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MetroTabControl tabControl = (MetroTabControl)sender;
            RegisterTabControl(tabControl);

            var selectPage = tabControl.SelectedIndex;
            // Tab positions map to the view model index minus one: tab 0 gives -1 and tab 3 gives
            // 2. When that equals the cached value, only the highlight is refreshed and the view
            // model is not written again.
            if (_mwvm_KeyConfigSelectedIndex == selectPage - 1)
            {
                UpdateTabHighlight(tabControl);
                return;
            }

            _mwvm_KeyConfigSelectedIndex = selectPage - 1;
            GlobalVar.Main.MWVM.KeyConfigSelectedIndex = selectPage - 1;
            UpdateTabHighlight(tabControl);
        }

        private void RegisterTabControl(MetroTabControl tabControl)
        {
            if (tabControl == null)
            {
                return;
            }

            // A new control starts with null, meaning nothing is painted yet; an existing entry is
            // left alone so its painted item is not forgotten.
            if (!_beforeItems.ContainsKey(tabControl))
            {
                _beforeItems.Add(tabControl, null);
            }
        }

        private void UpdateAllTabHighlights()
        {
            // Iterates over a copy of the keys because UpdateTabHighlight writes values back into
            // the dictionary.
            foreach (MetroTabControl existingTabControl in _beforeItems.Keys.ToList())
            {
                UpdateTabHighlight(existingTabControl);
            }
        }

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

            // Reset the previously highlighted page.
            if (_beforeItems[tabControl] != null)
            {
                _beforeItems[tabControl].Background = Brushes.Transparent;
                // The unpainted item takes the ForegroundBrushKey resource if found, else the tab
                // control's Foreground, else white.
                Brush foreground = TryFindResource("ForegroundBrushKey") as Brush
                                   ?? tabControl.Foreground
                                   ?? Brushes.White;
                _beforeItems[tabControl].Foreground = foreground;
            }

            // Highlight the newly selected page.
            var item = tabControl.SelectedItem as MetroTabItem;
            if (item == null)
            {
                // With nothing selected the record is cleared, so the next call has nothing to
                // unpaint.
                _beforeItems[tabControl] = null;
                return;
            }

            // Without an accent colour the selected tab gets no fill and stands out only by its
            // foreground brush.
            if (ThemeService.Current.Accent.Color.HasValue)
            {
                var color = ThemeService.Current.Accent.Color.Value;
                var hitBrush = new SolidColorBrush(color);
                item.Background = hitBrush;
            }
            else
            {
                item.Background = Brushes.Transparent;
            }

            item.Foreground = TryFindResource("TabControlSelectedForegroundBrushKey") as Brush
                              ?? Brushes.White;
            // Remembered so the next call can restore this item's brushes.
            _beforeItems[tabControl] = item;
        }

        private void ButtonmapResetGlobalBaseOnClick(object sender, RoutedEventArgs e)
        {
            // The reset command goes to the device first, then the view model reloads config with
            // the same value.
            ConnectionInterface.SetData(FireBirdOption.ResetCommand, 6);
            GlobalVar.Main.MWVM.ConfigReload(6);
        }

        private void ButtonmapResetAllOnClick(object sender, RoutedEventArgs e)
        {
            // Same two steps as the button above, with 52 passed to both calls.
            ConnectionInterface.SetData(FireBirdOption.ResetCommand, 52);
            GlobalVar.Main.MWVM.ConfigReload(52);
        }
    }
}
