// Stand-in for iTextSharp 5's iTextSharp.text.pdf types that the parts call; each hands on to iTextSharp.LGPLv2.Core.
// Keys and certificates come in as Portable.BouncyCastle 1.x objects and pass to BouncyCastle 2.x by their encodings.
extern alias lgpl;
extern alias bc2;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Each wrapper keeps the LGPLv2.Core object in Inner and forwards its calls to it. Wrappers
    /// hand their Inner to one another, as Document to PdfWriter or PdfReader to PdfStamper.
    /// </summary>
    public class PdfName
    {
        internal readonly L.PdfName Inner;

        /// <summary>
        /// The constructor is internal, so a caller cannot make a name from a string as iTextSharp
        /// 5's public PdfName(string) constructor allows.
        /// </summary>
        internal PdfName(L.PdfName inner) { Inner = inner; }
    }

    public class BaseFont
    {
        public const string IDENTITY_H = L.BaseFont.IDENTITY_H;

        internal readonly L.BaseFont Inner;

        internal BaseFont(L.BaseFont inner) { Inner = inner; }

        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont(L.BaseFont.CreateFont(name, encoding, embedded));
        }

        public string PostscriptFontName { get { return Inner.PostscriptFontName; } }
    }

    public class PdfReader
    {
        internal readonly L.PdfReader Inner;

        public PdfReader(byte[] pdfIn) { Inner = new L.PdfReader(pdfIn); }

        public PdfReader(byte[] pdfIn, byte[] ownerPassword) { Inner = new L.PdfReader(pdfIn, ownerPassword); }
    }

    public class PdfStamper
    {
        internal readonly L.PdfStamper Inner;

        private PdfStamper(L.PdfStamper inner) { Inner = inner; }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            return new PdfStamper(L.PdfStamper.CreateSignature(reader.Inner, os, pdfVersion, tempFile, append));
        }

        public Dictionary<string, string> MoreInfo
        {
            set { Inner.MoreInfo = xml.xmp.XmpWriter.ToInfo(value); }
        }

        public byte[] XmpMetadata { set { Inner.XmpMetadata = value; } }

        public PdfSignatureAppearance SignatureAppearance { get { return new PdfSignatureAppearance(Inner.SignatureAppearance); } }

        public void Close() { Inner.Close(); }
    }

    public class PdfSignatureAppearance
    {
        public static readonly PdfName WINCER_SIGNED = new PdfName(L.PdfSignatureAppearance.WincerSigned);

        internal readonly L.PdfSignatureAppearance Inner;

        internal PdfSignatureAppearance(L.PdfSignatureAppearance inner) { Inner = inner; }

        public void SetCrypto(Org.BouncyCastle.Crypto.AsymmetricKeyParameter privKey, Org.BouncyCastle.X509.X509Certificate[] certChain, object[] crlList, PdfName filter)
        {
            var key = bc2::Org.BouncyCastle.Security.PrivateKeyFactory.CreateKey(
                Org.BouncyCastle.Pkcs.PrivateKeyInfoFactory.CreatePrivateKeyInfo(privKey).GetDerEncoded());
            var parser = new bc2::Org.BouncyCastle.X509.X509CertificateParser();
            var chain = certChain.Select(c => parser.ReadCertificate(c.GetEncoded())).ToArray();
            Inner.SetCrypto(key, chain, crlList, filter.Inner);
        }

        public string Reason { get { return Inner.Reason; } set { Inner.Reason = value; } }

        public string Contact { get { return Inner.Contact; } set { Inner.Contact = value; } }

        public string Location { get { return Inner.Location; } set { Inner.Location = value; } }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            Inner.SetVisibleSignature(pageRect.Inner, page, fieldName);
        }
    }

    public class PdfWriter
    {
        internal readonly L.PdfWriter Inner;

        private PdfWriter(L.PdfWriter inner) { Inner = inner; }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            return new PdfWriter(L.PdfWriter.GetInstance(document.Inner, os));
        }

        public void SetOpenAction(PdfAction action) { Inner.SetOpenAction(action.Inner); }
    }

    public class PdfDestination
    {
        public const int XYZ = L.PdfDestination.XYZ;

        internal readonly L.PdfDestination Inner;

        public PdfDestination(int type, float left, float top, float zoom) { Inner = new L.PdfDestination(type, left, top, zoom); }
    }

    public class PdfAction
    {
        internal readonly L.PdfAction Inner;

        private PdfAction(L.PdfAction inner) { Inner = inner; }

        public static PdfAction GotoLocalPage(int page, PdfDestination dest, PdfWriter writer)
        {
            return new PdfAction(L.PdfAction.GotoLocalPage(page, dest.Inner, writer.Inner));
        }
    }
}
