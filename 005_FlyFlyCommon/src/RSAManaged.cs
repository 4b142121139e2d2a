/*
 * Performs raw RSA by modular exponentiation on big integers, with no padding scheme. Data is cut
 * into blocks, each block is raised to the key's exponent modulo the key's modulus, and the
 * results are concatenated. Encrypt and Decrypt fix the block size and hand off to the Compute
 * overload for their key type. Sign hashes the data and encrypts the hash. Verify decrypts the
 * signature and compares it with a fresh hash. Keys come from XML key strings parsed by
 * FRSAPublicKey and FRSAPrivateKey.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
namespace Fly.FlyCommon
{
    public class RSAManaged
    {
        /// <summary>
        /// 用指定的公钥加密数据
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="publicKey">公钥</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] data, FRSAPublicKey publicKey)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (publicKey == null) throw new ArgumentNullException("publicKey");

            // Input blocks are one byte shorter than the modulus, which Compute reads as the
            // encrypt case. With a 128-byte modulus, 300 bytes split into 127, 127 and 46 bytes,
            // and each encrypts to a 128-byte block, giving 384 bytes.
            int blockSize = publicKey.Modulus.Length - 1;
            return Compute(data, publicKey, blockSize);
        }

        /// <summary>
        /// 用指定的私钥解密数据
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="privateKey">私钥</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] data, FRSAPrivateKey privateKey)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (privateKey == null) throw new ArgumentNullException("privateKey");

            // Ciphertext is read in full modulus-length blocks, matching the encrypted block
            // width. 384 bytes under a 128-byte modulus give three blocks; the first two are
            // written back as 127 bytes and the last at its own length.
            int blockSize = privateKey.Modulus.Length;
            return Compute(data, privateKey, blockSize);
        }

        /// <summary>
        /// 用指定的公钥生成指定数据的数字签名
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="publicKey">公钥</param>
        /// <param name="hash"></param>
        /// <returns>数字签名</returns>
        public static byte[] Sign(byte[] data, FRSAPublicKey publicKey, HashAlgorithm hash)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (publicKey == null) throw new ArgumentNullException("publicKey");
            if (hash == null) throw new ArgumentNullException("hash");

            //哈希运算
            byte[] hashBuffer = hash.ComputeHash(data);

            //数字签名
            byte[] buffer = Encrypt(hashBuffer, publicKey);

            // The result has the modulus length whenever the hash fits in one block, e.g. a
            // 20-byte SHA-1 hash under a 128-byte modulus gives a 128-byte signature.
            return buffer;
        }

        /// <summary>
        /// 用指定的私钥验证指定数据的数字签名是否有效
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="privateKey">私钥</param>
        /// <param name="hash"></param>
        /// <param name="signature">数字签名</param>
        /// <returns>数字签名是否有效，true:有效,false:无效</returns>
        public static bool Verify(byte[] data, FRSAPrivateKey privateKey, HashAlgorithm hash, byte[] signature)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (privateKey == null) throw new ArgumentNullException("privateKey");
            if (hash == null) throw new ArgumentNullException("hash");
            if (signature == null) throw new ArgumentNullException("signature");

            //哈希运算
            byte[] hashBuffer = hash.ComputeHash(data);
            //数字签名比对
            byte[] signedHash = Decrypt(signature, privateKey);
            //解密丢掉的前导零按哈希长度补回
            if (signedHash != null && signedHash.Length < hashBuffer.Length) signedHash = new byte[hashBuffer.Length - signedHash.Length].Concat(signedHash).ToArray();

            // Lengths must be equal before comparing, so a signature that decrypts to more bytes
            // than the hash is rejected; bytes are then compared one by one and the first
            // difference fails.
            if (signedHash != null && signedHash.Length == hashBuffer.Length)
            {
                for (int i = 0; i < signedHash.Length; i++)
                {
                    if (signedHash[i] != hashBuffer[i]) return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// 用指定的私钥加密数据
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="privateKey">私钥</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] data, FRSAPrivateKey privateKey)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (privateKey == null) throw new ArgumentNullException("privateKey");

            // Uses the same block sizing as the public-key Encrypt, with the private exponent.
            int blockSize = privateKey.Modulus.Length - 1;
            return Compute(data, privateKey, blockSize);
        }

        /// <summary>
        /// 用指定的公钥解密数据
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="publicKey">公钥</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] data, FRSAPublicKey publicKey)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (publicKey == null) throw new ArgumentNullException("publicKey");

            // Uses the same block sizing as the private-key Decrypt, with the public exponent.
            int blockSize = publicKey.Modulus.Length;
            return Compute(data, publicKey, blockSize);
        }

        /// <summary>
        /// 用指定的私钥生成指定数据的数字签名
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="privateKey">私钥</param>
        /// <param name="hash"></param>
        /// <returns>数字签名</returns>
        public static byte[] Sign(byte[] data, FRSAPrivateKey privateKey, HashAlgorithm hash)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (privateKey == null) throw new ArgumentNullException("privateKey");
            if (hash == null) throw new ArgumentNullException("hash");


            //哈希运算
            byte[] hashBuffer = hash.ComputeHash(data);

            //数字签名
            byte[] buffer = Encrypt(hashBuffer, privateKey);

            return buffer;
        }

        /// <summary>
        /// 用指定的公钥验证指定数据的数字签名是否有效
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="publicKey">公钥</param>
        /// <param name="hash"></param>
        /// <param name="signature">数字签名</param>
        /// <returns>数字签名是否有效，true:有效,false:无效</returns>
        public static bool Verify(byte[] data, FRSAPublicKey publicKey, HashAlgorithm hash, byte[] signature)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (publicKey == null) throw new ArgumentNullException("publicKey");
            if (hash == null) throw new ArgumentNullException("hash");
            if (signature == null) throw new ArgumentNullException("signature");


            //哈希运算
            byte[] hashBuffer = hash.ComputeHash(data);
            //数字签名比对
            byte[] signedHash = Decrypt(signature, publicKey);
            //解密丢掉的前导零按哈希长度补回
            if (signedHash != null && signedHash.Length < hashBuffer.Length) signedHash = new byte[hashBuffer.Length - signedHash.Length].Concat(signedHash).ToArray();

            // The checks match the private-key Verify: after zero padding, the lengths must match
            // and every byte must equal the hash.
            if (signedHash != null && signedHash.Length == hashBuffer.Length)
            {
                for (int i = 0; i < signedHash.Length; i++)
                {
                    if (signedHash[i] != hashBuffer[i]) return false;
                }
                return true;
            }
            return false;
        }

        private static byte[] Compute(byte[] data, FRSAPublicKey publicKey, int blockSize)
        {
            BigInteger e = new BigInteger(publicKey.Exponent);//(指数)公钥
            BigInteger m = new BigInteger(publicKey.Modulus);//(模数)公钥和私钥

            int index = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                //按blockSize分组逐个运算
                while (index < data.Length)
                {
                    // The last block takes whatever remains, so it may be shorter than blockSize;
                    // empty data skips the loop and returns an empty array.
                    int count = Math.Min(blockSize, data.Length - index);
                    byte[] buffer = new byte[count];
                    Buffer.BlockCopy(data, index, buffer, 0, count);

                    // Each block is turned into a number and raised to e modulo m; getBytes may
                    // return fewer bytes than the block width.
                    BigInteger s = new BigInteger(buffer);
                    BigInteger d = s.modPow(e, m);
                    byte[] dBuffer = d.getBytes();
                    //每组定长写出（加密为模长，解密的非末组为模长减一），保留前导零
                    int width = blockSize < publicKey.Modulus.Length ? publicKey.Modulus.Length : (index + count < data.Length ? blockSize - 1 : dBuffer.Length);
                    // Zero bytes go in front of the result so the block keeps its fixed width, and
                    // decryption can cut the stream at modulus-length boundaries again.
                    stream.Write(new byte[width - dBuffer.Length], 0, width - dBuffer.Length);
                    stream.Write(dBuffer, 0, dBuffer.Length);
                    index += count;
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Runs the same block loop as the public-key overload, but raises each block to the
        /// private exponent D.
        /// </summary>
        private static byte[] Compute(byte[] data, FRSAPrivateKey privateKey, int blockSize)
        {
            BigInteger d = new BigInteger(privateKey.D);//(指数)私钥
            BigInteger m = new BigInteger(privateKey.Modulus);//(模数)公钥和私钥


            int index = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                //按blockSize分组逐个运算
                while (index < data.Length)
                {
                    int count = Math.Min(blockSize, data.Length - index);
                    byte[] buffer = new byte[count];
                    Buffer.BlockCopy(data, index, buffer, 0, count);

                    BigInteger s = new BigInteger(buffer);
                    BigInteger e = s.modPow(d, m);
                    byte[] eBuffer = e.getBytes();
                    //每组定长写出（加密为模长，解密的非末组为模长减一），保留前导零
                    int width = blockSize < privateKey.Modulus.Length ? privateKey.Modulus.Length : (index + count < data.Length ? blockSize - 1 : eBuffer.Length);
                    stream.Write(new byte[width - eBuffer.Length], 0, width - eBuffer.Length);
                    stream.Write(eBuffer, 0, eBuffer.Length);

                    index += count;
                }
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// Holds only the modulus and public exponent, as raw bytes decoded from Base64.
    /// </summary>
    public class FRSAPublicKey
    {
        public byte[] Modulus;
        public byte[] Exponent;


        public static FRSAPublicKey FromXmlString(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString)) return null;

            try
            {
                using (System.Xml.XmlReader xmlread = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlString)))
                {
                    // Only the first RSAKeyValue element is read. Input without it, or any XML or
                    // Base64 error caught below, gives null instead of an exception.
                    if (!xmlread.ReadToFollowing("RSAKeyValue")) return null;
                    // ReadElementContentAsString leaves the reader on the next node, which may
                    // already be the wanted element, and ReadToFollowing would then skip past it,
                    // so the current name is checked first. Modulus must come before Exponent in
                    // the document.
                    if (xmlread.LocalName != "Modulus" && !xmlread.ReadToFollowing("Modulus")) return null;
                    string modulus = xmlread.ReadElementContentAsString();
                    if (xmlread.LocalName != "Exponent" && !xmlread.ReadToFollowing("Exponent")) return null;
                    string exponent = xmlread.ReadElementContentAsString();
                    return new FRSAPublicKey
                    {
                        Modulus = Convert.FromBase64String(modulus),
                        Exponent = Convert.FromBase64String(exponent)
                    };
                }
            }
            catch
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Holds only the modulus and the private exponent D; other private-key parts in the XML are
    /// ignored.
    /// </summary>
    public class FRSAPrivateKey
    {
        public byte[] Modulus;
        public byte[] D;

        public static FRSAPrivateKey FromXmlString(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString)) return null;

            try
            {
                using (System.Xml.XmlReader xmlread = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlString)))
                {
                    if (!xmlread.ReadToFollowing("RSAKeyValue")) return null;
                    if (xmlread.LocalName != "Modulus" && !xmlread.ReadToFollowing("Modulus")) return null;
                    string modulus = xmlread.ReadElementContentAsString();
                    // D is found by its exact name, so elements such as DP or DQ that come before
                    // it are passed over; Modulus must come before D.
                    if (xmlread.LocalName != "D" && !xmlread.ReadToFollowing("D")) return null;
                    string d = xmlread.ReadElementContentAsString();
                    return new FRSAPrivateKey
                    {
                        Modulus = Convert.FromBase64String(modulus),
                        D = Convert.FromBase64String(d)
                    };
                }
            }
            catch
            {
                return null;
            }
        }

    }
}
