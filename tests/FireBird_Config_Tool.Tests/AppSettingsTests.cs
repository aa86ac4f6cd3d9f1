/*
 * Checks that ApplicationSettingsService writes the app settings to JSON and reads them back. A
 * file that lacks AutoConnect loads with AutoConnect on, and a file that cannot be parsed gives
 * the default settings, which also become CurrentSettings. The settings path is relative to the
 * current directory, so each test runs inside a fresh temporary directory that is made current for
 * the test's duration.
 */
using System;
using System.IO;
using FireBird_Config_Tool.Services;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    // The menus and AppSettingWindow reach the app settings through the view model's
    // ApplicationSettingsService, which keeps them in ./Setting/AppSetting.json.
    public class AppSettingsTests : IDisposable
    {
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string dir = Directory.CreateTempSubdirectory("appsetting").FullName;

        public AppSettingsTests()
        {
            // xUnit builds a new instance for each test, so every test starts in an empty
            // directory with no settings file.
            Directory.SetCurrentDirectory(dir);
        }

        [Fact]
        public void SavedSettingsAreLoadedAgainAndABrokenFileGivesDefaults()
        {
            new ApplicationSettingsService().SaveSettings(new AppSetting
            {
                SelectedLanguage = "ja", ThemeMode = "Light", AccentColor = "Green",
                SkipToolUpdateCheck = true, SkipFirmwareUpdateCheck = true, AutoConnect = false,
            });

            // A second service instance shows that the values come from the file, not from the
            // memory of the instance that saved them.
            var service = new ApplicationSettingsService();
            var loaded = service.LoadSettings();
            Assert.Equal(("ja", "Light", "Green"), (loaded.SelectedLanguage, loaded.ThemeMode, loaded.AccentColor));
            // The service sets LanguageIndex on load, and it maps "ja" to 1.
            Assert.Equal(1, service.LanguageIndex);
            Assert.Equal((true, true, false), (loaded.SkipToolUpdateCheck, loaded.SkipFirmwareUpdateCheck, loaded.AutoConnect));

            // A file without AutoConnect, such as the update check's first one, auto-connects.
            File.WriteAllText(Path.Combine("Setting", "AppSetting.json"), "{\"SelectedLanguage\":\"en\"}");
            Assert.True(service.LoadSettings().AutoConnect);

            File.WriteAllText(Path.Combine("Setting", "AppSetting.json"), "{ broken");
            var defaults = service.LoadSettings();
            Assert.Equal(("en", "Dark", "Red"), (defaults.SelectedLanguage, defaults.ThemeMode, defaults.AccentColor));
            Assert.Same(defaults, service.CurrentSettings);
        }

        public void Dispose()
        {
            // The working directory is process-wide, so it is put back before the temporary tree
            // is deleted.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }
    }
}
