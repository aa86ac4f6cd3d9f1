/*
 * A WPF page that keeps a tab control in step with the view model's key-config host selection in
 * both directions, paints the selected tab in the theme accent color, and sends key-map reset
 * commands. On load it registers itself in GlobalVar, listens to view model and ThemeService
 * property changes, applies the current selection and refreshes highlights; on unload it stops
 * listening. View model changes are queued on the dispatcher and move the tab, while a user's tab
 * change writes the index back; the _isInternalSelectionChange flag keeps code-driven selections
 * from echoing back. Each reset button turns a base number and the selected index into a command
 * byte, sends it, waits briefly and reloads the mappings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using FireBird_Config_Tool.ViewModels;
using MetroRadiance.UI;
using MahApps.Metro.Controls;

namespace FireBird_Config_Tool
{
    public partial class SubKeyMapPage : Page
    {
        private MainWindowViewModel? ViewModel => DataContext as MainWindowViewModel;
        /// <summary>
        /// For each tab control, the tab that was last painted, so the next update can restore its
        /// colors before painting the newly selected tab; a null value means nothing needs
        /// restoring.
        /// </summary>
        private readonly Dictionary<MetroTabControl, MetroTabItem?> _activeHighlights = new Dictionary<MetroTabControl, MetroTabItem?>();
        /// <summary>
        /// True only while this code assigns SelectedItem, so Selector_OnSelectionChanged ignores
        /// that event instead of writing the index back to the view model.
        /// </summary>
        private bool _isInternalSelectionChange;
        /// <summary>
        /// Last selection index written from a user tab change; -1 means none, and
        /// HandleControllerDisconnected resets it to -1 so the next user selection always writes.
        /// </summary>
        private int _keyConfigHostSelectedIndex = -1;
        private bool _isThemeSubscribed;
        /// <summary>
        /// Most reset commands are base + index × 6, for example the Switch base 8 with index 2
        /// gives 20; the PS4 and PS3 bases add the index without the stride.
        /// </summary>
        private const int ResetCommandStride = 6;
        private const int ResetCommandBasePc = 7;
        private const int ResetCommandBaseSwitch = 8;
        private const int ResetCommandBaseNes = 9;
        private const int ResetCommandBaseSnes = 10;
        private const int ResetCommandBaseN64 = 11;
        private const int ResetCommandBaseNgc = 12;
        private const int ResetCommandBasePs4 = 61;
        private const int ResetCommandBasePs3 = 66;
        private const int ResetCommandDelayMilliseconds = 120;
        private const int KeyConfigReloadIndex = 52;
        /// <summary>
        /// Host id used when a tab's Tag is missing or is not an integer.
        /// </summary>
        private const int DefaultHostId = 5;


        public SubKeyMapPage()
        {
			// The flag is false only while the XAML is built and the DataContext is assigned, and
			// is set back to true before any event handlers are attached.
			GlobalVar.EnabledConfigUpdate = false;
            InitializeComponent();
            DataContext = GlobalVar.Main.MWVM;
            GlobalVar.EnabledConfigUpdate = true;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            GlobalVar.CurrentSubKeyMapPage = this;
            // Attaching comes before the selection is applied, and the highlights are refreshed
            // last so they paint the tab that is selected at that point.
            AttachViewModel();
            ApplyViewModelSelection();
            SubscribeThemeService();
            UpdateAllHighlights();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DetachViewModel();
            UnsubscribeThemeService();
            // The global reference is cleared only if it still points at this page, so a page that
            // loaded later keeps its registration.
            if (ReferenceEquals(GlobalVar.CurrentSubKeyMapPage, this))
            {
                GlobalVar.CurrentSubKeyMapPage = null;
            }
        }

        private void AttachViewModel()
        {
            // Detaching first means a second Loaded event cannot attach the handler twice;
            // removing a handler that was never added has no effect.
            DetachViewModel();
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        private void DetachViewModel()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }
        }

        private void SubscribeThemeService()
        {
            // The flag prevents a second subscription when Loaded fires again without an Unloaded
            // in between.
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

        private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.KeyConfigHostSelectedIndex) ||
                e.PropertyName == nameof(MainWindowViewModel.IsDS4))
            {
                // The selection is applied later through the dispatcher, not inside the
                // property-change notification itself.
                Dispatcher.BeginInvoke(new Action(ApplyViewModelSelection));
            }
        }

        private void ThemeServiceOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ThemeService.Accent))
            {
                Dispatcher.BeginInvoke(new Action(UpdateAllHighlights));
            }
        }

        private void UpdateAllHighlights()
        {
            // The keys are copied to a list first because each UpdateHighlight call writes back
            // into the dictionary.
            foreach (var tabControl in _activeHighlights.Keys.ToList())
            {
                UpdateHighlight(tabControl);
            }
            // On the first load the host tab control has no entry yet, so it is painted here once.
            if (HostTabControl != null && !_activeHighlights.ContainsKey(HostTabControl))
            {
                UpdateHighlight(HostTabControl);
            }
        }

        private void ApplyViewModelSelection()
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The stored index is clamped for the current DS4 mode and then mapped to a host id;
            // if no visible tab carries that id, the first visible tab is used.
            int hostId = KeyConfigurationHostOrder.GetHostIndex(
                KeyConfigurationHostOrder.ClampSelectionIndex(viewModel.KeyConfigHostSelectedIndex, viewModel.IsDS4),
                viewModel.IsDS4);
            var tabItem = FindTabByHostId(hostId) ?? GetVisibleTabs().FirstOrDefault();
            if (tabItem == null)
            {
                return;
            }

            // Setting the flag inside try/finally ensures it is cleared even if the assignment
            // throws, so later user selections are not ignored.
            if (!Equals(HostTabControl.SelectedItem, tabItem))
            {
                try
                {
                    _isInternalSelectionChange = true;
                    HostTabControl.SelectedItem = tabItem;
                }
                finally
                {
                    _isInternalSelectionChange = false;
                }
            }
            UpdateHighlight(HostTabControl);
        }


        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (_isInternalSelectionChange)
			{
				return;
			}

			// Events from another sender type, a non-tab item, or a missing view model are
			// ignored.
			if (sender is not MetroTabControl tabControl ||
				tabControl.SelectedItem is not MetroTabItem tabItem ||
				ViewModel is not MainWindowViewModel viewModel)
			{
				return;
			}

			// The tab's Tag gives a host id, which is turned into a selection index that depends
			// on whether DS4 mode is on.
			int newIndex = KeyConfigurationHostOrder.GetSelectionIndexByHost(ResolveHostId(tabItem), viewModel.IsDS4);
			// A write is skipped only when both the cache and the view model already hold the index;
			// a reset while another profile's page was loaded changes the view model alone.
			if (_keyConfigHostSelectedIndex != newIndex || viewModel.KeyConfigHostSelectedIndex != newIndex)
			{
				_keyConfigHostSelectedIndex = newIndex;
				viewModel.KeyConfigHostSelectedIndex = newIndex;
			}

			// Highlighting the tab control that raised the event covers nested tab controls as
			// well as the host one.
			UpdateHighlight(tabControl);
		}

        private MetroTabItem? FindTabByHostId(int hostId)
        {
            return GetVisibleTabs().FirstOrDefault(item => ResolveHostId(item) == hostId);
        }

        private List<MetroTabItem> GetVisibleTabs()
        {
            // Hidden tabs are skipped; if HostTabControl is null the list is empty, so callers
            // using FirstOrDefault get null.
            return HostTabControl?.Items.OfType<MetroTabItem>()
                .Where(item => item.Visibility == Visibility.Visible)
                .ToList()
                ?? new List<MetroTabItem>();
        }

        /// <summary>
        /// A Tag that is an int, or a string such as "3", is normalized through
        /// KeyConfigurationHostOrder; a null or non-numeric Tag yields 5.
        /// </summary>
        private static int ResolveHostId(MetroTabItem? tabItem)
        {
            if (tabItem?.Tag == null)
            {
                return DefaultHostId;
            }

            if (tabItem.Tag is int intValue)
            {
                return KeyConfigurationHostOrder.NormalizeHostIndex(intValue);
            }

            if (int.TryParse(tabItem.Tag.ToString(), out int parsed))
            {
                return KeyConfigurationHostOrder.NormalizeHostIndex(parsed);
            }

            return DefaultHostId;
        }

        /// <summary>
        /// The previous tab goes back to a transparent background and the theme foreground before
        /// the current tab gets the accent color; if the accent has no color, the current tab gets
        /// the plain colors instead.
        /// </summary>
        private void UpdateHighlight(MetroTabControl? tabControl)
        {
            if (tabControl == null)
            {
                return;
            }

            // 前回ハイライトを解除
            if (_activeHighlights.TryGetValue(tabControl, out var prevTab) && prevTab != null)
            {
                prevTab.Background = Brushes.Transparent;
                prevTab.Foreground = TryFindResource("ForegroundBrushKey") as Brush ?? tabControl.Foreground;
            }

            // 現在のタブに適用
            var current = tabControl.SelectedItem as MetroTabItem;
            if (current != null)
            {
                var accentColor = ThemeService.Current.Accent.Color;
                if (accentColor.HasValue)
                {
                    var brush = new SolidColorBrush(accentColor.Value);
                    current.Background = brush;
                    current.Foreground = TryFindResource("TabControlSelectedForegroundBrushKey") as Brush ?? Brushes.White;
                }
                else
                {
                    current.Background = Brushes.Transparent;
                    current.Foreground = TryFindResource("ForegroundBrushKey") as Brush ?? tabControl.Foreground;
                }
            }

            // The entry is stored even when no tab is selected, so the next call has nothing stale
            // to restore.
            _activeHighlights[tabControl] = current;
        }

        /// <summary>
        /// Moves the host tab control back to its first visible tab without touching the view
        /// model, and clears the cached index.
        /// </summary>
        internal void HandleControllerDisconnected()
        {
            _keyConfigHostSelectedIndex = -1;
            if (HostTabControl == null)
            {
                return;
            }

            var tabItem = GetVisibleTabs().FirstOrDefault();
            if (tabItem == null)
            {
                return;
            }

            try
            {
                _isInternalSelectionChange = true;
                HostTabControl.SelectedItem = tabItem;
            }
            finally
            {
                _isInternalSelectionChange = false;
            }

            UpdateHighlight(HostTabControl);
        }

        /// <summary>
        /// Each reset button passes its own base number; the handlers are async void because they
        /// are event handlers.
        /// </summary>
        private async void ButtonmapResetPcBaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBasePc);
        }

        private async void ButtonmapResetSwitchBaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBaseSwitch);
        }

        private async void ButtonmapResetFcBaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBaseNes);
        }

        private async void ButtonmapResetSfcBaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBaseSnes);
        }

        private async void ButtonmapResetN64BaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBaseN64);
        }

        private async void ButtonmapResetNgcBaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBaseNgc);
        }

        private async void ButtonmapResetPs4BaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBasePs4);
        }

        private async void ButtonmapResetPs3BaseOnClick(object sender, RoutedEventArgs e)
        {
            await SendResetCommandAsync(ResetCommandBasePs3);
        }

        private async Task SendResetCommandAsync(int baseCommand)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // KeyConfigSelectedIndex is used here, not KeyConfigHostSelectedIndex; a negative
            // value means nothing is selected, so no command is sent.
            int hostIndex = viewModel.KeyConfigSelectedIndex;
            if (hostIndex < 0)
            {
                return;
            }

            // For example, the NES base 9 with index 1 gives 15, while the PS4 base 61 with index
            // 1 gives 62.
            byte resetCommand = (baseCommand == ResetCommandBasePs4 || baseCommand == ResetCommandBasePs3)
                ? (byte)(baseCommand + hostIndex)
                : (byte)(baseCommand + hostIndex * ResetCommandStride);
            // The reload runs after the command, and the device's time to apply it, so the page
            // shows the restored defaults.
            ConnectionInterface.SetData(FireBirdOption.ResetCommand, resetCommand);
            await Task.Delay(ResetCommandDelayMilliseconds);
            ReloadKeyMappings(viewModel);
        }

        private static void ReloadKeyMappings(MainWindowViewModel? viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            // The configuration is reloaded with index 52 first, and both the key-map and gyro
            // key-map views are then refreshed from it.
            viewModel.ConfigReload(KeyConfigReloadIndex);
            viewModel.KeyMapViewUpdate();
            viewModel.GyroKeyMapViewUpdate();
        }
    }
}
