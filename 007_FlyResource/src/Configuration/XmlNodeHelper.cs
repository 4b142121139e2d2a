namespace Fly.Resource.Configuration
{
    /// <summary>
    /// Names and paths expected in the resource file: a dataList root holding data elements with
    /// name and value attributes.
    /// </summary>
    internal class XmlNodeHelper
    {
        /// <summary>
        /// Data节点名
        /// </summary>
        internal const string DATA_NODE = "/dataList/data";

        /// <summary>
        /// 名称属性
        /// </summary>
        internal const string DATA_NAME_ATTR = "name";

        /// <summary>
        /// 值属性
        /// </summary>
        internal const string DATA_VALUE_ATTR = "value";
    }
}
