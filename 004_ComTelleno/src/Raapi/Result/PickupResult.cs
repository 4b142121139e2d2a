/*
 * Holds the certificate data returned by a pickup operation: issuer and subject names and hashes,
 * serial number, signed buffers and several key-management request and reply strings. The string
 * members are plain properties. The dates are nullable and reached through Get/Set method pairs.
 * Each date can be set either as a DateTime or as text, which DateUtils.ParseDateLongFormat
 * converts. A date that was never set reads as null, so callers must check HasValue before use.
 */
using System;
using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Result {
	using DateTime = System.DateTime;

	public class PickupResult : OperationResult{

        /// <summary>
        /// Null until one of the SetCertApproveDate overloads is called.
        /// </summary>
        private DateTime? certApproveDate;
        private String certIssuerDN;
        private String certIssuerHashMD5;
        private String certSubjectDN;
        private String certSubjectHashMD5;
        private DateTime? certNotBefore;
        private DateTime? certNotAfter;
        private DateTime? certReqDate;
        private String certSerialNumber;
        private String certSignBuf;
        private String certSignBufP7;
        private DateTime? certSignDate;
        private String certKmcReq2;
        private String certKmcRep1;
        private String certKmcRep2;
        private String certKmcRep3;

        //实际上是不需要这个元素的，不过后来加上去了，因此不必赋值。
        private String kmcCertSerialNumber;

        public String KmcCertSerialNumber
        {
            get { return kmcCertSerialNumber; }
            set { kmcCertSerialNumber = value; }
        }

        public String CertKmcReq2
        {
            get{return certKmcReq2;}
            set{certKmcReq2 = value;}
        }

        public String CertKmcRep1
        {
            get { return certKmcRep1; }
            set { certKmcRep1 = value; }
        }

        public String CertKmcRep2
        {
            get { return certKmcRep2; }
            set { certKmcRep2 = value; }
        }

        public String CertKmcRep3
        {
            get { return certKmcRep3; }
            set { certKmcRep3 = value; }
        }

        public String CertIssuerDN {
			get {
                return certIssuerDN;
            }
			set {
				certIssuerDN = value;
            }
        }
        public String CertIssuerHashMD5
        {
			get {
                return certIssuerHashMD5;
            }
			set {
				certIssuerHashMD5 = value;
            }
        }
        public String CertSerialNumber
        {
			get {
                return certSerialNumber;
            }
			set {
				certSerialNumber = value;
            }
        }
        public String CertSignBuf
        {
			get {
                return certSignBuf;
            }
			set {
				certSignBuf = value;
            }
        }
        public String CertSignBufP7
        {
			get {
                return certSignBufP7;
            }
			set {
				certSignBufP7 = value;
            }
        }
        public String CertSubjectDN
        {
			get {
                return certSubjectDN;
            }
			set {
				certSubjectDN = value;
            }
        }
        public String CertSubjectHashMD5
        {
			get {
                return certSubjectHashMD5;
            }
			set {
				certSubjectHashMD5 = value;
            }
        }
        /// <summary>
        /// Null when no approval date was set.
        /// </summary>
        public DateTime? GetCertApproveDate()
        {
            return certApproveDate;
        }

		public void SetCertApproveDate (DateTime certApproveDate) {
			this.certApproveDate = certApproveDate;
		}

		/// <summary>
		/// The text is parsed immediately, so any format error surfaces here rather than at read
		/// time.
		/// </summary>
		public void SetCertApproveDate (String certApproveDate) {
			this.certApproveDate
                = DateUtils.ParseDateLongFormat(certApproveDate);
		}

        /// <summary>
        /// End of the validity period; null when never set.
        /// </summary>
        public DateTime? GetCertNotAfter()
        {
            return certNotAfter;
        }

		public void SetCertNotAfter (DateTime certNotAfter) {
			this.certNotAfter = certNotAfter;
		}

		/// <summary>
		/// Same parsing path as the other text date setters.
		/// </summary>
		public void SetCertNotAfter (String certNotAfter) {
			this.certNotAfter
                = DateUtils.ParseDateLongFormat(certNotAfter);
		}

        /// <summary>
        /// Start of the validity period; null when never set.
        /// </summary>
        public DateTime? GetCertNotBefore()
        {
            return certNotBefore;
        }

		public void SetCertNotBefore (DateTime certNotBefore) {
			this.certNotBefore = certNotBefore;
		}

		public void SetCertNotBefore (String certNotBefore) {
			this.certNotBefore
                = DateUtils.ParseDateLongFormat(certNotBefore);
		}

        /// <summary>
        /// Null when no request date was set.
        /// </summary>
        public DateTime? GetCertReqDate()
        {
            return certReqDate;
        }

		public void SetCertReqDate (DateTime certReqDate) {
			this.certReqDate = certReqDate;
		}

		public void SetCertReqDate (String certReqDate) {
			this.certReqDate
                = DateUtils.ParseDateLongFormat(certReqDate);
		}

        /// <summary>
        /// Null when no signing date was set.
        /// </summary>
        public DateTime? GetCertSignDate()
        {
            return certSignDate;
        }

		public void SetCertSignDate (DateTime certSignDate) {
			this.certSignDate = certSignDate;
		}

		/// <summary>
		/// Parsed with the same long-format parser as the other dates.
		/// </summary>
		public void SetCertSignDate (String certSignDate) {
			this.certSignDate
                = DateUtils.ParseDateLongFormat(certSignDate);
        }
    }
}
