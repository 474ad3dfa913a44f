/*
 * String helpers: Split cuts text wherever a predicate fires, TrimMatchingQuotes drops one
 * enclosing quote pair, and GetFileNameInPath detects a missing separator by comparing
 * GetDirInPath's result with its input.
 */
using System;
using System.Collections.Generic;

namespace tablestarter
{
    public static class Functions
    {
        /// <summary>
        /// The predicate runs once per character, in order, during enumeration, so it may keep
        /// state; n marks give n+1 pieces with empties kept, so "a,,b" split on ',' yields "a", ""
        /// and "b".
        /// </summary>
        public static IEnumerable<string> Split(this string str, Func<char, bool> controller)
        {
            int nextPiece = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (controller(str[i]))
                {
                    yield return str.Substring(nextPiece, i - nextPiece);
                    nextPiece = i + 1;
                }
            }
            yield return str.Substring(nextPiece);
        }

        public static string TrimMatchingQuotes(this string input, char quote)
        {
            if ((input.Length >= 2) && (input[0] == quote) && (input[input.Length - 1] == quote))
                return input.Substring(1, input.Length - 2);
            return input;
        }
        public static string GetDirInPath(string s)
        {
            int slashIndex = 0;
            // Finds the last backslash at an index from 1 to Length-2, so "C:\dir\file.exe" gives
            // "C:\dir"; a backslash only at the first or last position, or none at all, returns
            // the input unchanged.
            for (int i = s.Length - 2; i > 0; i--)
            {
                if (s.Substring(i, 2).IndexOf(@"\") == 0)
                {
                    slashIndex = i;
                    break;
                }
            }
            if (slashIndex != 0)
            {
                return s.Substring(0, slashIndex);
            }
            return s;
        }
        /// <summary>
        /// Takes everything after the directory part plus one separator. For "C:\dir\file.exe" it
        /// gives "file.exe". With no directory part the whole input comes back.
        /// </summary>
        public static string GetFileNameInPath(string s)
        {
            string s_temp = GetDirInPath(s);
            if (s_temp == s)
            {
                return s;
            }
            return s.Substring(s_temp.Length + 1, s.Length - (s_temp.Length + 1));
        }
    }
}
