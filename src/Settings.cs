/*
 * Reads and writes key=value entries of an INI-style file named settings.txt in the application
 * startup directory, through the Win32 private profile functions. By default every call uses the
 * section named after the entry point's namespace. GetString and each Get look in the requested
 * section, then in the section with an empty name, and only then fall back to their default. Each
 * Set writes straight to the file, with no caching. GetKeys and GetAllSettings read the whole
 * default section at once and split it into entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace tablestarter
{
    public static class Settings
    {
        /// <summary>
        /// One entry from GetAllSettings: the text before the first '=' and everything after it.
        /// </summary>
        public class Setting
        {
            public string Key;
            public string Value;
            public Setting(string key, string value)
            {
                Key = key;Value = value;
            }
        }
        //DllImport // 

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        /// <summary>
        /// Fills retVal with at most size-1 characters plus a terminating null and truncates longer
        /// values, so with 255 the calls below get at most 254 characters.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Copies the section as null-separated "key=value" strings ending in a double null,
        /// truncated to fit nSize.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileSection(string section, byte[] lpszReturnBuffer, int nSize, string filePath);

        // константы //

        private static string SECTION = System.Reflection.Assembly.GetExecutingAssembly().EntryPoint.DeclaringType.Namespace;
        private static string settingsPath = System.Windows.Forms.Application.StartupPath + @"\settings.txt";
        //ini-file

        // методы для работы с файлом настроек //

        public static string GetString(string name)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(SECTION, name, "", temp, 255, settingsPath);

            // An entry present with an empty value counts the same as a missing one and falls
            // through to the empty-named section; if both lack text the result is "".
            if (temp.Length == 0)
            {
                // Если запись не найдена в текущей секции, то пытаемся вытащить
                // ее как глобальную - из секции [] :)
                GetPrivateProfileString("", name, "", temp, 255, settingsPath);
                if (temp.Length == 0)
                {
                    // Если ты и там не нашлась, то возвращаем "" - нет такой строки
                    return temp.ToString();
                }
            }
            return temp.ToString();
        }
        public static string Get(string name, string defVal)
        {
            return Get(SECTION, name, defVal);
        }
        public static string Get(string _SECTION, string name, string defVal)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(_SECTION, name, "", temp, 255, settingsPath);

            if (temp.Length == 0)
            {
                // Если запись не найдена в текущей секции, то пытаемся вытащить
                // ее как глобальную - из секции [] :)
                GetPrivateProfileString("", name, "", temp, 255, settingsPath);
                if (temp.Length == 0)
                {
                    // Если ты и там не нашлась, то возвращаем дефолтный параметр по идее
                    return defVal;
                }
            }
            return temp.ToString();
        }
        public static bool Get(string name, bool defVal)
        {
            return Get(SECTION, name, defVal);
        }
        public static bool Get(string _SECTION, string name, bool defVal)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(_SECTION, name, "", temp, 255, settingsPath);

            if (temp.Length == 0)
            {
                // Если запись не найдена в текущей секции, то пытаемся вытащить
                // ее как глобальную - из секции [] :)
                GetPrivateProfileString("", name, "", temp, 255, settingsPath);
                if (temp.Length == 0)
                {
                    // Если ты и там не нашлась, то возвращаем дефолтный параметр по идее
                    return defVal;
                }
            }

            bool outvalue = false;
            // bool.TryParse accepts "true" or "false" in any case, with surrounding spaces; any
            // other text gives false, the value TryParse leaves on failure. Set(bool) writes
            // "True" or "False", which reads back correctly.
            if (bool.TryParse(temp.ToString(), out outvalue))
            {
                return outvalue;
            }
            else
            {
                return outvalue;
            }


        }
        public static int Get(string name, int defVal)
        {
            return Get(SECTION, name, defVal);
        }
        public static int Get(string _SECTION, string name, int defVal)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(_SECTION, name, "", temp, 255, settingsPath);

            if (temp.Length == 0)
            {
                // Если запись не найдена в текущей секции, то пытаемся вытащить
                // ее как глобальную - из секции [] :)
                GetPrivateProfileString("", name, "", temp, 255, settingsPath);
                if (temp.Length == 0)
                {
                    // Если ты и там не нашлась, то возвращаем дефолтный параметр по идее
                    return defVal;
                }
            }

            int outvalue = 0;
            // Text that is not a whole Int32, such as "12abc" or "3000000000", gives 0.
            if (int.TryParse(temp.ToString(), out outvalue))
            {
                return outvalue;
            }
            else
            {
                return outvalue;
            }


        }
        public static void Set(string name, string val)
        {
            Set(SECTION, name, val);
        }
        public static void Set(string _SECTION, string name, string val)
        {
            // Writes immediately; WritePrivateProfileString creates the file, section or key as
            // needed.
            WritePrivateProfileString(_SECTION, name, val, settingsPath);
        }
        public static void Set(string name, bool val)
        {
            Set(SECTION, name, val);
        }
        public static void Set(string _SECTION, string name, bool val)
        {
            WritePrivateProfileString(_SECTION, name, val.ToString(), settingsPath);
        }
        public static void Set(string name, int val)
        {
            Set(SECTION, name, val);
        }
        public static void Set(string _SECTION, string name, int val)
        {
            WritePrivateProfileString(_SECTION, name, val.ToString(), settingsPath);
        }
        // Вытащили все ключи секции
        public static List<string> GetKeys()
        {
            // Reads only the default section, with no fallback to the empty-named section as in
            // the Get methods; content beyond the 2048-byte buffer is cut off.
            byte[] buffer = new byte[2048];
            GetPrivateProfileSection(SECTION, buffer, 2048, settingsPath); //2048 - размер буфера 
            // ASCII decoding turns each byte above 127 into '?'. Trim('\0') removes the unused
            // zero tail so the split gives no run of empty strings, e.g. "a=1\0b=2\0\0\0..."
            // becomes "a=1" and "b=2".
            string[] tmp = System.Text.Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
            List<string> result = new List<string>();

            foreach (string entry in tmp)
            {
                //Параметр=Значение 
                if (entry.IndexOf("=") < 0) continue;

                // The key is the text before the first '=', so "start=10 * * * * ping" gives
                // "start".
                result.Add(entry.Substring(0, entry.IndexOf("=")));
            }

            return result;
        }
        public static List<Setting> GetAllSettings()
        {
            byte[] buffer = new byte[2048];
            GetPrivateProfileSection(SECTION, buffer, 2048, settingsPath); //2048 - размер буфера 
            string[] tmp = System.Text.Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
            List<Setting> result = new List<Setting>();

            foreach (string entry in tmp)
            {
                //Параметр=Значение 
                if (entry.IndexOf("=") < 0) continue;

                // The value keeps everything after the first '=', so "a=b=c" gives key "a" and
                // value "b=c"; an entry "=x" yields an empty key.
                result.Add(new Setting(entry.Substring(0, entry.IndexOf("=")),
                    entry.Substring(entry.IndexOf("=") + 1, entry.Length - entry.IndexOf("=") - 1)));
            }

            return result;
        }


    }
}
