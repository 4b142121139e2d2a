/*
 * Reads a whole file into a byte array, or writes a byte array to a file, replacing any existing
 * content.
 */
using System.IO;
using Com.Telleno.Util;

namespace Com.Telleno.Util
{
    public class FileUtils
    {
        public static byte[] ReadBytesFromFile(string fileName)
        {
            FileStream fs = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // The length is cast to int, and the buffer is filled by one Read call.
            int length = (int)fs.Length;

            byte[] buffer = new byte[length];
            fs.Read(buffer, 0, length);
            fs.Close();
            
            return buffer;
        }

        public static void SaveBytesToFile(byte[] buffer, string fileName)
        {
            // FileMode.Create truncates an existing file before writing.
            FileStream fs = new FileStream(fileName, System.IO.FileMode.Create);
            fs.Write(buffer, 0, buffer.Length);
            fs.Close();
        }
    }
}
