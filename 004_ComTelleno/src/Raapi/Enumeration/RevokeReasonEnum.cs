/*
 * Revocation reasons with fixed values 0 through 8, so a cast to or from int gives the same code
 * for each reason.
 */
namespace Com.Telleno.Raapi.Enumeration
{
    /// <summary>
    /// 证书吊销原因
    /// </summary>
    public enum RevokeReasonEnum
    {
        unused = 0,
        keyCompromise = 1,
        cACompromise = 2,
        affiliationChanged = 3,
        auperseded = 4,
        cessationOfOperation = 5,
        certificateHold = 6,
        privilegeWithdrawn = 7,
        aACompromise = 8
    }
}
