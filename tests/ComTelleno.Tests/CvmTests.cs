/*
 * Tests the CVM singleton after a class fixture has configured it from a generated cvm.xml. That
 * file names a root CA and a CRL listing serials 2001 and 2003, with account hash ACCT01 and retry
 * policy 1. Because every test shares the singleton, supported CAs that one test adds stay until
 * it removes them. Most tests issue certificates with chosen serials, validity windows and account
 * hashes and check the status that VerifyCertificate returns. Others check how CRLContext fetches
 * a CRL from HTTP, file and LDAP URLs, in a background process that WaitFor polls.
 */
using System;
using System.IO;
using System.Threading;
using Com.Telleno.Cvm;
using Com.Telleno.Ldap;
using Com.Telleno.Util;
using Org.BouncyCastle.X509;
using Xunit;
using MsCert = System.Security.Cryptography.X509Certificates.X509Certificate;

public class CvmTests : IClassFixture<CvmTests.Configured>
{
    /// <summary>CVM configured once from a cvm.xml made for the tests, as a program would at start.</summary>
    public class Configured : IDisposable
    {
        public readonly string Dir = Pki.TempDir();
        public readonly Pki Ca = new Pki("CN=Root CA,O=Telleno Tests");

        public Configured()
        {
            File.WriteAllBytes(Path.Combine(Dir, "root.cer"), Ca.Cert.GetEncoded());
            // Valid from yesterday to a week ahead and revoking 2001 and 2003, so those serials
            // come out REVOKED or REVOKED_AND_EXPIRED below.
            File.WriteAllBytes(Path.Combine(Dir, "root.crl"), Ca.Crl(-1, 7, 2001, 2003));
            // The file names are relative; ListCRLContexts later shows the CRL as a full path
            // inside Dir.
            File.WriteAllText(Path.Combine(Dir, "cvm.xml"),
                "<CVM><CRLContext><CaFileName>root.cer</CaFileName><CrlFileName>root.crl</CrlFileName>" +
                "<AccountHash>ACCT01</AccountHash><RetryPolicy>1</RetryPolicy></CRLContext></CVM>");
            // Configures the process-wide instance once; every test afterwards sees this setup.
            CVM.GetInstance().Config(Path.Combine(Dir, "cvm.xml"));
        }

        public void Dispose() { Directory.Delete(Dir, true); }
    }

    private readonly Configured cvm;

    public CvmTests(Configured cvm) { this.cvm = cvm; }

    static MsCert Ms(X509Certificate cert) { return CertUtils.GetMsX509Certificate(cert); }

    static CertificateStatus Verify(X509Certificate cert) { return CVM.GetInstance().VerifyCertificate(Ms(cert)); }

    /// <summary>
    /// Polls up to 100 times at 100 ms, about ten seconds, then asserts once more so that a timeout
    /// fails the test.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition());
    }

    [Fact]
    public void VerifiesCertificatesAgainstTheConfiguredCaAndCrl()
    {
        Pki ca = cvm.Ca;
        // The lowercase "acct01" still gives VALID against ACCT01, so the account hash comparison
        // ignores case.
        Assert.Equal(CertificateStatus.VALID, Verify(ca.Issue("CN=Valid", 2000, accountHash: "acct01")));
        Assert.Equal(CertificateStatus.REVOKED, Verify(ca.Issue("CN=Revoked", 2001, accountHash: "ACCT01")));
        // Validity from 60 to 30 days ago gives EXPIRED; serial 2003 is also on the CRL, giving
        // REVOKED_AND_EXPIRED.
        Assert.Equal(CertificateStatus.EXPIRED, Verify(ca.Issue("CN=Expired", 2002, -60, -30, "ACCT01")));
        Assert.Equal(CertificateStatus.REVOKED_AND_EXPIRED, Verify(ca.Issue("CN=Both", 2003, -60, -30, "ACCT01")));
        Assert.Equal(CertificateStatus.ACCOUNT_MISMATCH, Verify(ca.Issue("CN=Other team", 2004, accountHash: "ACCT02")));
        Assert.Equal(CertificateStatus.UNKNOWN_ISSUER, Verify(new Pki("CN=Stranger CA").Issue("CN=Stranger", 2005)));
        // The CA has the configured name but new keys, so the signature does not match and the
        // issuer is illegal rather than unknown.
        Assert.Equal(CertificateStatus.ILLEGAL_ISSUER, Verify(new Pki("CN=Root CA,O=Telleno Tests").Issue("CN=Forged", 2006)));
    }

    /// <summary>Runs CVM in an application domain of its own, which has no entry assembly, as a web application's has none.</summary>
    public class CvmInDomain : MarshalByRefObject
    {
        public CertificateStatus Verify(byte[] cert) { return CVM.GetInstance().VerifyCertificate(new MsCert(cert)); }
    }

    [Fact]
    public void ReadsCvmXmlFromTheBaseDirectoryWithoutAnEntryAssembly()
    {
        string dir = Pki.TempDir();
        // The new domain loads assemblies and cvm.xml from its ApplicationBase, so both are copied
        // there.
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        foreach (string file in new[] { "root.cer", "root.crl", "cvm.xml" })
            File.Copy(Path.Combine(cvm.Dir, file), Path.Combine(dir, file));
        AppDomain domain = AppDomain.CreateDomain("no entry assembly", null, new AppDomainSetup { ApplicationBase = dir });
        try
        {
            var runner = (CvmInDomain)domain.CreateInstanceAndUnwrap(typeof(CvmInDomain).Assembly.FullName, typeof(CvmInDomain).FullName);
            Assert.Equal(CertificateStatus.VALID, runner.Verify(cvm.Ca.Issue("CN=Web user", 2010, accountHash: "ACCT01").GetEncoded()));
        }
        finally
        {
            // The domain is unloaded before its base directory is deleted.
            AppDomain.Unload(domain);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AddsListsAndRemovesSupportedCas()
    {
        var noCrl = new Pki("CN=No CRL CA,O=Telleno Tests");
        // No CRL URL and an empty retry policy; certificates of this CA then get CRL_UNAVAILABLE.
        CVM.GetInstance().AddSupportCA(Ms(noCrl.Cert), null, "", null);
        Assert.Equal(CertificateStatus.CRL_UNAVAILABLE, Verify(noCrl.Issue("CN=Unchecked", 3000)));

        string list = CVM.GetInstance().ListCRLContexts();
        // Entries appear as Key=[value] lines separated by CRLF, with the alias taken from the
        // CA's CN.
        Assert.Contains("CaAlias=[Root CA]", list);
        Assert.Contains("CrlFileName=[" + Path.Combine(cvm.Dir, "root.crl") + "]", list);
        Assert.Contains("CaAlias=[No CRL CA]\r\nSubjectDN=[" + Ms(noCrl.Cert).GetName() + "]", list);
        // Only the added CA can show this, since the root has policy 1: an empty policy gives
        // 60,600,6000.
        Assert.Contains("RetryPolicy=[60,600,6000]", list);

        CVM.GetInstance().RemoveSupportCA(Ms(noCrl.Cert));
        Assert.DoesNotContain("No CRL CA", CVM.GetInstance().ListCRLContexts());
        // Once removed, its certificates are UNKNOWN_ISSUER again.
        Assert.Equal(CertificateStatus.UNKNOWN_ISSUER, Verify(noCrl.Issue("CN=Unchecked", 3000)));
    }

    [Fact]
    public void ReplacesAStaleCrlWithOneFetchedOverHttp()
    {
        var ca = new Pki("CN=Http CA,O=Telleno Tests");
        string caFile = Path.Combine(cvm.Dir, "http.crt");
        File.WriteAllBytes(caFile, ca.Cert.GetEncoded());
        // The cached CRL is stale (valid from 10 to 5 days ago), which makes CVM fetch the served
        // one that revokes 4001.
        File.WriteAllBytes(Path.Combine(cvm.Dir, "http.crl"), ca.Crl(-10, -5));
        using (var server = new CrlHttpServer())
        {
            server.Body = ca.Crl(-1, 7, 4001);
            CVM.GetInstance().AddSupportCA(caFile, server.Url, "1", null);
            X509Certificate revoked = ca.Issue("CN=Revoked later", 4001);
            WaitFor(() => Verify(revoked) == CertificateStatus.REVOKED);
            // The fetched CRL replaces the stale file on disk.
            Assert.True(CertUtils.IsOnValidPeriod(CertUtils.GetX509CrlFromFile(Path.Combine(cvm.Dir, "http.crl"))));
        }
    }

    [Fact]
    public void FetchesACrlFromAFileUrlAtOnceWhenNoneIsCached()
    {
        var ca = new Pki("CN=File CA");
        string dir = Pki.TempDir();
        File.WriteAllBytes(Path.Combine(dir, "ca.pem"), ca.Cert.GetEncoded());
        File.WriteAllBytes(Path.Combine(dir, "published.crl"), ca.Crl(-1, 7, 5001));
        // No CrlFilePath is given, so the path comes from the CA file: ca.pem gives ca.crl.
        var context = new CRLContext(new CRLContextConfInfo
        {
            CaFilePath = Path.Combine(dir, "ca.pem"),
            CrlUrl = new Uri(Path.Combine(dir, "published.crl")).AbsoluteUri,
            RetryPolicy = new[] { 1 }
        });
        Assert.Equal(Path.Combine(dir, "ca.crl"), context.CrlFilePath);
        WaitFor(() => context.GetX509Crl() != null);
        Assert.True(context.GetX509Crl().IsRevoked(ca.Issue("CN=Listed", 5001)));

        // With a CRL file and no URL, the CRL is read from disk and its signer is checked.
        var wrongSigner = new CRLContext(new CRLContextConfInfo { CaFilePath = Path.Combine(dir, "ca.pem"), CrlFilePath = Path.Combine(dir, "published.crl") });
        Assert.True(wrongSigner.IsCrlIssuedByLegalCA(wrongSigner.GetX509Crl(), ca.Cert));
        // The same CA name with other keys is rejected.
        Assert.False(wrongSigner.IsCrlIssuedByLegalCA(wrongSigner.GetX509Crl(), new Pki("CN=File CA").Cert));
    }

    [Fact]
    public void FetchesAStaleCrlOverLdap()
    {
        var ca = new Pki("CN=Ldap CA");
        using (var slapd = new Slapd())
        {
            slapd.PutCrl(ca.Crl(-1, 7, 6001));
            string url = "ldap://127.0.0.1:" + slapd.Port + "/cn=crl";
            var helper = new LdapHelper();
            Assert.Equal("crl", helper.GetEntryStringAttr(url, "cn"));
            // A missing entry gives null, not an exception.
            Assert.Null(helper.GetEntryAttribute("ldap://127.0.0.1:" + slapd.Port + "/cn=missing", "cn"));

            string dir = Pki.TempDir();
            File.WriteAllBytes(Path.Combine(dir, "ldap.cer"), ca.Cert.GetEncoded());
            // The URL is tried plain and with an attribute suffix; the stale CRL is restored
            // before each try so that a fetch is needed.
            foreach (string crlUrl in new[] { url, url + "@certificateRevocationList;binary" })
            {
                File.WriteAllBytes(Path.Combine(dir, "ldap.crl"), ca.Crl(-10, -5));
                var context = new CRLContext(new CRLContextConfInfo { CaFilePath = Path.Combine(dir, "ldap.cer"), CrlUrl = crlUrl, RetryPolicy = new[] { 1 } });
                WaitFor(() => context.GetX509Crl().IsRevoked(ca.Issue("CN=Listed", 6001)));
            }
        }
    }
}
