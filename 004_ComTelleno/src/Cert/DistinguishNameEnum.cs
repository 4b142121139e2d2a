/*
 * Tells which distinguished name of a certificate is meant: subject or issuer.
 */
namespace Com.Telleno.Cert
{
    /// <summary>
    /// 表示证书DN的类别：颁发者或者使用者
    /// </summary>
    public enum DistinguishNameEnum
    {
        Subject = 0,
        Issuer = 1
    }

}
