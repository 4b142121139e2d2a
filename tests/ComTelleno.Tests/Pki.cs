/*
 * Builds test PKI objects with BouncyCastle: each instance creates a fresh 1024-bit RSA pair and a
 * self-signed CA certificate, serial 1, valid from 30 days ago to 5 years ahead. Issue builds and
 * signs each certificate body by hand and can add an account hash or a CRL URL. Crl signs a
 * revocation list with the CA key. SavePfx writes a PKCS#12 file, and TempDir makes a unique
 * scratch directory. One SecureRandom is shared by all key generation and signing.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509;

/// <summary>Keys, certificates, CRLs and PFX files made for the tests with BouncyCastle.</summary>
public class Pki
{
    static readonly SecureRandom Random = new SecureRandom();

    /// <summary>
    /// Field initializers run before the constructor body, so Keys exists when the CA certificate
    /// is issued.
    /// </summary>
    public readonly AsymmetricCipherKeyPair Keys = NewKeys();
    public readonly X509Certificate Cert;

    public Pki(string name)
    {
        // Passing this while Cert is still null makes Issue treat the certificate as self-signed
        // with Keys.
        Cert = Issue(this, name, 1, DateTime.UtcNow.AddDays(-30), DateTime.UtcNow.AddYears(5), Keys, true);
    }

    public static AsymmetricCipherKeyPair NewKeys()
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(Random, 1024));
        return generator.GenerateKeyPair();
    }

    public static AsymmetricCipherKeyPair ReadKeys(string pemFile)
    {
        using (var reader = File.OpenText(pemFile))
            return (AsymmetricCipherKeyPair)new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
    }

    /// <summary>
    /// A certificate for keys, signed by issuer's key under issuer's name. The account hash goes into
    /// its extension as raw bytes, the form CertUtils.GetAccountHash reads.
    /// </summary>
    public static X509Certificate Issue(Pki issuer, string subject, long serial, DateTime notBefore, DateTime notAfter,
        AsymmetricCipherKeyPair keys, bool ca = false, string accountHash = null, string crlUrl = null)
    {
        // Self-signed when there is no issuer, or when the issuer is still building its own
        // certificate.
        bool self = issuer == null || issuer.Cert == null;
        var signature = new Asn1SignatureFactory("SHA256WithRSA", self ? keys.Private : issuer.Keys.Private, Random);
        var tbs = new V3TbsCertificateGenerator();
        tbs.SetSerialNumber(new DerInteger(serial));
        tbs.SetIssuer(self ? new X509Name(subject) : issuer.Cert.SubjectDN);
        tbs.SetSubject(new X509Name(subject));
        tbs.SetStartDate(new Time(notBefore));
        tbs.SetEndDate(new Time(notAfter));
        tbs.SetSubjectPublicKeyInfo(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public));
        // The algorithm inside the body must match the outer one set when the certificate is
        // assembled.
        tbs.SetSignature((AlgorithmIdentifier)signature.AlgorithmDetails);
        var extensions = new X509ExtensionsGenerator();
        // Critical, with the CA flag as given; ordinary issued certificates get false.
        extensions.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
        if (accountHash != null)
            extensions.AddExtension(new DerObjectIdentifier("1.2.156.112535.1.2.1"), false, Encoding.ASCII.GetBytes(accountHash));
        if (crlUrl != null)
            extensions.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] {
                new DistributionPoint(new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, crlUrl))), null, null) }));
        tbs.SetExtensions(extensions.Generate());
        TbsCertificateStructure body = tbs.GenerateTbsCertificate();
        IStreamCalculator calculator = signature.CreateCalculator();
        byte[] der = body.GetDerEncoded();
        calculator.Stream.Write(der, 0, der.Length);
        // Closing the stream ends the signing calculation, so the result can be collected.
        calculator.Stream.Close();
        byte[] signed = ((IBlockResult)calculator.GetResult()).Collect();
        // Joins the body, the algorithm and the signature bits into the final certificate.
        return new X509Certificate(new X509CertificateStructure(body, (AlgorithmIdentifier)signature.AlgorithmDetails, new DerBitString(signed)));
    }

    public X509Certificate Issue(string subject, long serial, int validFromDays = -1, int validToDays = 365, string accountHash = null, string crlUrl = null, AsymmetricCipherKeyPair keys = null)
    {
        // By default valid from yesterday to a year ahead, with new keys unless given, and never a
        // CA.
        return Issue(this, subject, serial, DateTime.UtcNow.AddDays(validFromDays), DateTime.UtcNow.AddDays(validToDays), keys ?? NewKeys(), false, accountHash, crlUrl);
    }

    /// <summary>A CRL of this CA listing the serials, valid from thisUpdate to nextUpdate (days from now).</summary>
    public byte[] Crl(int thisUpdateDays, int nextUpdateDays, params long[] revoked)
    {
        var generator = new X509V2CrlGenerator();
        generator.SetIssuerDN(Cert.SubjectDN);
        // Crl(-10, -5), for example, gives a list that is already stale.
        generator.SetThisUpdate(DateTime.UtcNow.AddDays(thisUpdateDays));
        generator.SetNextUpdate(DateTime.UtcNow.AddDays(nextUpdateDays));
        foreach (long serial in revoked)
            generator.AddCrlEntry(BigInteger.ValueOf(serial), DateTime.UtcNow.AddDays(-1), CrlReason.KeyCompromise);
        return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Keys.Private, Random)).GetEncoded();
    }

    /// <summary>A PFX holding the certificate and its key, with the legacy algorithms Mono reads.</summary>
    public static void SavePfx(string path, X509Certificate cert, AsymmetricCipherKeyPair keys, string password)
    {
        // Triple-DES password encryption for both the key and the certificate bags.
        var store = new Pkcs12StoreBuilder()
            .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
            .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc).Build();
        // The chain holds only the certificate itself, under the alias "key".
        store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
        using (var file = File.Create(path))
            store.Save(file, password.ToCharArray(), Random);
    }

    public static string TempDir()
    {
        // A new GUID per call keeps runs and tests from sharing a directory.
        string dir = Path.Combine(Path.GetTempPath(), "telleno-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
