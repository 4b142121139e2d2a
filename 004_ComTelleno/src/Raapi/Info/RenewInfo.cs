/*
 * Carries the data for a certificate renewal request. The two-argument constructor checks that
 * pkcsInformation is a valid signature over certReqBuf. From the signing certificate it fills in
 * the original certificate as Base64 and its serial number. The other fields stay null until the
 * caller sets them through the properties. The parameterless constructor performs no check and
 * leaves every field null.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Com.Telleno.Svm;

namespace Com.Telleno.Raapi.Info
{
    public class RenewInfo
    {
        #region 构造方法
        public RenewInfo() { }
        public RenewInfo(String certReqBuf, String pkcsInformation)
        {
            // Runs before any field is assigned, so a bad signature throws
            // SignatureVerifyException and no RenewInfo is created; a signature string starting
            // with M is read as Base64, anything else as hex.
            X509Certificate signer = SVM.VerifySignature(certReqBuf, pkcsInformation);
            this.certReqBuf = certReqBuf;
            this.pkcsInformation = pkcsInformation;
            // The raw DER bytes are Base64-encoded into ASCII bytes and turned back into
            // characters, giving the certificate as one Base64 line without PEM header lines.
            this.origCert = new string(System.Text.Encoding.Default.GetChars(Org.BouncyCastle.Utilities.Encoders.Base64.Encode(signer.GetRawCertData())));
            // The serial number comes back as a hexadecimal string.
            this.origCertSerialNumber = signer.GetSerialNumberString();
        } 
        #endregion

        #region 属性

        private String origCertSerialNumber;
        private String origCert;
        private String pkcsInformation;
        private String certReqBuf;
        private String certReqBufType;
        private String certReqChallenge;
        private String certReqChallengeOld;
        private String certReqComment;
        private String certReqOverrideValidity;
        private String renewMode;
        private String passcode;


        public String OrigCertSerialNumber
        {
            get { return origCertSerialNumber; }
            set { this.origCertSerialNumber = value; }
        }


        public String OrigCert
        {
            get { return origCert; }
            set { this.origCert = value; }
        }


        public String PkcsInformation
        {
            get { return pkcsInformation; }
            set { this.pkcsInformation = value; }
        }


        public String CertReqBuf
        {
            get { return certReqBuf; }
            set { this.certReqBuf = value; }
        }


        public String CertReqBufType
        {
            get { return certReqBufType; }
            set { this.certReqBufType = value; }
        }


        public String CertReqChallenge
        {
            get { return certReqChallenge; }
            set { this.certReqChallenge = value; }
        }


        public String CertReqChallengeOld
        {
            get { return certReqChallengeOld; }
            set { this.certReqChallengeOld = value; }
        }


        public String CertReqComment
        {
            get { return certReqComment; }
            set { this.certReqComment = value; }
        }


        public String CertReqOverrideValidity
        {
            get { return certReqOverrideValidity; }
            set { this.certReqOverrideValidity = value; }
        }


        public String RenewMode
        {
            get { return renewMode; }
            set { this.renewMode = value; }
        }


        public String Passcode
        {
            get { return passcode; }
            set { this.passcode = value; }
        }

        #endregion
    }


}
