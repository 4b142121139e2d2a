/*
 * Abstract base for the receiving role: it loads the decryption key and certificate, decrypts
 * PKCS#7 enveloped data and verifies signatures. Each virtual method throws NotSupportException,
 * naming the concrete class, until a subclass overrides it. A subclass that loads a key stores it
 * in keyOfDecryptor and certOfDecryptor. RecipientBcImpl checks both fields before decrypting and
 * throws notInitializeKeyMessage when either is still null, so an InitCertWithKey overload has to
 * run first.
 */
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;

namespace Com.Telleno.CryptoRole
{
    public abstract class Recipient
    {
        /// <summary>
        /// The receiver's private RSA key. It stays null until an InitCertWithKey override sets it,
        /// and its type limits decryption to RSA keys.
        /// </summary>
        protected RsaKeyParameters keyOfDecryptor;
        /// <summary>
        /// A Bouncy Castle certificate, set together with keyOfDecryptor. RecipientBcImpl matches
        /// it against each recipient entry of an enveloped message to choose the entry to decrypt.
        /// </summary>
        protected Org.BouncyCastle.X509.X509Certificate certOfDecryptor;

        protected string NotSupportMessage
        {
            get { return "您调用了不支持的方法，类[" + this.GetType().Name + "]中尚未重载。"; }
        }
        /// <summary>
        /// Default algorithm name for subclasses. Inside DoVeriry, the parameter of the same name
        /// hides this field, so that method sees the caller's value instead.
        /// </summary>
        protected string signAlgorithm = "MD5WithRSA";
        /// <summary>
        /// 收件人尚未得到解密密钥和解密证书
        /// </summary>
        protected string notInitializeKeyMessage = "未指定接收者（解密证书），请先调用initCertWithKey方法";

 		/// <summary>
		/// 用解密所需要的KEY初始化，对于JKS中的CERT+KEY，无需证书密码即可读取，JKS内保存的private key已加密
		/// </summary>
		/// <returns>none.</returns>
		/// <param name="keyStoreFileName">Key store file name.</param>
		/// <param name="keyStorePassword">Key store password.</param>
		/// <param name="keyAlias">Key alias.</param>
		/// <param name="keyPassword">Key password.</param>
		public virtual void InitCertWithKey(string keyStoreFileName, char[] keyStorePassword, string keyAlias, char[] keyPassword)
		{
			// Like every overload below, this throws unless the subclass overrides this exact
			// signature. RecipientBcImpl overrides only the PFX overload and DecryptMessage.
			throw new NotSupportException(NotSupportMessage);
		}

        /// <summary>
        /// 用解密所需要的KEY初始化，对于PFX中的CERT+KEY，无需证书密码即可读取，PFX内保存的private key已加密
        /// </summary>
        /// <returns>none.</returns>
        /// <param name="keyPassword">Key password.</param>
        public virtual void InitCertWithKey(string pfxFileName, char[] keyPassword)
        {
            throw new NotSupportException(NotSupportMessage);
        }

		/// <summary>
        /// 用解密所需要的KEY初始化，PEM格式的CERT+PKCS#8加密PrivateKey，通过keyPassword解密PrivateKey
        /// </summary>
        /// <returns>none.</returns>
        /// <param name="keyPassword">Key password.</param>
        public virtual void InitCertWithKey(string pemCertFileName, string pemKeyFileName, char[] keyPassword)
        {
            throw new NotSupportException(NotSupportMessage);
        }
        
        /// <summary>
        /// 仅在windows系统下有效，解密引擎采用微软CAPI，使用微软发布的证书数据获得解密簿匙的能力
        /// </summary>
        /// <param name="issuerDN">证书的颁发者名字.</param>
        /// <param name="serialNumber">序列号由Hex形成的字符串.</param>
        public virtual void InitCertWithKey(string issuerDN, string serialNumber)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 通过siningServer代理解密，由于runtime的限制，siningServer性能会有影响
        /// </summary>
        public virtual void InitCertWithKey(string signingServerIp, int signingServerPort, string serialNumber)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 验证签名true是验证通过，验证时使用接收方证书的有效性验证
        /// </summary>
        /// <param name="originalMessage">原文.</param>
        /// <param name="encryptedDigest">签名结果.</param>
        /// <param name="signer">签名方.</param>
        /// <param name="signAlgorithm">摘要算法.</param>
        /// <returns>验证通过标志或者验证失败的异常.</returns>
		public virtual bool DoVeriry(byte[] originalMessage, byte[] encryptedDigest, X509Certificate signer, string signAlgorithm)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 验证签名
        /// originalMessage原文
        /// signedData签名结果
        /// </summary>
		public virtual X509Certificate VerifySignature(byte[] originalMessage, byte[] signedData)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 用私钥解密PKCS#7EnvelopedData对象中的消息．
        /// </summary>
        /// <param name="encryptedData">被加密的数据</param>
        /// <returns>返回原文</returns>
        public virtual byte[] DecryptMessage(byte[] encryptedData)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 该方法支持公钥块和当地密钥块都是更长的报文
        /// </summary>
        public virtual byte[] DecryptMessageEx(byte[] encryptedDate)
        {
            // The base version fails like the others. RecipientBcImpl does not override it, so
            // calling it on that class throws NotSupportException.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// 获得接收方证书
        /// </summary>
        public virtual X509Certificate GetCertOfRecipent()
        {
            // X509Certificate here resolves to the System.Security.Cryptography.X509Certificates
            // type from the using directive, not to the Bouncy Castle type held in
            // certOfDecryptor.
            throw new NotSupportException(NotSupportMessage);
        }
    }
}
