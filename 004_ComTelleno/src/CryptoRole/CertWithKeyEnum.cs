/*
 * Lists the kinds of carrier a certificate and its key can be loaded from; NOT_INIT is the zero
 * value, so a field of this type starts there until it is set.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Com.Telleno.Util;
using Com.Telleno.Cert;

namespace Com.Telleno.CryptoRole
{
    /// <summary>
    /// 证书和密钥载体类型。
    /// </summary>
    public enum CertWithKeyEnum
    {
        NOT_INIT = 0,
        WINDOWS_CERT_STORE = 1,
        PKCS12 = 2,
        JAVA_KEYSTORE = 3,
        PEM_WITH_KEY = 4,
        ICA_SIGNINGSERVER = 5
    }
}
