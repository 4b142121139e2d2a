namespace Com.Telleno.Cvm
{
    /// <summary>
    /// 证书状态
    /// </summary>
    public enum CertificateStatus
    {
        /// <summary>
        /// 证书验证客户端初始化失败
        /// </summary>
        CVM_INIT_ERROR = -1,
        /// <summary>
        /// 有效
        /// </summary>
        VALID = 0,
        /// <summary>
        /// 过期
        /// </summary>
        EXPIRED = 1,
        /// <summary>
        /// 已吊销
        /// </summary>
        REVOKED = 2,
        /// <summary>
        /// 无法找到颁发者
        /// </summary>
        UNKNOWN_ISSUER = 3,
        /// <summary>
        /// 颁发者非法
        /// </summary>
        ILLEGAL_ISSUER = 4,
        /// <summary>
        /// 无法从颁发者获取吊销列表
        /// </summary>
        CRL_UNAVAILABLE = 5,
        /// <summary>
        /// 已过期和吊销
        /// </summary>
        REVOKED_AND_EXPIRED = 6,
        /// <summary>
        /// 未知状态
        /// </summary>
        UNKNOWN_STATUS = 7,

        /// <summary>
        /// 机构不匹配
        /// </summary>
        ACCOUNT_MISMATCH = 8
    }
}
