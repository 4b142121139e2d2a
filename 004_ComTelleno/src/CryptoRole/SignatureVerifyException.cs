/*
 * Exception for a failed signature check that carries the signer certificate in a settable
 * property; SVM fills it before throwing, so the catcher can see whose signature was rejected.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Com.Telleno.CryptoRole
{
    public class SignatureVerifyException : System.ApplicationException
    {
        private X509Certificate signer;


        public X509Certificate Signer
        {
            get { return signer; }
            set { this.signer = value; }
        }


        public SignatureVerifyException()
            : base()
        {
        }
        public SignatureVerifyException(string message)
            : base(message)
        {
        }
        public SignatureVerifyException(string message, System.Exception exception)
            : base(message, exception)
        {
        }
    }
}
