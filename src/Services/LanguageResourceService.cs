/*
 * Looks up string resources by key from a ResourceDictionary that is fetched lazily from a
 * provider, by default the application's resources. The dictionary is cached under a lock until
 * Refresh clears it.
 */
using System;
using System.Windows;

namespace FireBird_Config_Tool.Services
{
    public class LanguageResourceService : ILanguageResourceService
    {
        private readonly Func<ResourceDictionary> _resourceProvider;
        private readonly object _cacheLock = new object();
        private ResourceDictionary _cachedResources;

        /// <summary>
        /// The default provider reads Application.Current at call time, which gives null when no
        /// WPF application exists.
        /// </summary>
        public LanguageResourceService() : this(() => Application.Current?.Resources)
        {
        }

        public LanguageResourceService(Func<ResourceDictionary> resourceProvider)
        {
            _resourceProvider = resourceProvider ?? throw new ArgumentNullException(nameof(resourceProvider));
        }

        public string GetResource(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            lock (_cacheLock)
            {
                // リソースが初回のみキャッシュ
                if (_cachedResources == null)
                {
                    // A null result is not kept, so the provider is asked again on the next
                    // lookup.
                    _cachedResources = _resourceProvider();
                }

                if (_cachedResources == null)
                {
                    return string.Empty;
                }

                // Missing keys and null values both give an empty string; any other value is
                // converted with ToString.
                return _cachedResources.Contains(key) ? _cachedResources[key]?.ToString() ?? string.Empty : string.Empty;
            }
        }

        public void Refresh()
        {
            // After this clears the cache, the next GetResource call asks the provider again.
            lock (_cacheLock)
            {
                _cachedResources = null;
            }
        }
    }
}
