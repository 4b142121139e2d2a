/*
 * Carries the result of a CA certificate download on top of the common OperationResult status. It
 * holds the CA's certificate buffers, name and organization parts, serial number, issuer and
 * subject DN and hashes, validity dates, and four KMC-related strings. String data is stored
 * exactly as assigned. The two validity dates are kept as DateTime and can be set either directly
 * or from text parsed by DateUtils.
 */
using System;
using Com.Telleno.Raapi.Result;

namespace Com.Telleno.Raapi.Result
{
   public class DownLoadCAResult : OperationResult
    {
        public string CACertBufP7
        {
            get { return cACertBufP7; }
            set { cACertBufP7 = value; }
        }
        public string CAName
        {
            get { return cAName; }
            set { cAName = value; }
        }
        public string CAOrganization
        {
            get { return cAOrganization; }
            set { cAOrganization = value; }
        }
        public string CAOrgUnit
        {
            get { return cAOrgUnit; }
            set { cAOrgUnit = value; }
        }
        public string CASerialNumber
        {
            get { return cASerialNumber; }
            set { cASerialNumber = value; }
        }
        /// <summary>
        /// Until one of the SetCANotBefore overloads runs, this returns default(DateTime), which is
        /// DateTime.MinValue, not null. GetCANotAfter behaves the same way.
        /// </summary>
        public DateTime GetCANotBefore()
        {
            return cANotBefore;
        }
        public void SetCANotBefore(DateTime notBefore)
        {
            cANotBefore = notBefore;
        }

        
        /// <summary>
        /// Parses the text with DateUtils.ParseDateLongFormat and takes .Value. If the parse yields
        /// no value, .Value throws InvalidOperationException before the assignment, and cANotBefore
        /// keeps its previous value.
        /// </summary>
        public void SetCANotBefore(String notBefore)
        {
            cANotBefore = Com.Telleno.Util.DateUtils.ParseDateLongFormat(notBefore).Value;
        }
        public DateTime GetCANotAfter()
        {
            return cANotAfter;
        }
        public void SetCANotAfter(DateTime notAfter)
        {
            cANotAfter = notAfter;
        }
        /// <summary>
        /// Same rule as the string SetCANotBefore: text that parses to null throws instead of
        /// clearing or changing cANotAfter.
        /// </summary>
        public void SetCANotAfter(String notAfter)
        {
            cANotAfter = Com.Telleno.Util.DateUtils.ParseDateLongFormat(notAfter).Value;
        }
        public string CAIssuerHashMD5
        {
            get { return cAIssuerHashMD5; }
            set { cAIssuerHashMD5 = value; }
        }
        public string CAIssuerDN
        {
            get { return cAIssuerDN; }
            set { cAIssuerDN = value; }
        }
        public string CASubjectHashMD5
        {
            get { return cASubjectHashMD5; }
            set { cASubjectHashMD5 = value; }
        }
        public string CASubjectHashSHA1
        {
            get { return cASubjectHashSHA1; }
            set { cASubjectHashSHA1 = value; }
        }

        public string CACertBuf
        {
            get { return cACertBuf; }
            set { cACertBuf = value; }
        }
        /// <summary>
        /// The KMC request and reply strings are stored and returned as given; nothing in this
        /// class decodes or checks them.
        /// </summary>
        public string CertKmcReq2
        {
            get { return certKmcReq2; }
            set { certKmcReq2 = value; }
        }
        public string CertKmcRep1
        {
            get { return certKmcRep1; }
            set { certKmcRep1 = value; }
        }
        public string CertKmcRep2
        {
            get { return certKmcRep2; }
            set { certKmcRep2 = value; }
        }

        public string CertKmcRep3
        {
            get { return certKmcRep3; }
            set { certKmcRep3 = value; }
        }

        //变量

        private String cACertBufP7;
        private String cAName;
        private String cAOrganization;
        private String cAOrgUnit;
        private String cASerialNumber;
        private DateTime cANotBefore;
        private DateTime cANotAfter;
        private String cAIssuerHashMD5;
        private String cAIssuerDN;
        private String cASubjectHashMD5;
        private String cASubjectHashSHA1;
        private String cACertBuf;

        private String certKmcReq2;
        private string certKmcRep1;
        private string certKmcRep2;
        private string certKmcRep3;
       
        
    }
}
