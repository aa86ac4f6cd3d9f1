/*
 * Loads per-language key name arrays from KeyNames JSON files and returns the array for a platform
 * and group. Every public call reads the file again. LoadWithFallback tries the full language
 * code, then the part before the first hyphen, then English. Get then walks
 * KeyNames[platform][group]. A missing file, JSON that fails to parse, or an absent key yields
 * null, and the bool overloads only choose between ja and en.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;

namespace FireBird_Config_Tool.Services
{
    /// <summary>
    /// KeyNames JSON の読み込みと言語別配列の提供をまとめるサービス。
    /// Language フォルダから直接読み込む。
    /// </summary>
    public class KeyNamesService : IKeyNamesService
    {
        /// <summary>
        /// This is the JSON shape: a top-level KeyNames object keyed by platform, each platform
        /// holding groups keyed by name, and each group an array of strings. With default
        /// JsonSerializer options the property name match is case-sensitive.
        /// </summary>
        private class KeyNamesRoot
        {
            public Dictionary<string, Dictionary<string, string[]>> KeyNames { get; set; }
        }

        private KeyNamesRoot Load(string lang)
        {
            try
            {
                // The candidate paths are checked in this order and the first existing file is
                // used. If that file fails to read or deserialize, the catch returns null without
                // trying the later candidates.
                var files = new List<string>
                {
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "KeyNames." + lang + ".json"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FireBird Config Tool", "Language", "KeyNames." + lang + ".json"),
                    Path.Combine(Directory.GetCurrentDirectory(), "FireBird Config Tool", "Language", "KeyNames." + lang + ".json"),
                    Path.Combine(Directory.GetCurrentDirectory(), "Language", "KeyNames." + lang + ".json")
                };
                foreach (var path in files)
                {
                    if (File.Exists(path))
                    {
                        var json = File.ReadAllText(path);
                        return JsonSerializer.Deserialize<KeyNamesRoot>(json);
                    }
                }
                // Null here tells LoadWithFallback to move on to the next language.
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the root, the platform or the group is missing, or when the stored
        /// array is itself null.
        /// </summary>
        private string[] Get(KeyNamesRoot root, string platform, string group)
        {
            if (root?.KeyNames != null && root.KeyNames.TryGetValue(platform, out var sections))
            {
                if (sections != null && sections.TryGetValue(group, out var arr))
                {
                    return arr;
                }
            }
            return null;
        }

        private string Normalize(string code)
        {
            // A blank code defaults to English; any other code is lowercased, so "JA-JP" looks for
            // KeyNames.ja-jp.json.
            if (string.IsNullOrWhiteSpace(code)) return "en";
            return code.ToLower();
        }

        private KeyNamesRoot LoadWithFallback(string langCode)
        {
            var norm = Normalize(langCode);
            var root = Load(norm);
            if (root != null) return root;
            // For example, "pt-BR" tries pt-br, then pt, then en. A code without a hyphen leaves
            // parts[0] equal to norm, so the same file is tried twice.
            var parts = norm.Split('-');
            root = Load(parts[0]);
            if (root != null) return root;
            // If even English is missing this returns null, and Get passes that through as null.
            return Load("en");
        }

        // 言語別 API
        public string[] GetKeyNamesList(string langCode, bool isDs4)
        {
            var root = LoadWithFallback(langCode);
            return Get(root, isDs4 ? "DS4" : "NSPro", "All");
        }

        public string[] GetKeyNamesGyro(string langCode, bool isDs4)
        {
            var root = LoadWithFallback(langCode);
            // A missing Gyro group falls back to the platform's All array; the same holds for PC
            // below.
            return Get(root, isDs4 ? "DS4" : "NSPro", "Gyro")
                   ?? Get(root, isDs4 ? "DS4" : "NSPro", "All");
        }

        public string[] GetKeyNamesPC(string langCode, bool isDs4)
        {
            var root = LoadWithFallback(langCode);
            return Get(root, isDs4 ? "DS4" : "NSPro", "PC")
                   ?? Get(root, isDs4 ? "DS4" : "NSPro", "All");
        }

        public string[] GetKeyNamesFC(string langCode)
        {
            var root = LoadWithFallback(langCode);
            // The retro console groups sit under the shared "Common" platform, with no DS4 split
            // and no All fallback.
            return Get(root, "Common", "FC");
        }

        public string[] GetKeyNamesSFC(string langCode)
        {
            var root = LoadWithFallback(langCode);
            return Get(root, "Common", "SFC");
        }

        public string[] GetKeyNamesN64(string langCode)
        {
            var root = LoadWithFallback(langCode);
            return Get(root, "Common", "N64");
        }

        public string[] GetKeyNamesNGC(string langCode)
        {
            var root = LoadWithFallback(langCode);
            return Get(root, "Common", "NGC");
        }

        public string[] GetKeyNamesList(bool isDs4, bool isJapanese)
        {
            // This overload only chooses between Japanese and English and then uses the
            // language-code path.
            return GetKeyNamesList(isJapanese ? "ja" : "en", isDs4);
        }

        public string[] GetKeyNamesGyro(bool isDs4, bool isJapanese)
        {
            return GetKeyNamesGyro(isJapanese ? "ja" : "en", isDs4);
        }

        public string[] GetKeyNamesPC(bool isDs4, bool isJapanese)
        {
            return GetKeyNamesPC(isJapanese ? "ja" : "en", isDs4);
        }

        public string[] GetKeyNamesFC(bool isJapanese)
        {
            return GetKeyNamesFC(isJapanese ? "ja" : "en");
        }

        public string[] GetKeyNamesSFC(bool isJapanese)
        {
            return GetKeyNamesSFC(isJapanese ? "ja" : "en");
        }

        public string[] GetKeyNamesN64(bool isJapanese)
        {
            return GetKeyNamesN64(isJapanese ? "ja" : "en");
        }

        public string[] GetKeyNamesNGC(bool isJapanese)
        {
            return GetKeyNamesNGC(isJapanese ? "ja" : "en");
        }
    }
}
