/*
 * Checks Logs against a log file in a fresh temp folder: timestamped appends, and writing and
 * reading back the whole log.
 */
using System.IO;
using Xunit;

namespace tablestarter.Tests
{
    public class LogsTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test repoints the static logPath at its
        /// own empty folder.
        /// </summary>
        readonly string logFile = new TempFolder().PointAt(typeof(Logs), "logPath", "/", "log.txt");

        [Fact]
        public void AddToFileAppendsTimeAndMessage()
        {
            Logs.Add("first", true);
            Logs.Add("second", true);

            string[] lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" second", lines[1]);
            Assert.True(System.DateTime.TryParse(lines[0].Substring(0, lines[0].Length - " first".Length), out _));
        }

        [Fact]
        public void SaveAllLogsWritesLinesAndSkipsAnEmptyArray()
        {
            Logs.SaveAllLogs(new[] { "a", "b" });
            // An empty array leaves the two lines already written in place.
            Logs.SaveAllLogs(new string[0]);

            Assert.Equal(new[] { "a", "b" }, Logs.GetAllLogs());
        }

        [Fact]
        public void GetAllLogsOfAnUnreadableFileGivesThreePieces()
        {
            Assert.Equal(new[] { "", ";", "" }, Logs.GetAllLogs());
        }
    }
}
