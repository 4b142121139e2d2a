/*
 * Holds the registration-authority record for one user as plain mutable fields: subject name
 * parts, ten free-form extra fields, certificate-request data, validity dates and two approval
 * admins. CertInfo extends it with the issued certificate's identifiers, lifecycle dates and
 * renewal links. Most members are simple get/set pairs over string fields. The exceptions are a
 * few setters that ignore null, integer ids that also have string views and string setters that
 * swallow parse errors, and date properties that convert between DateTime and the stored string
 * through DateUtils. The objects share no state and apply no checks beyond these, so callers may
 * fill and read them in any order.
 */
using System;
using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Info
{
    public class UserInfo
    {
        private String passcodeEx;

        public String PasscodeEx
        {
            get { return passcodeEx; }
            set { passcodeEx = value; }
        }

        private String certReqBuffer;

        private String certReqChallenge;

        private String certReqOverrideValidity;

        private String certReqComment;

        private String certNotBefore;

        private String certNotAfter;

        private String certStatus;

        private String passcode;

        /// <summary>
        /// userId and accountId start at 0, which the matching *IdString getters report as null, so
        /// 0 works as the "not set" value for these ids.
        /// </summary>
        private int userId;
        private int accountId;
        private String userIdRandom;

        private String userName;
        private String userSurName;
        private String userSerialNumber;
        private String userEmail;
        private String userOrganization;
        private String userOrgUnit;
        private String userCountry;
        private String userState;
        private String userLocality;
        private String userStreet;
        private String userDns;
        private String userIp;
        private String userTitle;
        private String userDescription;
        /// <summary>
        /// Ten free-form extra fields, each exposed only through its own pass-through property;
        /// nothing in this class gives any of them a meaning or a format.
        /// </summary>
        private String userAdditionalField1;
        private String userAdditionalField2;
        private String userAdditionalField3;
        private String userAdditionalField4;
        private String userAdditionalField5;
        private String userAdditionalField6;
        private String userAdditionalField7;
        private String userAdditionalField8;
        private String userAdditionalField9;
        private String userAdditionalField10;
        private String keyMode;

        public String KeyMode
        {
            get { return keyMode; }
            set { keyMode = value; }
        }

        private String userApproveAdmin1;

        private String userApproveAdmin2;

        /**
         * 当前证书的申请人签发的零时数字KMC验证证书（KMC加解密密钥对）
         */
        private string certKmcReq2;

        public string CertKmcReq2
        {
            get { return certKmcReq2; }
            set { certKmcReq2 = value; }
        }

        public int AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }

        /// <summary>
        /// Returns the id as decimal text only when it is positive. 0 (the default) or any negative
        /// value gives null. For example, 42 gives "42" and -3 gives null.
        /// </summary>
        public String AccountIdString
        {
            get
            {
                if (accountId > 0) return Convert.ToString(accountId);
                else return null;
            }
        }

        /// <summary>
        /// Write-only string form of AccountId. Int32.Parse failures (null, "abc", or an
        /// out-of-range value such as "3000000000") are caught, and accountId keeps its previous
        /// value instead of being reset. Surrounding white space and a sign are accepted, so " -7 "
        /// stores -7, which AccountIdString then reports as null.
        /// </summary>
        public String AccountStrId
        {
            set
            {
                try
                {
                    accountId = Int32.Parse(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public String CertReqBuffer
        {
            get { return certReqBuffer; }
            set { certReqBuffer = value; }
        }

        public String CertReqChallenge
        {
            get { return certReqChallenge; }
            set { certReqChallenge = value; }
        }

        public String CertReqComment
        {
            get { return certReqComment; }
            set { certReqComment = value; }
        }

        public String CertReqOverrideValidity
        {
            get { return certReqOverrideValidity; }
            set { certReqOverrideValidity = value; }
        }

        public String UserAdditionalField1
        {
            get { return userAdditionalField1; }
            set { userAdditionalField1 = value; }
        }

        public String UserAdditionalField10
        {
            get { return userAdditionalField10; }
            set { userAdditionalField10 = value; }
        }

        public String UserAdditionalField2
        {
            get { return userAdditionalField2; }
            set { userAdditionalField2 = value; }
        }

        public String UserAdditionalField3
        {
            get { return userAdditionalField3; }
            set { userAdditionalField3 = value; }
        }

        public String UserAdditionalField4
        {
            get { return userAdditionalField4; }
            set { userAdditionalField4 = value; }
        }

        public String UserAdditionalField5
        {
            get { return userAdditionalField5; }
            set { userAdditionalField5 = value; }
        }

        public String UserAdditionalField6
        {
            get { return userAdditionalField6; }
            set { userAdditionalField6 = value; }
        }

        public String UserAdditionalField7
        {
            get { return userAdditionalField7; }
            set { userAdditionalField7 = value; }
        }

        public String UserAdditionalField8
        {
            get { return userAdditionalField8; }
            set { userAdditionalField8 = value; }
        }

        public String UserAdditionalField9
        {
            get { return userAdditionalField9; }
            set { userAdditionalField9 = value; }
        }

        public String UserCountry
        {
            get { return userCountry; }
            set { userCountry = value; }
        }

        public String UserDescription
        {
            get { return userDescription; }
            set { userDescription = value; }
        }

        public String UserDns
        {
            get { return userDns; }
            set { userDns = value; }
        }

        /// <summary>
        /// The setter ignores null, so once an email is stored it cannot be cleared by assigning
        /// null; an empty string is still stored.
        /// </summary>
        public String UserEmail
        {
            get { return userEmail; }
            set { if (value != null) userEmail = value; }
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// Follows the same positive-only rule as AccountIdString: the default 0 gives null, and 7
        /// gives "7".
        /// </summary>
        public String UserIdString
        {
            get
            {
                if (userId > 0) return Convert.ToString(userId);
                else return null;
            }
        }

        /// <summary>
        /// Write-only string form of UserId. A failed parse leaves userId unchanged, exactly as
        /// AccountStrId does for accountId.
        /// </summary>
        public String UserStrId
        {
            set
            {
                try
                {
                    userId = Int32.Parse(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public String UserIdRandom
        {
            get { return userIdRandom; }
            set { userIdRandom = value; }
        }

        public String UserIp
        {
            get { return userIp; }
            set { userIp = value; }
        }

        public String UserLocality
        {
            get { return userLocality; }
            set { userLocality = value; }
        }

        /// <summary>
        /// As with UserEmail, a null assignment is ignored, so a stored name survives later null
        /// writes.
        /// </summary>
        public String UserName
        {
            get { return userName; }
            set { if (value != null) userName = value; }
        }

        public String UserOrganization
        {
            get { return userOrganization; }
            set { userOrganization = value; }
        }

        public String UserOrgUnit
        {
            get { return userOrgUnit; }
            set { userOrgUnit = value; }
        }

        public String UserSerialNumber
        {
            get { return userSerialNumber; }
            set { userSerialNumber = value; }
        }

        public String UserState
        {
            get { return userState; }
            set { userState = value; }
        }

        public String UserStreet
        {
            get { return userStreet; }
            set { userStreet = value; }
        }

        public String UserSurName
        {
            get { return userSurName; }
            set { userSurName = value; }
        }

        public String UserTitle
        {
            get { return userTitle; }
            set { userTitle = value; }
        }

        public String CertNotAfter
        {
            get { return certNotAfter; }
            set { certNotAfter = value; }
        }

        /// <summary>
        /// The getter returns null when no string is stored; otherwise it returns what
        /// DateUtils.ParseDateLongFormat gives for the stored text. The setter stores the
        /// DateUtils.GetLongDateString text of the value, so CertNotAfter and this property always
        /// view the same field.
        /// </summary>
        public DateTime? CertNotAfterDate
        {
            get
            {
                if (certNotAfter != null) return DateUtils.ParseDateLongFormat(certNotAfter);
                else return null;
            }

            set
            {
                // A null value is skipped instead of clearing certNotAfter. Assigning null through
                // the CertNotAfter string property is the only way to reset it.
                if (value.HasValue)
                {
                    certNotAfter = DateUtils.GetLongDateString(value.Value);
                }
            }
        }

        public String CertNotBefore
        {
            get { return certNotBefore; }
            set { certNotBefore = value; }
        }

        /// <summary>
        /// Same conversion rules as CertNotAfterDate, applied to certNotBefore. Assigning null here
        /// also leaves the stored string untouched.
        /// </summary>
        public DateTime? CertNotBeforeDate
        {
            get
            {
                if (certNotBefore != null) return DateUtils.ParseDateLongFormat(certNotBefore);
                else return null;
            }

            set
            {
                if (value.HasValue)
                {
                    certNotBefore = DateUtils.GetLongDateString(value.Value);
                }
            }
        }

        public String Passcode
        {
            get { return passcode; }
            set { passcode = value; }
        }

        /// <summary>
        /// Null assignments are ignored, so a status, once set, can only be replaced by another
        /// non-null string.
        /// </summary>
        public String CertStatus
        {
            get { return certStatus; }
            set { if (value != null) certStatus = value; }
        }

        public String UserApproveAdmin1
        {
            get { return userApproveAdmin1; }
            set { userApproveAdmin1 = value; }
        }

        public String UserApproveAdmin2
        {
            get { return userApproveAdmin2; }
            set { userApproveAdmin2 = value; }
        }
    }

    /// <summary>
    /// Adds the issued certificate's state to the user record: id and random id, request and
    /// lifecycle dates (request, approve, reject, sign, suspend, revoke, renewal), DN and hash
    /// strings, signed buffers, and links to the previous and next certificate in a renewal chain.
    /// Each date is kept as a string, with a read-only *DateDate view parsed by DateUtils and a
    /// write-only *RawDate setter that formats a DateTime into the string.
    /// </summary>
    public class CertInfo : UserInfo
    {
        private int certId;

        private String certIdRandom;

        private string certReqDate;

        private string certReqTransid;

        private string certReqNonce;

        private string certReqBufType;

        private string certApproveDate;

        private string certRejectDate;

        private string certSignDate;

        private string certSignBufP7;

        private string certSerialNumber;

        private string certIssuerHashMd5;

        private string certIssuerDN;

        private string certSubjectHashMd5;

        private string certSubjectDN;

        private string certSuspendDate;

        private string certRevokeDate;

        private string certRevokeReason;

        private string certRenewalDate;

        private string certSignBuf;

        private string certPin;

        private string certType;

        private string certDeliverMode;

        private string certApproveAdmin1;

        private string certApproveAdmin2;

        private string certRenewEmailDeliver;

        private String certReqPublicKey;

        private String certReqPublicKeyHashMd5;

        /// <summary>
        /// The renewal links start at -1, unlike the other ids. Until a link is set, its int getter
        /// returns -1 and its *IdString getter returns null.
        /// </summary>
        private int certRenewalPrevId = -1;

        private int certRenewalNextId = -1;

        public String CertApproveAdmin1
        {
            get { return certApproveAdmin1; }
            set { certApproveAdmin1 = value; }
        }

        public String CertApproveAdmin2
        {
            get { return certApproveAdmin2; }
            set { certApproveAdmin2 = value; }
        }

        public String CertApproveDate
        {
            get { return certApproveDate; }
            set { certApproveDate = value; }
        }

        /// <summary>
        /// Read-only parsed view: null when certApproveDate is null, otherwise the DateUtils parse
        /// result. Write it through CertApproveDate or CertApproveRawDate.
        /// </summary>
        public DateTime? CertApproveDateDate
        {
            get
            {
                if (certApproveDate != null) return DateUtils.ParseDateLongFormat(certApproveDate);
                else return null;
            }
        }

        /// <summary>
        /// Write-only. It always overwrites certApproveDate with the DateUtils text for the given
        /// DateTime; there is no null case because DateTime is a value type.
        /// </summary>
        public DateTime CertApproveRawDate
        {
            set
            {
                certApproveDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertDeliverMode
        {
            get { return certDeliverMode; }
            set { certDeliverMode = value; }
        }

        public String CertIdRandom
        {
            get { return certIdRandom; }
            set { certIdRandom = value; }
        }

        public String CertIssuerDN
        {
            get { return certIssuerDN; }
            set { certIssuerDN = value; }
        }

        public String CertIssuerHashMd5
        {
            get { return certIssuerHashMd5; }
            set { certIssuerHashMd5 = value; }
        }

        public String CertPin
        {
            get { return certPin; }
            set { certPin = value; }
        }

        public String CertRejectDate
        {
            get { return certRejectDate; }
            set { certRejectDate = value; }
        }

        public DateTime? CertRejectDateDate
        {
            get
            {
                if (certRejectDate != null) return DateUtils.ParseDateLongFormat(certRejectDate);
                else return null;
            }
        }

        /// <summary>
        /// Write-only counterpart of CertRejectDateDate. It replaces certRejectDate with the
        /// formatted text on every assignment.
        /// </summary>
        public DateTime CertRejectRawDate
        {
            set
            {
                certRejectDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertRenewalDate
        {
            get { return certRenewalDate; }
            set { certRenewalDate = value; }
        }

        /// <summary>
        /// Parsed view of certReqDate, placed here among the renewal members. The matching writers
        /// are CertReqDate and CertReqRawDate.
        /// </summary>
        public DateTime? CertReqDateDate
        {
            get
            {
                if (certReqDate != null) return DateUtils.ParseDateLongFormat(certReqDate);
                else return null;
            }
        }

        public DateTime? CertRenewalDateDate
        {
            get
            {
                if (certRenewalDate != null) return DateUtils.ParseDateLongFormat(certRenewalDate);
                else return null;
            }
        }

        public DateTime CertRenewalRawDate
        {
            set
            {
                certRenewalDate = DateUtils.GetLongDateString(value);
            }
        }

        /// <summary>
        /// Uses the positive-only rule, so both the initial -1 and 0 give null. A link of 15 gives
        /// "15".
        /// </summary>
        public String CertRenewalNextIdString
        {
            get
            {
                if (certRenewalNextId > 0) return Convert.ToString(certRenewalNextId);
                else return null;
            }
        }

        /// <summary>
        /// Write-only int setter for the next renewal link. It stores any value unchecked; 0 or a
        /// negative value stored here later reads back as null from CertRenewalNextIdString.
        /// </summary>
        public int CertRenewalIntNextId
        {
            set
            {
                certRenewalNextId = value;
            }
        }

        public int CertRenewalPrevId
        {
            get { return certRenewalPrevId; }
            set { certRenewalPrevId = value; }
        }

        public String CertRenewalPrevIdString
        {
            get
            {
                if (certRenewalPrevId > 0) return Convert.ToString(certRenewalPrevId);
                else return null;
            }
        }

        /// <summary>
        /// A failed parse keeps the current value, which is still -1 if the link was never set. For
        /// example, "x" after construction leaves CertRenewalPrevId at -1.
        /// </summary>
        public String CertRenewalPrevStrId
        {
            set
            {
                try
                {
                    certRenewalPrevId = Int32.Parse(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public String CertRenewEmailDeliver
        {
            get { return certRenewEmailDeliver; }
            set { certRenewEmailDeliver = value; }
        }

        public String CertReqBufType
        {
            get { return certReqBufType; }
            set { certReqBufType = value; }
        }

        public String CertReqDate
        {
            get { return certReqDate; }
            set { certReqDate = value; }
        }

        public DateTime CertReqRawDate
        {
            set
            {
                certReqDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertReqNonce
        {
            get { return certReqNonce; }
            set { certReqNonce = value; }
        }

        public String CertReqPublicKey
        {
            get { return certReqPublicKey; }
            set { certReqPublicKey = value; }
        }

        public String CertReqPublicKeyHashMd5
        {
            get { return certReqPublicKeyHashMd5; }
            set { certReqPublicKeyHashMd5 = value; }
        }

        public String CertReqTransid
        {
            get { return certReqTransid; }
            set { certReqTransid = value; }
        }

        public String CertRevokeDate
        {
            get { return certRevokeDate; }
            set { certRevokeDate = value; }
        }

        public DateTime? CertRevokeDateDate
        {
            get { return DateUtils.ParseDateLongFormat(certRevokeDate); }
        }

        public DateTime CertRevokeRawDate
        {
            set
            {
                certRevokeDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertRevokeReason
        {
            get { return certRevokeReason; }
            set { certRevokeReason = value; }
        }

        public String CertSerialNumber
        {
            get { return certSerialNumber; }
            set { certSerialNumber = value; }
        }

        public String CertSignBuf
        {
            get { return certSignBuf; }
            set { certSignBuf = value; }
        }

        public String CertSignBufP7
        {
            get { return certSignBufP7; }
            set { certSignBufP7 = value; }
        }

        public String CertSignDate
        {
            get { return certSignDate; }
            set { certSignDate = value; }
        }

        public DateTime? CertSignDateDate
        {
            get
            {
                if (certSignDate != null) return DateUtils.ParseDateLongFormat(certSignDate);
                else return null;
            }
        }

        public DateTime CertSignRawDate
        {
            set
            {
                certSignDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertSubjectDN
        {
            get { return certSubjectDN; }
            set { certSubjectDN = value; }
        }

        public String CertSubjectHashMd5
        {
            get { return certSubjectHashMd5; }
            set { certSubjectHashMd5 = value; }
        }

        public String CertSuspendDate
        {
            get { return certSuspendDate; }
            set { certSuspendDate = value; }
        }

        public DateTime? CertSuspendDateDate
        {
            get
            {
                if (certSuspendDate != null) return DateUtils.ParseDateLongFormat(certSuspendDate);
                else return null;
            }
        }

        public DateTime CertSuspendRawDate
        {
            set
            {
                certSuspendDate = DateUtils.GetLongDateString(value);
            }
        }

        public String CertType
        {
            get { return certType; }
            set { certType = value; }
        }

        public int CertId
        {
            get { return certId; }
            set { certId = value; }
        }

        public String CertIdString
        {
            get
            {
                if (certId > 0) return Convert.ToString(certId);
                else return null;
            }
        }

        /// <summary>
        /// Write-only string form of CertId. Parse errors are swallowed, so certId stays at its
        /// previous value (0 if never set).
        /// </summary>
        public String CertStrId
        {
            set
            {
                try
                {
                    certId = Int32.Parse(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Read side of the next renewal link. It has no setter here; writes go through
        /// CertRenewalIntNextId or SetCertRenewalNextId.
        /// </summary>
        public int CertRenewalNextId
        {
            get { return certRenewalNextId; }
        }

        /// <summary>
        /// String setter for the next renewal link. "15" stores 15, while null, "x" or an
        /// out-of-range number is caught and leaves the old value, which is -1 if never set.
        /// </summary>
        public void SetCertRenewalNextId(String certRenewalNextId)
        {
            try
            {
                this.certRenewalNextId = Int32.Parse(certRenewalNextId);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
