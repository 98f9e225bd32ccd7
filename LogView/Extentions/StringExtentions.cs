/*
 * String helpers for line highlighting: one uppercases a string's first character, the other
 * reports which of several keywords a string contains, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LogView.Extentions
{
    public static class StringExtentions
    {
        public static string CapitalizeFirstLetter(this string str)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // Only index 0 is uppercased and the rest is copied as is; an empty string gives
                // an empty result.
                if(i == 0)
                {
                    builder.Append(char.ToUpper(str[i]));
                    continue;
                }
                else builder.Append(str[i]);
            }

            return builder.ToString();
        }
        public static string ContainsWhich(this string str, List<string> strings)
        {
            // List order sets priority: for "Disk error" and ["warn", "error"] it returns "error";
            // null when nothing matches.
            for (int i = 0; i < strings.Count; i++)
            {
                if (str.ToLower().Contains(strings[i].ToLower()))
                {
                    return strings[i];
                }
            }
            return null;
        }
    }
}
