/*
 * Integer codes for protocol versions 1.0, 1.1 and 1.2, numbered 1 to 3.
 */
namespace Com.Telleno.Serviceframe
{
    /// <summary>
    /// 服务框架协议版本
    /// </summary>
    public class ServiceFrameProtocolVersion
    {
        public const int VERSION_1_0 = 1;
        public const int VERSION_1_1 = 2;
        public const int VERSION_1_2 = 3;
    }
}
