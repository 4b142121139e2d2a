/*
 * Defines the base for certificate holders that load a certificate and key from one of five
 * sources: a key store with an alias, a PFX file, a PEM certificate and key pair, an issuer name
 * with a serial number, or a signing server. Every overload here throws NotSupportException. A
 * subclass overrides only the sources it handles, and a call to any other source fails at run time
 * rather than at compile time.
 */
using Com.Telleno.CryptoRole;

namespace Com.Telleno.Cert
{
    public abstract class Certificate
    {
        /// <summary>
        /// The message is built on each read from GetType, so it names the concrete subclass rather
        /// than Certificate.
        /// </summary>
        protected string NotSupportMessage
        {
            get { return "您调用了不支持的方法，类[" + this.GetType().Name + "]中尚未重载。"; }
        }

        /**
         * method not supported by default
         */
        public virtual void InitCertWithKey(string keyStoreFileName, char[] keyStorePassword, string keyAlias, char[] keyPassword)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /**
         * method not supported by default
         */
        public virtual void InitCertWithKey(string pfxFileName, char[] keyPassword)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /**
         * method not supported by default
         */
        public virtual void InitCertWithKey(string pemCertFileName, string pemKeyFileName, char[] keyPassword)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /**
         * method not supported by default
         */
        public virtual void InitCertWithKey(string issuerDN, string serialNumber)
        {
            throw new NotSupportException(NotSupportMessage);
        }

        /**
         * method not supported by default
         */
        public virtual void InitCertWithKey(string signingServerIp, int signingServerPort, string serialNumber)
        {
            throw new NotSupportException(NotSupportMessage);
        }
    }
}
