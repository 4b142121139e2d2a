/*
 * Lifecycle states of a certificate, from a pending request through to revoked or overdue.
 */
namespace Com.Telleno.Raapi.Enumeration
{
    /// <summary>
    /// 证书状态
    /// </summary>
    public enum CertStatusEnum
    {
        PENDING,
        PICKUP,
        REJECT,
        VALID,
        REVOKE,
        OVERDUE
    }
}
