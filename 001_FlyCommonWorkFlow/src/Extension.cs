/*
 * Integer parsing helper that returns zero when the string fails to parse.
 */
namespace Fly.Common.WorkFlow
{
    public static class Extension
    {
        public static int TryParse(this int i, string value)
        {
            int.TryParse(value, out i);
            return i;
        }
        
    }
}
