/*
 * Keeps one CA certificate and its most recent CRL in memory, and lets readers get that CRL while
 * a background thread replaces it when it is missing or out of date. The constructor loads the CA
 * certificate and a cached CRL file and then calls GetX509Crl. Each later call to GetX509Crl
 * checks the cached CRL under a reader lock and, if needed, starts DownLoadThread. That thread
 * retries DownLoadCRL on the RetryPolicy schedule. DownLoadCRL fetches the CRL over LDAP or HTTP,
 * checks its signature and validity period, and saves it to CrlFilePath. A good CRL is then stored
 * through SetX509Crl under the writer lock. Callers always get the CRL currently held, which may
 * be null or stale while a download is running.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using Com.Telleno.Util;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using log4net;

namespace Com.Telleno.Cvm
{
    /// <summary>
    /// There is one context per CA. The rwLock, the m_X509Crl slot and the m_DownLoading flag are
    /// shared between caller threads and the download thread.
    /// </summary>
    public class CRLContext
    {
        private static ILog log = LogManager.GetLogger(typeof(CRLContext));
        
        /// <summary>
        /// Readers take it in GetX509Crl and the download thread takes it as writer in SetX509Crl.
        /// A timed-out acquire throws ApplicationException, which both methods catch.
        /// </summary>
        private System.Threading.ReaderWriterLock rwLock = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// Milliseconds that each reader or writer lock acquire waits before giving up.
        /// </summary>
        private int timeOut = 3000;	// timeout
        /// <summary>
        /// These four counters are only incremented, through Interlocked, by the lock paths below.
        /// </summary>
        private int readerTimeOuts = 0;
        private int writerTimeOuts = 0;
        private int reads = 0;
        private int writes = 0;

        /// <summary>
        /// The cached CRL returned to callers. It is null when no verified CRL has been loaded or
        /// downloaded yet.
        /// </summary>
        private X509Crl m_X509Crl = null;
        private X509Certificate  m_CaCert = null;

        //以下内容在配置文件中被初始化
        private string m_CaFilePath = null;
        private string m_CrlUrl = null;
        private string m_UserCrlUrl = null;
        private string m_CrlFilePath = null;
        public string CaAlias
        {
            get { return m_CaAlias; }
        }
        public string CaFilePath
        {
            get { return m_CaFilePath; }
        }
        public string CrlUrl
        {
            get { return m_CrlUrl; }
        }
        public string UserCrlUrl
        {
            get { return m_UserCrlUrl; }
        }
        public string CrlFilePath
        {
            get { return m_CrlFilePath; }
        }
        public string AccountHash
        {
            get { return m_AccountHash; }
        }
        public int[] RetryPolicy
        {
            get { return m_RetryPolicy; }
        }
        public bool DownLoading
        {
            get { return m_DownLoading; }
        }
	
        /// <summary>
        /// m_RetryPolicy holds the wait times in seconds between download attempts. m_DownLoading
        /// is true while DownLoadThread is running.
        /// </summary>
        private string m_CaAlias = null;
        private string m_AccountHash = null;
        private int[] m_RetryPolicy = null;
        private bool m_DownLoading = false;
        
        /// <summary>
        /// 该CA的信任证书和CRL 的上下文环境
        /// </summary>
        /// <param name="confInfo">CA服务器资源的配置信息</param>
        public CRLContext(CRLContextConfInfo confInfo)
        {
            //加载该CA的证书
            m_CaCert = CertUtils.GetX509CertificateFromFile(confInfo.CaFilePath);
            // The CA certificate is loaded first because the CRL file read below is checked
            // against its public key.
            m_CaFilePath = confInfo.CaFilePath;
			
			//加载该CA的CRL
            m_CrlFilePath = confInfo.CrlFilePath;
            m_CrlUrl = confInfo.CrlUrl;
            m_RetryPolicy = confInfo.RetryPolicy;
            
            // The alias is the CA subject's CN, or else its OU, and it tags every log line of this
            // context.
            m_CaAlias = CertUtils.GetCertAlias(m_CaCert);
            m_AccountHash = confInfo.AccountHash;
			
            try
            {
                // A missing or unreadable CRL file is not fatal. The exception is logged below and
                // m_X509Crl stays null, which later makes GetX509Crl start a download.
                m_X509Crl = CertUtils.GetX509CrlFromFile(m_CrlFilePath);
                // A CRL from disk is dropped unless its signature verifies against this CA's key.
                if (!IsCrlIssuedByLegalCA(m_X509Crl, m_CaCert))
                {
                    log.Warn("(" + m_CaAlias + ")下载到的CRL不是由指定CA颁发的。");
                    m_X509Crl = null;
                }

                log.Info("加载CRL成功("+ m_CaAlias+"),(CrlFilePath:" + m_CrlFilePath + ")。");
            }
            catch ( Exception e )
            {
                log.Warn("(" + m_CaAlias + ")读取CRL文件错误：[" + e.Message + "]");
            }

            // If the cached CRL is null or outside its ThisUpdate..NextUpdate window, this starts
            // the first background download.
            GetX509Crl(); //填充CRL缓冲区
        }

        /// <summary>
        /// 取得该CA的证书
        /// </summary>
        /// <returns></returns>
        public X509Certificate GetCaCert()
        {
            return m_CaCert;
        }

        /// <summary>
        /// 取得.NET框架原生的CA证书。.NET框架原生的证书格式与BC格式的证书之间可以互相转换。
        /// </summary>
        /// <returns></returns>
        public System.Security.Cryptography.X509Certificates.X509Certificate GetMsCaCert()
        {
            return CertUtils.GetMsX509Certificate(m_CaCert);
        }

        /// <summary>
        /// 用户证书有CRL分发点扩展时，可以使用此方法。
        /// 每次取出CRL时，首先判断时间是否有效，
        /// 如果已经失效，则到尝试更新CRL。更新的URL地址来自用户证书的CRL分发点扩展项。
        /// 注意：一定要是该CA颁发的CRL，比较合法性的合法性；
        /// 注意：要判断CRL是否过期；
        /// </summary>
        /// <param name="userCrlUrl">仅用于下载CRL。如果指定的CRL已过期，并且下载失败，则继续使用内存中的CRL。</param>
        /// <returns></returns>
        public X509Crl GetX509Crl(string userCrlUrl)
        {
            // A null argument keeps any URL remembered from an earlier call. A non-null one
            // replaces it and is used by every later download.
            if (userCrlUrl != null)
                m_UserCrlUrl = userCrlUrl;
            return GetX509Crl();
        }

        /// <summary>
        /// 取得该CA的最新的CRL文件。
        /// 每次取出CRL时，首先判断时间是否有效，如果已经失效，则尝试更新CRL。
        /// </summary>
        public X509Crl GetX509Crl()
        {
			/*
				使用ReaderWriterLock对象，优化性能
				允许读取，但不允许修改；
			*/
            
            try
            {
                // Several callers can check the cache at once. SetX509Crl cannot swap the CRL
                // while any of them holds this lock.
                rwLock.AcquireReaderLock(timeOut);
                try
                {
					//-以下内容仅用于下载CRL
                    if (m_X509Crl == null || !CertUtils.IsOnValidPeriod(m_X509Crl))
                    {
                        // With no URL from the configuration or a user certificate nothing is
                        // started.
                        if (m_CrlUrl == null && m_UserCrlUrl == null)
                        {
                            log.Error("(" + m_CaAlias + ")无法从配置文件或用户证书中取得CRL下载地址。");
                        }
                        else
                        {
                            // This avoids starting a second thread while one is still retrying.
                            // DownLoadThread also checks the same flag when it starts.
                            if (!m_DownLoading)
                            {
                                // The download runs on its own thread, so this call returns the
                                // current, possibly stale or null, CRL at once without waiting.
                                Thread t = new Thread(new ThreadStart(this.DownLoadThread));
                                t.Name = "[CRL下载线程=" + m_CaAlias + "]";
                                t.Start();
                            }
                            else
                                log.Debug("(" + m_CaAlias + ")下载线程已启动.....");
                        }
                    }
                    // The read counter is incremented on every successful lock acquire, whether or
                    // not a download was started.
                    System.Threading.Interlocked.Increment(ref reads);
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                //-读取缓冲区超时
                log.Debug("(" + m_CaAlias + ")读取超时。");
                System.Threading.Interlocked.Increment(ref readerTimeOuts);
            }
			
            // This line is reached after a lock timeout as well. The caller still gets the current
            // m_X509Crl, read without the lock.
            return m_X509Crl;
        }

        /// <summary>
        /// 下载CRL线程。
        /// </summary>
        private void DownLoadThread()
        {

            // It returns at once when another download is already marked as running.
            if (m_DownLoading)
            {
                log.Debug("(" + m_CaAlias + ")下载线程已启动，退出......");
                return;
            }

            // This URL is used only in log messages. DownLoadCRL picks the URL it actually fetches
            // from by itself.
            string url = m_CrlUrl != null ? m_CrlUrl : m_UserCrlUrl;
            try
            {
                m_DownLoading = true;

                log.Debug("(" + m_CaAlias + ")下载线程开始工作......");

                // With n wait entries the loop makes n + 1 attempts. For example, RetryPolicy {5,
                // 30} means try, wait 5 s, try, wait 30 s, try once more.
                int n = m_RetryPolicy.Length;
                // Each attempt that returns null or throws counts as a failure. The exception is
                // logged and the loop goes on to the next attempt.
                for (int i = 0; i <= n; i++)
                {
                    try
                    {
                        log.Info("(" + m_CaAlias + ")一共尝试" + (n + 1) + "次，这是第" + (i + 1) + "次下载。");
                        X509Crl x509Crl = DownLoadCRL();
                        if (x509Crl != null)
                        {
                            log.Info("(" + m_CaAlias + ")下载CRL成功。");
                            // The first valid CRL is stored and the thread ends. The finally block
                            // clears the flag and the closing warning is skipped.
                            SetX509Crl(x509Crl);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warn("(" + m_CaAlias + ")下载CRL时发生异常:[" + e.Message + "]" + url);
                    }

                    // No wait follows the last attempt.
                    if (i < n)
                    {
                        int waitTimeInMillis = 0;
                        try
                        {
                            log.Info("(" + m_CaAlias + ")" + m_RetryPolicy[i] + "秒后会重新尝试下载。");
                            // Entries are seconds and Sleep takes milliseconds, so an entry of 5
                            // becomes 5000.
                            waitTimeInMillis = m_RetryPolicy[i] * 1000;
                            System.Threading.Thread.Sleep(waitTimeInMillis);
                        }
                        catch (Exception e)
                        {
                            log.Warn("从" + url + "等待下载CRL时发生异常，等待" + waitTimeInMillis + "秒。异常:" + e.Message);
                        }
                    }
                }
            }
            finally
            {
                // The flag is cleared however the loop ends, so a later GetX509Crl call can start
                // a new download.
                m_DownLoading = false;
            }

            // This warning is reached only after every attempt has failed.
            log.Warn("(" + m_CaAlias + ")经过多次尝试，均没能从“" + url + "”下载到有效的CRL！");
        }

        /// <summary>
        /// 下载CRL。
        /// </summary>
        /// <returns></returns>
        private X509Crl DownLoadCRL()
        {
           
            X509Crl crl = null;
            string url = null;

            if (m_CrlUrl != null && m_CrlUrl.StartsWith("ldap://"))
            {
                url = m_CrlUrl;

                //if is ldap
                string attr = "certificateRevocationList;binary";
                // When the URL has an "@" suffix after the path, the two ExceptMatches calls split
                // the attribute to read from the URL. Otherwise the default attribute name above
                // is read.
                if (RegexUtils.Matches(m_CrlUrl, "^ldap://.*/.*@.+"))
                {
                    attr = RegexUtils.ExceptMatches(url, "^ldap://.*/.*@");
                    url = RegexUtils.ExceptMatches(url, "@" + attr);
                }
                Com.Telleno.Ldap.LdapHelper helper = new Com.Telleno.Ldap.LdapHelper();

                byte[] buffer = helper.GetEntryBinaryAttr(url, attr);
                crl = CertUtils.GetX509Crl(buffer);
            }
            else
            {
                // The configured URL takes precedence. The URL taken from a user certificate is
                // used only when none is configured.
                if (m_CrlUrl != null)
                {
                    log.Debug("(" + m_CaAlias + ")使用配置文件指定的CRL分发点。");
                    url = m_CrlUrl;
                }
                else
                {
                    log.Debug("(" + m_CaAlias + ")配置文件中未指定CRL分发点，从用户证书中取得URL地址为[" + m_UserCrlUrl + "]。");
                    url = m_UserCrlUrl;
                }

                // Network errors from the download propagate to the catch block in DownLoadThread
                // and count as a failed attempt.
                crl = CertUtils.GetX509CrlFromUrl(url);
            }

            // A CRL that is null, not signed by this CA, or outside its validity period makes this
            // method return null, and the caller retries.
            if (null == crl)
                return null;

            //验证CRL合法性
            if (!IsCrlIssuedByLegalCA(crl, m_CaCert))
            {
                log.Warn("(" + m_CaAlias + ")从" + url + "下载到的CRL不是由指定的CA所颁发！");
                return null;
            }

            //验证CRL有效期
            if (!CertUtils.IsOnValidPeriod(crl))
            {
                log.Warn("(" + m_CaAlias + ")从" + url + "下载到的CRL已过期！ThisUpdate:" + crl.ThisUpdate + ", NextUpdate:" + crl.NextUpdate.Value);
                return null;
            }

            log.Info("(" + m_CaAlias + ")从" + url + "下载到了有效的CRL文件！");

            // A CRL that passed both checks is returned even if writing it to disk fails. That
            // failure is only logged.
            try
            {
                SaveCrlToFile(crl, m_CrlFilePath);
                log.Info("(" + m_CaAlias + ")把下载到的CRL保存到磁盘！" + m_CrlFilePath);
            }
            catch (Exception e)
            {
                log.Warn(e);
            }

            return crl;
        }

        /// <summary>
        /// 把从网上下载到的CRL文件保存到指定的位置
        /// </summary>
        /// <param name="crl"></param>
        /// <param name="crlFilePath"></param>
        private void SaveCrlToFile(X509Crl crl, string crlFilePath)
        {
            byte[] buffer = crl.GetEncoded();
            // FileMode.Create overwrites the cached file. The constructor reads this same path on
            // the next start.
            using (System.IO.FileStream fs = new System.IO.FileStream(crlFilePath, System.IO.FileMode.Create))
                fs.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 更改m_X509Crl的缓存
        /// </summary>
        /// <param name="x509Crl"></param>
        private void SetX509Crl(X509Crl x509Crl)
        {
            


            try
            {
                // This waits until the readers in GetX509Crl have released the lock. If the wait
                // times out, writerTimeOuts is incremented and the downloaded CRL is not stored.
                rwLock.AcquireWriterLock(timeOut);

                log.Debug("(" + m_CaAlias + ")下载完毕，准备将CRL写入缓冲区......");

                try
                {
                    m_X509Crl = x509Crl;
                    // The flag is cleared here too, under the lock, together with the new CRL.
                    m_DownLoading = false;

                    log.Debug("(" + m_CaAlias + ")缓冲区写入成功。");

                    System.Threading.Interlocked.Increment(ref writes);
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {
                System.Threading.Interlocked.Increment(ref writerTimeOuts);
            }
        }

        /// <summary>
        /// 验证CRL合法性。
        /// </summary>
        /// <param name="x509Crl"></param>
        /// <param name="caCert"></param>
        /// <returns>true：表示CRL是由指定的CA签发</returns>
        public bool IsCrlIssuedByLegalCA(X509Crl x509Crl, X509Certificate caCert)
        {
            try
            {
                // Verify throws when the signature does not match the CA key. Any exception,
                // including one from a null CRL, is turned into false.
                x509Crl.Verify(caCert.GetPublicKey());
                return true;
            }
            catch (Exception e)
            {
                log.Debug(e);
                return false;
            }
        }
    }
}
