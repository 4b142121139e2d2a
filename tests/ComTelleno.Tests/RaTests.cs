/*
 * Tests RaCertManager against an RA server process that a class fixture starts under mono with a
 * free port, the account hash and GB18030. The fixture waits for one line of the server's output
 * and kills the process at the end. Each test calls the manager to enrol, query, pick up, renew or
 * revoke certificates, or to download the CA or CRL. It checks Success and the HexCode the server
 * sends back, for example A002 for a missing field, A003 for an unknown account and A005 for a
 * wrong challenge. The server keeps its state for the whole class, so each test uses user names or
 * organisations of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Com.Telleno.CryptoRole;
using Com.Telleno.Raapi;
using Com.Telleno.Raapi.Exception;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Raapi.Result;
using Com.Telleno.Util;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Xunit;

public class RaTests : IClassFixture<RaTests.Server>
{
    /// <summary>The RA stand-in, started from its own build beside the tests; it speaks GB18030.</summary>
    public class Server : IDisposable
    {
        public const string AccountHash = "ACCT-RA-01";
        /// <summary>
        /// A free local port, which the server is started on and the tests connect to.
        /// </summary>
        public readonly int Port = CrlHttpServer.FreePort();
        private readonly Process process;

        public Server()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RaServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + AccountHash + " GB18030") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so no test connects before the
            // process has got that far.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            // Waits after Kill so that the process has exited before the fixture finishes.
            process.WaitForExit();
        }
    }

    private readonly RaCertManager ra;
    private readonly Server server;

    public RaTests(Server server)
    {
        this.server = server;
        // Bound to the fixture's account, host and port; other accounts are built in the tests
        // where needed.
        ra = RaFactory.GetRaCertManager(Server.AccountHash, "127.0.0.1", server.Port);
    }

    static string Request(AsymmetricCipherKeyPair keys, string name)
    {
        // A base64 DER PKCS#10 request for CN=name, with no attributes, signed with the pair's
        // private key.
        return Convert.ToBase64String(new Pkcs10CertificationRequest("SHA256WithRSA", new X509Name("CN=" + name), keys.Public, null, keys.Private).GetEncoded());
    }

    static UserInfo User(string name, string org = "Telleno Tests")
    {
        // The challenge is "challenge-" plus the name, which later pickups and revocations must
        // repeat.
        return new UserInfo { UserName = name, UserEmail = name.ToLower() + "@example.org", UserOrganization = org, CertReqChallenge = "challenge-" + name, KeyMode = "DOWNLOAD" };
    }

    string PinOf(string name)
    {
        // Takes the first hit of page 1 (size 10) for the name, so the name must be unique on the
        // shared server.
        var found = ra.QueryCerts(new UserInfo { UserName = name }, 1, 10, null, null, null);
        return ((CertInfo)((System.Collections.ArrayList)found.Results)[0]).CertPin;
    }

    /// <summary>Enrols the user with a PKCS#10 request and picks the certificate up by the PIN a query finds.</summary>
    PickupResult EnrollAndPickup(string name, AsymmetricCipherKeyPair keys)
    {
        UserInfo user = User(name);
        // ENROLL mode sends the request along with the enrolment, so a later pickup needs only the
        // PIN.
        user.KeyMode = "ENROLL";
        user.CertReqBuffer = Request(keys, name);
        OperationResult enrolled = ra.EnrollCert(user);
        Assert.True(enrolled.Success);
        Assert.Equal("A115", enrolled.HexCode);
        return ra.PickupCert(PinOf(name));
    }

    [Fact]
    public void EnrolsQueriesAndPicksUpACertificate()
    {
        AsymmetricCipherKeyPair keys = Pki.NewKeys();
        PickupResult picked = EnrollAndPickup("Carol", keys);
        Assert.True(picked.Success, picked.Message);
        var cert = CertUtils.GetX509Certificate(Convert.FromBase64String(picked.CertSignBuf));
        Assert.Equal(keys.Public, cert.GetPublicKey());
        Assert.Equal("Carol", CertUtils.GetCertAlias(cert));
        // The serial is compared after passing the hex serial through GetICAValidSerialNumber.
        Assert.Equal(CertUtils.GetICAValidSerialNumber(cert.SerialNumber.ToString(16)), picked.CertSerialNumber);
        Assert.Equal(cert.SubjectDN.ToString(), picked.CertSubjectDN);

        PickupResult again = ra.PickupCert(PinOf("Carol"));
        // A PIN works once: a second pickup gives A004.
        Assert.False(again.Success);
        Assert.Equal("A004", again.HexCode);
    }

    [Fact]
    public void PicksUpInDownloadModeWithTheChallenge()
    {
        UserInfo user = User("Dan");
        user.KeyMode = "DOWNLOAD";
        user.CertReqBuffer = "dropped in DOWNLOAD mode";
        Assert.True(ra.EnrollCert(user).Success);
        // In DOWNLOAD mode EnrollCert clears the request buffer on the given UserInfo.
        Assert.Null(user.CertReqBuffer);
        string pin = PinOf("Dan");
        string request = Request(Pki.NewKeys(), "Dan");

        PickupResult wrong = ra.PickupCert(pin, "guess", request);
        Assert.Equal("A005", wrong.HexCode);
        Assert.Equal("挑战码（CERT_REQ_CHALLENGE）不匹配", wrong.BaseMessage);
        // In DOWNLOAD mode the pickup needs the challenge and a request; without the request it
        // gives A002.
        Assert.True(ra.PickupCert(pin, "challenge-Dan", request).Success);
        Assert.Equal("A002", ra.PickupCert(pin, "challenge-Dan", null).HexCode);
    }

    [Fact]
    public void SpeaksTheCharacterEncodingThatTheUrlNames()
    {
        RaCertManager gb = RaFactory.GetRaCertManager(Server.AccountHash);
        // The URL names GB18030, the encoding the server was started with, so the Chinese name
        // comes back unchanged in the certificate alias.
        gb.AddRaService("ica://127.0.0.1:" + server.Port + "/?characterEncoding=GB18030");
        Assert.True(gb.EnrollCert(User("张三")).Success);
        var found = gb.QueryCerts(new UserInfo { UserName = "张三" }, 1, 10, null, null, null);
        string pin = ((CertInfo)((System.Collections.ArrayList)found.Results)[0]).CertPin;
        PickupResult picked = gb.PickupCert(pin, "challenge-张三", Request(Pki.NewKeys(), "x"));
        Assert.Equal("张三", CertUtils.GetCertAlias(CertUtils.GetX509Certificate(Convert.FromBase64String(picked.CertSignBuf))));
    }

    [Fact]
    public void SendsLongValuesInVersion10Packets()
    {
        RaCertManager v10 = RaFactory.GetRaCertManager(Server.AccountHash);
        // version=1 in the URL selects the packet form that carries this 40000-character value.
        v10.AddRaService("ica://127.0.0.1:" + server.Port + "/?version=1");
        UserInfo user = User("Long");
        user.UserDescription = new string('d', 40000);
        Assert.True(v10.EnrollCert(user).Success);
    }

    [Fact]
    public void RenewsWithASignatureOfTheOldCertificate()
    {
        AsymmetricCipherKeyPair keys = Pki.NewKeys();
        PickupResult picked = EnrollAndPickup("Erin", keys);
        string pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
        Pki.SavePfx(pfx, CertUtils.GetX509Certificate(Convert.FromBase64String(picked.CertSignBuf)), keys, "pw");
        var sender = new SenderDotNet2Impl();
        sender.InitCertWithKey(pfx, "pw".ToCharArray());
        // The PFX is deleted right after loading, and the sender still signs below.
        File.Delete(pfx);

        string request = Request(Pki.NewKeys(), "Erin");
        var renewed = ra.RenewCert(new RenewInfo(request, sender.SignMessage(request)));
        Assert.IsType<PickupResult>(renewed);
        Assert.NotEqual(picked.CertSerialNumber, ((PickupResult)renewed).CertSerialNumber);

        var renewal = new RenewInfo(request, sender.SignMessage(request));
        // The signature covers other text than CertReqBuf, which the server refuses with A008.
        var forged = new RenewInfo { OrigCert = renewal.OrigCert, OrigCertSerialNumber = renewal.OrigCertSerialNumber, CertReqBuf = request, PkcsInformation = sender.SignMessage("another request") };
        Assert.Equal("A008", ra.RenewCert(forged).HexCode);
        // Only a serial and no certificate or signature gives A002.
        Assert.Equal("A002", ra.RenewCert(new RenewInfo { OrigCertSerialNumber = "01" }).HexCode);
    }

    [Fact]
    public void RevokesWithTheChallengeAndListsTheSerialInTheCrl()
    {
        PickupResult picked = EnrollAndPickup("Frank", Pki.NewKeys());
        Assert.Equal("A005", ra.RevokeCert(picked.CertSerialNumber, "guess", null).HexCode);
        // The right challenge under another account gives A003.
        Assert.Equal("A003", RaFactory.GetRaCertManager("OTHER-ACCOUNT", "127.0.0.1", server.Port).RevokeCert(picked.CertSerialNumber, "challenge-Frank", null).HexCode);

        RevokeResult revoked = ra.RevokeCert(picked.CertSerialNumber, "challenge-Frank", null);
        Assert.True(revoked.Success);
        Assert.Equal("Key compromise", revoked.CertRevokeReason);
        Assert.Equal(picked.CertSerialNumber, revoked.CertSerialNumber);
        // Revoking again gives A007.
        Assert.Equal("A007", ra.RevokeCert(picked.CertSerialNumber, "challenge-Frank", null).HexCode);

        DownLoadCRLResult crl = ra.DownLoadCRL();
        Assert.True(crl.Success);
        var list = CertUtils.GetX509Crl(Convert.FromBase64String(crl.CRLBuf));
        var cert = CertUtils.GetX509Certificate(Convert.FromBase64String(picked.CertSignBuf));
        Assert.True(list.IsRevoked(cert));
        Assert.Equal("RA Stand-in CA", crl.CAName);
    }

    [Fact]
    public void QueriesACertificateBySerialNumber()
    {
        PickupResult picked = EnrollAndPickup("Gina", Pki.NewKeys());
        // A null template returns the full record, with Total 1.
        QueryResult detail = ra.QueryCertBySerialNumber(picked.CertSerialNumber, null);
        var info = (CertInfo)detail.Result;
        Assert.Equal("Gina", info.UserName);
        Assert.Equal("VALID", info.CertStatus);
        Assert.Equal(picked.CertSignBuf, info.CertSignBuf);
        Assert.Equal(1, detail.Total);

        // This template returns the user id but not the name.
        var account = (CertInfo)ra.QueryCertBySerialNumber(picked.CertSerialNumber, "caCheckCertAccount").Result;
        Assert.Equal(info.UserId, account.UserId);
        Assert.Null(account.UserName);

        // An unknown serial gives a null Result and a message naming the serial.
        QueryResult missing = ra.QueryCertBySerialNumber("7FFFFF", null);
        Assert.Null(missing.Result);
        Assert.Equal("没有找到序列号为7FFFFF的数字证书", missing.ExtMessage);
    }

    [Fact]
    public void QueriesAPageWithItsTotal()
    {
        // A new organisation each run keeps earlier members out of the count.
        string org = "Paging " + Guid.NewGuid().ToString("N");
        for (int i = 0; i < 5; i++)
            Assert.True(ra.EnrollCert(User("Member" + i, org)).Success);
        // Page 2 of size 2 starts at the third member, Member2; 5 members make 3 pages.
        QueryResult page = ra.QueryCerts(new UserInfo { UserOrganization = org }, 2, 2, null, null, null);
        Assert.True(page.Success);
        Assert.Equal(2, page.Results.Count);
        Assert.Equal("Member2", ((CertInfo)((System.Collections.ArrayList)page.Results)[0]).UserName);
        Assert.Equal(5, page.Total);
        Assert.Equal(3, page.PageCount);
        Assert.Equal("2", page.SqlRecordsIndex);
        Assert.Equal("A009", ra.QueryCerts(new UserInfo(), 1, 2, "NoSuchTemplate", null, null).HexCode);
    }

    [Fact]
    public void DownloadsTheCaCertificate()
    {
        DownLoadCAResult ca = ra.DownLoadCA();
        Assert.True(ca.Success);
        var cert = CertUtils.GetX509Certificate(Convert.FromBase64String(ca.CACertBuf));
        Assert.Equal("RA Stand-in CA", ca.CAName);
        Assert.Equal("Security", ca.CAOrganization);
        // The server's subject hash is the MD5 of the subject DN string.
        Assert.Equal(CipherUtils.Md5(cert.SubjectDN.ToString()), ca.CASubjectHashMD5);
        // Throws unless the CA certificate is self-signed.
        cert.Verify(cert.GetPublicKey());
    }

    [Fact]
    public void RefusesMissingFieldsAndUnknownAccounts()
    {
        OperationResult refused = ra.EnrollCert(new UserInfo { UserName = "Hal", CertReqChallenge = "c" });
        Assert.Equal("A002", refused.HexCode);
        // The message names the missing field.
        Assert.Equal("缺少必要参数:USER_EMAIL", refused.ExtMessage);
        Assert.Equal("A002", ra.PickupCert("").HexCode);
        Assert.Equal("A002", ra.RevokeCert(null, "x", null).HexCode);
        // A null account hash also gives A002 before any account check.
        Assert.Equal("A002", RaFactory.GetRaCertManager(null, "127.0.0.1", server.Port).DownLoadCA().HexCode);

        var stranger = RaFactory.GetRaCertManager("SOMEONE-ELSE", "127.0.0.1", server.Port);
        Assert.Equal("A003", stranger.DownLoadCA().HexCode);
        Assert.False(stranger.EnrollCert(User("Ivy")).Success);
    }

    [Fact]
    public void ThrowsWhenNoRaServerAnswers()
    {
        // A fresh free port has no listener, so the call throws instead of returning a result.
        var nobody = RaFactory.GetRaCertManager(Server.AccountHash, "127.0.0.1", CrlHttpServer.FreePort());
        Assert.Throws<RaServiceUnavailable>(() => nobody.DownLoadCA());
    }
}
