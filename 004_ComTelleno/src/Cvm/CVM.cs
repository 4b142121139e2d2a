/*
 * Checks X.509 certificates against per-CA revocation lists held in one shared instance, with no
 * certificate database involved. The instance keeps a table of CRL contexts keyed by CA subject
 * name. The table is filled either from an XML file (Config, or lazily on the first
 * VerifyCertificate call) or by AddSupportCA calls. Whichever path creates the table first wins.
 * Once it exists, Config does nothing and the default file is never read. VerifyCertificate then
 * looks up the issuer and checks, in order, the CA signature, CRL availability, revocation, the
 * validity period and an optional account hash.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;

using log4net;

using Org.BouncyCastle.X509;
using Com.Telleno.Util;

namespace Com.Telleno.Cvm
{
	/// <summary>
	/// CVM 模块提供依赖于文件系统的证书验证功能，即CVM完全独立于证书数据库，
	/// 纯粹实现基于吊销列表(CRL)对数字证书的状态进行验证。该模块实现了一个
	/// 单例模式，因此在使用本模块时必须首先调用GetInstance函数获得CVM的单例
	/// 实例，之后使用该实例对象调用相关函数实现证书验证。
	/// 
	/// CVM模块提供了两种初始化方式，一是从配置文件读取初始化信息，第二种方式
	/// 是通过AddSupportCA()函数增加CA支持。CVM模块是在调用VerifyCertificate()
	/// 时如果没有进行初始化操作则自动进行初始化。
	/// </summary>
	public class CVM
	{	
        /// <summary>
        /// Keyed by the subject name string from GetName, valued by CRLContext. Null means not yet
        /// initialised, and Config and VerifyCertificate both test for that.
        /// </summary>
        private Hashtable crlContexts = null;
        /// <summary>
        /// A bare file name; VerifyCertificate joins it to a directory when no config file was
        /// given.
        /// </summary>
        private string DEFAULT_CONFIG_FILE_NAME = "cvm.xml";
		/// <summary>
		/// Set by Config or by VerifyCertificate's default lookup, then read by Init.
		/// </summary>
		private string configFileName = null;

		private static ILog log = LogManager.GetLogger(typeof(CVM));
		/// <summary>
		/// Created eagerly when the class loads; GetInstance always returns this same object.
		/// </summary>
		private static CVM cvm = new CVM ();

		private CVM () {}

		public static CVM GetInstance () {
			return cvm;
		}

        /// <summary>
        /// 增加CVM支持的CA
        /// </summary>
        /// <param name="caFilePath">证书的物理全路径，后缀名必须是.cer或.crt或.pem。</param>
        /// <param name="crlUrl">CA的crlUrl地址。</param>
        /// <param name="strRetryPolicy">重试策略，格式：x,xxx,xxxx，以逗号分隔的字符串，逗号及数字之前不能有空白字符任何字符。</param>
        /// <param name="accountHash">RA系统的标记，如不需要则为空，空值请参见云服务帮助文档。</param>
        public void AddSupportCA(string caFilePath, string crlUrl, string strRetryPolicy, string accountHash)
		{
			// A path without one of the accepted suffixes is logged and the method returns without
			// throwing, so nothing is added.
			bool filepathOk = RegexUtils.MatchesIgnoreCase(caFilePath, @".*(.cer|.crt|.pem)$");
			if(!filepathOk) {
				log.Error("(addSupportCA)第一个参数必须是后缀名为.cer或者.crt或者.pem的证书文件的绝对路径！");
				return;
			}
            // The table key comes from the certificate's own subject, not from the file name. It
            // must equal the string GetIssuerName yields for user certificates, or
            // VerifyCertificate reports UNKNOWN_ISSUER.
            Org.BouncyCastle.X509.X509Certificate caCert = CertUtils.GetX509CertificateFromFile(caFilePath);
            System.Security.Cryptography.X509Certificates.X509Certificate X509Cert = CertUtils.GetMsX509Certificate(caCert);
            string caSubject = X509Cert.GetName();

            // Creating the table here also stops a later Config call and the automatic
            // default-file load.
            if (crlContexts == null) crlContexts = new Hashtable();
                    
			// A subject already present is logged and ignored, so the first context added for a CA
			// is kept.
			if (crlContexts[caSubject] != null) {
                log.Info("(CVM.AddSupportCA)[" + caSubject + "]已存在。");
				return;
			}

            CRLContextConfInfo info = new CRLContextConfInfo();
			// The CRL file sits beside the CA file with the suffix swapped, e.g. D:\ca\root.cer
			// gives D:\ca\root.crl.
			String crlFilePath = RegexUtils.ReplaceLastIgnoreCase(caFilePath, @".cer|.crt|.pem", ".crl");
			info.CaFilePath = caFilePath;
			info.CrlFilePath = crlFilePath;
			info.CrlUrl = crlUrl;

            int[] retryPolicy = null;
			// E.g. "60,600,6000" gives {60,600,6000}. Int32.Parse throws on any non-numeric piece,
			// such as the empty one in "60,,600", and that exception escapes to the caller. A null
			// or empty string leaves the array null, and the setter then keeps its default.
			if (strRetryPolicy != null && !strRetryPolicy.Equals("")) {
				String[] sa = strRetryPolicy.Split(new Char [] { ',' });
                retryPolicy = new int[sa.Length];
                for (int i = 0; i < sa.Length; i ++) {
					retryPolicy[i] = Int32.Parse(sa[i].Trim());
                }
			}
            info.RetryPolicy = retryPolicy;

            info.AccountHash = accountHash;

            CRLContext crlContext = new CRLContext(info);
            crlContexts.Add(caSubject, crlContext);

            log.Info("CVM.AddSupportCA，增加CA支持[" + caSubject + "]");
        }

        /// <summary>
        /// 增加CVM支持的CA
        /// </summary>
        /// <param name="cACert">CA证书对象。</param>
        /// <param name="crlUrl">CA的crlUrl地址。</param>
        /// <param name="strRetryPolicy">重试策略，格式：x,xxx,xxxx，以逗号分隔的字符串，逗号及数字之前不能有空白字符任何字符。</param>
        /// <param name="accountHash">RA系统的标记，如不需要则为空，空值请参见云服务帮助文档。</param>
        public void AddSupportCA(System.Security.Cryptography.X509Certificates.X509Certificate cACert, string crlUrl, string strRetryPolicy, string accountHash)
        {
            string caSubject = cACert.GetName();
            if (crlContexts == null) crlContexts = new Hashtable();

            if (crlContexts[caSubject] != null)
            {
                log.Info("(CVM.addSupportCA)[" + caSubject + "]已存在。");
                return;
            }

            CRLContextConfInfo info = new CRLContextConfInfo();


            // With no file to start from, the CA's raw bytes are written to the temp folder as
            // <hash>.cer, and the CRL path uses the same base name.
            string tempPath = Path.GetTempPath();
            
            string caCertHash = cACert.GetCertHashString();

            string caFilePath = tempPath+caCertHash+".cer";
            string crlFilePath = tempPath+caCertHash+".crl";
            FileUtils.SaveBytesToFile(cACert.GetRawCertData(), caFilePath);

            info.CaFilePath = caFilePath;
            info.CrlFilePath = crlFilePath;
            info.CrlUrl = crlUrl;

            int[] retryPolicy = null;
            if (strRetryPolicy != null && !strRetryPolicy.Equals(""))
            {
                String[] sa = strRetryPolicy.Split(new Char[] { ',' });
                retryPolicy = new int[sa.Length];
                for (int i = 0; i < sa.Length; i++)
                {
                    retryPolicy[i] = Int32.Parse(sa[i].Trim());
                }
            }
            info.RetryPolicy = retryPolicy;

            info.AccountHash = accountHash;

            CRLContext crlContext = new CRLContext(info);
            crlContexts.Add(caSubject, crlContext);

            log.Info("CVM.AddSupportCA，增加CA支持[" + caSubject + "]");
        }

		/// <summary>
		/// Removes by the certificate's subject name; an unknown CA or an uninitialised table is
		/// silently ignored.
		/// </summary>
		public void RemoveSupportCA(System.Security.Cryptography.X509Certificates.X509Certificate caCert)
		{
			string caSubject = caCert.GetName();
			if (crlContexts == null) return;
			if (crlContexts.ContainsKey (caSubject)) {
			    log.Debug ("(CVM.RemoveSupportCA)删除CA支持[" + caSubject + "]");
			    crlContexts.Remove (caSubject);				
			}
		}

		public void RemoveSupportCA(string caSubject)
		{
			if (crlContexts == null) return;
			if (crlContexts.ContainsKey (caSubject)) {
				log.Debug ("(CVM.RemoveSupportCA)删除CA支持[" + caSubject + "]");
				crlContexts.Remove (caSubject);				
			}
		}

        /// <summary>
        /// 静态配置CVM模块，调用该函数之后CVM模块在初始化的时候以fileName
        /// 所指定的XML文件的源信息初始化本模块所支持的CA
        /// </summary>
        /// <param name="fileName">XML配置文件的物理全路径表达形式</param>
		public void Config (string fileName) {
			// Config only has an effect while the table is still null, whether it was created by
			// an earlier Config, by AddSupportCA or by a lazy load.
			if (crlContexts != null) {
                log.Debug("CVM已经初始化。" + configFileName);
                return;
            }

            configFileName = fileName;
            Init();
		}

		/// <summary>
		/// 动态配置函数
		/// </summary>
		private void Init()
		{
            // Any failure is only logged, leaving the table null; callers detect this by the null,
            // and the next VerifyCertificate call retries.
            try
            {
                CVMConfigFactory factory = new CVMConfigFactory();
                crlContexts = factory.GetCRLContextHashtable(configFileName);
                log.Debug("CVM初始化成功。");
            }
            catch (Exception e) {
                log.Error("CVM初始化失败。" + e.Message);
            }
		}

		/// <summary>列出CVM模块所支持的CA的所有CRLContext信息</summary>
		/// <returns>返回CRLContext信息列表</returns>
		public string ListCRLContexts() {
            // Builds one text block per supported CA, or a single failure line when the table is
            // null.
            StringBuilder list = new StringBuilder();
			if (crlContexts == null) {
				list.Append("CVM初始化失败，没有支持的CA。");
			} else {
				foreach (string subject in crlContexts.Keys) {
					CRLContext ctx = (CRLContext)crlContexts[subject];
                    list.Append("-----BEGIN CRLContext-----\r\n");
                    list.Append("CaAlias=[" + ctx.CaAlias + "]\r\n");
                    list.Append("SubjectDN=[" + subject + "]\r\n");
                    list.Append("CaFileName=[" + ctx.CaFilePath + "]\r\n");
                    list.Append("CrlFileName=[" + ctx.CrlFilePath + "]\r\n");
                    // Calls GetX509Crl with no URL, only to report whether a CRL is currently
                    // available.
                    list.Append("CRLExist=[" + !(ctx.GetX509Crl () == null) + "]\r\n");
                    list.Append("CrlUrl=[" + ctx.CrlUrl + "]\r\n");
                    list.Append("UserCrlUrl=[" + ctx.UserCrlUrl + "]\r\n");

                    int[] policy = ctx.RetryPolicy;
                    StringBuilder policyInfo = new StringBuilder();
                    // Prints the policy comma-separated, e.g. {60,600,6000} as 60,600,6000.
                    for (int i = 0; i < policy.Length; i++)
                    {
                        if (i == 0) policyInfo.Append(policy[i]);
                        else policyInfo.Append("," + policy[i]);
                    }
                    list.Append("RetryPolicy=[" + policyInfo.ToString() + "]\r\n");
                    list.Append("Downloading=[" + ctx.DownLoading + "]\r\n");
                    list.Append("-----END CRLContext-----\r\n");
                }
			}
            return list.ToString();
		}

        /// <summary>
        /// 验证数字证书
        /// </summary>
        /// <param name="msCert">证书对象, System.Security.Cryptography.X509Certificates.X509Certificate类型</param>
        /// <returns>返回证书状态</returns>
        public CertificateStatus VerifyCertificate(System.Security.Cryptography.X509Certificates.X509Certificate msCert)
		{
			// Lazy initialisation: the first verification loads the configured file, or the
			// default cvm.xml when Config was never called.
			if (crlContexts == null) {
                if (null == configFileName) {
                    // The default config is cvm.xml in the directory of the entry assembly, or in
                    // the application's base directory where there is none (a web application).
                    String currentAssemblyFilePath = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_CONFIG_FILE_NAME);
                    // DirectoryInfo over a file path, then Parent, gives the folder holding it.
                    // E.g. C:\app\run.exe becomes C:\app\cvm.xml. The web fallback base\cvm.xml
                    // likewise becomes base\cvm.xml.
                    DirectoryInfo dir = new DirectoryInfo(currentAssemblyFilePath);
                    configFileName = dir.Parent.FullName + Path.DirectorySeparatorChar + DEFAULT_CONFIG_FILE_NAME;
                    log.Info("自动初始化，使用默认配置文件[" + configFileName + "]");
                }
                Init();
                // The table is still null, so this status is returned on every call until a load
                // succeeds.
                if (null == crlContexts) {
                    log.Error("严重系统错误，CVM初始化失败，请检查配置文件和日志。");
                    return CertificateStatus.CVM_INIT_ERROR;
                }
			}

            // The certificate is converted to the BouncyCastle type for the signature, CRL and
            // validity checks that follow.
            Org.BouncyCastle.X509.X509Certificate cert = CertUtils.GetX509Certificate(msCert);
            
            string issuerSubject = msCert.GetIssuerName();
            string certsubject = msCert.GetName();
			
            // Lookup uses the issuer name string, which must match the key stored for the CA.
            CRLContext crlContext = (CRLContext) crlContexts[issuerSubject];
            log.Debug("查找支持的CA[" + issuerSubject + "]");
			if (null == crlContext) {
                log.Info("不支持的颁发者=[" + issuerSubject + "]，Cert's SubjectDN=[" + certsubject + "]");
				return CertificateStatus.UNKNOWN_ISSUER;
			}

			Org.BouncyCastle.X509.X509Certificate caCert = crlContext.GetCaCert();
			try {
				// Verify throws when the signature does not match the CA key; any exception here
				// is mapped to ILLEGAL_ISSUER.
				cert.Verify(caCert.GetPublicKey());
			}
			catch (Exception e) {
                log.Info("(" + crlContext.CaAlias + ")验证CA签名失败，疑是伪造证书，Cert's SubjectDN=[" + certsubject + "]" + e.Message);
				return CertificateStatus.ILLEGAL_ISSUER;
			}

			// The distribution-point URL read from the certificate is handed to the context, which
			// returns the CRL to check against or null.
			string url = CertUtils.GetCRLDistributionPointURL(cert);
			Org.BouncyCastle.X509.X509Crl x509Crl = crlContext.GetX509Crl(url);

            if (x509Crl == null)
            {
                log.Error("(" + crlContext.CaAlias + ")无法获取CRL，请检查配置文件和网络。");
                return CertificateStatus.CRL_UNAVAILABLE;
            }

			// Revocation is tested before expiry, so a certificate that is both revoked and
			// expired gets REVOKED_AND_EXPIRED rather than EXPIRED.
			if (x509Crl.IsRevoked(cert)) {
				if (!CertUtils.IsOnValidPeriod(cert)) {
                    log.Info("(" + crlContext.CaAlias + ")证书已被吊销而且已过期，Cert's SubjectDN=[" + certsubject + "]");
					return CertificateStatus.REVOKED_AND_EXPIRED;
				}
                log.Info("(" + crlContext.CaAlias + ")证书已吊销，Cert's SubjectDN=[" + certsubject + "]");
				return CertificateStatus.REVOKED;
			} 

			if (!CertUtils.IsOnValidPeriod(cert)) {
                log.Info("(" + crlContext.CaAlias + ")证书已过期，Cert's SubjectDN=[" + certsubject + "]");
				return CertificateStatus.EXPIRED;
			}

			// A null account hash skips this check. Otherwise the certificate's hash must match,
			// ignoring case.
			string accountHash = crlContext.AccountHash;
			if (accountHash != null) {
				string certAccountHash = CertUtils.GetAccountHash(cert);
				if (String.Compare(accountHash, certAccountHash, true) != 0) {
					log.Info("AccountHash不匹配，user cert's AccountHash=[" 
                        + certAccountHash + "]，RA's AccountHash=[" + accountHash + "]，Cert's SubjectDN=[" + certsubject + "]");
					return CertificateStatus.ACCOUNT_MISMATCH;
				}
			}

            log.Debug("(" + crlContext.CaAlias + ")证书状态有效，Cert's SubjectDN=[" + certsubject + "]");
			return CertificateStatus.VALID;
		}
	}

    /// <summary>
    /// Settings for one CA's CRL context. The string setters ignore null or empty input, keeping
    /// the earlier value, and trim whatever they accept.
    /// </summary>
    public class CRLContextConfInfo
    {
        private string caFilePath, crlFilePath, crlUrl;
        /// <summary>
        /// Default retry policy, used when no policy is supplied.
        /// </summary>
        private int[] retryPolicy = new int[] { 60, 600, 6000 };
        private string accountHash;
        /// <summary>
        /// 配置CA证书存在的全路径，不允许为空
        /// </summary>
        public string CaFilePath
        {
            set
            {
                if (null != value && !"".Equals(value)) caFilePath = value.Trim();
            }
            get
            {
                return caFilePath;
            }
        }
        /// <summary>
        /// 配置CA CRL文件的全路径
        /// </summary>
        public string CrlFilePath
        {
            set
            {
                if ( null != value && !"".Equals(value)) crlFilePath = value.Trim();
            }
            get
            {
                // Derived lazily from CaFilePath when never set, e.g. C:\ca\x.pem gives
                // C:\ca\x.crl.
                if (null == crlFilePath) crlFilePath = RegexUtils.ReplaceLastIgnoreCase(CaFilePath, @".cer|.crt|.pem", ".crl");
                return crlFilePath;
            }
        }
        /// <summary>
        /// 配置CRL列表的地址。可以在CA证书文件上找到。
        /// </summary>
        public string CrlUrl
        {
            set
            {
                if (null != value && !"".Equals(value)) crlUrl = value.Trim();
            }
            get
            {
                return crlUrl;
            }
        }
        /// <summary>
        /// 重试策略，不允许为空，可以配置为{60,600,6000}，也可以配置为{0}或者不配置[总之不能为空]。当拒绝服务发生时，按照重试策略每个时间段重试一次
        /// </summary>
        public int[] RetryPolicy
        {
            set
            {
                // The field starts non-null and null is rejected here, so the getter never returns
                // null.
                if (null != value) retryPolicy = value;
            }
            get
            {
                return retryPolicy;
            }
        }
        /// <summary>
        /// 配置RA的AccountHash
        /// </summary>
        public string AccountHash
        {
            set {
                // Only null is rejected, so an empty string is stored and later compared as a real
                // hash.
                if ( null != value ) accountHash = value;
            }
            get
            {
                return accountHash;
            }
        }
    }
}
