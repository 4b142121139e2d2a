/*
 * Applies a digital signature to a PDF held by a PdfReader, using the key and chain from a Cert
 * and the entries from a MetaData. Sign needs a Cert, and only two of the constructors set one;
 * constructors without a MetaData argument use an empty one.
 */
using System;
using iTextSharp.text.pdf;
using System.IO;
using Org.BouncyCastle.Pkcs;
using iTextSharp.text;
using iTextSharp.text.xml;

namespace iTextSharpSign
{
    class PDFSigner
    {

        private Cert myCert;
        private MetaData metadata = new MetaData();
        private PdfReader reader;

        public PDFSigner(PdfReader reader)
        {
            this.reader = reader;
        }

        public PDFSigner(PdfReader reader, Cert cert)
        {
            this.reader = reader;
            this.myCert = cert;
        }

        public PDFSigner(PdfReader reader, MetaData md)
        {
            this.reader = reader;
            this.metadata = md;
        }

        public PDFSigner(PdfReader reader, Cert cert, MetaData md)
        {
            this.reader = reader;
            this.myCert = cert;
            this.metadata = md;
        }

        public void Verify()
        {

        }

        public byte[] Sign(string SigReason, string SigContact, string SigLocation, Boolean visible)
        {

            using (MemoryStream outStream = new MemoryStream())
            {
                // The zero character keeps the PDF version, the null temp file keeps the work in
                // memory, and append true writes the signature as an incremental update after the
                // existing content.
                PdfStamper stp = PdfStamper.CreateSignature(reader, outStream, (char)0, null, true);

                stp.MoreInfo = metadata.getMetaData();
                stp.XmpMetadata = metadata.getStreamedMetaData();
                PdfSignatureAppearance sap = stp.SignatureAppearance;
                // The key and chain are handed to the appearance, and iTextSharp signs with them
                // when the stamper closes.
                sap.SetCrypto(myCert.Akp, myCert.Chain, null, PdfSignatureAppearance.WINCER_SIGNED);
                sap.Reason = SigReason;
                sap.Contact = SigContact;
                sap.Location = SigLocation;
                // A box is drawn only when visible is true, at 100,100 to 250,150 on page 1.
                if (visible) sap.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 250, 150), 1, null);
                // Close performs the signing and writes the output, so the bytes are read only
                // after it.
                stp.Close();
                return outStream.ToArray();
            }
        }





    }
}
