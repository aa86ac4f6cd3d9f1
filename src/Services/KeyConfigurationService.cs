/*
 * Keeps the key-configuration selection indexes and lazily loads the configuration names from
 * application resources, choosing the Japanese or English set. The names are cached and reused
 * while every entry is non-empty; otherwise the lookup runs again.
 */
using System;
using System.Linq;
using System.ComponentModel;
using FireBird_Config_Tool.ViewModels;
using FireBird_Config_Tool.Models;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public partial class KeyConfigurationService
    {
        private int _KeyConfigSelectedIndex;
        private int _KeyConfigHostSelectedIndex;
        private string[] _KeyConfigNames = null;

        public KeyConfigurationService()
        {
        }

        private int _KeyConfigSelectCmbIndex = 0;
        private string[] GetKeyConfigNamesInternal()
        {
            // An empty array passes All, so a failed load is cached as an empty list and is not
            // retried.
            if (_KeyConfigNames != null &&
                _KeyConfigNames.All(name => !string.IsNullOrEmpty(name)))
            {
                return _KeyConfigNames;
            }

            // Chooses between the Japanese and English resource.
            string resourceName = "KeyConfigNames";
            if (!Util.IsJp())
            {
                // Here "KeyConfigNames" becomes "KeyConfigNamesEn".
                resourceName = resourceName.Replace("Names", "NamesEn");
            }

            try {
                var resource = Application.Current.FindResource(resourceName);
                if (resource != null)
                {
                    var source = (resource as string[]);
                    // ToArray copies the resource array, so the cache is not the array held by the
                    // resource dictionary.
                    _KeyConfigNames = source != null ? source.ToArray() : new string[0];
                }
                else
                {
                    _KeyConfigNames = new string[0];
                }
            } catch {
                // FindResource throws for an unknown key, so any failure leaves an empty name
                // list.
                _KeyConfigNames = new string[0];
            }
            return _KeyConfigNames;
        }
    }
}
