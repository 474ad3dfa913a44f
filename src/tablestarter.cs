/*
 * A Windows service that runs scheduled command lines, cron style. The constructor reads every
 * entry of the settings file's default section in order. Option entries become defaults for later
 * tasks, and each "start" entry becomes a TaskItem in TasksList. OnStart starts a thread-pool
 * timer that calls TimerTask at once and then every 60 seconds; each call launches every task
 * whose fields match the current time and logs its standard output. OnStop only raises the flag in
 * sheduleTimer, and the next timer call disposes the timer instead of running tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.IO;

namespace tablestarter
{
    /// <summary>
    /// State object handed to the timer: it holds the timer itself, so the callback can dispose it,
    /// and the stop flag.
    /// </summary>
    class StateObjClass
    {
        // Used to hold parameters for calls to TimerTask.
        public System.Threading.Timer TimerReference;
        /// <summary>
        /// Written by OnStop on the service thread and read by TimerTask on a thread-pool thread.
        /// </summary>
        public bool TimerCanceled;
        public StateObjClass()
        {
        }
    }
    /// <summary>
    /// One schedule entry: Minute, Hour, Day, Month and DayOfWeek hold the number to match, or 99
    /// for "*". The other fields are copied into ProcessStartInfo at launch.
    /// </summary>
    class TaskItem
    {
        public string Operation;
        public int Minute;
        public int Hour;
        public int Day;
        public int Month;
        public int DayOfWeek;
        public string Command;
        public string WorkingDirectory;
        public bool UseShellExecute;
        public bool CreateNoWindow;
        public string Domain;
        public bool ErrorDialog;
        public string Verb;
        public ProcessWindowStyle WindowStyle;

        /// <summary>
        /// The optional defaults are the same as the option defaults in the tablestarter
        /// constructor.
        /// </summary>
        public TaskItem(string operation, int minute, int hour, int day, int month, int dayOfWeek, string command,
            string workingDirectory="", bool useShellExecute = false, bool createNoWindow = true, string domain = "", bool errorDialog = true, string verb = "", string windowStyle = "")
        {
            Operation = operation; Minute = minute; Hour = hour;
            Day = day; Month = month; DayOfWeek = dayOfWeek;
            Command = command;
            WorkingDirectory = workingDirectory;
            UseShellExecute = useShellExecute;
            CreateNoWindow = createNoWindow;
            Domain = domain;
            ErrorDialog = errorDialog;
            Verb = verb;
            // Matching ignores case; an empty or unrecognised value, such as "max", falls back to
            // Hidden.
            switch (windowStyle.ToLower())
            {
                case "hidden":
                    WindowStyle = ProcessWindowStyle.Hidden;
                    break;
                case "maximized":
                    WindowStyle = ProcessWindowStyle.Maximized;
                    break;
                case "minimized":
                    WindowStyle = ProcessWindowStyle.Minimized;
                    break;
                case "normal":
                    WindowStyle = ProcessWindowStyle.Normal;
                    break;
                default:
                    WindowStyle = ProcessWindowStyle.Hidden;
                    break;
            }
        }

        public override string ToString()
        {
            try
            {
                return Operation + " "
                     + Minute.ToString() + " "
                     + Hour.ToString() + " "
                     + Day.ToString() + " "
                     + Month.ToString() + " "
                     + DayOfWeek.ToString() + " "
                     + Command + Environment.NewLine
                     + " UseShellExecute=" + UseShellExecute.ToString() + Environment.NewLine 
                     + " CreateNoWindow=" + CreateNoWindow.ToString() + Environment.NewLine 
                     + " Domain=" + Domain + Environment.NewLine 
                     + " ErrorDialog=" + ErrorDialog + Environment.NewLine 
                     + " Verb=" + Verb + Environment.NewLine 
                     + " WindowStyle=" + WindowStyle.ToString() + Environment.NewLine 
                     + " WorkingDirectory=" + WorkingDirectory;
                        }
            catch
            {
                return this.ToString();
            }
        }
    }
    public partial class tablestarter : ServiceBase
    {
        /// <summary>
        /// Passed to the timer as its state, so OnStart, OnStop and TimerTask all see the same flag
        /// and timer.
        /// </summary>
        StateObjClass sheduleTimer = new StateObjClass();
        /// <summary>
        /// Filled only by the constructor and read on every timer tick.
        /// </summary>
        List<TaskItem> TasksList = new List<TaskItem>();
        public tablestarter()
        {
            // Collects every entry of the default section as " key value" text, which goes into
            // each exception logged here as extra detail.
            string s_error = ""; 
            try
            {
                InitializeComponent();
                // Read once, here; later edits to the file take effect only when a new service
                // instance is constructed.
                List<Settings.Setting> ss = Settings.GetAllSettings();
                // These usage entries go to their own section and are rewritten on every
                // construction; GetAllSettings reads only the default section, so they never
                // become tasks.
                Settings.Set("tablestarter_usage", "usage", @"""[operation]=[minute] [hour] [day] [month] [weekday] [commandline]""");
                Settings.Set("tablestarter_usage", @"operation parameter ""[start]", @"cmd shell, full line to cmd line""");
                Settings.Set("tablestarter_usage", @"operation parameter ""[write_array]", @"array to file example write_array=10 * * * * a,b,c,d,a10,100""");
                Settings.Set("tablestarter_usage", @"operation parameter ""[write_array_new]", @"array to new file example write_array=10 * * * * a,b,c,d,a10,100""");
                Settings.Set("tablestarter_usage", @"operation parameter ""[write_line]", @"line to file example write_array_new=10 * * * * a,b,c,d,a10,100 line 1""");
                Settings.Set("tablestarter_usage", @"operation parameter ""[write_line_new]", @"line to new file example write_line_new=10 * * * * a,b,c,d,a10,100 line 1""");
                Settings.Set("tablestarter_usage", "example","start=10 * * * * ping 127.0.0.1");
                Settings.Set("tablestarter_usage", "additional parameters", @"""workingdirectory,useshellexecute,createnowindow,domain,environmentvariables,errordialog,verb,windowstyle """);
                Settings.Set("tablestarter_usage", "additional parameters2", @"""detail info https://msdn.microsoft.com/ru-ru/library/system.diagnostics.processstartinfo(v=vs.110).aspx""");
                Settings.Set("tablestarter_usage", "example additional", @"useshellexecute=false");
                foreach (var item in ss)
                {
                    s_error+=" " + item.Key + " " + item.Value;
                }
                // Options are applied in file order, and each start entry takes the values in
                // effect when it is reached. So "useshellexecute=true" placed after the first
                // start line changes only the tasks below it.
                bool useshellexecute = false;
                bool createnowindow = true;
                string domain = "";
                bool errordialog = true;
                string verb = "";
                string windowstyle = "";
                string workingdirectory = "";
                foreach (var setting in ss)
                {
                    // Keys compare without case; keys that match no case are ignored.
                    switch (setting.Key.ToLower())
                    {
                        case "workingdirectory":
                            workingdirectory = setting.Value;
                            continue;
                        case "useshellexecute":
                            // A value that bool.Parse rejects leaves the previous value in place.
                            try { useshellexecute = bool.Parse(setting.Value); }
                            catch { }
                            break;
                        case "createnowindow":
                            try { createnowindow = bool.Parse(setting.Value); }
                            catch { }
                            break;
                        case "domain":
                            domain = setting.Value;
                            continue;
                        case "errordialog":
                            try { errordialog = bool.Parse(setting.Value); }
                            catch { }
                            break;
                        case "verb":
                            verb = setting.Value;
                            continue;
                        case "windowstyle":
                            windowstyle = setting.Value;
                            continue;
                        // Only the key "start", in any case, defines a task.
                        case "start":
                            try
                            {
                                int minute = 0;
                                int hour = 0;
                                int day = 0;
                                int month = 0;
                                int dayOfWeek = 0;
                                string line = "";
                                // The format is "minute hour day month weekday command...", split on
                                // single spaces. A double space gives an empty field, and Int32.Parse
                                // then throws. The catch below logs it with the raw settings and drops
                                // this entry alone.
                                string[] temp_s = setting.Value.Split(' ');
                                // With fewer than six fields the indexing throws the same way.
                                if (temp_s[0] == "*")
                                {
                                    // A literal 99 in the file behaves the same as "*", since
                                    // TimerTask treats 99 as the wildcard.
                                    minute = 99;
                                }
                                else
                                { minute = Int32.Parse(temp_s[0]); }
                                if (temp_s[1] == "*")
                                {
                                    hour = 99;
                                }
                                else
                                { hour = Int32.Parse(temp_s[1]); }
                                if (temp_s[2] == "*")
                                {
                                    day = 99;
                                }
                                else
                                { day = Int32.Parse(temp_s[2]); }
                                if (temp_s[3] == "*")
                                {
                                    month = 99;
                                }
                                else
                                { month = Int32.Parse(temp_s[3]); }
                                if (temp_s[4] == "*")
                                {
                                    dayOfWeek = 99;
                                }
                                else
                                { dayOfWeek = Int32.Parse(temp_s[4]); }
                                if (temp_s[5] == "*")
                                {
                                    line = "*";
                                }
                                else
                                {
                                    for (int i = 5; i < temp_s.Length; i++)
                                    {
                                        line +=temp_s[i] + @" ";
                                    }
                                }
                                // The key keeps its original case, e.g. "Start"; TimerTask
                                // lowercases it before matching.
                                var tt = new TaskItem(setting.Key, minute: minute, hour: hour, day: day, month: month, dayOfWeek: dayOfWeek, command: line,
                                workingDirectory: workingdirectory, useShellExecute: useshellexecute, createNoWindow: createnowindow, domain: domain, errorDialog: errordialog, verb: verb, windowStyle: windowstyle);
                                TasksList.Add(tt);
                                Logs.Add("Added line " + tt.ToString(), toFile: false);
                            }
                            catch (Exception e)
                            {
                                Logs.Add(e, false, s_error);
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception e)
            {
                // Any other exception ends construction. Tasks added before the failure are kept.
                Logs.Add(e, false,s_error);
            }
        }
        protected override void OnStart(string[] args)
        {


            try
            {
                // Reset before the timer exists, since the first tick runs immediately.
                sheduleTimer.TimerCanceled = false;

                TimerCallback timerDelegate = new TimerCallback(TimerTask);
                // Due time 0 starts the first tick at once, possibly before TimerReference is
                // assigned below; that tick reads TimerReference only when the flag is set.
                // Keeping the reference also keeps the timer reachable, so it is not
                // garbage-collected while the service runs.
                Timer stateTimer = new Timer(timerDelegate, sheduleTimer, 0, 60000);

                // Hold a reference for use in TimerTask.
                sheduleTimer.TimerReference = stateTimer;
            }
            catch (Exception e)
            {
                Logs.Add(e, false);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Tasks run one after another, because ReadToEnd waits until
        /// each process closes its output; if a tick outlasts the 60-second period, the next tick
        /// runs at the same time on another thread.
        /// </summary>
        private void TimerTask(Object StateObj)
        {
            try
            {
                StateObjClass state = (StateObjClass)StateObj;
                if (state.TimerCanceled)
                {
                    state.TimerReference.Dispose();
                    return;
                }
                // Reused for each task's output and cleared before each one, so a log entry never
                // carries the previous task's text.
                StringBuilder s = new StringBuilder();
                foreach (var tt in TasksList)
                {
                    switch (tt.Operation.ToLower())
                    {
                        case "start":
                            // A task fires when each field is "*" or equals the current time. The
                            // weekday counts from 0 for Sunday.
                            if ((tt.Minute == 99 || DateTime.Now.Minute == tt.Minute)
                                && (tt.Hour == 99 || DateTime.Now.Hour == tt.Hour) && (tt.Day == 99 || DateTime.Now.Day == tt.Day)
                                && (tt.Month == 99 || DateTime.Now.Month == tt.Month) && (tt.DayOfWeek == 99 || (int)DateTime.Now.DayOfWeek == tt.DayOfWeek))
                                try
                                {
                                    ProcessStartInfo startInfo = new ProcessStartInfo();
                                    startInfo.WorkingDirectory = tt.WorkingDirectory;
                                    string[] ss = SplitCommandLine(tt.Command).ToArray();
                                    string arguments = "";
                                    for (int i = 1; i < ss.Length; i++)
                                    {
                                        arguments+=@" "+ss[i];
                                    }
                                    startInfo.Arguments = arguments;
                                    startInfo.FileName = ss[0];
                                    startInfo.WorkingDirectory = tt.WorkingDirectory;
                                    startInfo.UseShellExecute = tt.UseShellExecute;
                                    startInfo.CreateNoWindow = tt.CreateNoWindow;
                                    startInfo.Domain = tt.Domain;
                                    startInfo.ErrorDialog = tt.ErrorDialog;
                                    startInfo.Verb = tt.Verb;
                                    startInfo.WindowStyle = tt.WindowStyle;
                                    // Output redirection requires UseShellExecute to be false, so
                                    // with useshellexecute=true no output is read.
                                    startInfo.RedirectStandardOutput = !tt.UseShellExecute;
                                    // Pipe the standard output into the log
                                    using (Process p = System.Diagnostics.Process.Start(startInfo))
                                    using (StreamReader reader = tt.UseShellExecute ? StreamReader.Null : p.StandardOutput)
                                    {
                                        // ReadToEnd returns once the process closes standard
                                        // output, usually when it exits; with shell execute,
                                        // StreamReader.Null gives an empty string.
                                        string result = reader.ReadToEnd();
                                        s.Clear();
                                        s.AppendLine(result);
                                    }
                                    // The entry goes to the event log as information, with the
                                    // task description and the captured output.
                                    Logs.Add("Started  " + tt.ToString() + " return string: " + s.ToString());
                                }
                                catch (Exception e)
                                {
                                    // A failed launch is logged, and the loop goes on to the next
                                    // task.
                                    Logs.Add(e);
                                }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Add(e);
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Only sets the flag. The timer is disposed on the next tick, which runs no tasks.
                sheduleTimer.TimerCanceled = true;
            }
            catch (Exception e)
            {
                Logs.Add(e, false);
            }

        }
        private int GetSecondsFromChangeFile()
        {
            int seconds=0;
            return seconds;
        }
        /// <summary>
        /// inQuotes is captured by the lambda, which Split calls once per character in order. Each
        /// double quote flips it, and a space outside quotes ends a piece. Pieces are trimmed, lose
        /// one enclosing pair of quotes and are dropped when empty. For example, a, two spaces,
        /// then b c in double quotes and a trailing space gives a and b c.
        /// </summary>
        public static IEnumerable<string> SplitCommandLine(string commandLine)
        {
            bool inQuotes = false;

            return commandLine.Split(c =>
                                     {
                                         if (c == '\"')
                                             inQuotes = !inQuotes;

                                         return !inQuotes && c == ' ';
                                     })
                              .Select(arg => arg.Trim().TrimMatchingQuotes('\"'))
                              .Where(arg => !string.IsNullOrEmpty(arg));
        }
        /// <summary>
        /// Double and single quotes each toggle their own mode and are ignored while the other mode
        /// is open. Each quote, and every space outside quotes, is replaced by '\n'; splitting on
        /// '\n' with empties removed then gives the arguments. For a "b c" 'd "e' the result is a,
        /// b c and d "e. A '\n' already in the input also separates arguments.
        /// </summary>
        public static string[] SplitArguments(string commandLine)
        {
            char[] parmChars = commandLine.ToCharArray();
            bool inSingleQuote = false;
            bool inDoubleQuote = false;
            for (int index = 0; index < parmChars.Length; index++)
            {
                if (parmChars[index] == '"' && !inSingleQuote)
                {
                    inDoubleQuote = !inDoubleQuote;
                    parmChars[index] = '\n';
                }
                if (parmChars[index] == '\'' && !inDoubleQuote)
                {
                    inSingleQuote = !inSingleQuote;
                    parmChars[index] = '\n';
                }
                if (!inSingleQuote && !inDoubleQuote && parmChars[index] == ' ')
                {
                    parmChars[index] = '\n';
                }
            }

            return (new string(parmChars)).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
