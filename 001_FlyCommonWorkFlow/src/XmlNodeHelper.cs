/*
 * Maps workflow XML element and attribute kinds to fixed name strings. GetNodeXPath turns an
 * XmlNodeXPathType into a selection path and GetNodeAttr turns an XmlNodeAttrType into an
 * attribute name; both read the constants below and keep no state.
 */
namespace Fly.Common.WorkFlow
{
    class XmlNodeHelper
    {
        /// <summary>
        /// Only the template path starts at the document root; the other element names are relative
        /// XPath, so they select children of whatever node they are evaluated against.
        /// </summary>
        const string TEMPLATE_NODE = "/Templates/Template";
        const string CLASS_NODE = "Class";
        const string NODE = "Node";
        const string STATE_NODE = "State";
        const string PATH_NODE = "Path";
        const string ROLE_NODE = "Role";
        const string USER_NODE = "User";
        const string AREACODE_ATTR = "AreaCode";
        const string TITLE_ATTR = "Title";
        const string ID_ATTR = "Id";
        const string NODE_ATTR = "Node";
        /// <summary>
        /// Same text as NODE, but returned as an attribute name rather than an element path.
        /// </summary>
        const string STATE_ATTR = "State";
        const string OPT_ATTR = "Opt";

        /// <summary>
        /// 获取节点选择XPath
        /// </summary>
        public static string GetNodeXPath(XmlNodeXPathType type, params string[] args)
        {
            switch (type)
            {
                case XmlNodeXPathType.TemplateNode:
                    // No constant holds a {0}-style placeholder, so string.Format returns the
                    // constant unchanged whatever args contains; a null args array makes it throw
                    // ArgumentNullException.
                    return string.Format(XmlNodeHelper.TEMPLATE_NODE, args);
                case XmlNodeXPathType.ClassNode:
                    return string.Format(XmlNodeHelper.CLASS_NODE, args);
                case XmlNodeXPathType.Node:
                    return string.Format(XmlNodeHelper.NODE, args);
                case XmlNodeXPathType.StateNode:
                    return string.Format(XmlNodeHelper.STATE_NODE, args);
                case XmlNodeXPathType.PathNode:
                    return string.Format(XmlNodeHelper.PATH_NODE, args);
                case XmlNodeXPathType.RoleNode:
                    return string.Format(XmlNodeHelper.ROLE_NODE, args);
                case XmlNodeXPathType.UserNode:
                    return string.Format(XmlNodeHelper.USER_NODE, args);
            }
            // Any unmatched enum value yields an empty string instead of an exception.
            return string.Empty;
        }

        /// <summary>
        /// 获取节点属性名称
        /// </summary>
        public static string GetNodeAttr(XmlNodeAttrType type)
        {
            switch (type)
            {
                case XmlNodeAttrType.AreaAttr:
                    return XmlNodeHelper.AREACODE_ATTR;
                case XmlNodeAttrType.TitleAttr:
                    return XmlNodeHelper.TITLE_ATTR;
                case XmlNodeAttrType.IdAttr:
                    return XmlNodeHelper.ID_ATTR;
                case XmlNodeAttrType.NodeAttr:
                    return XmlNodeHelper.NODE_ATTR;
                case XmlNodeAttrType.StateAttr:
                    return XmlNodeHelper.STATE_ATTR;
                case XmlNodeAttrType.OptAttr:
                    return XmlNodeHelper.OPT_ATTR;
            }
            // Unmatched attribute types likewise give an empty name.
            return string.Empty;
        }
    }
}
