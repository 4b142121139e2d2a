/*
 * Reads an XML configuration file and builds one CRLContext for each CRLContext element, keyed by
 * the name of that context's CA certificate. File names in the config are resolved against the
 * folder that holds the config file. For each element the child values are gathered into a
 * CRLContextConfInfo and handed to the CRLContext constructor; the finished context is then asked
 * for its CA certificate to get the key. Any configuration error aborts the whole load with an
 * exception, so the caller gets either every context or none.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using Org.BouncyCastle.X509;
using Com.Telleno.Util;
using log4net;

namespace Com.Telleno.Cvm
{
    public class CVMConfigFactory
    {
        private static ILog log = LogManager.GetLogger(typeof(CVMConfigFactory));

        public Hashtable GetCRLContextHashtable(String configFileName)
        {
            Hashtable crlContextHashtable = new Hashtable();
            String errMsg = "(配置文件：" + configFileName + ")";//错误信息
            String errorMessage = null;
            String retryPolicyStr = null;//重试次数，尝试取得CRL的次数

            String rootPath = null;//根目录
            String caFileName = null;//发布源证书文件目录
            String crlUrl = null;//crl下载地址
            String crlFileName = null;//CRL数据文件路径
            String accountHash = null;//机构ID

            //获取根目录
            DirectoryInfo dInfo = new DirectoryInfo(configFileName);
            // For a file path, Parent is the folder holding the file, so with a config at
            // conf/cvm.xml a CaFileName of ca.cer becomes conf, a directory separator, then
            // ca.cer.
            rootPath = dInfo.Parent.FullName;
            

            XmlTextReader reader = new XmlTextReader(configFileName);
            reader.WhitespaceHandling = WhitespaceHandling.None;
            XmlDocument doc = new XmlDocument();
            doc.Load(configFileName);
            //找到CRLContext节点
            XmlNodeList mscaCertNodes = doc.GetElementsByTagName("CRLContext");

            foreach (XmlNode crlctx in mscaCertNodes)
            {
                // Reset for each element because the optional values below are only assigned when
                // their node exists; without this, a context lacking CrlUrl would reuse the
                // previous element's URL.
                retryPolicyStr = null;
                crlUrl = null;
                crlFileName = null;
                caFileName = null;
                accountHash = null;
                int[] retryPolicy = null;

                XmlNode caFileNameStr = crlctx.SelectSingleNode("CaFileName");
                if (caFileNameStr != null)
                {
                    caFileName = rootPath + Path.DirectorySeparatorChar + caFileNameStr.FirstChild.Value;

                    // The joined path is tested case-insensitively against a pattern ending in
                    // cer, crt or pem, and any other ending stops the load.
                    if (!RegexUtils.MatchesIgnoreCase(caFileName, @".*(.cer|.crt|.pem)$"))
                    {
                        errorMessage = "<CaFileName>必须是后缀名为.cer或者.crt或者.pem的证书文件！" + errMsg;
                        throw new InvalidDataException(errorMessage);
                    }
                }
                else
                {
                    errorMessage = "<CRLContext>必须配置<CaFileName>！" + errMsg;
                    throw new InvalidDataException(errorMessage);
                }

                XmlNode crlUrlStr = crlctx.SelectSingleNode("CrlUrl");
                if (crlUrlStr != null)
                    crlUrl = crlUrlStr.FirstChild.Value;

                XmlNode crlFileNameStr = crlctx.SelectSingleNode("CrlFileName");
                if (crlFileNameStr != null)
                {
                    crlFileName = rootPath + Path.DirectorySeparatorChar + crlFileNameStr.FirstChild.Value;
                }

                XmlNode accountHashStr = crlctx.SelectSingleNode("AccountHash");
                if (accountHashStr != null)
                    accountHash = accountHashStr.FirstChild.Value;


                XmlNode retryPolicyStrNode = crlctx.SelectSingleNode("RetryPolicy");
                if (retryPolicyStrNode != null)
                {
                    retryPolicyStr = retryPolicyStrNode.FirstChild.Value;
                    if (retryPolicyStr != null)
                    {
                        String[] split = { "," };
                        // Comma-separated numbers are trimmed and parsed in order, so "3, 5,10"
                        // gives {3, 5, 10}; an empty or non-numeric entry makes Int32.Parse throw
                        // and aborts the load.
                        String[] strArray = retryPolicyStr.Split(split, StringSplitOptions.None);
                        retryPolicy = new int[strArray.Length];
                        for (int count = 0; count < strArray.Length; count++)
                        {
                            retryPolicy[count] = Int32.Parse(strArray[count].Trim());
                        }
                    }
                }

                CRLContextConfInfo crlConf = new CRLContextConfInfo();
                crlConf.CaFilePath = caFileName;
                crlConf.CrlFilePath = crlFileName;
                crlConf.CrlUrl = crlUrl;
                crlConf.RetryPolicy = retryPolicy;
                crlConf.AccountHash = accountHash;

                //增加一个CRLContext
                CRLContext crlCtx = new CRLContext(crlConf);
                String commonName = crlCtx.GetMsCaCert().GetName();
                // Hashtable.Add throws ArgumentException on a duplicate key, so two elements whose
                // CA certificates return the same name stop the load.
                crlContextHashtable.Add(commonName, crlCtx);
                log.Info("增加CA支持[" + commonName + "]");
            }

            return crlContextHashtable;

        }
    }
}
