/*
 * Six XML attribute kinds, numbered explicitly from 0 to 5.
 */
namespace Fly.Common.WorkFlow
{
    internal enum XmlNodeAttrType
    {
        AreaAttr = 0,
        TitleAttr = 1,
        IdAttr = 2,
        NodeAttr = 3,
        StateAttr = 4,
        OptAttr = 5
    }
}
