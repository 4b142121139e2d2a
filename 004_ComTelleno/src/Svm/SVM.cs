/*
 * Checks detached PKCS#7 (CMS) signatures over a known plaintext with BouncyCastle and returns
 * either the signing certificate or the raw signature value. VerifyAndParsePkcs7 does the work;
 * the other methods only prepare the inputs and pick one part of its result. The string overloads
 * turn the plaintext into bytes with the platform's default encoding and decode the signature from
 * Base64 or hex before calling the byte-array overloads. A failed signature raises
 * SignatureVerifyException carrying the signer's certificate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Cms;
using Com.Telleno.Util;
using Com.Telleno.CryptoRole;

namespace Com.Telleno.Svm
{
    public class SVM
    {

        /// <summary>
        /// 验证数字签名并解析出导致签名的摘要的签名值
        /// 已知明文和pkcs7格式的签名，例如验证海关备案中海关系统返回的摘要的密文，计算出海关让我们签名的摘要值
        /// 弥补windows的CAPICOM的VerifyAndParsePkcs7方法获取不到Digest的缺点
        /// 用于验证签名
        /// </summary>
        /// <param name="oriData">原始数据</param>
        /// <param name="pkcs7">数字签名</param>
        /// <returns>返回导致签名的摘要的签名值和签名证书</returns>
        public static SignerAndEncryptedDigest VerifyAndParsePkcs7(byte[] oriData, byte[] pkcs7)
        {
            CmsProcessable content = new CmsProcessableByteArray(oriData);
            // The plaintext is passed in separately, so the signature is checked against exactly
            // these bytes.
            CmsSignedData signedData = new CmsSignedData(content,pkcs7);
            IX509Store certs = signedData.GetCertificates("Collection");
            SignerInformationStore signers = signedData.GetSignerInfos();

            
            System.Collections.ICollection signerCollection = signers.GetSigners();

            SignerAndEncryptedDigest sed = new SignerAndEncryptedDigest();


            // Only the first signer is examined, since it either returns on success or throws on
            // failure; the null below is returned only when the signature has no signers.
            foreach (SignerInformation signer in signerCollection)
            {
                // The signer's certificate must be embedded in the signature itself, where it is
                // looked up by the SignerID.
                System.Collections.ICollection certCollection = certs.GetMatches(signer.SignerID);
                System.Collections.IEnumerator enumCert = certCollection.GetEnumerator();
                enumCert.MoveNext();
                X509Certificate certFromSignedData = (X509Certificate)enumCert.Current;
                // Re-encoded as a .NET certificate so callers get the signer in the system type.
                System.Security.Cryptography.X509Certificates.X509Certificate netCert
                    = new System.Security.Cryptography.X509Certificates.X509Certificate(certFromSignedData.GetEncoded());

                if (signer.Verify(certFromSignedData))
                {
                    sed.Signer = netCert;
                    // GetSignature returns the signature value bytes from the SignerInfo, not a
                    // digest of the plaintext.
                    sed.EncryptedDigest = signer.GetSignature();
                    return sed;
                }
                else
                {
                    SignatureVerifyException sve = new SignatureVerifyException("Signature verify failed, plaintext may be falsified. Signer is [" + netCert.GetName() + "]");
                    sve.Signer = netCert;
                    throw sve;
                }

            }
            return null;


        }


        /// <summary>
        /// 解析数字签名中摘要的加密值
        /// </summary>
        /// <param name="toSignStr">原始明文字串（如果是Base64串，要先解码再转换成字串，如果是Hex字符串，则不用转换直接传过来）</param>
        /// <param name="signedDataStr">签名字串 (如果是Base64字串，直接传过来，如果是Hex字符串则不用转换直接传过来)</param>
        /// <returns></returns>
        public static byte[] FetchEncryptedDigest(String toSignStr, String signedDataStr)
        {
            // The text must encode to the same bytes that were signed; for non-ASCII text that
            // depends on the platform's default encoding.
            byte[] toSignBuf = System.Text.Encoding.Default.GetBytes(toSignStr);
            byte[] signedDataBuf = null;

            // DER data starts with byte 0x30, whose Base64 form begins with M and whose hex form
            // begins with 30, so the first character tells the two encodings apart.
            if (!signedDataStr.StartsWith("M"))//hex signedDataStr
                signedDataBuf = DerUtils.HexStringToBytes(signedDataStr);
            else
                signedDataBuf = Convert.FromBase64String(signedDataStr);

            return FetchEncryptedDigest(toSignBuf, signedDataBuf);
        }

        /// <summary>
        /// 解析数字签名中摘要的加密值
        /// </summary>
        /// <param name="toSignBuf">原始明文（如果是Base64字串，要先解码再转换成字节数组，如果是Hex字符串，则不用转换直接传过来）</param>
        /// <param name="signedDataBuf">签名字节数组（如果是Base64字串，要先解码再转换成字节数组，如果是Hex字符串，则不用转换直接传过来）</param>
        /// <returns></returns>
        public static byte[] FetchEncryptedDigest(byte[] toSignBuf, byte[] signedDataBuf)
        {
            SignerAndEncryptedDigest sed = VerifyAndParsePkcs7(toSignBuf, signedDataBuf);
            if (sed != null)
                return sed.EncryptedDigest;

            return null;
        }

        /// <summary>
        /// 验证普通数字签名函数
        /// </summary>
        /// <param name="toSignStr">原始明文字串（如果是Base64串，要先解码再转换成字串，如果是Hex字符串，则不用转换直接传过来）</param>
        /// <param name="signedDataStr">签名字串 (如果是Base64字串，直接传过来，如果是Hex字符串则不用转换直接传过来)</param>
        /// <returns>签名证书对象</returns>
        public static System.Security.Cryptography.X509Certificates.X509Certificate VerifySignature(String toSignStr, String signedDataStr)
        {
            byte[] toSignBuf = System.Text.Encoding.Default.GetBytes(toSignStr);
            byte[] signedDataBuf = null;

            if (!signedDataStr.StartsWith("M"))//hex signedDataStr
                signedDataBuf = DerUtils.HexStringToBytes(signedDataStr);
            else
                signedDataBuf = Convert.FromBase64String(signedDataStr);

            return VerifySignature(toSignBuf, signedDataBuf);
        }



        /// <summary>
        /// 验证普通数字签名函数
        /// </summary>
        /// <param name="originalBuf">原始明文</param>
        /// <param name="signedDataBuf">签名明文</param>
        /// <returns>签名证书对象</returns>
        public static System.Security.Cryptography.X509Certificates.X509Certificate VerifySignature(byte[] originalBuf, byte[] signedDataBuf)
        {
            // No issuer chain or revocation check is made here; only the signature over the given
            // bytes is checked.
            SignerAndEncryptedDigest sed = VerifyAndParsePkcs7(originalBuf, signedDataBuf);
            if (sed != null)
                return sed.Signer;
            return null;
        }

    }
}
