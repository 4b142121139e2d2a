/*
 * An authorization entry with a string id and an integer type.
 */
namespace Fly.Common.WorkFlow.Entities
{
    /// <summary>
    /// 配置文件中Role与User元素对应的授权
    /// </summary>
    internal class User : IAuthorization
    {
        public string Id { get; set; }

        public int Type { get; set; }
    }
}
