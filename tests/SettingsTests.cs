/*
 * Exercises Settings on a settings file in a fresh temp folder: typed set and get, the fallback
 * order for missing or empty values, parse failures, and listing keys and key-value pairs of the
 * tablestarter section.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace tablestarter.Tests
{
    /// <summary>
    /// Settings through libkernel32.so, the stand-in for Windows' profile functions.
    /// </summary>
    public class SettingsTests
    {
        readonly string settingsFile = new TempFolder().PointAt(typeof(Settings), "settingsPath", @"\", "settings.txt");

        [Fact]
        public void SetThenGetStringBoolAndInt()
        {
            Settings.Set("name", "value one");
            Settings.Set("flag", true);
            Settings.Set("count", 42);
            Settings.Set("name", "value two");

            Assert.Equal("value two", Settings.Get("name", "default"));
            Assert.True(Settings.Get("flag", false));
            Assert.Equal(42, Settings.Get("count", 0));
            // Overwriting name rewrites its line in place, and a bool is stored as True.
            Assert.Equal(new[] { "[tablestarter]", "name=value two", "flag=True", "count=42" }, File.ReadAllLines(settingsFile));
        }

        [Fact]
        public void MissingOrEmptyValuesFallBackToSectionBlankThenDefault()
        {
            // Key and section names match without regard to case. Keys before any section header
            // act as the fallback for empty ones in [tablestarter].
            File.WriteAllText(settingsFile, "global=from blank\nempty=also blank\n[TableStarter]\nempty=\nblank=\n");

            Assert.Equal("from blank", Settings.Get("GLOBAL", "default"));
            Assert.Equal("also blank", Settings.Get("empty", "default"));
            Assert.Equal("default", Settings.Get("blank", "default"));
            Assert.Equal(7, Settings.Get("missing", 7));
            Assert.True(Settings.Get("missing", true));
            Assert.Equal("", Settings.GetString("missing"));
        }

        [Fact]
        public void ValuesThatDoNotParseGiveZeroAndFalse()
        {
            File.WriteAllText(settingsFile, "[tablestarter]\nnumber=ten\nflag=yes\n");

            // An unparsable value gives 0 and false, not the passed default.
            Assert.Equal(0, Settings.Get("number", 5));
            Assert.False(Settings.Get("flag", true));
        }

        [Fact]
        public void KeysAndSettingsSplitAtTheFirstEquals()
        {
            // Keys are trimmed and only the first equals sign splits, so a=b stays in the value;
            // [other] keys are not listed.
            File.WriteAllText(settingsFile, "[other]\nx=1\n[tablestarter]\nstart = 10 * * * * ping a=b\nstart=11 * * * * ping\n");

            Assert.Equal(new[] { "start", "start" }, Settings.GetKeys());
            var all = Settings.GetAllSettings();
            Assert.Equal(new[] { "start", "start" }, all.Select(s => s.Key));
            Assert.Equal(new[] { "10 * * * * ping a=b", "11 * * * * ping" }, all.Select(s => s.Value));
        }
    }
}
