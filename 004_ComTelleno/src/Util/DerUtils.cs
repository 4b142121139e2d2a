/*
 * Converts between hex text and bytes. HexStringToBytes shapes its result as a positive big-endian
 * DER integer value. BytesToHexString writes lowercase hex with two digits per byte.
 */
using System;
using System.Text;

namespace Com.Telleno.Util
{
    public class DerUtils
	{
		public static byte[] HexStringToBytes(String s)
		{
			// An odd-length string gets a leading zero, e.g. "abc" becomes "0ABC".
			if (s.Length % 2 == 1) {
				s = ("0" + s).ToUpper ();
			}
            else {
                s = s.ToUpper();
            }
            char first = s.Length > 0 ? s[0] : '0';
            // A first digit of 8 to F would set the top bit, so a zero byte is prepended, e.g.
            // "FF" gives {0x00,0xFF}. An empty string yields an empty array.
            switch (first)
            {
                case '8':
                case '9':
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F':
                    s = "00" + s;
                    break;
            }
			byte[] sa = Encoding.Default.GetBytes (s);
			byte[] bytes = new byte[sa.Length / 2];
			for (int j = 0, i = 0; i < sa.Length; i += 2, j ++)
			{
				int l = 0;
				int h = 0;
				// Digits map to 0-9 and A-F to 10-15. Any other character counts as 0.
				if (sa[i] >= 48 && sa[i] <= 57)  {
					l = sa[i] - 48;
				}
				else if (sa[i] >= 65 && sa[i] <= 70){
					l = sa[i] - 55;
				}

				if (sa[i + 1] >= 48 && sa[i + 1] <= 57) {
					h = sa[i + 1] - 48;
				}
				else if (sa[i + 1] >= 65 && sa[i + 1] <= 70) {
					h = sa[i + 1] - 55;	
				}

				bytes[j] = (byte) ((l << 4) + h);
			}
			return  bytes;
		}

		public static String BytesToHexString(byte[]bytes)
		{
            byte order;
			char lsb, msb, temp;
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				order = bytes[i];
				// High nibble first, e.g. 0xBC gives "bc" and {0x0A,0xBC} gives "0abc".
				temp  = (char) ((order >> 4) & 0xf);
				if (temp >= 10) {
					msb = (char) ((int)'a' + temp - 10);
				}
				else {
					msb = (char) ((int)'0' + temp);
				}
				result.Append(msb);
				temp = (char) (order & 0xf);
				if (temp >= 10) {
					lsb = (char) ((int)'a' + temp - 10);
				}
				else {
					lsb = (char) ((int)'0' + temp);
				}
				result.Append(lsb);
			}			
			return result.ToString();
		}
    
	}
}
