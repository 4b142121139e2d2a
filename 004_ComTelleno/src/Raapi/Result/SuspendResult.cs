/*
 * Operation result for a certificate suspension: serial number, suspension date and an SQL
 * template file name. The date is kept as plain text, unlike the parsed dates in PickupResult.
 */
using System;
using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Result {
	using DateTime = System.DateTime;

    /// <summary>
    /// 证书挂起返回结果
    /// </summary>
	public class SuspendResult : OperationResult {
        private String certSerialNumber;
        private String certSuspendDate;
        /// <summary>
        /// 网络型证书挂起返回结果
        /// </summary>
        private String sqlTemplateFileName;

        public String CertSuspendDate
        {
            get { return certSuspendDate; }
            set { certSuspendDate = value; }
        }

        public String CertSerialNumber
        {
            get { return certSerialNumber; }
            set { certSerialNumber = value; }
        }

        public String SqlTemplateFileName
        {
            get { return sqlTemplateFileName; }
            set { sqlTemplateFileName = value; }
        }
	}
}
