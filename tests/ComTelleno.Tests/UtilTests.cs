/*
 * Unit tests for the Com.Telleno.Util helpers. They use one test CA, held in a static field, to
 * issue certificates and CRLs. They check name parsing, extensions and validity periods, then
 * serial-number normalizing, digests and hex conversion, exact-format date parsing, last-match
 * regex replacement and saving and reading files.
 */
using System;
using System.IO;
using Com.Telleno.Util;
using Xunit;

public class UtilTests
{
    static readonly Pki Ca = new Pki("CN=Util CA,O=Telleno Tests");

    [Fact]
    public void CertUtilsReadsNamesExtensionsAndValidity()
    {
        // The subject holds two OU values and a quoted O with a comma inside, which exercises
        // multi-valued and quoted name parsing.
        var cert = Ca.Issue("CN=Bob,OU=Dev,OU=Ops,O=\"Acme, Inc\"", 255, accountHash: "ACCT9", crlUrl: "http://crl.test/ca.crl");
        var ms = CertUtils.GetMsX509Certificate(cert);

        Assert.Equal("Bob", CertUtils.GetCertAlias(ms));
        Assert.Equal("Util CA", CertUtils.GetCertAlias(Ca.Cert));
        // With no CN in the subject, the alias comes from the OU value instead.
        Assert.Equal("Dev", CertUtils.GetCertAlias(Ca.Issue("OU=Dev,O=Acme", 256)));
        var names = CertUtils.GetSubjectNames(cert);
        Assert.Equal(2, names.GetItems("OU").Count);
        Assert.Equal("Acme, Inc", CertUtils.GetSubjectNames(ms).GetItem("O"));
        Assert.Equal("Util CA", CertUtils.GetIssuerNames(ms).GetItem("CN"));
        Assert.Equal("Util CA", CertUtils.GetIssuerNames(CertUtils.GetX509Crl(Ca.Crl(-1, 5))).GetItem("CN"));

        Assert.Equal("http://crl.test/ca.crl", CertUtils.GetCRLDistributionPointURL(ms));
        Assert.Null(CertUtils.GetCRLDistributionPointURL(Ca.Cert));
        // An argument that is not a certificate throws InvalidCastException rather than giving
        // null.
        Assert.Throws<InvalidCastException>(() => CertUtils.GetCRLDistributionPointURL("not a certificate"));
        Assert.Equal("ACCT9", CertUtils.GetAccountHash(cert));
        Assert.Null(CertUtils.GetAccountHash(Ca.Cert));
        // A 200-character account hash comes back whole, so longer values are not cut short.
        Assert.Equal(new string('h', 200), CertUtils.GetAccountHash(Ca.Issue("CN=Long", 260, accountHash: new string('h', 200))));

        var issuerAndSerial = CertUtils.GetIssuerAndSerialNumber(ms);
        Assert.True(Ca.Cert.SubjectDN.Equivalent(issuerAndSerial.Name));
        Assert.Equal(cert.SerialNumber, issuerAndSerial.CertificateSerialNumber.Value);

        Assert.True(CertUtils.IsOnValidPeriod(cert));
        Assert.True(CertUtils.IsOnValidPeriod(ms));
        Assert.False(CertUtils.IsOnValidPeriod(Ca.Issue("CN=Old", 257, -10, -1)));
        // The tests run at UTC+8 (ComTelleno.runsettings), where .NET's date strings are local.
        var justIssued = Pki.Issue(Ca, "CN=New", 258, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddYears(1), Pki.NewKeys());
        // With the tests at UTC+8, suppose a local date string were compared against UTC now: the
        // expiry two hours ago would read six hours ahead and this certificate would look valid.
        // The assertions below rule that out.
        var expiredLately = Pki.Issue(Ca, "CN=Late", 259, DateTime.UtcNow.AddDays(-10), DateTime.UtcNow.AddHours(-2), Pki.NewKeys());
        Assert.True(CertUtils.IsOnValidPeriod(CertUtils.GetMsX509Certificate(justIssued)));
        Assert.False(CertUtils.IsOnValidPeriod(CertUtils.GetMsX509Certificate(expiredLately)));
        Assert.False(CertUtils.IsOnValidPeriod(CertUtils.GetX509Crl(Ca.Crl(-10, -5))));
    }

    [Fact]
    public void IcaSerialNumbersAreEvenLengthWithoutALeadingZeroPair()
    {
        // Odd-length hex gets a leading 0 and is uppercased, so "abc" gives "0ABC". One leading
        // "00" pair is dropped, so "00ab12" gives "AB12". Only one pair goes, so "0000AB" gives
        // "00AB".
        Assert.Equal("0ABC", CertUtils.GetICAValidSerialNumber("abc"));
        Assert.Equal("AB12", CertUtils.GetICAValidSerialNumber("00ab12"));
        Assert.Equal("00AB", CertUtils.GetICAValidSerialNumber("0000AB"));
        Assert.Null(CertUtils.GetICAValidSerialNumber(null));
    }

    [Fact]
    public void DigestsAndHexConversions()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CipherUtils.Md5("abc"));
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", CipherUtils.Sha1("abc"));
        // "abc" is padded on the left to "0abc", giving bytes 0A BC.
        Assert.Equal(new byte[] { 0x0A, 0xBC }, DerUtils.HexStringToBytes("abc"));
        // The first byte 0x80 has its high bit set, so a 00 byte is put in front. This keeps the
        // value positive, as DER integers require.
        Assert.Equal(new byte[] { 0x00, 0x80, 0x01 }, DerUtils.HexStringToBytes("8001"));
        // The output is lowercase with two digits per byte, leading zeros kept.
        Assert.Equal("00ff10", DerUtils.BytesToHexString(new byte[] { 0x00, 0xFF, 0x10 }));
    }

    [Fact]
    public void DatesParseOnlyInTheirExactFormat()
    {
        var date = new DateTime(2024, 2, 29, 13, 5, 9);
        Assert.Equal("20240229130509", DateUtils.GetLongDateString(date));
        Assert.Equal(date, DateUtils.ParseDateLongFormat("20240229130509"));
        // A string that is too short and the date 29 February 2023, which does not exist, both
        // give null rather than throwing.
        Assert.Null(DateUtils.ParseDateLongFormat("2024022913"));
        Assert.Null(DateUtils.ParseDateLongFormat("20230229130509"));
        Assert.Equal(new DateTime(2024, 2, 29), DateUtils.ParseCustomDateString("2024-02-29", DateUtils.webFormat));
        Assert.Equal("2024-02-29 13:05:09", DateUtils.GetCustomDateString(date, DateUtils.newFormat));
    }

    [Fact]
    public void RegexAndFileHelpers()
    {
        // The dots in the pattern are unescaped and case is ignored. The last match is ".PEM", so
        // only it is replaced: "ca.cer.PEM" becomes "ca.cer.crl".
        Assert.Equal("ca.cer.crl", RegexUtils.ReplaceLastIgnoreCase("ca.cer.PEM", @".cer|.crt|.pem", ".crl"));
        // In "a-b-c" the last match of "c|b" is "c", so "a-b-c" becomes "a-b-X".
        Assert.Equal("a-b-X", RegexUtils.ReplaceLast("a-b-c", "c|b", "X"));
        Assert.True(RegexUtils.MatchesIgnoreCase("CA.CER", @".*(.cer|.crt|.pem)$"));
        // Without ignore-case, the lowercase pattern does not match "CA.CER".
        Assert.False(RegexUtils.Matches("CA.CER", @".*\.cer$"));
        // ExceptMatches removes the matched text, leaving only the part after the scheme, host and
        // port.
        Assert.Equal("cn=crl", RegexUtils.ExceptMatches("ldap://host:389/cn=crl", "^ldap://.*/"));

        string file = Path.GetTempFileName();
        FileUtils.SaveBytesToFile(new byte[] { 1, 2, 3, 4 }, file);
        // Saving 1 byte over a 4-byte file leaves 1 byte, so the save truncates rather than
        // writing over the start.
        FileUtils.SaveBytesToFile(new byte[] { 9 }, file);
        Assert.Equal(new byte[] { 9 }, FileUtils.ReadBytesFromFile(file));
        // The read still succeeds while another handle holds the file open with FileShare.Read.
        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            Assert.Equal(new byte[] { 9 }, FileUtils.ReadBytesFromFile(file));
        File.Delete(file);
    }
}
