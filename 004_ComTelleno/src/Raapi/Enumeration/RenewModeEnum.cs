namespace Com.Telleno.Raapi.Enumeration
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order.
    /// </summary>
    public enum RenewModeEnum
    {
        APPROVE,//审核自动续期
        MANUAL,//手动续期
        PASSCODE,//口令续期
        AA//属性证书续期
    }
}
