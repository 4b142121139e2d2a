/*
 * Static helpers that compute MD5 and SHA1 digests over strings or byte arrays with the .NET
 * crypto service providers and return them as text through DerUtils.BytesToHexString. The string
 * overloads encode the text and delegate to the byte-array overloads. A static provider-name
 * setting is also kept here.
 */
using System;
using System.Text;

using System.Security.Cryptography;

namespace Com.Telleno.Util
{
    /**
     * <p>商用密码算法的java和.net通用处理工具</p>
     * <p>work on java and .net</p> 
     */
    public class CipherUtils
    {
        /// <summary>
        /// Static, so one assignment changes the value every caller in the process reads. It starts
        /// as "BC", and the setter accepts any string, including null, without checking it.
        /// </summary>
        private static String provider = "BC";

        /**
         * <p>指定密钥、摘要算法或签名算法的提供者名字，目前支持BC、Microsoft、IAIK。
         *  默认使用BC</p>
         */ 
        public static String Provider
        {
            set
            {
                provider = value;
            }

            get
            {
                return provider;
            }
        }

        /**
         * <p>动态获取.net环境下所有的加密算法提供者名字</p>
         */ 
        public static String[] ProviderNames
        {
            get
            {
                CryptoConfig[] cryptoConfigs = null;
                String[] providerNames = new String[cryptoConfigs.Length];
                for (int i = 0; i < cryptoConfigs.Length; i++)
                {
                    providerNames[i] = cryptoConfigs[i].ToString();
                }
                return providerNames;
            }
        }

        /**
         * <p>对字符串做MD5摘要</p>
         * @param plainText 原始字符串
         * @return 被摘要字符串的对应的lowerhex编码的摘要
         */ 
        public static String Md5(String plainText)
        {
            // Text is turned into bytes with Encoding.Default, which differs between systems and
            // runtimes, so non-ASCII input can give different digests on different machines. Pass
            // a byte array to control the encoding.
            return Md5(Encoding.Default.GetBytes(plainText));
        }

        /**
         * <p>对字节数组做MD5摘要</p>
         * @param original 原始字节数组
         * @return 被摘要字节数组的对应的lowerhex编码的摘要
         */ 
        public static String Md5(byte[] original)
        {
            // A new provider is created on each call, so concurrent callers share no hash state.
            // The MD5 digest is 16 bytes before hex encoding.
            HashAlgorithm md5 = new MD5CryptoServiceProvider();
            byte[] hashArr = md5.ComputeHash(original);
            return DerUtils.BytesToHexString(hashArr);
        }

        /**
         * <p>对字符串做SHA1摘要</p>
         * @param plainText 原始字符串
         * @return 被摘要字符串的对应的lowerhex编码的摘要
         */ 
        public static String Sha1(String plainText)
        {
            return Sha1(Encoding.Default.GetBytes(plainText));
        }

        /**
         * <p>对字节数组做SHA1摘要</p>
         * @param original 原始字节数组
         * @return 被摘要字节数组的对应的lowerhex编码的摘要
         */ 
        public static String Sha1(byte[] original)
        {
            // The SHA1 digest is 20 bytes before hex encoding. A null array makes ComputeHash
            // throw ArgumentNullException.
            HashAlgorithm sha1 = new SHA1CryptoServiceProvider();
            byte[] hashArr = sha1.ComputeHash(original);
            return DerUtils.BytesToHexString(hashArr);
        }
    }
}
