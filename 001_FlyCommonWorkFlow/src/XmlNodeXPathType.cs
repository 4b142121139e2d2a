/*
 * Seven XML node kinds, numbered explicitly from 0 through 6, template through user.
 */
namespace Fly.Common.WorkFlow
{
    internal enum XmlNodeXPathType
    {
        TemplateNode = 0,
        ClassNode = 1,
        Node = 2,
        StateNode = 3,
        PathNode = 4,
        RoleNode = 5,
        UserNode = 6
    }
}
