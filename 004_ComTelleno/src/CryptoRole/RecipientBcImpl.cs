/*
 * Implements the receiving role with Bouncy Castle: a PFX file supplies the RSA private key and
 * its certificate, and DecryptMessage opens CMS enveloped data with them. InitCertWithKey has to
 * succeed before DecryptMessage or DecryptFile, which read the protected fields of Recipient.
 * DecryptFile chains file reading, DecryptMessage and file writing, and VerifyAndParsePkcs7 passes
 * verification on to SVM.
 */
using System;
using System.IO;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Com.Telleno.Svm;
using Com.Telleno.Util;

namespace Com.Telleno.CryptoRole
{
	/// <summary>
	/// Recipient bc impl.
	/// </summary>
    public class RecipientBcImpl : Recipient
    {
        private static String PROVIDER = "BC";

        public RecipientBcImpl() : base()
        { }
        
        /// <summary>
        /// 从PFX(私钥加密)文件中初始化解密方私钥和证书对象
        /// 
        /// PFX文件一般为Privary Exchange标准，PFX文件中保存一组加密过的公钥证书和加密过的私钥。
        /// 使用这些加密过的公钥和私钥的前提是知道加密数据的密码（可能是几个，这以PFX文件中保存）。
        /// 通常来说，通过该方法读取PFX文件后将获得2个对象：解密方私钥和相应的公钥证书。
        /// </summary>
        /// <param name="pfxFileName">PFX加密文件名称，该加密文件保存了公钥证书和考加密过的私钥</param>
        /// <param name="keyPassword">PFX文件开启密码，如果这个密码不正确将不能读取该文件，前提是文件并没有被破坏。如果您不知道PFX的解密密码，可以询问PFX的发放机构，
        /// 他们是唯一可能知道PFX文件开放密码的人。</param>
        public void InitCertWithKey(string pfxFileName, string keyPassword)
        {
            // Converts the string password to a char array and delegates to the override below. A
            // null password throws NullReferenceException here.
            this.InitCertWithKey(pfxFileName, keyPassword.ToCharArray());
        }

        public override void InitCertWithKey(string pfxFileName, char[] keyPassword)
        {
            Pkcs12Store store;
            // Pkcs12Store reads the file inside the using block, so the file is closed before any
            // entry is looked at.
            using (FileStream fSrc = new FileStream(pfxFileName, FileMode.Open, FileAccess.Read))
                store = new Pkcs12Store(fSrc, keyPassword);

            string alias = null;
            // Keeps the last alias that holds a key entry, so with several keys the one enumerated
            // last wins. Aliases that hold only certificates are skipped.
            foreach (string name in store.Aliases)
            {
                if (store.IsKeyEntry(name))
                {
                    alias = name;
                }
            }

            // With no key entry, both fields keep their previous values (null on a new object) and
            // no error is raised here. DecryptMessage then reports the missing key.
            if (alias != null)
            {
                //------------------------------------------获得私钥------------------------
                AsymmetricKeyEntry key = store.GetKey(alias);
                // The cast throws InvalidCastException when the key is not RSA.
                this.keyOfDecryptor = (RsaKeyParameters)key.Key;
                //--------------------------------------------------------------------------

                //---------------------------------获得公钥信息-----------------------------
                X509CertificateEntry cert = store.GetCertificate(alias);
                // The certificate is taken from the same alias as the key, so the certificate used
                // to match recipient entries belongs to that key.
                this.certOfDecryptor = cert.Certificate;
                //--------------------------------------------------------------------------
            }
        }

        /// <summary>
        /// 私钥解密消息，输入为被加密的数据，输出为原文数据
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public override byte[] DecryptMessage(byte[] encryptedData)
        {
            // Both fields must have been set by InitCertWithKey, otherwise the call fails before
            // anything is parsed.
            if (this.keyOfDecryptor == null || null == certOfDecryptor)
                throw new CryptoException(this.notInitializeKeyMessage);

            try
            {
                // A CmsException thrown anywhere inside this try block, including one from parsing
                // malformed input here, is reported below as a receiver mismatch.
                CmsEnvelopedData data = new CmsEnvelopedData(encryptedData);
                RecipientInformationStore recipients = data.GetRecipientInfos();
                RecipientInformation recipient = null;

                // The entry whose issuer and serial number match the decryptor's certificate is
                // used; with none, the last entry is tried and fails as a mismatch.
                foreach (RecipientInformation candidate in recipients.GetRecipients())
                {
                    recipient = candidate;
                    if (candidate.RecipientID.Match(certOfDecryptor)) break;
                }
                // recipient is null only when the message lists no recipients at all.
                if (null != recipient)
                    return recipient.GetContent(keyOfDecryptor);
                else
                {
                    throw new CryptoException("未指定的接收者（解密证书）");
                }
            }
            catch (CmsException)
            {
                // Any CMS failure becomes this mismatch message, including a key that does not
                // open the chosen entry, and the original exception is not kept.
                throw new CryptoException("指定的接收者（解密证书）与发送者（加密证书）不匹配。");
            }
            catch (IOException ex)
            {
                // ex.ToString includes the stack trace, so the new CryptoException's message
                // carries it.
                throw new CryptoException(ex.ToString());
            }
        }

        /// <summary>
        /// 解密文件，并把原文保存到指定文件
        /// </summary>
        public byte[] DecryptFile(String encryptedFileName, String destinationFileName)
        {
            // The whole encrypted file and then the whole plaintext are held in memory. The
            // plaintext is written to the destination and also returned to the caller.
            byte[] encryptedData = FileUtils.ReadBytesFromFile(encryptedFileName);
            byte[] decryptedData = DecryptMessage(encryptedData);
            FileUtils.SaveBytesToFile(decryptedData,destinationFileName);
            return decryptedData;
        }

        public virtual SignerAndEncryptedDigest VerifyAndParsePkcs7(byte[] oriData, byte[] pkcs7)
        {
            return SVM.VerifyAndParsePkcs7(oriData, pkcs7);
        }
    }
}
