/*
 * Static helpers over System.Text.RegularExpressions. Each call builds a new Regex, then tests a
 * string, replaces the last match, or removes every match.
 */
using System;
using System.Text.RegularExpressions;

namespace Com.Telleno.Util
{
    public class RegexUtils
    {
        public static string ReplaceLastIgnoreCase(String str, String regexStr, String replacement)
        {
            Regex _Regex = new Regex(regexStr, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            // RightToLeft with a count of 1 replaces only the last match; for example, pattern \.
            // on a.b.c with replacement - gives a.b-c.
            return _Regex.Replace(str, replacement, 1);
        }

        public static String ReplaceLast(string str, string regexStr, string replacemet)
        {
            Regex _Regex = new Regex(regexStr, RegexOptions.RightToLeft);
            return _Regex.Replace(str, replacemet, 1);
        }

        public static bool MatchesIgnoreCase(string str, string regexStr)
        {
            Regex _Regex = new Regex(regexStr, RegexOptions.IgnoreCase);
            return _Regex.IsMatch(str);
        }

        public static bool Matches(string str, string regexStr)
        {
            Regex _Regex = new Regex(regexStr);
            return _Regex.IsMatch(str);
        }

        public static string ExceptMatches(string str, string regexStr)
        {
            Regex _Regex = new Regex(regexStr);
            // Removes every match, which is how ParseIcaUrl cuts the scheme, port and query away
            // from a URL.
            return _Regex.Replace(str, "");
        }
    }
}
