/*
 * Result of an unsuspend operation. It holds a certificate serial number, a date string and a SQL
 * template file name alongside the common status.
 */
using System;

namespace Com.Telleno.Raapi.Result
{
    public class UnSuspendResult : OperationResult
    {
        /// <summary>
        /// CertSuspendDate reads and writes the certUnSuspendDate field; this class has no separate
        /// suspend-date field.
        /// </summary>
        public string CertSuspendDate
        {
            get { return certUnSuspendDate; }
            set { certUnSuspendDate = value; }
        }
        public string CertSerialNumber
        {
            get { return certSerialNumber; }
            set { certSerialNumber = value; }
        }

        public string SqlTemplateFileName
        {
            get { return sqlTemplateFileName; }
            set { sqlTemplateFileName = value; }
        }
        private String certSerialNumber;
        private String certUnSuspendDate;

        private String sqlTemplateFileName;

    }
}
