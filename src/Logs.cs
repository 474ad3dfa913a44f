/*
 * Writes log text either to the Windows event log or as timestamped lines in log.txt beside the
 * entry assembly. In the event log, the source and the log are both named after the entry point's
 * namespace. Exception entries are written as warnings, and any failure while writing them is
 * swallowed; string entries let errors reach the caller. SaveAllLogs replaces that file whole, and
 * GetAllLogs reads it whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;


namespace tablestarter
{
    public static class Logs
    {
        //Member Variables:
        static string SOURCE = Assembly.GetExecutingAssembly().EntryPoint.DeclaringType.Namespace;

        public class SettingsItem
        {
            string myName;
            string myValue;
            public string Name
            { get { return myName; } set { myName = value; } }

            public string Value
            { get { return myValue; } set { myValue = value; } }

            public SettingsItem()
            {
            }
            public SettingsItem(string name,string value)
            {
   
                Value = value;
                Name = name; 
            }
        }
        static List<SettingsItem> logList = new List<SettingsItem>();
        static string logPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\log.txt";
        //Methods:
        public static void Add(String val,bool toFile=false)
        {
            if (toFile) { File.AppendAllText(logPath, DateTime.Now + " " + val + Environment.NewLine); }
            else {
                // The source is registered on first use, which also creates a log of the same
                // name.
                if (!EventLog.SourceExists(SOURCE)) EventLog.CreateEventSource(SOURCE, SOURCE);
                EventLog.WriteEntry(SOURCE, val, EventLogEntryType.Information);
            }
        }

        public static void Add(Exception val, bool toFile=false, string extraString="")
        {
            try{
            if (toFile) { File.AppendAllText(logPath, DateTime.Now + " " + val.ToString() + Environment.NewLine); }
            else
            {
                if (!EventLog.SourceExists(SOURCE)) EventLog.CreateEventSource(SOURCE, SOURCE);
                    // Event ID and category are both 255.
                    EventLog.WriteEntry(SOURCE,
                        val.Message + " " + val.InnerException + " " + val.Source + " " + val.StackTrace + " " + val.Data +" "+extraString,
                        EventLogEntryType.Warning, 0xFF, 0xFF);
                }
            }catch
            { }

        }
        public static void SaveAllLogs(string[] logs)
        {
            try
            {
            // An empty array leaves the existing file untouched; otherwise its content is replaced
            // line by line.
            if (logs.Length>0) File.WriteAllLines(logPath, logs);
            }
            catch (Exception)
            { 
            }
        }
        public static string[] GetAllLogs()
        {
            try {
            return File.ReadAllLines(logPath);
            }
            catch (Exception)
            {
                // On a read failure this yields three entries: "", ";" and "".
                return " ; ".Split(' ');
            }
        }

    }
}
