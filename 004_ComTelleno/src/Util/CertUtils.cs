/*
 * Static helpers that work on both BouncyCastle and .NET X.509 certificates and on BouncyCastle
 * CRLs. The helpers that accept an object dispatch on its runtime type. A .NET certificate is
 * usually converted to BouncyCastle through its raw DER bytes before its extensions or names are
 * read. The helpers convert between the two formats and read certificates and CRLs from bytes,
 * files or a URL. They also read extensions such as the CRL distribution point and the account
 * hash OID, parse distinguished names into Names tables, and check validity periods. CRLContext
 * relies on them to load, fetch and check its CRL.
 */
using System;
using System.Collections;
using System.IO;
using Com.Telleno.Cert;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using System.Net;
using System.Text;
using Org.BouncyCastle.X509.Extension;

namespace Com.Telleno.Util
{
    /// <summary>
    /// 证书工具类。
    /// 本证书工具类中能熟练的操作Bouncy Castle证书格式与.Net Framework原生证书格式的证书。
    /// 在不支持Bouncy Castle的证书格式的环境里，可以使用Bouncy Castle提供的方法转换为原生证书格式。
    /// </summary>
    public class CertUtils
    {
        //团队信息扩展项标识符
        private static string accountHashOID = "1.2.156.112535.1.2.1";
        //instance nothing
        public CertUtils()
        {
        }
        
        /// <summary>
        /// 团队信息扩展项标识符
        /// </summary>
        public static string AccountHashOID
        {
            // This OID names the extension whose value GetAccountHash reads.
            get { return CertUtils.accountHashOID; }
        }
        
        /// <summary>
        /// 取得证书的CRL分发点，仅支持direct-url-1=URL形式的分发点 。
        /// 该方法能接受两种证书：<br/>
        /// 1，BC格式的证书；<br/>
        /// 2，微软原生的证书。
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        public static string GetCRLDistributionPointURL(object objCert)
        {
            // Objects that are neither kind of certificate cause an InvalidCastException.
            X509Certificate cert = null;
            if (objCert is System.Security.Cryptography.X509Certificates.X509Certificate)
            {
                cert = GetX509Certificate((System.Security.Cryptography.X509Certificates.X509Certificate)objCert);
            }
            else if (objCert is Org.BouncyCastle.X509.X509Certificate)
            {
                cert = (Org.BouncyCastle.X509.X509Certificate)objCert;
            }
            else
                throw new InvalidCastException("无法识别的类型“" + objCert.GetType() + "”");

            string url = null;

            // A certificate without the distribution points extension gives null.
            Asn1OctetString oct = cert.GetExtensionValue(X509Extensions.CrlDistributionPoints);
            if (null == oct)
                return null;

            // The extension bytes are unwrapped into a CrlDistPoint structure before the points
            // are read.
            CrlDistPoint dist = CrlDistPoint.GetInstance(X509ExtensionUtilities.FromExtensionValue(oct));
            DistributionPoint[] distPs = dist.GetDistributionPoints();
            for (int j = 0; j < distPs.Length; j++)
            {
                DistributionPoint p = distPs[j];
                // For each point only the first general name is examined.
                GeneralNames names = (GeneralNames)p.DistributionPointName.Name;
                GeneralName[] idp = names.GetNames();
                Asn1Encodable generalValue = idp[0].Name;
                switch (idp[0].TagNo)
                {
                    // URI names are the only kind turned into a result. A directory name is
                    // printed to the console, and so is any other tag.
                    case GeneralName.UniformResourceIdentifier:
                        DerIA5String derIA5String = DerIA5String.GetInstance(generalValue);
                        // Later points overwrite url, so when several points carry URIs the last
                        // one is returned.
                        url = derIA5String.GetString();
                        break;
                    case GeneralName.DirectoryName:
                        byte[] bytes = generalValue.GetEncoded();
                        Asn1Object x509NameAsn1Object = Asn1Object.FromByteArray(bytes);
                        X509Name name = X509Name.GetInstance(x509NameAsn1Object);
                        Console.WriteLine("CertUtils.GetCRLDistributionPointURL不支持目录协议，DirectoryName=[" + name + "]");
                        break;
                    default:
                        Console.WriteLine("CertUtils.GetCRLDistributionPointURL不能识别的TagNo=[" + idp[0].TagNo + "]");
                        break;
                }
            }

            // The result is null when no point carries a URI name.
            return url;
        }
        
        /// <summary>
        /// 取得证书的团队信息扩展项
        /// 该方法能接受两种证书：<br/>
        /// 1，BC格式的证书；<br/>
        /// 2，微软原生的证书。
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        public static string GetAccountHash(object objCert)
        {
            // The raw extension octets are decoded as text with the process's default Encoding.
            // The result is null when the certificate lacks the extension.
            byte[] ah = GetExtensionValue(objCert, accountHashOID);
            if (ah != null)
                return Encoding.Default.GetString(ah);
            else
                return null;
        }

        /// <summary>
        /// 取得证书的某个扩展项
        /// 该方法能接受两种证书：<br/>
        /// 1，BC格式的证书；<br/>
        /// 2，微软原生的证书。
        /// </summary>
        /// <param name="objCert"></param>
        /// <param name="oid"></param>
        /// <returns></returns>
        public static byte[] GetExtensionValue(object objCert, string oid)
        {
            // Type dispatch is the same as in GetCRLDistributionPointURL, and unknown types throw
            // InvalidCastException.
            X509Certificate cert = null;
            if (objCert is System.Security.Cryptography.X509Certificates.X509Certificate)
            {
                cert = GetX509Certificate((System.Security.Cryptography.X509Certificates.X509Certificate)objCert);
            }
            else if (objCert is Org.BouncyCastle.X509.X509Certificate)
            {
                cert = (Org.BouncyCastle.X509.X509Certificate)objCert;
            }
            else
                throw new InvalidCastException("无法识别的类型“" + objCert.GetType() + "”");

            // The OID is passed as a dotted string. An absent extension yields null below.
            Asn1OctetString extVal = cert.GetExtensionValue(oid);
            if (extVal != null)
            {
                // The contents of the outer OCTET STRING, without its tag and length, whatever the
                // length takes: the inner encoded value with its own tag.
                byte[] resultByte = extVal.GetOctets();
                return resultByte;
            }
            return null;
        }

        /// <summary>
        /// 转换为ICA格式的证书序列号，去掉前面的“00”，前面有偶数个“0”。
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public static string GetICAValidSerialNumber(string serialNumber)
        {
            // An odd length first gets one leading "0", and then a single leading "00" pair is
            // removed before upper-casing. For example, "00a1" becomes "A1", "abc" becomes "0ABC",
            // and "00ff1" becomes "000ff1" and then "0FF1".
            if (serialNumber == null)
                return null;

            //确保字符串个数为偶数
            if (serialNumber.Length % 2 == 1)
                serialNumber="0" +serialNumber; // 如果不是偶数前面补0

            //转换至ICA证书格式，前面有偶数个“0”
            if (serialNumber.StartsWith("00"))
                return serialNumber.Substring(2).ToUpper();
            else
                return serialNumber.ToUpper();
        }

        public static IssuerAndSerialNumber GetIssuerAndSerialNumber(System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {

            // The issuer is taken from the BouncyCastle form of the certificate and re-parsed from
            // its DER encoding into an X509Name.
            IssuerAndSerialNumber issuerAndSerialNumber = null;
            //取得IssuerAndSerialNumber,用于validation request
            MemoryStream bIssuer = new MemoryStream(GetX509Certificate(cert).IssuerDN.GetEncoded());

            Asn1InputStream astream = new Asn1InputStream(bIssuer);
            try
            {
                // A parse IOException gives null. An encoding that is not a SEQUENCE would instead
                // throw InvalidCastException from this cast.
                DerSequence seq =(DerSequence)astream.ReadObject();
                X509Name innerIssuer = X509Name.GetInstance(seq);
                // GetSerialNumber gives the bytes little-endian; the string is big-endian hex.
                issuerAndSerialNumber = new IssuerAndSerialNumber(innerIssuer, new BigInteger(cert.GetSerialNumberString(), 16));
                // The serial number comes from the .NET hex string, read as a base-16 BigInteger.
                return issuerAndSerialNumber;
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static X509Certificate GetX509CertificateFromFile(string fileName)
        {
            // The file is opened read-only and closed by the using block once the certificate is
            // parsed.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                X509CertificateParser cf = new X509CertificateParser();
                X509Certificate result = cf.ReadCertificate(fileStream);
                return result;
            }
        }

        /// <summary>
        /// 返回证书的别名，如果CN属性存在则返回CN属性值，不然返回OU属性值。
        /// </summary>
        /// <param name="objCert"></param>
        /// <returns></returns>
        public static string GetCertAlias(object objCert)
        {
            // Objects of any other type make this method return null.
            Names names;
            if (objCert is System.Security.Cryptography.X509Certificates.X509Certificate)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate cert = (System.Security.Cryptography.X509Certificates.X509Certificate)objCert;
                names = GetSubjectNames(objCert);
            }
            else if (objCert is Org.BouncyCastle.X509.X509Certificate)
            {
                Org.BouncyCastle.X509.X509Certificate cert = (Org.BouncyCastle.X509.X509Certificate)objCert;
                names = GetSubjectNames(objCert);
            }
            else
                return null;

            // CN is preferred, then OU. With several CN or OU values, GetItem returns the first
            // stored one, which is the last one in the name string.
            if (names.GetItem("CN") != null)
                return names.GetItem("CN");
            else if (names.GetItem("OU")!=null)
                return names.GetItem("OU");
            else
            {
                // With no CN or OU, the first key in Hashtable order is taken, and that order is
                // not defined. A name with no attributes makes Current throw
                // InvalidOperationException.
                IEnumerator enumerator = names.Keys.GetEnumerator();
                enumerator.MoveNext();
                return names.GetItem((string)enumerator.Current);
            }
        }

        /// <summary>
        /// 取得证书的IssuerDN属性
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static Names GetIssuerNames(object cert)
        {
            return ParseDistinguishName(cert, DistinguishNameEnum.Issuer);
        }

        /// <summary>
        /// 取得证书的SubjectDN属性
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static Names GetSubjectNames(object cert)
        {
            return ParseDistinguishName(cert, DistinguishNameEnum.Subject);
        }

        /// <summary>
        /// This method splits a name string into key/value pairs and keeps values that themselves
        /// contain the separator. It returns null for unsupported object types.
        /// </summary>
        private static Names ParseDistinguishName(object obj, DistinguishNameEnum dn)
        {
            // .NET name strings join attributes with ", " and BouncyCastle strings with ",", so
            // the separator changes with the type; a CRL's BouncyCastle name uses ",".
            string split = ", ";
            // For a CRL the dn argument is ignored and the issuer name is always parsed.
            string str = null;

            if (obj is System.Security.Cryptography.X509Certificates.X509Certificate)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate cert = (System.Security.Cryptography.X509Certificates.X509Certificate)obj;
                if (dn.Equals(DistinguishNameEnum.Issuer))
                    str = cert.Issuer;
                else if (dn.Equals(DistinguishNameEnum.Subject))
                    str = cert.Subject;
            }
            else if (obj is Org.BouncyCastle.X509.X509Certificate)
            {
                // BouncyCastle certificates need the "," separator set here.
                split = ",";
                Org.BouncyCastle.X509.X509Certificate cert = (Org.BouncyCastle.X509.X509Certificate)obj;
                if (dn.Equals(DistinguishNameEnum.Issuer))
                    str = cert.IssuerDN.ToString();
                else if (dn.Equals(DistinguishNameEnum.Subject))
                    str = cert.SubjectDN.ToString();
            }
            else if (obj is Org.BouncyCastle.X509.X509Crl)
            {
                // The CRL's BouncyCastle issuer name uses the same separator.
                split = ",";
                Org.BouncyCastle.X509.X509Crl crl = (Org.BouncyCastle.X509.X509Crl)obj;
                str = crl.IssuerDN.ToString();
            }
            else
                return null;

            Names names = new Names();
            // For example, the .NET subject "CN=a, b, O=x" splits on ", " into "CN=a", "b" and
            // "O=x".
            string[] kvs = str.Split(new string[] { split }, StringSplitOptions.None);
            string prefix = "";
            // The parts are walked from last to first, so a piece without "=" can be joined to the
            // part before it.
            for (int j = kvs.Length - 1; j >= 0; j--)
            {
                // A non-empty prefix means the later piece had no "=", so that piece is appended
                // after this part.
                if (!prefix.Equals(""))
                {
                    prefix = kvs[j] + prefix;
                }
                else
                {
                    prefix = kvs[j];
                }
                // In the example, "b" has no "=" and is kept as ", b". The next part gives "CN=a,
                // b", so CN maps to "a, b".
                int pos = prefix.IndexOf("=");
                if (-1 == pos)
                {
                    // The separator is put back so the rebuilt value matches the original text.
                    prefix = split + prefix;
                }
                else
                {
                    string key = prefix.Substring(0, pos);
                    string value = prefix.Substring(pos + 1, prefix.Length - pos - 1);
                    // A value both starting and ending with a double quote has those two quotes
                    // removed.
                    if (value.IndexOf("\"") == 0 && value.Length - 1 == value.LastIndexOf("\""))
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    // Repeated keys collect every value in walk order. "OU=A, OU=B" gives OU the
                    // list [B, A].
                    if (names.Contains(key))
                    {
                        System.Collections.ArrayList items = (System.Collections.ArrayList)names[key];
                        items.Add(value);
                        names.Remove(key);
                        names.Add(key, items);
                    }
                    else
                    {
                        System.Collections.ArrayList items = new System.Collections.ArrayList();
                        items.Add(value);
                        names.Add(key, items);
                    }
                    // The prefix is reset once a pair is stored, so the next part starts a new
                    // pair.
                    prefix = "";
                }
            }
            // An empty name string still yields one entry, because Split returns a single empty
            // part.
            return names;
        }

        /// <summary>
        /// 把BC格式的X509Certificate证书转换为DotNet原生的X509证书
        /// </summary>
        /// <param name="cert">BC格式的证书</param>
        /// <returns>.Net原生的X509 证书格式</returns>
        public static System.Security.Cryptography.X509Certificates.X509Certificate GetMsX509Certificate(Org.BouncyCastle.X509.X509Certificate cert)
        {
            // The certificate is rebuilt from its DER encoding, so the two objects are separate
            // instances.
            System.Security.Cryptography.X509Certificates.X509Certificate result = new System.Security.Cryptography.X509Certificates.X509Certificate(cert.GetEncoded());
            return result;
        }

        /// <summary>
        /// 把byte[]格式的CRL转换为BC格式的X509Crl
        /// </summary>
        /// <param name="buffer">字节形式的CRL文件</param>
        /// <returns>BC格式的X509Crl</returns>
        public static X509Crl GetX509Crl(byte[] buffer)
        {
            // Each call uses a fresh parser on the given bytes.
            X509CrlParser cf = new X509CrlParser();
            X509Crl result = cf.ReadCrl(buffer);
            return result;
        }


        public static X509Crl GetX509CrlFromUrl(string url)
        {
            //下载CRL的类型
            WebClient webClient = new WebClient();

            // The whole response body is read as the CRL. WebClient errors propagate to the
            // caller, which in CRLContext is the download retry loop.
            byte[] buffer = webClient.DownloadData(url);
            return GetX509Crl(buffer);
        }

        public static X509Crl GetX509CrlFromFile(string fileName)
        {
            // The file is opened read-only and is released after parsing.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                X509CrlParser cf = new X509CrlParser();
                X509Crl result = cf.ReadCrl(fileStream);
                return result;
            }
        }

        /// <summary>
        /// 把几个字节构造为BC格式的证书
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static X509Certificate GetX509Certificate(byte[] buffer)
        {
            // Each call uses a fresh parser on the given bytes.
            X509CertificateParser cf = new X509CertificateParser();
            X509Certificate result = cf.ReadCertificate(buffer);
            return result;
        }

        /// <summary>
        /// 把微软原生的X509Certificate证书转换为BC格式的X509证书
        /// </summary>
        /// <param name="msCert">微软原生的X509Certificate证书</param>
        /// <returns>BC格式的X509证书</returns>
        public static X509Certificate GetX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate msCert)
        {
            // GetRawCertData gives the certificate's DER bytes, which the byte[] overload parses.
            return GetX509Certificate(msCert.GetRawCertData());
        }



       /// <summary>
       /// 检查证书是否在有效期内。该方法能接受三种对象：BC格式的证书、微软原生的证书、BC格式的CRL。
       /// </summary>
       /// <param name="obj">BC格式的证书、微软原生的证书或BC格式的CRL</param>
       /// <returns>true:在有效期内, false：已过有效期或尚未生效</returns>
        public static bool IsOnValidPeriod(object obj)
        {
            // Both bounds are compared in UTC against the current time.
            DateTime notBefore, notAfter;
            if (obj is System.Security.Cryptography.X509Certificates.X509Certificate)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate cert = (System.Security.Cryptography.X509Certificates.X509Certificate)obj;
                // .NET returns dates as local-time strings; they are turned to UTC, as the
                // comparison below uses.
                notBefore = DateTime.Parse(cert.GetEffectiveDateString().ToUpperInvariant()).ToUniversalTime();
                notAfter = DateTime.Parse(cert.GetExpirationDateString().ToUpperInvariant()).ToUniversalTime();
            }
            else if (obj is Org.BouncyCastle.X509.X509Certificate)
            {
                Org.BouncyCastle.X509.X509Certificate cert = (Org.BouncyCastle.X509.X509Certificate)obj;
                notBefore = cert.NotBefore;
                notAfter = cert.NotAfter;
            }
            else if (obj is Org.BouncyCastle.X509.X509Crl)
            {
                Org.BouncyCastle.X509.X509Crl crl = (Org.BouncyCastle.X509.X509Crl)obj;
                notBefore = crl.ThisUpdate;
                // For a CRL the window runs from ThisUpdate to NextUpdate. A CRL without
                // NextUpdate throws here because the value is missing.
                notAfter = crl.NextUpdate.Value;
            }
            else
                throw new InvalidCastException("无法识别的类型“" + obj.GetType() + "”");

            //验证时间是否合法
            DateTime time = DateTime.Now.ToUniversalTime();

            // Both bounds are inclusive, so a time exactly equal to notBefore or to notAfter
            // counts as valid.
            if (time.CompareTo(notBefore) < 0 || time.CompareTo(notAfter) > 0)
                return false;
            else
                return true;
        }
    }
}
