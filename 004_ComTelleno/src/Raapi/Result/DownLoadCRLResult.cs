/*
 * Operation result that carries a downloaded CRL and details about it: the CRL data, the issuing
 * CA's name and serial number, the version, and its update times.
 */
using System;
using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Result
{
    public class DownLoadCRLResult : OperationResult
    {
        private String cRLBuf;
        private String cAName;
        private String cASerialNumber;
        /// <summary>
        /// A time that was never set stays at DateTime.MinValue, the default for a DateTime field.
        /// </summary>
        private DateTime cRLLastUpdate;
        private DateTime cRLNextUpdate;
        private String cRLVersion;
        private String revokeIDEnd;

        public String CASerialNumber
        {
            get { return cASerialNumber; }
            set { this.cASerialNumber = value; }
        }


        public String CRLBuf
        {
            get { return cRLBuf; }
            set { this.cRLBuf = value; }
        }


        public String CRLVersion
        {
            get { return cRLVersion; }
            set { this.cRLVersion = value; }
        }


        public String RevokeIDEnd
        {
            get { return revokeIDEnd; }
            set { this.revokeIDEnd = value; }
        }


        public String CAName
        {
            get { return cAName; }
            set { this.cAName = value; }
        }

        public DateTime GetCRLLastUpdate()
        {
            return cRLLastUpdate;
        }

        public void SetCRLLastUpdate(DateTime lastUpdate)
        {
            this.cRLLastUpdate = lastUpdate;
        }
        /// <summary>
        /// Takes a 14-character yyyyMMddHHmmss string; for a wrong length or unparsable text
        /// ParseDateLongFormat returns null, so reading Value throws InvalidOperationException and
        /// the old time stays in place.
        /// </summary>
        public void SetCRLLastUpdate(String lastUpdate)
        {
            this.cRLLastUpdate = DateUtils.ParseDateLongFormat(lastUpdate).Value;
        }

        public DateTime GetCRLNextUpdate()
        {
            return cRLNextUpdate;
        }

        public void SetCRLNextUpdate(DateTime nextUpdate)
        {
            this.cRLNextUpdate = nextUpdate;
        }
        /// <summary>
        /// Parses and fails in the same way as the string overload of SetCRLLastUpdate.
        /// </summary>
        public void SetCRLNextUpdate(String nextUpdate)
        {
            this.cRLNextUpdate = DateUtils.ParseDateLongFormat(nextUpdate).Value;
        }

    }
}
