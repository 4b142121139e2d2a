/*
 * Unit tests for the Fly.FlyCommon helpers. They cover AES and DES round trips and a managed RSA
 * whose keys are read from .NET's XML key format. They also cover reflection-based property
 * copying, a SQL keyword filter, an area code read from configuration and signing a PDF with a
 * pfx. The signing test builds a one-page PDF with the directly referenced iTextSharp, signs it
 * through PDFSigner and verifies it with the build under the lgpl alias. No test shares state with
 * another.
 */
extern alias lgpl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Fly.FlyCommon;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using Xunit;

public class FlyCommonTests
{
    [Fact]
    public void AesRoundTrip()
    {
        // The 32 ASCII bytes give a 256-bit AES key; the IV is 16 bytes, one AES block.
        byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
        byte[] iv = Encoding.ASCII.GetBytes("fedcba9876543210");
        byte[] cipher = AESHelper.EncryptStringToBytes("秘密 text", key, iv);
        Assert.NotEqual(Encoding.UTF8.GetBytes("秘密 text"), cipher);
        Assert.Equal("秘密 text", AESHelper.DecryptStringFromBytes(cipher, key, iv));
        // Empty plaintext throws ArgumentNullException instead of producing a cipher.
        Assert.Throws<ArgumentNullException>(() => AESHelper.EncryptStringToBytes("", key, iv));
    }

    [Fact]
    public void DesRoundTripInHexAndBytes()
    {
        string hex = DESHelper.Encrypt("hello des", "12345678", "87654321", Encoding.UTF8);
        // "hello des" is 9 UTF-8 bytes. Padded to two 8-byte DES blocks it makes 16 bytes, shown
        // as 32 uppercase hex digits.
        Assert.Matches("^[0-9A-F]{32}$", hex);
        Assert.Equal("hello des", DESHelper.Decrypt(hex, "12345678", "87654321", Encoding.UTF8));

        byte[] bytes = DESHelper.Encrypt2("hello des", "12345678", "87654321", Encoding.UTF8);
        // Encrypt2 returns the very bytes that Encrypt's hex string encodes.
        Assert.Equal(hex, BitConverter.ToString(bytes).Replace("-", ""));
        Assert.Equal("hello des", DESHelper.Decrypt(bytes, "12345678", "87654321", Encoding.UTF8));

        // The bytes form reads every line, in the caller's encoding.
        Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
        // In Latin-1 "é" is one byte; the newline checks that decryption returns more than the
        // first line.
        bytes = DESHelper.Encrypt2("café\nsecond line", "12345678", "87654321", latin1);
        Assert.Equal("café\nsecond line", DESHelper.Decrypt(bytes, "12345678", "87654321", latin1));
    }

    [Fact]
    public void RsaEncryptsAndSignsWithKeysReadFromXml()
    {
        string xml;
        // A 1024-bit key pair, exported with its private parts, is read by both key classes.
        using (var rsa = new RSACryptoServiceProvider(1024)) xml = rsa.ToXmlString(true);
        FRSAPublicKey pub = FRSAPublicKey.FromXmlString(xml);
        FRSAPrivateKey priv = FRSAPrivateKey.FromXmlString(xml);

        byte[] data = Encoding.ASCII.GetBytes("textbook rsa block");
        byte[] cipher = RSAManaged.Encrypt(data, pub);
        Assert.NotEqual(data, cipher);
        Assert.Equal(data, RSAManaged.Decrypt(cipher, priv));

        byte[] signature = RSAManaged.Sign(data, priv, SHA1.Create());
        Assert.True(RSAManaged.Verify(data, pub, SHA1.Create(), signature));
        Assert.False(RSAManaged.Verify(Encoding.ASCII.GetBytes("other"), pub, SHA1.Create(), signature));

        // Several blocks, one starting with a zero byte, and a hash starting with one (SHA-1 of "message 619").
        byte[] blocks = new byte[300];
        blocks[1] = 1;
        blocks[pub.Modulus.Length - 1 + 5] = 7;
        blocks[2 * (pub.Modulus.Length - 1)] = 9;
        Assert.Equal(blocks, RSAManaged.Decrypt(RSAManaged.Encrypt(blocks, pub), priv));
        byte[] zeroHash = Encoding.ASCII.GetBytes("message 619");
        // This confirms the digest's first byte is zero, so signing and verifying must keep a
        // leading zero byte.
        Assert.Equal(0, SHA1.Create().ComputeHash(zeroHash)[0]);
        Assert.True(RSAManaged.Verify(zeroHash, pub, SHA1.Create(), RSAManaged.Sign(zeroHash, priv, SHA1.Create())));

        // XML that holds no key gives null rather than throwing.
        Assert.Null(FRSAPublicKey.FromXmlString("<NotAKey />"));
    }

    public class Entity
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? Count { get; set; }
        public Guid Key { get; set; }
    }

    public class View
    {
        public string ID { get; set; }
        public string Count { get; set; }
        public string Missing { get; set; }
    }

    [Fact]
    public void EntityHelperCopiesProperties()
    {
        var from = new Entity { ID = 7, Name = "a", Count = 3, Key = Guid.Empty };
        var to = new Entity { ID = 1, Key = Guid.NewGuid() };
        Guid key = to.Key;
        // The target keeps its ID of 1 and its own Key, while Name and Count are copied. So
        // neither ID nor the source's empty Guid is written over the target's values.
        Assert.True(EntityHelper.ConvertEntity2Entity(from, to));
        Assert.Equal(1, to.ID);
        Assert.Equal("a", to.Name);
        Assert.Equal(3, to.Count);
        Assert.Equal(key, to.Key);

        var view = new View { Missing = "kept" };
        // Copying into View turns int and int? values into strings; Missing has no source property
        // and keeps its value.
        Assert.True(EntityHelper.ConvertEntity2OtherEntity(from, view));
        Assert.Equal("7", view.ID);
        Assert.Equal("3", view.Count);
        Assert.Equal("kept", view.Missing);

        Assert.Equal("a", EntityHelper.GetInstancePropertyValue(from, "Name"));
    }

    [Fact]
    public void SqlFilterFindsDeniedWords()
    {
        // "selection" contains "select" but is not flagged, so words are matched whole. Tab and
        // newline count as separators, and calling with no strings gives false.
        Assert.False(StringHelper.SqlFilter("plain name", "selection"));
        Assert.True(StringHelper.SqlFilter("ok", "1; DROP x; select * from t"));
        Assert.True(StringHelper.SqlFilter("1;\tdelete\nfrom t"));
        Assert.False(StringHelper.SqlFilter());
    }

    [Fact]
    public void AreaCodeComesFromConfig()
    {
        // The expected code comes from the test project's configuration.
        Assert.Equal("320100", InsertAreacodeCacheHelper.GetInstance().Areacode);
    }

    [Fact]
    public void SignsAPdfWithAPfxKey()
    {
        var output = new MemoryStream();
        var document = new Document(PageSize.A4);
        PdfWriter.GetInstance(document, output);
        document.Open();
        new HTMLWorker(document).Parse(new StringReader("<p>to be signed</p>"));
        document.Close();

        var cert = new Cert(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signer.pfx"), "<certificate-password>");
        var md = new MetaData { Author = "Tester", Title = "Signed" };
        byte[] signed = new PDFSigner(new PdfReader(output.ToArray()), cert, md).Sign("Approval", "tester@example.org", "Here", true);

        var reader = new lgpl::iTextSharp.text.pdf.PdfReader(signed);
        var names = reader.AcroFields.GetSignatureNames();
        Assert.Single(names);
        Assert.True(reader.AcroFields.SignatureCoversWholeDocument(names[0]));
        var pkcs7 = reader.AcroFields.VerifySignature(names[0]);
        Assert.True(pkcs7.Verify());
        Assert.Equal("Approval", pkcs7.Reason);
        Assert.Contains("Test Signer", pkcs7.SigningCertificate.SubjectDN.ToString());
        // The Author set in MetaData appears in the signed file's Info dictionary.
        Assert.Equal("Tester", reader.Info["Author"]);

        // Without metadata the signature is still made.
        signed = new PDFSigner(new PdfReader(output.ToArray()), cert).Sign("Approval", "", "", false);
        Assert.Single(new lgpl::iTextSharp.text.pdf.PdfReader(signed).AcroFields.GetSignatureNames());
    }
}
