/*
 * Static bool methods named after a CLR type name plus Opt, most taking a nullable left operand
 * and a plain right one. ParameterBuilder finds them by name, such as Int32Opt for an int value,
 * and passes them as the method of a comparison node whose operand types differ.
 */
namespace Fly.Common.Linq
{
    internal class OperatorHelper
    {
        public static bool DateTimeOpt(System.DateTime? d1, System.DateTime d2)
        {
            return true;
        }

        public static bool Int32Opt(int? d1, int d2)
        {
            return true;
        }

        public static bool DoubleOpt(double? d1, double d2)
        {
            return true;
        }

        public static bool SingleOpt(float? d1, float d2)
        {
            return true;
        }

        /// <summary>
        /// Both parameters are plain string because string is a reference type; the ordering
        /// comparisons on string members are built with it.
        /// </summary>
        public static bool StringOpt(string d1, string d2)
        {
            return true;
        }

        public static bool ByteOpt(byte? d1, byte d2)
        {
            return true;
        }

        public static bool Int64Opt(long? d1, long d2)
        {
            return true;
        }

        public static bool Int16Opt(short? d1, short d2)
        {
            return true;
        }

        public static bool DecimalOpt(decimal? d1, decimal d2)
        {
            return true;
        }

        public static bool CharOpt(char? d1, char d2)
        {
            return true;
        }

        public static bool BooleanOpt(bool? d1, bool d2)
        {
            return true;
        }

        public static bool GuidOpt(System.Guid? d1, System.Guid d2)
        {
            return true;
        }
    }
}
