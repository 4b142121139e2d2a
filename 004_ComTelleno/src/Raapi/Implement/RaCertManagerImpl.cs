/*
 * Runs certificate operations against a pool of RA service URLs: enrolling, picking up, querying,
 * revoking and renewing end-entity certificates, and downloading the CA certificate and CRL. Each
 * certificate operation first checks that an account hash is set and that any inputs it needs are
 * present, and returns an A002 result with a message if not. It then fills a NameValueCollection
 * with protocol keys, gets a connection from GetRaConnection and sends a Request. It copies the
 * response keys into a typed result object through the Set...Character helpers or GetCertInfo. The
 * account hash, the timeout and the service list are instance state shared by every call, so
 * SetAccountHash and at least one registered service must come before any operation. A connection
 * lasts for one operation and is closed in a finally block, and an IOException during the exchange
 * becomes return code 1 instead of propagating.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Collections;
using log4net;
using Com.Telleno.Raapi;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Raapi.Result;
using Com.Telleno.Raapi.Exception;
using Com.Telleno.Raapi.Enumeration;
using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Implement
{
	public class RaCertManagerImpl : RaCertManager
	{
		#region 字段属性
		private log4net.ILog log = log4net.LogManager.GetLogger(typeof(RaCertManagerImpl));
		/// <summary>
		/// Sent as the TIMEOUT string on most requests and passed to GetRaConnection; 30 until the
		/// TimeOut setter changes it.
		/// </summary>
		private int timeOut = 30; //默认连接超时
		/// <summary>
		/// Pool of RA URL strings. GetRaConnection draws from a clone, so a failed server stays in
		/// the pool for later calls.
		/// </summary>
		private ArrayList availableIcaServices = new ArrayList();
		/// <summary>
		/// Every certificate operation sends this as ACCOUNT_HASH and returns A002 without
		/// contacting a server while it is null.
		/// </summary>
		private string accountHash;
		/// <summary>
		/// Only the two-argument SetAccountHash sets these two fields. While both are null, the
		/// admin lookup filters by hash instead of by organization.
		/// </summary>
		private string accountOrg = null;
		private string accountOrgUnit = null;
		/// <summary>
		/// 设置所有请求的超时时间
		/// </summary>
		public int TimeOut {
			set {this.timeOut = value;}
		}
		/// <summary>
		/// The setter replaces the pool as a whole. The getter returns the live list, so adding to
		/// it changes which servers later GetRaConnection calls can pick.
		/// </summary>
		public ArrayList AvailableRaServices {
			set {this.availableIcaServices = value;}
			get {return this.availableIcaServices;}
		}

		/// <summary>
		/// Each read runs a new Query with template ra_SelectAdminByOOU, restricted to VALID
		/// admins. It returns the ADMIN_CERT_SERIALNUMBER from the response, or null when that key
		/// is absent or an IOException occurs.
		/// </summary>
		private string ValidAdminCertSerialNumber {
			get{
				SqlResult re = new SqlResult();
				string certSn = null;
				NameValueCollection reqList = new NameValueCollection();
				NameValueCollection outList = new NameValueCollection();
				reqList["OPERATION"] = "Query";
				reqList["SQL_TEMPLATE_FILENAME"] = "ra_SelectAdminByOOU";
				// Both fields must be null to query by hash; if only one is null, the organization
				// branch is still taken and sends that null value.
				if(this.accountOrg == null && this.accountOrgUnit == null) {
					//管理员组织和管理员部门为空时，按HASH查询
					reqList["ACCOUNT_HASH"] = this.accountHash;
				} else {
					//按设置的管理员组织和管理员部门查询
					reqList["ADMIN_ORGANIZATION"] = this.accountOrg;
					reqList["ADMIN_ORGUNIT"] = this.accountOrgUnit;
				}
				reqList["ADMIN_STATUS"] = "VALID";
				RaConnection icaCon = null;
				long retVal = 0;
				
				try {
					icaCon = GetRaConnection(this.timeOut);
					retVal = icaCon.Request(reqList, outList);
					re.SetReturnCode(retVal);
					if(retVal == 0) re.Success = true;
					certSn = outList.Get("ADMIN_CERT_SERIALNUMBER");
					// A response without the serial number gives null. The finally block still
					// closes the connection on this early return.
					if(certSn == null) {
						re.SetReturnCode ("A002");
						re.ExtMessage = "缺少必要参数:ADMIN_CERT_SERIALNUMBER";
						return null;
					}
				} catch (IOException) {
					re.SetReturnCode(1L);
					return null;
				} finally {
					if(icaCon != null) icaCon.Close();
				}
				// Only the path that found a serial number reaches this log line and the return.
				log.Debug(re.Message);
				return certSn;
			}
		}

		#endregion


		#region 方法属性
		public void AddRaService(string raHost, int raPort)
		{
			this.availableIcaServices.Add("ica://"+raHost+":"+raPort);
		}

		/// <summary>
		/// Stores the URL exactly as given, without checking its form.
		/// </summary>
		public void AddRaService(string icaUrl)
		{
			this.availableIcaServices.Add(icaUrl);
		}

		//MD5,USERORG+USERDEPARTMENT
		public string GetAccountHash()
		{
			return this.accountHash;
		}

		/// <summary>
		/// Sets only the hash. Organization fields from an earlier two-argument call stay in place
		/// and keep steering the admin lookup to the organization branch.
		/// </summary>
		public void SetAccountHash(string accountHash)
		{
			this.accountHash = accountHash;
		}

		/// <summary>
		/// The hash is the upper-cased MD5 text of organization followed by unit. For example,
		/// "OrgA" and "Unit1" hash the string "OrgAUnit1". In C#, concatenating with a null part
		/// simply drops that part.
		/// </summary>
		public void SetAccountHash(string organization, string organizationUnit)
		{
			this.accountOrg = organization;
			this.accountOrgUnit = organizationUnit;
			this.accountHash = CipherUtils.Md5(organization + organizationUnit).ToUpper();
		}

		//获取有效 ICA 连接
		public RaConnection GetRaConnection(int timeOut)
		{
			RaConnection raCon = null;
			//拷贝待检测列表
			ArrayList cloneCheckList = (ArrayList)this.availableIcaServices.Clone();
			int length = cloneCheckList.Count;
			//设置随机数种子
			Random rd = new Random();
			// The iterator clause removes entry i and refreshes length after every pass, including
			// after a continue, so each URL is tried once. For example, with three URLs and
			// rd.Next()%3 == 1, the second URL is tried. If it fails, it is removed, length
			// becomes 2, and the next pick comes from the two that remain.
			for(int i;cloneCheckList.Count > 0;cloneCheckList.RemoveAt(i), length = cloneCheckList.Count) {
				// Random.Next never returns a negative value, so the index stays between 0 and
				// length-1.
				i = Math.Abs(rd.Next()%length);
				string icaUrl = (string)cloneCheckList[i];
				try {
					raCon = RaFactory.GetConnection(icaUrl);
					// A null connection returned without an exception also falls through to
					// removal and the next candidate.
					if(raCon != null) {
						log.Debug("连接[" + icaUrl +"]成功");
						return raCon;
					}
				} catch (System.IO.IOException ioe) {
					log.Warn(ioe.Message +" [" + icaUrl + "]" );
					continue;
				} catch (System.Exception) {
					log.Warn("未知主机[" + icaUrl +"]");
					continue;
				}
			}
			throw new RaServiceUnavailable("没有有效的RA服务");
		}

		/// <summary>
		/// Skips both null and empty values and leaves any existing entry unchanged. Followed by
		/// IfNotExistThenAdd, it gives "use the caller's value, else a default"; for example, an
		/// empty KeyMode ends up as ENROLL.
		/// </summary>
		private void IfNotNullThenAdd(NameValueCollection nvc, string name, string val)
		{
			if(val != null && !"".Equals(val)) {
				nvc[name] = val;
			}
		}

		/// <summary>
		/// Get returns null both for a missing key and for a key that holds null, so either case
		/// receives the default.
		/// </summary>
		private void IfNotExistThenAdd(NameValueCollection nvc, string name, string val)
		{
			if(nvc.Get(name) == null)
				nvc[name] = val;
		}

		/// <summary>
		/// Maps each UserInfo field to its protocol key and leaves out null or empty ones. The
		/// serial number goes through CertUtils.GetICAValidSerialNumber before that check. The same
		/// mapping feeds both EnrollCert and the paged QueryCerts.
		/// </summary>
		private void AddUserInfoToProperties(UserInfo userInfo, NameValueCollection nvc)
		{
			//UserInfo
			IfNotNullThenAdd(nvc, "USER_ID", userInfo.UserIdString);
			IfNotNullThenAdd(nvc, "ACCOUNT_ID", userInfo.AccountIdString);
			IfNotNullThenAdd(nvc, "USER_ID_RANDOM", userInfo.UserIdRandom);
			IfNotNullThenAdd(nvc, "USER_NAME", userInfo.UserName);
			IfNotNullThenAdd(nvc, "USER_SURNAME",userInfo.UserSurName);
			IfNotNullThenAdd(nvc, "CERT_SERIALNUMBER",CertUtils.GetICAValidSerialNumber(userInfo.UserSerialNumber));
			IfNotNullThenAdd(nvc, "USER_EMAIL", userInfo.UserEmail);
			IfNotNullThenAdd(nvc, "USER_ORGANIZATION", userInfo.UserOrganization);
			IfNotNullThenAdd(nvc, "USER_ORGUNIT", userInfo.UserOrgUnit);
			IfNotNullThenAdd(nvc, "USER_COUNTRY", userInfo.UserCountry);
			IfNotNullThenAdd(nvc, "USER_STATE", userInfo.UserState);
			IfNotNullThenAdd(nvc, "USER_LOCALITY", userInfo.UserLocality);
			IfNotNullThenAdd(nvc, "USER_STREET", userInfo.UserStreet);
			IfNotNullThenAdd(nvc, "USER_DNS", userInfo.UserDns);
			IfNotNullThenAdd(nvc, "USER_IP", userInfo.UserIp);
			IfNotNullThenAdd(nvc, "USER_TITLE", userInfo.UserTitle);
			IfNotNullThenAdd(nvc, "USER_DESCRIPTION", userInfo.UserDescription);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD1", userInfo.UserAdditionalField1);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD2", userInfo.UserAdditionalField2);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD3", userInfo.UserAdditionalField3);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD4", userInfo.UserAdditionalField4);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD5", userInfo.UserAdditionalField5);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD6", userInfo.UserAdditionalField6);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD7", userInfo.UserAdditionalField7);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD8", userInfo.UserAdditionalField8);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD9", userInfo.UserAdditionalField9);
			IfNotNullThenAdd(nvc, "USER_ADDTIONAL_FIELD10", userInfo.UserAdditionalField10);

			//CertInfo
			IfNotNullThenAdd(nvc, "CERT_STATUS", userInfo.CertStatus);
			IfNotNullThenAdd(nvc, "CERT_NOTBEFORE", userInfo.CertNotBefore);
			IfNotNullThenAdd(nvc, "CERT_NOTAFTER", userInfo.CertNotAfter);
			IfNotNullThenAdd(nvc, "CERT_REQ_OVERRIDE_VALIDITY", userInfo.CertReqOverrideValidity);
			IfNotNullThenAdd(nvc, "CERT_REQ_BUF", userInfo.CertReqBuffer);
			IfNotNullThenAdd(nvc, "CERT_REQ_CHALLENGE", userInfo.CertReqChallenge);
			IfNotNullThenAdd(nvc, "CERT_REQ_COMMENT", userInfo.CertReqComment);
			IfNotNullThenAdd(nvc, "CERT_KMC_REQ2", userInfo.CertKmcReq2);
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure is returned: hash, then name, email
		/// and challenge (each must be non-empty), then KeyMode. The return type varies. An
		/// EnrollResult comes back for a pending or failed request, but a PickupResult comes back
		/// when the certificate is issued at once, so callers must check the runtime type.
		/// </summary>
		public OperationResult EnrollCert(UserInfo userInfo)
		{
			EnrollResult re = new EnrollResult();
			if(accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}

			if(userInfo.UserName == null || "".Equals(userInfo.UserName)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:USER_NAME（CommonName）";
				return re;
			}

			if(userInfo.UserEmail == null || "".Equals(userInfo.UserEmail)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:USER_EMAIL";
				return re;
			}

			if(userInfo.CertReqChallenge == null || "".Equals(userInfo.CertReqChallenge)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:CERT_REQ_CHALLENGE";
				return re;
			}
			// A null KeyMode skips this block, and the request later defaults KEYMODE to ENROLL.
			// An empty string is not null, so it falls to the final else and is rejected.
			if(userInfo.KeyMode != null) {
				if("ENROLL".Equals(userInfo.KeyMode)) {
					if(userInfo.CertReqBuffer == null) {
						re.SetReturnCode("A002");
						re.ExtMessage = "缺少必要参数:CERT_REQ_BUF";
						return re;
					} 
				} else if("DOWNLOAD".Equals(userInfo.KeyMode)) {
					if(userInfo.CertReqBuffer != null) {
						log.Debug("DOWNLOAD模式私钥在获取时产生，CERT_REQ_BUF被置为null");
						// This changes the caller's UserInfo object, and the cleared buffer stays
						// cleared after the call returns.
						userInfo.CertReqBuffer = null;
					}
				} else {
					re.SetReturnCode("A002");
					re.ExtMessage = "参数设置错误：KEYMODE只能取值为ENROLL或DOWNLOAD";
					return re;
				}
			}

			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			// User fields are written first, then the fixed protocol keys, which are set
			// explicitly afterwards.
			AddUserInfoToProperties(userInfo, reqList);

			if(userInfo.Passcode != null && !"".Equals(userInfo.Passcode)) {
				reqList["PASSCODE"] = userInfo.Passcode;
			}
			if(userInfo.PasscodeEx != null && !"".Equals(userInfo.PasscodeEx)) {
				reqList["PASSCODEEX"] = userInfo.PasscodeEx;
			}
			reqList["OPERATION"] = "EEEnroll";
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			reqList["ACCOUNT_HASH"] = accountHash;
			reqList["CERT_REQ_BUF_TYPE"] = "PKCS10";
			IfNotNullThenAdd(reqList, "KEYMODE", userInfo.KeyMode);
			// Provides ENROLL whenever the previous line added nothing.
			IfNotExistThenAdd(reqList, "KEYMODE", "ENROLL");

			RaConnection pkiCon = null;
			long retVal = 0;
			try {
				pkiCon = GetRaConnection(timeOut);
				retVal = pkiCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				// A115 marks success with no certificate data. A return of 0 or A119 builds a
				// PickupResult carrying the certificate fields. Any other code returns the
				// EnrollResult with that code, and Success is not set here.
				if("A115".Equals(re.HexCode)) re.Success = true; //等待审核
				else if(retVal == 0 || "A119".Equals(re.HexCode)) {
					//A119 直接生成
					PickupResult pr = new PickupResult();
					pr.SetReturnCode(retVal);
					pr.Success = true;
					SetPickupResultCharacter(outList, pr);
					log.Debug(pr.Message);
					return pr;
				}
			} catch (IOException) {
				//连不到可用的服务
				re.SetReturnCode(1L);
			} finally {
				if(pkiCon != null) pkiCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}


		public PickupResult PickupCert(string certPin)
		{
			// With no challenge or buffer, the pickup runs in ENROLL mode.
			return PickupCert(certPin, null, null);
		}

		/// <summary>
		/// The mode comes from the challenge/buffer pair. Both empty gives ENROLL and both present
		/// gives DOWNLOAD. Exactly one present returns A002; for example, challenge "c" with a null
		/// buffer fails.
		/// </summary>
		public PickupResult PickupCert(string certPin, string certReqChallenge, string certReqBuf)
		{
			PickupResult re = new PickupResult();
			string mode = null;
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}

			if(certPin == null || "".Equals(certPin)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:CERT_PIN";
				return re;
			}

			if((certReqChallenge == null || "".Equals(certReqChallenge))
				&& (certReqBuf == null || "".Equals(certReqBuf))) {
				mode = "ENROLL";
			} else {
				if(certReqChallenge == null || "".Equals(certReqChallenge)
					|| certReqBuf == null || "".Equals(certReqBuf)) {
					re.SetReturnCode("A002");
					re.ExtMessage = "缺少必要参数:CERT_REQ_CHALLENGE或CERT_REQ_BUF";
					return re;
				}
				mode = "DOWNLOAD";
			}

			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			
			reqList["CERT_PIN"] = certPin;
			reqList["OPERATION"] = "EEPickup";
			reqList["ACCOUNT_HASH"] = accountHash;
			reqList["KEYMODE"] = mode;
			IfNotNullThenAdd(reqList, "CERT_REQ_CHALLENGE", certReqChallenge);
			IfNotNullThenAdd(reqList, "CERT_REQ_BUF", certReqBuf);
			// CERT_REQ_BUF_TYPE goes out only when a buffer was actually added, which happens only
			// in DOWNLOAD mode.
			if(ContainsKeySupport(reqList, "CERT_REQ_BUF")) {
				reqList["CERT_REQ_BUF_TYPE"] = "PKCS10";
			}
			reqList["TIMEOUT"] = Convert.ToString(timeOut);

			RaConnection icaCon = null;
			long retVal=0;
			
			try {
				icaCon = GetRaConnection(timeOut);
				retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				// Certificate fields are copied only on 0 or A119. Any other code is returned with
				// just the code set.
				if(retVal == 0 || "A119".Equals(re.HexCode)) {
					re.Success = true;
					SetPickupResultCharacter(outList, re);
				}
			} catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}

		/// <summary>
		/// With a template name, one query's first record is the answer. With a null template, a
		/// first query with caCheckCertAccount finds the USER_ID, and a second query with
		/// ra_UserCertDetail fetches the detail on the same connection.
		/// </summary>
		public QueryResult QueryCertBySerialNumber(string serialNumber, string sqlTemplateFileName)
		{
			QueryResult re = new QueryResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}
			if(serialNumber == null || "".Equals(serialNumber)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:CERT_SERIALNUMBER";
				return re;
			}
			// The normalized serial is used in both requests and in the not-found message.
			serialNumber = CertUtils.GetICAValidSerialNumber(serialNumber);
			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			reqList["OPERATION"] = "Query";
			IfNotNullThenAdd(reqList, "SQL_TEMPLATE_FILENAME", sqlTemplateFileName);
			// The template key always gets a value, even when the caller passed null.
			IfNotExistThenAdd(reqList, "SQL_TEMPLATE_FILENAME", "caCheckCertAccount");
			reqList["CERT_SERIALNUMBER"] = serialNumber;
			reqList["ACCOUNT_HASH"] = this.accountHash;
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			RaConnection icaCon = null;
			long retVal=0;
			try {
				icaCon = GetRaConnection(timeOut);
				retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				if(retVal == 0) {
					SetSqlResultCharacter(outList, re);
					//通过 CERT_SERIALNUMBER 查询到 USER_ID (和其他属性) ,然后通过USER_ID查询（需要连接和重新设置参数）
					string userStrId,recordCount;
					// Only a null template name triggers the follow-up query. A first response
					// with no USER_ID returns the not-found message with the first call's code.
					if(sqlTemplateFileName == null) {
						//sqlTemplateFileName = null;需要进一步查询USER_ID
						userStrId = outList.Get("USER_ID");
						if(userStrId == null) {
							re.ExtMessage = "没有找到序列号为"+serialNumber+"的数字证书";
							return re;
						}
						// Both collections are emptied so that keys from the first request and the
						// first response do not carry into the second exchange, which runs before
						// the finally block closes the connection.
						reqList.Clear();
						reqList["SQL_TEMPLATE_FILENAME"] = "ra_UserCertDetail";
						reqList["CERT_SERIALNUMBER"] = serialNumber;
						reqList["USER_ID"] = userStrId;
						reqList["OPERATION"] = "Query";
						reqList["ACCOUNT_HASH"] = this.accountHash;
						reqList["TIMEOUT"] = Convert.ToString(timeOut);
						outList.Clear();
						retVal = icaCon.Request(reqList, outList);
						re.SetReturnCode(retVal);
						if(retVal == 0) {
							SetSqlResultCharacter(outList, re);
							recordCount = outList.Get("SQL_RECORDS_COUNT");
							// A missing or zero SQL_RECORDS_COUNT gives the not-found message and
							// leaves Result unset. A positive count maps only the response's
							// top-level fields into one CertInfo and sets Total to 1.
							if (recordCount != null && int.Parse(recordCount) > 0) {
								re.Result = GetCertInfo(outList);
								re.Total = 1;
							} else {
								re.ExtMessage = "没有找到序列号为"+serialNumber+"的数字证书";
							}
						}
					} else {
						recordCount = outList.Get("SQL_RECORDS_COUNT");
						if (recordCount != null && int.Parse(recordCount) > 0) {
							re.Result = GetCertInfo(outList);
							re.Total = 1;
						} else {
							re.ExtMessage = "没有找到序列号为"+serialNumber+"的数字证书";
						}
					}
				}
			} catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;

		}

		/// <summary>
		/// Missing tags and template get the defaults USER_ID, USER_TOTAL and UserCertQueryAll.
		/// Filled UserInfo fields travel as extra request keys. Rows come back through the
		/// four-argument Request overload.
		/// </summary>
		public QueryResult QueryCerts(UserInfo userInfo, int pageIndex, int pageSize, 
						string sqlTemplateFileName, string nextResultTag, string totalTag)
		{
			QueryResult re = new QueryResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}
			NameValueCollection reqList = new NameValueCollection();
			ArrayList records = new ArrayList();
			IfNotNullThenAdd(reqList, "NEXT_RESULT_TAG", nextResultTag);
			IfNotExistThenAdd(reqList, "NEXT_RESULT_TAG", "USER_ID");
			IfNotNullThenAdd(reqList, "TOTAL_TAG", totalTag);
			IfNotExistThenAdd(reqList, "TOTAL_TAG", "USER_TOTAL");
			// Page numbers start at 1, and zero or negative values are treated as 1. For example,
			// pageIndex 3 with pageSize 20 gives startIndex 40, so the query asks for 20 rows from
			// index 40.
			if(!(pageIndex > 0)) pageIndex = 1;			
			int startIndex = (pageIndex -1) * pageSize;
			reqList["SQL_CONTINUE"] = "YES";
			reqList["SQL_RECORDS_INDEX"] = Convert.ToString(startIndex);
			reqList["SQL_WANTTOGET_RECORDS"] = Convert.ToString(pageSize);
			
			IfNotNullThenAdd(reqList, "SQL_TEMPLATE_FILENAME", sqlTemplateFileName);
			IfNotExistThenAdd(reqList, "SQL_TEMPLATE_FILENAME", "UserCertQueryAll");
			AddUserInfoToProperties(userInfo, reqList);
			
			reqList["OPERATION"] = "Query";
			reqList["ACCOUNT_HASH"] = accountHash;
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			RaConnection icaCon = null;
			long retVal=0;
			try {
				icaCon = GetRaConnection(timeOut);
				PipeInteger pi = new PipeInteger();
				NameValueCollection analyzerResult = new NameValueCollection();
				// This overload fills records with one NameValueCollection per row, pi with the
				// matching total, and analyzerResult with the SQL metadata read below.
				retVal = icaCon.Request(reqList, records, pi, analyzerResult);
				re.SetReturnCode(retVal);
				// The SQL metadata is copied even when retVal is non-zero.
				SetSqlResultCharacter(analyzerResult, re);
				if(retVal == 0) {
					ArrayList certInfos = new ArrayList();
					for(int i = 0; i<records.Count; i++) {
						NameValueCollection rr = (NameValueCollection)records[i];
						CertInfo certInfo = GetCertInfo(rr);
						certInfos.Add(certInfo);
					}
					re.PageSize = pageSize;
					// Total is the full matching count from pi, while Results holds only this
					// page's rows.
					re.Total = pi.Value;
					log.Debug("满足条件的记录一共有["+ pi.Value +"]条");
					re.Results = certInfos;
				}
			} catch (IOException ioe) {
				re.SetReturnCode(1L);
				log.Debug(ioe.StackTrace);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}

		/// <summary>
		/// CERT_REQ_CHALLENGE is sent exactly as given, even when null. A null reason becomes "Key
		/// compromise", but an empty reason is sent as empty.
		/// </summary>
		public RevokeResult RevokeCert(string serialNumber, string certReqChallenge, string certRevokeReason)
		{
			RevokeResult re = new RevokeResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}
			if(serialNumber == null || "".Equals(serialNumber)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:CERT_SERIALNUMBER";
				return re;
			}
			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			reqList["CERT_SERIALNUMBER"] = CertUtils.GetICAValidSerialNumber(serialNumber);
			reqList["OPERATION"] = "EERevoke";
			reqList["ACCOUNT_HASH"] = accountHash;
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			reqList["CERT_REQ_CHALLENGE"] = certReqChallenge;
			reqList["CERT_REVOKE_REASON"] = certRevokeReason != null ? certRevokeReason : "Key compromise";
			RaConnection icaCon = null;
			long retVal=0;
			try {
				icaCon = GetRaConnection(timeOut);
				retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				// On success, the revoke date, serial and reason are taken from the response.
				if(retVal == 0) {
					re.Success = true;
					re.CertRevokeDate = outList.Get("CERT_REVOKE_DATE");
					re.CertSerialNumber = outList.Get("CERT_SERIALNUMBER");
					re.CertRevokeReason = outList.Get("CERT_REVOKE_REASON");
				}
			} catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}
		
		/// <summary>
		/// Returns false for a null collection. Otherwise it looks for the exact key string in
		/// AllKeys through Array.IndexOf.
		/// </summary>
		public static bool ContainsKeySupport(NameValueCollection nvc, string key)
		{
			bool ret = false;
			if(nvc != null) {
				string[] s = nvc.AllKeys;
	 			ret = (Array.IndexOf(s, key)==-1?false:true);
			}
			return ret;
		}

		/// <summary>
		/// Copies pickup-related response keys into the result. A missing key yields null from Get,
		/// and dates go through the result's string setters.
		/// </summary>
		private void SetPickupResultCharacter(NameValueCollection in_nvc, PickupResult pickupResult)
		{
			pickupResult.SetCertApproveDate(in_nvc.Get("CERT_APPROVE_DATE"));
			pickupResult.CertIssuerDN = in_nvc.Get("CERT_ISSUER_DN");
			pickupResult.CertIssuerHashMD5 = in_nvc.Get("CERT_ISSUER_HASH_MD5");
			pickupResult.CertSubjectDN = in_nvc.Get("CERT_SUBJECT_DN");
			pickupResult.CertSubjectHashMD5 = in_nvc.Get("CERT_SUBJECT_HASH_MD5");
			pickupResult.SetCertNotBefore(in_nvc.Get("CERT_NOTBEFORE"));
			pickupResult.SetCertNotAfter(in_nvc.Get("CERT_NOTAFTER"));
			pickupResult.SetCertReqDate(in_nvc.Get("CERT_REQ_DATE"));
			pickupResult.CertSerialNumber = in_nvc.Get("CERT_SERIALNUMBER");
			pickupResult.CertSignBuf = in_nvc.Get("CERT_SIGN_BUF");
			pickupResult.CertSignBufP7 = in_nvc.Get("CERT_SIGN_BUF_P7");
			pickupResult.SetCertSignDate(in_nvc.Get("CERT_SIGN_DATE"));
			
			//KMC 字段
			pickupResult.CertKmcReq2 = in_nvc.Get("CERT_KMC_REQ2");
			pickupResult.CertKmcRep1 = in_nvc.Get("CERT_KMC_REP1");
			pickupResult.CertKmcRep2 = in_nvc.Get("CERT_KMC_REP2");
			pickupResult.CertKmcRep3 = in_nvc.Get("CERT_KMC_REP3");
			pickupResult.KmcCertSerialNumber =in_nvc.Get("CERT_SERIALNUMBER_KMC");
		}

		/// <summary>
		/// Copies the three SQL metadata values, which are left null when absent from the response.
		/// </summary>
		private void SetSqlResultCharacter(NameValueCollection sqlIn, SqlResult outSq)
		{
			outSq.SqlRecordsCount = sqlIn.Get("SQL_RECORDS_COUNT");
			outSq.SqlRecordsIndex = sqlIn.Get("SQL_RECORDS_INDEX");
			outSq.SqlScriptRuntime = sqlIn.Get("SQL_SCRIPT_RUNTIME");
		}

		/// <summary>
		/// Builds a CertInfo from one response or row collection. CertStatus may be rewritten to
		/// OVERDUE by the validity check below.
		/// </summary>
		private CertInfo GetCertInfo(NameValueCollection in_nvc)
		{
			CertInfo rr = new CertInfo();
			
			//UserInfo
			rr.UserStrId = in_nvc.Get("USER_ID");
			rr.AccountStrId = in_nvc.Get("ACCOUNT_ID");
			rr.UserIdRandom = in_nvc.Get("USER_ID_RANDOM");
			rr.UserName = in_nvc.Get("USER_NAME");
			rr.UserSurName = in_nvc.Get("USER_SURNAME");
			rr.UserSerialNumber = in_nvc.Get("USER_SERIALNUMBER");
			rr.UserEmail = in_nvc.Get("USER_EMAIL");
			rr.UserOrganization = in_nvc.Get("USER_ORGANIZATION");
			rr.UserOrgUnit = in_nvc.Get("USER_ORGUNIT");
			rr.UserCountry = in_nvc.Get("USER_COUNTRY");
			rr.UserState = in_nvc.Get("USER_STATE");
			rr.UserLocality = in_nvc.Get("USER_LOCALITY");
			rr.UserStreet = in_nvc.Get("USER_STREET");
			rr.UserDns = in_nvc.Get("USER_DNS");
			rr.UserIp = in_nvc.Get("USER_IP");
			rr.UserTitle = in_nvc.Get("USER_TITLE");
			rr.UserDescription = in_nvc.Get("USER_DESCRIPTION");
			rr.UserAdditionalField1 = in_nvc.Get("USER_ADDTIONAL_FIELD1");
			rr.UserAdditionalField2 = in_nvc.Get("USER_ADDTIONAL_FIELD2");
			rr.UserAdditionalField3 = in_nvc.Get("USER_ADDTIONAL_FIELD3");
			rr.UserAdditionalField4 = in_nvc.Get("USER_ADDTIONAL_FIELD4");
			rr.UserAdditionalField5 = in_nvc.Get("USER_ADDTIONAL_FIELD5");
			rr.UserAdditionalField6 = in_nvc.Get("USER_ADDTIONAL_FIELD6");
			rr.UserAdditionalField7 = in_nvc.Get("USER_ADDTIONAL_FIELD7");
			rr.UserAdditionalField8 = in_nvc.Get("USER_ADDTIONAL_FIELD8");
			rr.UserAdditionalField9 = in_nvc.Get("USER_ADDTIONAL_FIELD9");
			rr.UserAdditionalField10 = in_nvc.Get("USER_ADDTIONAL_FIELD10");
			
			//CertInfo
			rr.CertStrId = in_nvc.Get("CERT_ID");
			rr.CertIdRandom = in_nvc.Get("CERT_ID_RANDOM");
			rr.CertStatus = in_nvc.Get("CERT_STATUS");
			rr.CertReqDate = in_nvc.Get("CERT_REQ_DATE");
			rr.CertReqTransid = in_nvc.Get("CERT_REQ_TRANSID");
			rr.CertReqNonce = in_nvc.Get("CERT_REQ_NONCE");
			rr.CertReqBufType = in_nvc.Get("CERT_REQ_BUF_TYPE");
			rr.CertReqChallenge = in_nvc.Get("CERT_REQ_CHALLENGE");
			rr.CertReqComment = in_nvc.Get("CERT_REQ_COMMENT");
			rr.CertApproveDate = in_nvc.Get("CERT_APPROVE_DATE");
			rr.CertRejectDate = in_nvc.Get("CERT_REJECT_DATE");
			rr.CertSignDate = in_nvc.Get("CERT_SIGN_DATE");
			rr.CertSignBufP7 = in_nvc.Get("CERT_SIGN_BUF_P7");
			rr.CertSerialNumber = in_nvc.Get("CERT_SERIALNUMBER");
			rr.CertNotBefore = in_nvc.Get("CERT_NOTBEFORE");
			rr.CertNotAfter = in_nvc.Get("CERT_NOTAFTER");
			// This runs after CertStatus and the validity strings are assigned, because it reads
			// them. When both dates have values and the local time is before NotBefore or after
			// NotAfter, a VALID status is reported as OVERDUE. For example, a VALID certificate
			// whose NotAfter was yesterday becomes OVERDUE, while a REVOKED one keeps its status.
			if(rr.CertNotBeforeDate.HasValue && rr.CertNotAfterDate.HasValue) {
				DateTime now = System.DateTime.Now;
				if((now < rr.CertNotBeforeDate || now > rr.CertNotAfterDate)
					&& CertStatusEnum.VALID.ToString().Equals(rr.CertStatus)) {
					rr.CertStatus = CertStatusEnum.OVERDUE.ToString();
				}
			}
			rr.CertIssuerHashMd5 = in_nvc.Get("CERT_ISSUER_HASH_MD5");
			rr.CertIssuerDN = in_nvc.Get("CERT_ISSUER_DN");
			rr.CertSubjectHashMd5 = in_nvc.Get("CERT_SUBJECT_HASH_MD5");
			rr.CertSubjectDN = in_nvc.Get("CERT_SUBJECT_DN");
			rr.CertSuspendDate = in_nvc.Get("CERT_SUSPEND_DATE");
			rr.CertRevokeDate = in_nvc.Get("CERT_REVOKE_DATE");
			rr.CertRevokeReason = in_nvc.Get("CERT_REVOKE_REASON");
			rr.CertRenewalDate = in_nvc.Get("CERT_RENEWAL_DATE");
			rr.CertRenewalPrevStrId = in_nvc.Get("CERT_RENEWAL_PREV_ID");
			rr.SetCertRenewalNextId(in_nvc.Get("CERT_RENEWAL_NEXT_ID"));
			rr.CertReqOverrideValidity = in_nvc.Get("CERT_REQ_OVERRIDE_VALIDITY");
			rr.CertReqBuffer = in_nvc.Get("CERT_REQ_BUF");
			rr.CertSignBuf = in_nvc.Get("CERT_SIGN_BUF");
			rr.CertPin = in_nvc.Get("CERT_PIN");
			rr.CertType = in_nvc.Get("CERT_TYPE");
			rr.CertDeliverMode = in_nvc.Get("CERT_DELIVER_MODE");
			rr.CertApproveAdmin1 = in_nvc.Get("CERT_APPROVE_ADMIN1");
			rr.CertApproveAdmin2 = in_nvc.Get("CERT_APPROVE_ADMIN2");
			rr.CertRenewEmailDeliver = in_nvc.Get("CERT_RENEWEMAIL_DELIVER");
			rr.CertReqPublicKey = in_nvc.Get("CERT_REQ_PUBLICKEY");
			rr.CertReqPublicKeyHashMd5 = in_nvc.Get("CERT_REQ_PUBLICKEY_HASH_MD5");
			return rr;
		}

		/// <summary>
		/// Fetches the CA certificate. Its fields are filled only when the return code is 0.
		/// </summary>
		public DownLoadCAResult DownLoadCA()
		{
			DownLoadCAResult re = new DownLoadCAResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}
			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			reqList["OPERATION"] = "EEDownloadCA";
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			reqList["ACCOUNT_HASH"] = accountHash;
			RaConnection icaCon = null;
			long retVal=0;
			try {
				icaCon = GetRaConnection(timeOut);
				retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				if(retVal == 0) {
					SetDownLoadCAResultCharacter(outList, re);
				}
			} catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}

		/// <summary>
		/// Copies CA response keys into the result; dates go through the result's string setters.
		/// </summary>
		private void SetDownLoadCAResultCharacter(NameValueCollection in_nvc, DownLoadCAResult downloadCAResult)
		{
			downloadCAResult.CACertBufP7 = in_nvc.Get("CA_CERT_BUF_P7");
			downloadCAResult.CAName = in_nvc.Get("CA_NAME");
			downloadCAResult.CAOrganization = in_nvc.Get("CA_ORGANIZATION");
			downloadCAResult.CAOrgUnit = in_nvc.Get("CA_ORGUNIT");
			downloadCAResult.CASerialNumber = in_nvc.Get("CA_SERIALNUMBER");
			downloadCAResult.SetCANotBefore(in_nvc.Get("CA_NOT_BEFORE"));
			downloadCAResult.SetCANotAfter(in_nvc.Get("CA_NOT_AFTER"));
			downloadCAResult.CAIssuerHashMD5 = in_nvc.Get("CA_ISSUER_HASH_MD5");
			downloadCAResult.CAIssuerDN = in_nvc.Get("CA_ISSUER_DN");
			downloadCAResult.CASubjectHashMD5 = in_nvc.Get("CA_SUBJECT_HASH_MD5");
			downloadCAResult.CASubjectHashSHA1 = in_nvc.Get("CA_SUBJECT_HASH_SHA1");
			downloadCAResult.CACertBuf = in_nvc.Get("CA_CERT_BUF");
		}

		/// <summary>
		/// Fetches the current CRL. Its fields are filled only when the return code is 0.
		/// </summary>
		public DownLoadCRLResult DownLoadCRL()
		{
			DownLoadCRLResult re = new DownLoadCRLResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}
			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			reqList["OPERATION"] = "EEDownloadCRL";
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			reqList["ACCOUNT_HASH"] = accountHash;
			RaConnection icaCon = null;
			long retVal=0;
			try {
				icaCon = GetRaConnection(timeOut);
				retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode( retVal);
				if(retVal == 0) {
					SetDownLoadCRLResultCharacter(outList, re);
				}
			} catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}

		private void SetDownLoadCRLResultCharacter(NameValueCollection in_nvc, DownLoadCRLResult downloadCRLResult)
		{
			downloadCRLResult.CRLBuf = in_nvc.Get("CRL_BUF");
			downloadCRLResult.CAName = in_nvc.Get("CA_NAME");
			downloadCRLResult.CASerialNumber = in_nvc.Get("CA_SERIALNUMBER");
			downloadCRLResult.SetCRLLastUpdate(in_nvc.Get("CRL_LASTUPDATE"));
			downloadCRLResult.SetCRLNextUpdate(in_nvc.Get("CRL_NEXTUPDATE"));
			downloadCRLResult.CRLVersion = in_nvc.Get("CRL_VERSION");
			downloadCRLResult.RevokeIDEnd = in_nvc.Get("REVOKE_ID_END");
		}

		/// <summary>
		/// Checks the hash and the four required original-certificate inputs, and requires a
		/// non-null Passcode in PASSCODE mode. It sends EERenewal with RENEWMODE defaulting to
		/// MANUAL.
		/// </summary>
		public OperationResult RenewCert(RenewInfo renewInfo)
		{
			RenewResult re = new RenewResult();
			if(this.accountHash == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ACCOUNT_HASH";
				return re;
			}

			if(renewInfo.OrigCertSerialNumber == null || "".Equals(renewInfo.OrigCertSerialNumber)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ORIG_CERT_SERIALNUMBER";
				return re;
			}

			if(renewInfo.OrigCert == null || "".Equals(renewInfo.OrigCert)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:ORIG_CERT";
				return re;
			}

			if(renewInfo.PkcsInformation == null || "".Equals(renewInfo.PkcsInformation)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:PKCSINFORMATION";
				return re;
			}

			if(renewInfo.CertReqBuf == null || "".Equals(renewInfo.CertReqBuf)) {
				re.SetReturnCode("A002");
				re.ExtMessage = "缺少必要参数:CERT_REQ_BUF";
				return re;
			}

			// Only null is tested here, so an empty passcode passes, and IfNotNullThenAdd then
			// leaves PASSCODE out of the request.
			if("PASSCODE".Equals(renewInfo.RenewMode) && renewInfo.Passcode == null) {
				re.SetReturnCode("A002");
				re.ExtMessage = "PASSCODE更新模式缺少必要参数:PASSCODE";
				return re;
			}

			NameValueCollection reqList = new NameValueCollection();
			NameValueCollection outList = new NameValueCollection();
			IfNotNullThenAdd(reqList, "RENEWMODE", renewInfo.RenewMode);
			IfNotExistThenAdd(reqList, "RENEWMODE", "MANUAL");
			IfNotNullThenAdd(reqList, "PASSCODE", renewInfo.Passcode);
			IfNotNullThenAdd(reqList, "CERT_REQ_CHALLENGE", renewInfo.CertReqChallenge);
			IfNotNullThenAdd(reqList, "CERT_REQ_CHALLENGE_OLD", renewInfo.CertReqChallengeOld);
			// The original serial is normalized the same way as in the other serial-based
			// requests.
			reqList["ORIG_CERT_SERIALNUMBER"] = CertUtils.GetICAValidSerialNumber(renewInfo.OrigCertSerialNumber);
			reqList["ORIG_CERT"] = renewInfo.OrigCert;
			reqList["PKCSINFORMATION"] = renewInfo.PkcsInformation;
			reqList["CERT_REQ_BUF"] = renewInfo.CertReqBuf;
			reqList["CERT_REQ_BUF_TYPE"] = "PKCS10";
			reqList["OPERATION"] = "EERenewal";
			reqList["ACCOUNT_HASH"] = accountHash;
			IfNotNullThenAdd(reqList, "CERT_REQ_COMMENT", renewInfo.CertReqComment);
			IfNotNullThenAdd(reqList, "CERT_REQ_OVERRIDE_VALIDITY", renewInfo.CertReqOverrideValidity);
			reqList["TIMEOUT"] = Convert.ToString(timeOut);
			RaConnection icaCon = null;
			try {
				icaCon = GetRaConnection(this.timeOut);
				long retVal = icaCon.Request(reqList, outList);
				re.SetReturnCode(retVal);
				// Results follow the same rules as EnrollCert. A115 is pending success, 0 or A119
				// returns a PickupResult with the certificate, and other codes return the
				// RenewResult.
				if("A115".Equals(re.HexCode)) {
					re.Success = true;
				} else if(retVal == 0 || "A119".Equals(re.HexCode)) {
					PickupResult pickupResult = new PickupResult();
					pickupResult.SetReturnCode(retVal);
					pickupResult.Success = true;
					SetPickupResultCharacter(outList, pickupResult);
					log.Debug(pickupResult.Message);
					return pickupResult;
				}
			} 
			catch (IOException) {
				re.SetReturnCode(1L);
			} finally {
				if(icaCon != null) icaCon.Close();
			}
			log.Debug(re.Message);
			return re;
		}
		#endregion
	}
}
