/*
 * Encrypts and decrypts text with DES, taking the key and IV as strings that the given encoding
 * turns into bytes. Encrypt gives uppercase hex, which the string overload of Decrypt reverses.
 * Encrypt2 gives raw bytes, which the byte-array overload reverses. Both sides must use the same
 * key, IV and encoding for the text to come back unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Fly.FlyCommon
{
    public class DESHelper
    {
        #region 加密
        public static string Encrypt(string plainText, string key, string iv, System.Text.Encoding encode)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            byte[] bytes = encode.GetBytes(plainText);
            // DES takes an 8-byte key and IV, so key and iv must each encode to exactly 8 bytes
            // under encode; other lengths make these setters throw.
            provider.Key = encode.GetBytes(key);
            provider.IV = encode.GetBytes(iv);
            MemoryStream stream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(bytes, 0, bytes.Length);
            // Flushing the final block adds the padding and writes the last cipher block; without
            // it the tail of the ciphertext would be missing from the stream.
            cryptoStream.FlushFinalBlock();
            StringBuilder builder = new StringBuilder();
            foreach (byte b in stream.ToArray())
            {
                // Each byte becomes two uppercase hex digits, e.g. 0x0A gives "0A", so the result
                // is twice as long as the ciphertext.
                builder.AppendFormat("{0:X2}", b);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 进行des加密
        /// </summary>
        /// <param name="plainText">待加密的字符串</param>
        /// <param name="key">生成密匙密钥</param>
        /// <param name="iv">生成密匙向量</param>
        public static byte[] Encrypt2(string plainText, string key, string iv, System.Text.Encoding encode)
        {
            //创建des加密服务提供程序类
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //对输入进行编码
            byte[] stringToEncrypt = encode.GetBytes(plainText);
            //设置密匙、密钥
            des.Key = encode.GetBytes(key);
            des.IV = encode.GetBytes(iv);
            //创建加密流对象
            MemoryStream dStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(dStream, des.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cStream);
            //写入加密流并关闭流
            cStream.Write(stringToEncrypt, 0, stringToEncrypt.Length);
            sw.Close();
            cStream.Close();
            //获得返回字符串
            byte[] cryptByte = dStream.ToArray();
            dStream.Close();

            return cryptByte;
        }
        #endregion

        #region 解密

        public static string Decrypt(byte[] stringToDecrypt, string key, string iv, System.Text.Encoding encode)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            provider.Key = encode.GetBytes(key);
            provider.IV = encode.GetBytes(iv);
            MemoryStream stream = new MemoryStream(stringToDecrypt);
            CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateDecryptor(), CryptoStreamMode.Read);
            // The decrypted bytes are decoded with the same encoding that produced the plaintext
            // bytes in Encrypt2.
            StreamReader reader = new StreamReader(cryptoStream, encode);
            string str = reader.ReadToEnd();
            reader.Close();
            cryptoStream.Close();
            stream.Close();
            return str;
        }

        public static string Decrypt(string stringToDecrypt, string key, string iv, System.Text.Encoding encode)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            provider.Key = encode.GetBytes(key);
            provider.IV = encode.GetBytes(iv);
            // Hex pairs are parsed back into bytes, e.g. "0A1F" gives {0x0A, 0x1F}; an odd
            // trailing character is dropped by the integer division.
            byte[] buffer = new byte[stringToDecrypt.Length / 2];
            for (int i = 0; i < (stringToDecrypt.Length / 2); i++)
            {
                buffer[i] = (byte)Convert.ToInt32(stringToDecrypt.Substring(i * 2, 2), 0x10);
            }
            MemoryStream stream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(buffer, 0, buffer.Length);
            // FlushFinalBlock checks and strips the padding before the bytes are decoded as text.
            cryptoStream.FlushFinalBlock();
            return encode.GetString(stream.ToArray());
        }
        #endregion
    }
}
