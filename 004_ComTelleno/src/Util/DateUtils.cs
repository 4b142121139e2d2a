/*
 * Date helpers that format a DateTime with a pattern or parse a string back, returning null
 * instead of throwing when the string does not fit. The patterns are public static fields that can
 * be reassigned, and ParseDateLongFormat reads longFormat at each call.
 */
using System;

namespace Com.Telleno.Util
{
    public class DateUtils
    {
        /**
         * yyyyMMdd
         */
        public static String shortFormat = "yyyyMMdd";

        /**
         * yyyyMMddHHmmss
         */
        public static String longFormat = "yyyyMMddHHmmss";

        /**
         * yyyy-MM-dd
         */
        public static String webFormat = "yyyy-MM-dd";

        /**
         * HHmmss
         */
        public static String timeFormat = "HHmmss";

        /**
         * yyyyMM
         */
        public static String monthFormat = "yyyyMM";
        public static String chineseDtFormat = "yyyy年MM月dd日";
        public static String newFormat = "yyyy-MM-dd HH:mm:ss";


        public static String GetCustomDateString(DateTime date, String format)
        {
            return date.ToString(format);
        }

        public static Nullable<DateTime> ParseCustomDateString(String sDate, String format)
        {
            Nullable<DateTime> nullable = null;
            // A quick reject before parsing: the text must have exactly as many characters as the
            // pattern, for example 8 for yyyyMMdd, so null or any other length yields null.
            if (sDate != null && sDate.Length == format.Length)
            {
                try
                {
                    // A null format provider means the current culture's rules are used.
                    nullable = DateTime.ParseExact(sDate, format, null);
                }

                catch (Exception e)
                {
                    return null;
                }
            }

            return nullable;
        }

        public static Nullable<DateTime> ParseDateLongFormat(String sDate)
        {
            Nullable<DateTime> nullable = null;
            // Same length check and null result as ParseCustomDateString, fixed to the
            // 14-character long format.
            if (sDate != null && sDate.Length == longFormat.Length)
            {
                try
                {
                    nullable = DateTime.ParseExact(sDate, longFormat, null);
                }

                catch (Exception e)
                {
                    return null;
                }
            }

            return nullable;
        }

        public static String GetLongDateString(DateTime date)
        {
            return date.ToString(longFormat);
        }
    }
}
