using System;
using System.Security.Cryptography.X509Certificates;

namespace Com.Telleno.CryptoRole
{
    /// <summary>
    /// <p>发送者的抽象</p>
    /// <p>Absolute Sender</p>
    /// <pre>
    /// Sender sender = SenderFactory.GenSender();
    /// </pre>
    /// </summary>
    public abstract class Sender
    {
        /// <summary>
        /// <p>拒绝调用没有重载的方法</p>
        /// </summary>
        protected String NotSupportMessage
        {
            // Includes the runtime type name, so the message names the subclass that lacks an
            // override.
            get
            {
                return "您调用了不支持的方法，类[" + this.GetType().Name + "]中尚未重载。";
            }
        }

        /// <summary>
        /// <p>拒绝调用没有指定密钥的方法</p>
        /// </summary>
        protected String NotInitKeyMessage
        {
            get
            {
                return "未指定发送者（签名证书），请先调用InitCertWithKey方法。";
            }
        }

        /// <summary>
        /// <p>拒绝调用没有指定证书的方法</p>
        /// </summary>
        protected String NotAddEncryptCertMessage
        {
            get
            {
                return "未指定接收者（加密证书），请先调用AddRecipientCert方法。";
            }
        }

        /// <summary>
        /// <p>初始化发送方的签名证书和密钥(Java)，可以使用Java来生成keystore文件</p>
        /// <pre>
        /// sender.InitCertWithKey(@"sig.jks", "changeit", "mykey", "keypassword");
        /// // demo: demo/client_private_key/sig.jks
        /// </pre>
        /// </summary>
        /// <param name="keyStoreFileName">Java keystore文件名</param>
        /// <param name="keyStorePassword">信任库的存取密码</param>
        /// <param name="keyAlias">签名证书别名</param>
        /// <param name="keyPassword">签名密钥保护口令</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void InitCertWithKey(String keyStoreFileName, char[] keyStorePassword, String keyAlias, char[] keyPassword)
        {
            // Every virtual method here throws NotSupportException unless a subclass overrides it,
            // so a sender supports only the operations its subclass implements.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>初始化发送方的签名证书和密钥(.Net)，可以使用.Net来生成pfx文件</p>
        /// <pre>
        /// sender.InitCertWithKey(@"sig.pfx", "keypassword");
        /// // demo: demo/client_crt/test-123456@sign.pfx
        /// </pre>
        /// </summary>
        /// <param name="pfxFileName">.Net pfx文件名</param>
        /// <param name="keyPassword">签名密钥保护口令</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void InitCertWithKey(String pfxFileName, char[] keyPassword)
        {
            // Loads the signing certificate and key from a .NET pfx file; the base version always
            // throws.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>初始化发送方的签名证书和密钥(OpenSSL)，可以使用OpenSSL来生成pem文件</p>
        /// <pre>
        /// sender.InitCertWithKey(@"sig.crt", "sig.key", "keypassword");
        /// // demo: demo/client_private_key/sig.crt, demo/client_private_key/sig.key
        /// </pre>
        /// </summary>
        /// <param name="pemCertFileName">OpenSSL 生成的pem文件路径和文件名</param>
        /// <param name="pemKeyFileName">OpenSSL 生成的pem文件路径和文件名</param>
        /// <param name="keyPassword">OpenSSL指定的签名证书密码</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void InitCertWithKey(String pemCertFileName, String pemKeyFileName, char[] keyPassword)
        {
            // Takes the certificate and key as two separate PEM files.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>初始化发送方的签名证书</p>
        /// <pre>
        /// sender.InitCertWithKey("issuerDN", "serialNumberString");
        /// // demo[jni]: demo[jni]/ClientKeys/server.crt
        /// // demo[exe]: demo[exe]/ClientKeys/server.crt
        /// </pre>
        /// </summary>
        /// <param name="issuerDN">要使用的证书签发者DN</param>
        /// <param name="serialNumber">要使用的证书的证书序列号</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void InitCertWithKey(String issuerDN, String serialNumber)
        {
            // Picks an existing certificate by issuer DN and serial number rather than loading a
            // key file.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>(与1.2C以上版本签名网关配套使用)初始化发送方的签名证书</p>
        /// <pre>
        /// sender.InitCertWithKey("127.0.0.1", 9000, "seriallNumber");
        /// // demo: demo/CryptApi2.dll
        /// </pre>
        /// </summary>
        /// <param name="signingServerIp">签名服务器IP地址</param>
        /// <param name="signingServerPort">签名服务器端口</param>
        /// <param name="serialNumber">要使用的证书的证书序列号</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void InitCertWithKey(String signingServerIp, int signingServerPort, String serialNumber)
        {
            // Uses a remote signing server located by IP address and port.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>设置发送方的签名摘要算法</p>
        /// </summary>
        /// <param name="algorithmName">算法名字，如MD5，SHA1，根据其他类（CipherUtils）说明设置</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void SetSignAlgorithm(String algorithmName)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>获得发送方的签名证书</p>
        /// <pre>
        /// Certificate cert = sender.GetSignerCert();
        /// </pre>
        /// </summary>
        /// <returns>签名证书</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual X509Certificate GetSignerCert()
        {
            // Callers should first initialize the signer with one of the InitCertWithKey
            // overloads.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>聚合签名，生成签名结果数据包，包含原文、签名结果和签名证书链</p>
        /// <pre>
        /// byte[] signBuf = sender.DoSign(xml);
        /// // demo: Test.Xml.CryptRoleXml3 [dll]
        /// </pre>
        /// </summary>
        /// <param name="originalMessage">被签名的数据包</param>
        /// <returns>聚合签名的数据</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] DoSign(byte[] originalMessage)
        {
            // The output contains the original data, the signature and the certificate chain;
            // SignMessage gives only the signature value.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>只生成签名值，不包含原文、证书链等内容</p>
        /// <pre>
        /// byte[] signBuf = sender.SignMessage(xml);
        /// // demo: Test.Xml.CryptRoleXml0 [dll]
        /// </pre>
        /// </summary>
        /// <param name="originalMessage">被签名的数据包</param>
        /// <returns>只包含签名值的数据包</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] SignMessage(byte[] originalMessage)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>签名结果包含原文，不包含证书链等内容</p>
        /// <pre>
        /// byte[] signBuf = sender.SignMessageIncludeOriginal(xml);
        /// // demo: Test.Xml.CryptRoleXml2 [dll]
        /// </pre>
        /// </summary>
        /// <param name="originalMessage">被签名的数据包</param>
        /// <returns>签名值加原文的数据包</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] SignMessageIncludeOriginal(byte[] originalMessage)
        {
            // The output contains the original data and the signature, but not the certificate
            // chain.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>指定接收者的证书，以使用这些证书应的私钥解释和解密数据报文</p>
        /// <pre>
        /// sender.AddRecipientCert(cert);
        /// </pre>
        /// </summary>
        /// <param name="cert">接收者证书</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void AddRecipientCert(X509Certificate cert)
        {
            // The recipient certificate is needed before EncryptMessage or EncryptMessageEx can be
            // used.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        /// <p>设置发送方的加密算法</p>
        /// <pre>
        /// sender.SetEncryptAlgorithm("DES");
        /// </pre>
        /// </summary>
        /// <param name="algorithmName">算法名字，如MD5，SHA1，根据其他类（CipherUtils）说明设置</param>
        /// <returns>void</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual void SetEncryptAlgorithm(String algorithmName)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        ///  <p>将数据使用发送方的加密证书加密</p>
        ///  <pre>
        /// byte[] encDatalistBuf = sender.EncryptMessage(xml);
        ///  // demo: Test.Xml.CryptRoleXml1 [dll]
        ///  </pre>
        /// </summary>
        /// <param name="originalMessage">被加密的数据包</param>
        /// <returns>被加密的数据包</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] EncryptMessage(byte[] originalMessage)
        {
            // The base version always throws, so only subclasses that override it can encrypt.
            throw new NotSupportException(NotSupportMessage);
        }

        /// <summary>
        ///  <p>聚合加密，包含密钥、数字摘要、接收者信息</p>
        /// </summary>
        /// <param name="originalMessage">被加密的数据包</param>
        /// <returns>被加密的数据包</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] EncryptMessageEx(byte[] originalMessage)
        {
            // The output also holds the key, a digest and recipient information, unlike
            // EncryptMessage.
            throw new NotSupportException(NotSupportMessage);
        } 

        /// <summary>
        /// <p>数据请求时间戳</p>
        /// <pre>
        /// byte[] timeStampBuf = sender.GetTimeStamp(xml, "http://tsa.example/tsa/service");
        /// // demo: Test.Xml.CryptTimestampXml1
        /// </pre>
        /// </summary>
        /// <param name="originalMessage">被请求时间戳的数据包</param>
        /// <returns>被请求时间戳的数据包</returns>
        /// <exception cref="Com.Telleno.CryptoRole.NotSupportException">如果不支持此方法，则抛出异常</exception>
        public virtual byte[] GetTimeStamp(byte[] originalMessage, String url)
        {
            // url is the address of the time-stamping service that receives the request.
            throw new NotSupportException(NotSupportMessage);
        }
    }
}
