/*
 * Loads a signing key and its certificate chain from a PKCS#12 (.pfx) file so PDFSigner can sign
 * with them. The constructors that take a path read the file at once, so the password has to be
 * supplied before loading. Setting Password afterwards does not reload anything, and the
 * parameterless constructor leaves Akp and Chain null.
 */
using System.Collections.Generic;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace iTextSharpSign
{
    class Cert
    {
        Org.BouncyCastle.Crypto.AsymmetricKeyParameter akp;
        Org.BouncyCastle.X509.X509Certificate[] chain;
        private string path = "";
        private string password = "";

        public Org.BouncyCastle.X509.X509Certificate[] Chain
        {
            get { return chain; }
        }

        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter Akp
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

        public Cert(){            
        }

        public Cert(string cpath)  {
            this.path = cpath;
            processCert();
        }

        public Cert(string cpath, string cpassword)
        {
            this.path = cpath;
            this.Password = cpassword;
            processCert();
        }

        private void processCert()
        {
            string alias = null;
                Org.BouncyCastle.Pkcs.Pkcs12Store pk12;
                using (System.IO.FileStream stream = new System.IO.FileStream(Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    pk12 = new Org.BouncyCastle.Pkcs.Pkcs12Store(stream, password.ToCharArray());
                System.Collections.IEnumerator enumerator = pk12.Aliases.GetEnumerator();
                // The first alias that holds a private key is chosen; if none does, alias is left
                // at the last alias visited, and with an empty store it stays null.
                while (enumerator.MoveNext())
                {
                    alias = (string)enumerator.Current;
                    if (pk12.IsKeyEntry(alias))
                        break;
                }
                this.akp = pk12.GetKey(alias).Key;
                // The chain for that alias is copied into BouncyCastle certificates in the order
                // the store returns, and that is the order SetCrypto receives.
                Org.BouncyCastle.Pkcs.X509CertificateEntry[] ce = pk12.GetCertificateChain(alias);
                chain = new Org.BouncyCastle.X509.X509Certificate[ce.Length];
                for (int k = 0; k < ce.Length; ++k)
                    chain[k] = ce[k].Certificate;
           
        }


    }
}
