using System;
using System.Linq;
using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// Holds the profile, host and combo selection. Every accepted profile or host change raises
    /// "KeyMapUpdated", which the view model handles as a redraw request rather than a property.
    /// </summary>
    public class KeyConfigurationService : IKeyConfigurationService
    {
        private int _KeyConfigSelectedIndex;
        private int _KeyConfigHostSelectedIndex;
        private string[] _KeyConfigNames = null;

        public KeyConfigurationService()
        {
        }

        public int KeyConfigSelectedIndex
        {
            get { return _KeyConfigSelectedIndex; }
            set { 
                if (value != -1)
                {
                    // Clamped to 0-4 here, regardless of how many pages the view model keeps.
                    // Notifications fire even when the value is unchanged.
                    var clampedValue = Math.Max(0, Math.Min(4, value));
                    _KeyConfigSelectedIndex = clampedValue;
                    // We trigger a property changed to let VM know the selection changed
                    OnPropertyChanged(nameof(KeyConfigSelectedIndex));
                    OnPropertyChanged("KeyMapUpdated");
                }
            }
        }

        public int KeyConfigHostSelectedIndex
        {
            get { return _KeyConfigHostSelectedIndex; }
            set {
                if (value != -1)
                {
                    // Without a main view model, the clamp assumes Nintendo mode.
                    var sanitized = KeyConfigurationHostOrder.ClampSelectionIndex(
                        value,
                        MainWindowViewModel.Instance?.UIStateManagementService?.IsDS4 ?? false);
                    _KeyConfigHostSelectedIndex = sanitized;
                    OnPropertyChanged(nameof(KeyConfigHostSelectedIndex));
                    OnPropertyChanged("KeyMapUpdated");
                }
            }
        }

        private int _KeyConfigSelectCmbIndex = 0;
        public int KeyConfigSelectCmbIndex
        {
            get { return _KeyConfigSelectCmbIndex; }
            set
            {
                // No clamping, no -1 filter and no equality check.
                _KeyConfigSelectCmbIndex = value;
                OnPropertyChanged(nameof(KeyConfigSelectCmbIndex));
            }
        }

        public string[] KeyConfigNames
        {
            get
            {
                return GetKeyConfigNamesInternal();
            }
        }

        /// <summary>
        /// The cached list is reused only while every entry is non-empty. An empty array also
        /// passes that test, since All is true for no elements, so an empty result is cached and
        /// not retried.
        /// </summary>
        private string[] GetKeyConfigNamesInternal()
        {
            if (_KeyConfigNames != null &&
                _KeyConfigNames.All(name => !string.IsNullOrEmpty(name)))
            {
                return _KeyConfigNames;
            }

            // Sets the shared LangExtension culture as a side effect before choosing between the
            // Japanese and English resource.
            LangExtension.cultureInfo = System.Globalization.CultureInfo.CurrentCulture; 
            string resourceName = "KeyConfigNames";
            if (!Util.IsJp())
            {
                // Turns "KeyConfigNames" into "KeyConfigNamesEn".
                resourceName = resourceName.Replace("Names", "NamesEn");
            }

            try {
                // FindResource throws when the key is missing, and Application.Current can be
                // null; both end in an empty list.
                var resource = Application.Current.FindResource(resourceName);
                if (resource != null)
                {
                    var source = (resource as string[]);
                    // Copied so later edits to the cache cannot touch the resource array. A
                    // resource of another type yields an empty list.
                    _KeyConfigNames = source != null ? source.ToArray() : new string[0];
                }
                else
                {
                    _KeyConfigNames = new string[0];
                }
            } catch {
                _KeyConfigNames = new string[0];
            }
            return _KeyConfigNames;
        }


        /// <summary>
        /// Writes the fields directly, bypassing the setters' -1 filter and clamp, then raises each
        /// name and one KeyMapUpdated. The combo index is raised but not changed.
        /// </summary>
        public void ResetSelectionState()
        {
            _KeyConfigSelectedIndex = 0;
            _KeyConfigHostSelectedIndex = 0;
            OnPropertyChanged(nameof(KeyConfigSelectedIndex));
            OnPropertyChanged(nameof(KeyConfigHostSelectedIndex));
            OnPropertyChanged(nameof(KeyConfigSelectCmbIndex));
            OnPropertyChanged("KeyMapUpdated");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
