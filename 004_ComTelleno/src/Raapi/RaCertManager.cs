using System;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Raapi.Result;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Security;


namespace Com.Telleno.Raapi
{
    /// <summary>
    /// Client operations against an RA server. Each call returns an OperationResult or a dedicated
    /// result class.
    /// </summary>
    public interface RaCertManager
    {
        /// <summary>
        /// 添加RA服务器地址
        /// </summary>
        /// <param name="raHost"></param>
        /// <param name="raPort"></param>
        void AddRaService(String raHost, int raPort);


        /// <summary>
        /// Overload that takes a single URL instead of a host and port.
        /// </summary>
        void AddRaService(String icaUrl);

        /// <summary>
        /// 直接指定机构ID
        /// </summary>
        /// <param name="accountHash"></param>
        void SetAccountHash(String accountHash);

        /// <summary>
        /// 从CA根证书中根据机构代码和机构部门获取机构ID
        /// </summary>
        /// <param name="organization">机构代码，例如：1234567890</param>
        /// <param name="organizationUnit">机构部门，例如：测试一部</param>
        void SetAccountHash(String organization, String organizationUnit);

        /// <summary>
        /// 获得与RA服务器的连接
        /// </summary>
        /// <returns></returns>
        RaConnection GetRaConnection(int timeOut);

        /// <summary>
        /// 申请证书
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        OperationResult EnrollCert(UserInfo userInfo);

        /// <summary>
        /// 领取证书
        /// </summary>
        /// <param name="certPin"></param>
        /// <returns></returns>
        PickupResult PickupCert(String certPin);

        /// <summary>
        /// Overload that also passes the request challenge and the request buffer.
        /// </summary>
        PickupResult PickupCert(String certPin, String certReqChallenge, String certReqBuf);

        /// <summary>
        /// 续期
        /// </summary>
        /// <param name="renewInfo"></param>
        /// <returns></returns>
        OperationResult RenewCert(RenewInfo renewInfo);


        /// <summary>
        /// 吊销证书
        /// </summary>
        /// <param name="serialNumber">证书序列号</param>
        /// <param name="certReqChallenge">申请时的密码（申请证书时的）</param>
        /// <param name="certRevokeReason">吊销原因</param>
        /// <returns></returns>
        RevokeResult RevokeCert(String serialNumber, String certReqChallenge, String certRevokeReason);

        /// <summary>
        /// 根据序列号查询证书
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="sqlTemplateFileName"></param>
        /// <returns></returns>
        QueryResult QueryCertBySerialNumber(String serialNumber, String sqlTemplateFileName);

        /// <summary>
        /// Paged query; pageIndex and pageSize choose the page, and the SQL template file is passed
        /// through.
        /// </summary>
        QueryResult QueryCerts(Com.Telleno.Raapi.Info.UserInfo userInfo, int pageIndex, int pageSize, String sqlTemplateFileName, String nextResultTag, String totalTag);


        /// <summary>
        /// 获取CA证书
        /// </summary>
        /// <returns></returns>
        DownLoadCAResult DownLoadCA();


        /// <summary>
        /// 下载证书吊销列表
        /// </summary>
        /// <returns></returns>
        DownLoadCRLResult DownLoadCRL();
    }
}
