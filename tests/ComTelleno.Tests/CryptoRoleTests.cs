/*
 * Tests the signing, verifying and decrypting classes against one certificate that a class fixture
 * prepares once and later removes. The fixture makes a per-run CA, issues a user certificate
 * (serial 1001) for a fixed key pair, saves it with its key as a password-protected PFX, and
 * installs it in the current user's personal store with its key persisted in a named key container
 * and its CA trusted. The tests reach that certificate in two ways: by PFX path and password, or
 * by issuer and hex serial through the store. Messages signed by it are checked through SVM and
 * RecipientBcImpl. CMS envelopes built with BouncyCastle for it are decrypted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Com.Telleno.Cert;
using Com.Telleno.CryptoRole;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Svm;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Xunit;
using CryptoException = Com.Telleno.CryptoRole.CryptoException;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Store = System.Security.Cryptography.X509Certificates.X509Store;

public class CryptoRoleTests : IClassFixture<CryptoRoleTests.Keys>
{
    public class Keys : IDisposable
    {
        /// <summary>
        /// Used both to write the PFX and by every test that loads it.
        /// </summary>
        public const string Password = "pfx-pass";
        /// <summary>
        /// Holds the PFX and ca.pem; Dispose deletes it with everything in it.
        /// </summary>
        public readonly string Dir = Pki.TempDir();
        // A name of its own each run, since the trust store files CAs by a hash of their name.
        public readonly Pki Ca = new Pki("CN=Signing CA " + Guid.NewGuid().ToString("N") + ",O=Telleno Tests");
        // A fixed key whose CRT values all encode at full length: Mono 6.8 loads a store
        // certificate without its key when one of them encodes shorter.
        public readonly AsymmetricCipherKeyPair UserKeys = Pki.ReadKeys(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alice.key"));
        /// <summary>
        /// Serial 1001 is 0x3E9, which the tests look up as the four-digit hex "03E9".
        /// </summary>
        public readonly Org.BouncyCastle.X509.X509Certificate User;
        public readonly string Pfx;
        /// <summary>
        /// Loaded Exportable so that PutInStore can export its private parameters into a key
        /// container.
        /// </summary>
        public readonly X509Certificate2 InStore;
        /// <summary>
        /// Set by PutInStore; Dispose needs it to delete the persisted key.
        /// </summary>
        private string container;

        /// <summary>
        /// The order matters: the PFX must exist before it is loaded, and the loaded copy carries
        /// the private key that PutInStore exports.
        /// </summary>
        public Keys()
        {
            User = Ca.Issue("CN=Alice,O=Telleno Tests", 1001, keys: UserKeys);
            Pfx = Path.Combine(Dir, "alice.pfx");
            Pki.SavePfx(Pfx, User, UserKeys, Password);
            InStore = PutInStore(new X509Certificate2(Pfx, Password, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable));
        }

        /// <summary>
        /// Puts the certificate in the current user's personal store with its key beside it, where
        /// Mono looks for it, and makes its CA trusted with cert-sync, so a valid-only search finds it.
        /// </summary>
        X509Certificate2 PutInStore(X509Certificate2 cert)
        {
            var store = new X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            // The container name is Mono's hash of the certificate as hex with the dashes removed,
            // for example "0A-1B" becomes "0A1B".
            container = BitConverter.ToString(new Mono.Security.X509.X509Certificate(cert.RawData).Hash).Replace("-", "");
            using (var rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container }))
            {
                // Passing true includes the private parts, which only works because the
                // certificate was loaded Exportable.
                rsa.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
                // Keeps the key in the container after the provider is disposed at the end of this
                // block.
                rsa.PersistKeyInCsp = true;
            }
            string pem = Path.Combine(Dir, "ca.pem");
            // PEM text built by hand: base64 with line breaks between the BEGIN and END markers.
            File.WriteAllText(pem, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(Ca.Cert.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            // The tests start only after the tool exits, so the CA is already trusted when the
            // first valid-only search runs.
            using (var sync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user " + pem) { UseShellExecute = false }))
                sync.WaitForExit();
            return cert;
        }

        /// <summary>
        /// Undoes PutInStore: the certificate, its container key, the trusted CA and the temporary
        /// files.
        /// </summary>
        public void Dispose()
        {
            var store = new X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            store.Remove(InStore);
            store.Close();
            // Turning persistence off before Clear removes the key from the container instead of
            // keeping it.
            using (var rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container }) { PersistKeyInCsp = false })
                rsa.Clear();
            var ca = new Mono.Security.X509.X509Certificate(Ca.Cert.GetEncoded());
            // The CA is removed from both of Mono's per-user trusted root stores.
            Mono.Security.X509.X509StoreManager.CurrentUser.TrustedRoot.Remove(ca);
            Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Remove(ca);
            Directory.Delete(Dir, true);
        }
    }

    private readonly Keys keys;

    public CryptoRoleTests(Keys keys) { this.keys = keys; }

    /// <summary>
    /// Loading from the PFX reports WINDOWS_CERT_STORE too. A null issuer searches the whole store,
    /// and an unknown serial throws. A PEM certificate and key pair is not supported.
    /// </summary>
    [Fact]
    public void CertificateComesFromAPfxOrTheUsersStore()
    {
        var fromPfx = new CertificateImpl();
        fromPfx.InitCertWithKey(keys.Pfx, Keys.Password.ToCharArray());
        Assert.Equal("03E9", fromPfx.X509Cert2.SerialNumber);
        Assert.Equal(CertWithKeyEnum.WINDOWS_CERT_STORE, fromPfx.CertWithKeyType);

        var fromStore = new CertificateImpl();
        fromStore.InitCertWithKey(keys.InStore.Issuer, "03E9");
        Assert.Equal(keys.InStore.Thumbprint, fromStore.X509Cert2.Thumbprint);
        var fromWholeStore = new CertificateImpl();
        fromWholeStore.InitCertWithKey(null, "03E9");
        Assert.Equal(keys.InStore.Thumbprint, fromWholeStore.X509Cert2.Thumbprint);
        Assert.Throws<CryptoException>(() => new CertificateImpl().InitCertWithKey(keys.InStore.Issuer, "0BAD"));
        Assert.Throws<NotSupportException>(() => new CertificateImpl().InitCertWithKey("a.pem", "a.key", new char[0]));
    }

    [Fact]
    public void SignsDetachedAndVerifiesTheSignerAndDigest()
    {
        var sender = new SenderDotNet2Impl();
        sender.InitCertWithKey(keys.Pfx, Keys.Password.ToCharArray());
        byte[] message = Encoding.UTF8.GetBytes("pay 100 to Bob");
        byte[] pkcs7 = sender.SignMessage(message);

        // The message is passed apart from the PKCS#7, so the signature is detached.
        SignerAndEncryptedDigest sed = SVM.VerifyAndParsePkcs7(message, pkcs7);
        Assert.Equal(keys.User.GetEncoded(), sed.Signer.GetRawCertData());
        // An RSA signature is as long as the modulus: 128 bytes for a 1024-bit key.
        Assert.Equal(128, sed.EncryptedDigest.Length);
        Assert.Equal(sed.EncryptedDigest, new RecipientBcImpl().VerifyAndParsePkcs7(message, pkcs7).EncryptedDigest);

        // A changed message fails verification, but the exception still carries the signer
        // certificate.
        var tampered = Assert.Throws<SignatureVerifyException>(() => SVM.VerifyAndParsePkcs7(Encoding.UTF8.GetBytes("pay 900 to Bob"), pkcs7));
        Assert.Equal(keys.User.GetEncoded(), tampered.Signer.GetRawCertData());
        // Signing before InitCertWithKey throws.
        Assert.Throws<CryptoException>(() => new SenderDotNet2Impl().SignMessage(message));
    }

    [Fact]
    public void SignsTextWithTheStoreKeyAndFillsRenewInfo()
    {
        var sender = new SenderDotNet2Impl();
        sender.InitCertWithKey(keys.InStore.Issuer, "03E9");
        string signature = sender.SignMessage("certificate request");
        // The base64 of a DER SEQUENCE starts with "M", because its first byte 0x30 encodes to
        // that character.
        Assert.StartsWith("M", signature);
        Assert.Equal(keys.User.GetEncoded(), SVM.VerifySignature("certificate request", signature).GetRawCertData());

        // RenewInfo takes the signer certificate and its serial out of the signature over the
        // request text.
        var renew = new RenewInfo("certificate request", signature);
        Assert.Equal(Convert.ToBase64String(keys.User.GetEncoded()), renew.OrigCert);
        Assert.Equal("03E9", renew.OrigCertSerialNumber);

        var fromWholeStore = new SenderDotNet2Impl();
        // An empty issuer searches the whole store, just as null does.
        fromWholeStore.InitCertWithKey("", "03E9");
        Assert.Equal(keys.User.GetEncoded(), SVM.VerifySignature("again", fromWholeStore.SignMessage("again")).GetRawCertData());
    }

    [Fact]
    public void DecryptsAnEnvelopeForItsPfxCertificate()
    {
        byte[] secret = Encoding.UTF8.GetBytes("for Alice only");
        var generator = new CmsEnvelopedDataGenerator();
        generator.AddKeyTransRecipient(keys.User);
        byte[] envelope = generator.Generate(new CmsProcessableByteArray(secret), CmsEnvelopedGenerator.DesEde3Cbc).GetEncoded();

        var recipient = new RecipientBcImpl();
        // Decrypting before a certificate is set throws.
        Assert.Throws<CryptoException>(() => recipient.DecryptMessage(envelope));
        // Takes the password as a string, unlike the char array overload used for signing.
        recipient.InitCertWithKey(keys.Pfx, Keys.Password);
        Assert.Equal(secret, recipient.DecryptMessage(envelope));

        string encrypted = Path.Combine(keys.Dir, "secret.p7"), plain = Path.Combine(keys.Dir, "secret.txt");
        File.WriteAllBytes(encrypted, envelope);
        recipient.DecryptFile(encrypted, plain);
        Assert.Equal(secret, File.ReadAllBytes(plain));

        var both = new CmsEnvelopedDataGenerator();
        both.AddKeyTransRecipient(keys.User);
        // An envelope with several recipients still decrypts when one of them is this certificate.
        both.AddKeyTransRecipient(keys.Ca.Issue("CN=Bob", 1003));
        Assert.Equal(secret, recipient.DecryptMessage(both.Generate(new CmsProcessableByteArray(secret), CmsEnvelopedGenerator.DesEde3Cbc).GetEncoded()));

        var other = new CmsEnvelopedDataGenerator();
        // The other recipient has its own keys, so no recipient entry matches this certificate.
        other.AddKeyTransRecipient(keys.Ca.Issue("CN=Mallory", 1002));
        byte[] forOther = other.Generate(new CmsProcessableByteArray(secret), CmsEnvelopedGenerator.DesEde3Cbc).GetEncoded();
        // The message text is fixed, so the exact string is checked.
        Assert.Equal("指定的接收者（解密证书）与发送者（加密证书）不匹配。", Assert.Throws<CryptoException>(() => recipient.DecryptMessage(forOther)).Message);
    }
}
