/*
 * Result of a certificate revocation: the serial number, the revocation date and reason kept as
 * strings, and the SQL template file name, alongside whatever OperationResult holds.
 */
using log4net;

namespace Com.Telleno.Raapi.Result
{
    public class RevokeResult : OperationResult
    {
        private string certSerialNumber;
        private string certRevokeDate;       
        private string certRevokeReason;	
        /// <summary>
        /// This holds only the template file name as a string. Nothing here loads or checks the
        /// file.
        /// </summary>
        private string sqlTemplateFileName;


        public string CertRevokeDate
        {
            set { certRevokeDate = value; }
            get { return certRevokeDate; }
        }

        public string CertRevokeReason
        {
            set { certRevokeReason = value; }
            get { return certRevokeReason; }
        }

        public string CertSerialNumber
        {
            set { certSerialNumber = value; }
            get { return certSerialNumber; }
        }

        public string SqlTemplateFileName
        {
            set { sqlTemplateFileName = value; }
            get { return sqlTemplateFileName; }
        }
    }
}
