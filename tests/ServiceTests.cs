/*
 * Runs the built service end to end under mono-service in a temp folder, feeding it a settings
 * file of start lines and reading back what it reports through Mono's file-based event log. The
 * test polls that log until the due lines have started. It then checks which lines were added,
 * skipped or warned about. Finally it stops the service by killing the pid in its lock file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace tablestarter.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Starts the built service under mono-service as the README does, with start lines due
        /// now, one due on another weekday, one with too few fields and one after it run through
        /// the shell, then stops it through its lock file.
        /// </summary>
        [Fact]
        public void ServiceRunsDueStartLinesAndLogsTheirOutput()
        {
            string dir = new TempFolder().Path;
            string built = Path.GetDirectoryName(typeof(Settings).Assembly.Location);
            foreach (string file in new[] { "tablestarter.exe", "tablestarter.exe.config", "libkernel32.so", "mono-service.exe" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(dir, file));
            }
            // Past second 50 it waits into the next minute, e.g. at second 55 for 6 s, so the
            // minute and hour taken below stay current while the service starts.
            if (DateTime.Now.Second > 50)
            {
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            }
            DateTime now = DateTime.Now;
            string due = now.Minute + " " + now.Hour + " ";
            // Fields run minute, hour, day, month, weekday. The first line is due now but on
            // tomorrow's weekday ((6 + 1) % 7 = 0 on a Saturday), and the short line has only
            // minute and hour.
            File.WriteAllText(Path.Combine(dir, "settings.txt"), "[tablestarter]\nworkingdirectory=" + dir + "\n"
                + "start=" + due + "* * " + ((int)now.DayOfWeek + 1) % 7 + " /bin/echo other-weekday\n"
                + "start=* * * * * /bin/echo first-output\n"
                + "start=" + due + now.Day + " " + now.Month + " " + (int)now.DayOfWeek + " pwd\n"
                + "start=" + due.Trim() + "\n"
                + "useshellexecute=true\nstart=* * * * * /bin/touch shell-ran\n");

            string lockFile = Path.Combine(dir, "lock");
            var startInfo = new ProcessStartInfo("mono", Path.Combine(dir, "mono-service.exe") + " -l:" + lockFile + " " + Path.Combine(dir, "tablestarter.exe"));
            startInfo.UseShellExecute = false;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "events");
            Process service = Process.Start(startInfo);
            try
            {
                string[] entries = new string[0];
                // Up to 60 polls of 500 ms, until three lines (echo, pwd, touch) have started and
                // the shell line's file exists.
                for (int i = 0; i < 60 && (entries.Count(e => e.Contains("Started")) < 3 || !File.Exists(Path.Combine(dir, "shell-ran"))); i++)
                {
                    Thread.Sleep(500);
                    string events = Path.Combine(dir, "events", "tablestarter");
                    entries = Directory.Exists(events) ? Directory.GetFiles(events).Select(File.ReadAllText).ToArray() : entries;
                }

                // Four of the five start lines are added; the short one is not.
                Assert.Equal(4, entries.Count(e => e.Contains("Added line start")));
                Assert.Contains(entries, e => e.Contains("EntryType: 2") && e.Contains(" pwd start " + due.Trim() + " useshellexecute"));
                Assert.DoesNotContain(entries, e => e.Contains("Started") && e.Contains("other-weekday"));
                Assert.Contains(entries, e => e.Contains("Started") && e.Contains("echo") && e.Contains("first-output"));
                Assert.Contains(entries, e => e.Contains("Started") && e.Contains("pwd") && e.Contains(dir + "\n"));
                Assert.True(File.Exists(Path.Combine(dir, "shell-ran")));
                Assert.Contains("[tablestarter_usage]", File.ReadAllText(Path.Combine(dir, "settings.txt")));

                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(service.WaitForExit(20000));
            }
            finally
            {
                // Makes sure a failed assertion does not leave the service running.
                if (!service.HasExited)
                {
                    service.Kill();
                }
            }
        }
    }
}
