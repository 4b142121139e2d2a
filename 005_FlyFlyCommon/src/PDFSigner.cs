/*
 * Signs a PDF with a key and certificate chain taken from a PKCS#12 file, using iTextSharp and
 * BouncyCastle. Cert loads the key and chain once when it is constructed with a path. MetaData
 * holds document info entries that are also written out as XMP. PDFSigner combines a PdfReader
 * with both to produce the signed PDF bytes in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;

using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace Fly.FlyCommon
{
    public class Cert
    {
        private string path = "";
        private string password = "";


        private AsymmetricKeyParameter akp;
        private X509Certificate[] chain;

        public X509Certificate[] Chain
        {
            get { return chain; }
        }

        public AsymmetricKeyParameter Akp
        {
            get { return akp; }
        }

        public string Path
        {
            get { return path; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        // 将证书转换成iTextSharp使用的格式
        private void processCert()
        {
            string alias = null;

            // 生成证书实例
            Pkcs12Store pk12;
            // The password must be set before this runs. The path-only constructor opens the store
            // with an empty password, and changing Password afterwards reloads nothing.
            using (FileStream stream = new FileStream(Path, FileMode.Open, FileAccess.Read))
                pk12 = new Pkcs12Store(stream, password.ToCharArray());

            // 得到别名
            System.Collections.IEnumerator aliases = pk12.Aliases.GetEnumerator();
            // The first alias holding a private key is chosen; if none does, alias is left at the
            // last alias enumerated.
            while (aliases.MoveNext())
            {
                alias = (string)aliases.Current;
                if (pk12.IsKeyEntry(alias))
                    break;
            }

            // 得到非对称加密实例
            akp = pk12.GetKey(alias).Key;

            // 得到X509证书（证书链）
            X509CertificateEntry[] ce = pk12.GetCertificateChain(alias);
            chain = new X509Certificate[ce.Length];
            for (int k = 0; k < ce.Length; ++k)
                chain[k] = ce[k].Certificate;
        }

        // 构造函数
        public Cert() { }
        public Cert(string cpath) { path = cpath; processCert(); }
        public Cert(string cpath, string cpassword) { path = cpath; Password = cpassword; processCert(); }
    }


    public class MetaData
    {
        // 存储属性的字典
        private Dictionary<string, string> info = new Dictionary<string, string>();

        public System.Collections.Generic.Dictionary<string, string> Info
        {
            get { return info; }
            // Replacing Info swaps the whole dictionary, which the named properties and both
            // metadata methods then use.
            set { info = value; }
        }

        public string Author
        {
            // The named getters throw KeyNotFoundException until their entry has been set, because
            // they index the dictionary directly.
            get { return info["Author"]; }
            set { info["Author"] = value; }
        }

        public string Title
        {
            get { return info["Title"]; }
            set { info["Title"] = value; }
        }

        public string Subject
        {
            get { return info["Subject"]; }
            set { info["Subject"] = value; }
        }

        public string Keywords
        {
            get { return info["Keywords"]; }
            set { info["Keywords"] = value; }
        }

        public string Producer
        {
            get { return info["Producer"]; }
            set { info["Producer"] = value; }
        }

        public string Creator
        {
            get { return info["Creator"]; }
            set { info["Creator"] = value; }
        }


        public Dictionary<string, string> getMetaData()
        {
            return info;
        }

        public byte[] getStreamedMetaData()
        {
            // 写数据流
            MemoryStream stream = new MemoryStream();
            XmpWriter xmp = new XmpWriter(stream, info);
            // Closing the writer finishes the XMP packet; reading the stream before that would
            // return incomplete data.
            xmp.Close();

            return stream.ToArray();
        }

        // 构造函数
        public MetaData() { }
    }




    public class PDFSigner
    {
        // PDF签署信息
        private Cert myCert;
        private MetaData metadata = new MetaData();

        // PDF读者对象
        private PdfReader reader;

        // 构造函数
        public PDFSigner(PdfReader reader) { this.reader = reader; }
        public PDFSigner(PdfReader reader, Cert cert) { this.reader = reader; myCert = cert; }
        public PDFSigner(PdfReader reader, MetaData md) { this.reader = reader; metadata = md; }
        public PDFSigner(PdfReader reader, Cert cert, MetaData md) { this.reader = reader; myCert = cert; metadata = md; }

        public void Verify()
        {
        }

        // 对PDF进行签章
        public byte[] Sign(string SigReason, string SigContact, string SigLocation, bool visible)
        {
            using (MemoryStream fout = new MemoryStream())
            {
                // 生成PDF章（需要读者和输入流）
                PdfStamper st = PdfStamper.CreateSignature(reader, fout, '\0', null, true);

                // 设置签署PDF档的元数据
                st.MoreInfo = metadata.getMetaData();
                // The MetaData entries go into the document info dictionary and, serialized, into
                // the XMP stream.
                st.XmpMetadata = metadata.getStreamedMetaData();

                // 设置PDF章信息
                PdfSignatureAppearance sap = st.SignatureAppearance;
                sap.SetCrypto(myCert.Akp, myCert.Chain, null, PdfSignatureAppearance.WINCER_SIGNED);
                sap.Reason = SigReason;
                sap.Contact = SigContact;
                sap.Location = SigLocation;

                // 设置为签章不可见，使用来预设空白的章
                // 如果需要可见的章需要参数rect标识章的位置，参数page标识显示的页数
                if (visible)
                    sap.SetVisibleSignature(new Rectangle(100, 100, 250, 150), 1, null);

                // 关闭PDF章
                st.Close();
                // The stamper must be closed first so that the signature is computed and the
                // complete PDF is written into fout.
                return fout.ToArray();
            }
        }

    }


}
