/*
 * Tests for the stick geometry helpers, the mapping between key-configuration tabs and host
 * indexes, the host-selection change notice on a profile switch, and the lookup of key-name files.
 * Each class calls the program's static helpers or services directly and checks values worked out
 * by hand. KeyNamesServiceTests is the only class with state: it moves the process working
 * directory into a fresh temporary folder for each test and moves it back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FireBird_Config_Tool.Models;
using FireBird_Config_Tool.Services;
using Xunit;

namespace FireBird_Config_Tool.Tests
{
    public class StickMathsTests
    {
        // The view model rebuilds a stick position as x = -Sin(angle) * d, y = Cos(angle) * d
        // around the centre; CalcAngle must give that angle back, in [0, 360).
        [Theory]
        [InlineData(45.0)]  // towards -X
        [InlineData(270.0)] // Atan2 gives -90: wrapped into [0, 360)
        public void CalcAngleIsMeasuredFromTheYAxis(double angle)
        {
            // At 45°, x = -707.1 and y = 707.1; the angle must come back to 9 decimal places.
            double rad = angle * Math.PI / 180, d = 1000;
            Assert.Equal(angle, Util.CalcAngle(-Math.Sin(rad) * d, Math.Cos(rad) * d), 9);
        }

        // Calibration bins angle / 11.25 into 32 sectors: 360 itself would be sector 32.
        [Fact]
        public void CalcAngleNeverReaches360()
        {
            // A tiny positive x puts the point just below 0°. Wrapping it by adding 360 would
            // round to exactly 360.0 in double, so the result must be 0.
            Assert.Equal(0.0, Util.CalcAngle(1e-20, 1));
        }

        [Fact]
        public void CalcDistanceFromCentre()
        {
            // The offsets are 300 and -400 from the 0x800 centre, a 3-4-5 triangle, so the
            // distance is 500.
            Assert.Equal(500.0, Util.CalcDistance(0x800, 0x800, 0x800 + 300, 0x800 - 400), 9);
        }

        // Thresholds are {step-2 extreme, neutral, opposite extreme}, whichever way the raw value ran.
        [Theory]
        [InlineData(3950u, 2050u, 150u, 2050u, 0x800u)]
        [InlineData(3950u, 2050u, 150u, 3950u, 0xFFFu)]
        [InlineData(3950u, 2050u, 150u, 150u, 0u)]
        [InlineData(3950u, 2050u, 150u, 4095u, 0xFFFu)] // past the range: clamped
        [InlineData(150u, 2050u, 3950u, 150u, 0xFFFu)]  // raw fell in step 2
        [InlineData(150u, 2050u, 3950u, 3000u, 0x400u)]
        public void CalcStickMapsThresholdsOntoTwelveBits(uint first, uint neutral, uint last, uint raw, uint expected)
        {
            // With {150, 2050, 3950}, raw 3000 is 950 of the 1900 steps from neutral towards 3950.
            // That is halfway, so the result is 0x800 - 0x400 = 0x400, and output falls as raw
            // rises.
            Assert.Equal(expected, Util.CalcStick(new[] { first, neutral, last }, raw));
        }
    }

    public class KeyConfigurationHostOrderTests
    {
        /// <summary>
        /// Without DS4, tab 1 is host 0, tab 9 clamps to host 7 and tab -1 to host 5. DS4 tabs 0 to
        /// 3 list hosts 5, 6, 7, 0.
        /// </summary>
        [Theory]
        [InlineData(1, false, 0)]
        [InlineData(9, false, 7)]  // clamped to the last tab
        [InlineData(-1, false, 5)] // clamped to the first tab
        [InlineData(1, true, 6)]   // DS4 offers hosts 5, 6, 7, 0
        [InlineData(4, true, 0)]
        public void TabSelectsHost(int tab, bool isDs4, int host)
        {
            Assert.Equal(host, KeyConfigurationHostOrder.GetHostIndex(tab, isDs4));
        }

        /// <summary>
        /// Inverse lookup: a DS4 host outside the 5, 6, 7, 0 list falls back to tab 0.
        /// </summary>
        [Theory]
        [InlineData(1, false, 5)]
        [InlineData(0, true, 3)]
        [InlineData(3, true, 0)]   // not a DS4 host: first tab
        public void HostSelectsTab(int host, bool isDs4, int tab)
        {
            Assert.Equal(tab, KeyConfigurationHostOrder.GetSelectionIndexByHost(host, isDs4));
        }
    }

    public class KeyConfigurationServiceTests
    {
        // Each profile remembers its own host tab, so switching profile changes the host shown.
        [Fact]
        public void ProfileSwitchAnnouncesTheHostSelection()
        {
            var service = new KeyConfigurationService();
            var raised = new List<string>();
            service.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            service.KeyConfigSelectedIndex = 2;

            // Only the presence of the notice is checked, not its order or how many others were
            // raised.
            Assert.Contains(nameof(KeyConfigurationService.KeyConfigHostSelectedIndex), raised);
        }
    }

    // KeyNamesService reads Language/KeyNames.<lang>.json beside the exe, else under the
    // working directory; a language falls back to its prefix, then to English.
    public class KeyNamesServiceTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes directory, so that Dispose can restore it.
        /// </summary>
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private readonly string dir = Directory.CreateTempSubdirectory("keynames").FullName;
        private readonly KeyNamesService service = new KeyNamesService();

        public KeyNamesServiceTests()
        {
            // From here on, the relative "Language" folders written by Write land inside the
            // temporary folder.
            Directory.SetCurrentDirectory(dir);
        }

        private static void Write(string folder, string lang, string json)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "KeyNames." + lang + ".json"), json);
        }

        [Fact]
        public void LanguageFallsBackToPrefixThenEnglish()
        {
            // Checked before any file exists, so the English fallback finds nothing and the result
            // is null.
            Assert.Null(service.GetKeyNamesList("en", false)); // no file at all

            Write("Language", "en", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"en\"]},\"DS4\":{\"All\":[\"en-ds4\"]}}}");
            Write("Language", "pt", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"pt\"]}}}");
            Write("Language", "qq", "{ broken");

            Assert.Equal(new[] { "pt" }, service.GetKeyNamesList("pt-BR", false));
            Assert.Equal(new[] { "pt" }, service.GetKeyNamesList("PT", false));
            // The "qq" file is unreadable JSON, so the lookup falls back to English.
            Assert.Equal(new[] { "en" }, service.GetKeyNamesList("qq", false)); // unreadable file
            // There is no "fr" file, so the DS4 list comes from the English file.
            Assert.Equal(new[] { "en-ds4" }, service.GetKeyNamesList("fr", true));
            Assert.Equal(new[] { "en" }, service.GetKeyNamesList("", false));
        }

        [Fact]
        public void GyroAndPcListsFallBackToAll()
        {
            Write("Language", "en", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"a\"],\"Gyro\":[\"g\"]},\"DS4\":{\"All\":[\"d\"]},\"Common\":{\"FC\":[\"fc\"]}}}");

            // NSPro has a Gyro list, but DS4 has none, so DS4 gets its All list.
            Assert.Equal(new[] { "g" }, service.GetKeyNamesGyro("en", false));
            Assert.Equal(new[] { "d" }, service.GetKeyNamesGyro("en", true));
            Assert.Equal(new[] { "a" }, service.GetKeyNamesPC("en", false));
            Assert.Equal(new[] { "fc" }, service.GetKeyNamesFC("en"));
            // The Common section has no SFC entry.
            Assert.Null(service.GetKeyNamesSFC("en"));
        }

        [Fact]
        public void ExeFolderComesBeforeWorkingFolder()
        {
            string exeLanguage = Path.Combine(AppContext.BaseDirectory, "Language");
            string exeFile = Path.Combine(exeLanguage, "KeyNames.zx.json");
            Write("Language", "zx", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"cwd\"]}}}");
            Write(Path.Combine("FireBird Config Tool", "Language"), "zx", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"sub\"]}}}");
            try
            {
                // The file is written beside the test binaries, which is why the finally block
                // must remove it.
                Write(exeLanguage, "zx", "{\"KeyNames\":{\"NSPro\":{\"All\":[\"exe\"]}}}");
                Assert.Equal(new[] { "exe" }, service.GetKeyNamesList("zx", false));
            }
            finally
            {
                File.Delete(exeFile);
                // The folder is removed only when empty, so anything already there survives.
                if (Directory.GetFileSystemEntries(exeLanguage).Length == 0) Directory.Delete(exeLanguage);
            }
            // With the exe copy gone, the "FireBird Config Tool/Language" folder under the working
            // directory wins over the plain Language folder.
            Assert.Equal(new[] { "sub" }, service.GetKeyNamesList("zx", false));
        }

        public void Dispose()
        {
            // Restored first, because the temporary folder is still the current directory.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }
    }
}
