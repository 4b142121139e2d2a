/*
 * Flags text that looks like SQL by searching each input for a fixed list of keywords next to a
 * space.
 */
using System;

namespace Fly.FlyCommon
{
    public class StringHelper
    {
        /// <summary>  
        ///  文本验证  
        /// </summary>  
        /// <param name="inText"></param>  
        /// <returns></returns>  
        public static bool SqlFilter(params string[] inText)
        {
            // 非法字符  
            string denyString = "exec|insert|select|delete|update|chr|mid|master|truncate|char|declare|join";

            if ((inText == null) || (inText.Length == 0))
                return false;
            foreach (string aInput in inText)
            {
                // 制表符、换行与注释也算作分隔
                string text = System.Text.RegularExpressions.Regex.Replace(aInput.ToLower(), @"\s|/\*|\*/", " ");
                foreach (string aStr in denyString.Split('|'))
                {
                    // A keyword needs a space on one side, so "select x" matches but "selection"
                    // alone does not; an empty or null array returns false.
                    if (text.IndexOf(aStr + " ") > -1 || text.IndexOf(" " + aStr) > -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
