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
                foreach (string aStr in denyString.Split('|'))
                {
                    if (aInput.ToLower().IndexOf(aStr + " ") > -1 || aInput.ToLower().IndexOf(" " + aStr) > -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
