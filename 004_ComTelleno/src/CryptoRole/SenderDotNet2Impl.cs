/*
 * Signs messages with the .NET SignedCms API, using an X509Certificate2 loaded from a PFX file,
 * found in the current user's personal store, or passed in. The InitCertWithKey overloads set
 * x509Cert2 and certWithKeyType. SignMessage then dispatches on certWithKeyType to
 * SignMessageByWindowsCertStore, which produces a detached PKCS#7 signature. The string overload
 * wraps this with system-default encoding and Base64 output.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace Com.Telleno.CryptoRole
{
    public class SenderDotNet2Impl : Sender
    {
        private CertWithKeyEnum certWithKeyType;
        private X509Certificate2 x509Cert2;

        public override void InitCertWithKey(string pfxFileName, char[] keyPassword)
        {
            x509Cert2 = new X509Certificate2(pfxFileName, new string(keyPassword));
            certWithKeyType = CertWithKeyEnum.WINDOWS_CERT_STORE;
        }

        public override void InitCertWithKey(string issuerDN, string serialNumber)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection collection;
            if (issuerDN == null || string.Empty.Equals(issuerDN))
                collection = store.Certificates;
            else
                collection = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, issuerDN, true);

            if (collection.Count == 0)
                throw new CryptoException("未找到您指定的证书。");

            collection = collection.Find(X509FindType.FindBySerialNumber, serialNumber, true);
            // Closed only after the search: Mono's Close empties the store's own collection.
            store.Close();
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

        public string SignMessage(string toSignStr)
        {
            // Encoding.Default is the system code page, so the same text can turn into different
            // bytes, and so a different signature, on machines with different defaults. A verifier
            // has to rebuild exactly these bytes.
            byte[] originalMessage = Encoding.Default.GetBytes(toSignStr);
            byte[] result = SignMessage(originalMessage);
            return Convert.ToBase64String(result);
        }

        public override byte[] SignMessage(byte[] originalMessage)
        {
            switch (certWithKeyType)
            {
                case CertWithKeyEnum.NOT_INIT:
                    throw new CryptoException(NotInitKeyMessage);
                case CertWithKeyEnum.WINDOWS_CERT_STORE:
                    return SignMessageByWindowsCertStore(originalMessage);
            }
            // Reached for any certWithKeyType value other than the two cases above; it returns
            // null instead of throwing.
            return null;
        }

        private byte[] SignMessageByWindowsCertStore(byte[] originalMessage)
        {
            if (x509Cert2 == null)
                throw new CryptoException(NotInitKeyMessage);

            ContentInfo contentInfo = new ContentInfo(originalMessage);
            // Passing true makes the signature detached. The encoded result holds no copy of
            // originalMessage, so verification needs the original bytes supplied separately.
            SignedCms signedCms = new SignedCms(contentInfo, true);
            CmsSigner cmsSigner = new CmsSigner(x509Cert2);

            // The true argument requests silent signing, so no prompt is shown to the user; a key
            // that needs one makes this call throw.
            signedCms.ComputeSignature(cmsSigner, true);
            return signedCms.Encode();
        }
    }
}
