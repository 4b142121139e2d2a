/*
 * Loads an X509Certificate2 in one of three ways and records the kind of source in
 * certWithKeyType: from a PFX file, from the current user's personal store by issuer and serial
 * number, or from an object the caller already has. All three paths set the same two fields, which
 * the read-only properties expose, and a later call replaces the earlier certificate.
 */
using System;
using Com.Telleno.Util;
using System.Security.Cryptography.X509Certificates;
using Com.Telleno.CryptoRole;

namespace Com.Telleno.Cert
{
    public class CertificateImpl : Certificate
    {
        private CertWithKeyEnum certWithKeyType;
        private X509Certificate2 x509Cert2;

        public CertWithKeyEnum CertWithKeyType
        {
            get
            {
                return this.certWithKeyType;
            }
        }
        public X509Certificate2 X509Cert2
        {
            get
            {
                return this.x509Cert2;
            }
        }
        

        public override void InitCertWithKey(string pfxFileName, char[] keyPassword)
        {
            // The char array is turned into a string for the X509Certificate2 constructor. If that
            // constructor throws, both fields keep their earlier values, because nothing is
            // assigned before it returns.
            x509Cert2 = new X509Certificate2(pfxFileName, new string(keyPassword));
            certWithKeyType = CertWithKeyEnum.WINDOWS_CERT_STORE;
        }

        public override void InitCertWithKey(string issuerDN, string serialNumber)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection collection;
            // A null or empty issuerDN searches every certificate in the store. The third Find
            // argument, true, keeps only certificates that are currently valid, and the serial
            // number search below applies the same filter.
            if (issuerDN == null || string.Empty.Equals(issuerDN))
                collection = store.Certificates;
            else
                collection = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, issuerDN, true);

            if (collection.Count == 0)
                throw new CryptoException("未找到您指定的证书。");

            collection = collection.Find(X509FindType.FindBySerialNumber, serialNumber, true);
            // Closed only after the search: Mono's Close empties the store's own collection.
            store.Close();
            // Exactly one match is required. Both an empty result and a serial number that two
            // certificates in the same search share end here.
            if (collection.Count != 1)
                throw new CryptoException("未找到您指定的证书。");

            x509Cert2 = collection[0];
            certWithKeyType = CertWithKeyEnum.WINDOWS_CERT_STORE;
        }

        public void InitCertWithKey(X509Certificate2 myCert)
        {
            this.certWithKeyType = CertWithKeyEnum.WINDOWS_CERT_STORE;
            this.x509Cert2 = myCert;
        }
    }
}
