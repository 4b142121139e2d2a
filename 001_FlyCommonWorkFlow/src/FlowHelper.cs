/*
 * Loads a workflow definition from an XML file into a per-class, per-area cache of flat nodes,
 * then answers queries against it: the next flow code after an operation, status titles, grouped
 * status lists and progress views. Load parses the file into a template, class, node, state, path
 * and role/user tree through the GetEntities overloads. ConvertNodeList then flattens each class
 * into one Node per node/state pair, linked by NextId and PrevId edges, and stores the list in
 * _nodeList under "ClassId@AreaCode". Every query reads that shared static cache, and two of them
 * reopen the file saved in xmlPath, so Load must run before any of them. Flow codes are
 * comma-separated strings whose first entry is a finish marker ("1" when finished) and whose later
 * three-character segments are a pad digit, a node-id digit and a state digit; CreateNextCode
 * builds them and ClearUpFlowcode normalises them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Fly.Common.WorkFlow.Entities;

namespace Fly.Common.WorkFlow
{
    /// <summary>
    /// All working members are static and share the fields below; the singleton instance holds no
    /// state of its own.
    /// </summary>
    public class FlowHelper
    {
        /// <summary>
        /// 判断是否正在加载配置文件
        /// </summary>
        private static bool _isLoad = false;

        /// <summary>
        /// 节点集合
        /// </summary>
        private static Dictionary<string, List<Node>> _nodeList = new Dictionary<string, List<Node>>();

        /// <summary>
        /// 配置文件的路径
        /// </summary>
        private static string xmlPath = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        private FlowHelper() { }

        /// <summary>
        /// Created lazily by Instance; every field and method here is static, so the instance sees
        /// the same cache as any static call.
        /// </summary>
        private static FlowHelper _instance = null;

        /// <summary>
        /// Guards only the creation of _instance; loading and the queries take no lock.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// 工作流工具类单例
        /// </summary>
        public static FlowHelper Instance
        {
            // The first null check skips the lock once an instance exists; the second, inside the
            // lock, stops two threads that both saw null from each creating one.
            get
            {
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new FlowHelper();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// 加载配置文件到内存
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static List<FlowTemplate> LoadInternal(string filePath)
        {
            // Remembered so GetProcessingStatusByRoleID and GetClassIDListbyType can reopen the
            // same file with LINQ to XML; it is set before parsing, so a load that fails still
            // changes it.
            xmlPath = filePath;
            List<FlowTemplate> flowTemplateList = new List<FlowTemplate>();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while it is loaded.
            xmlDoc.XmlResolver = null;
            // A missing file or malformed XML throws here; the exception leaves LoadInternal, and
            // Load's finally block clears the loading flag.
            xmlDoc.Load(filePath);

            // Element names come from XmlNodeHelper here, while the LINQ readers further down use
            // literal names such as Template, Class and Role, so both must describe the same file
            // layout.
            XmlNodeList tplNodeList = xmlDoc.SelectNodes(XmlNodeHelper.GetNodeXPath(XmlNodeXPathType.TemplateNode));
            FlowTemplate flowTemplate;
            List<FlowInstance> instances;

            foreach (XmlNode tplNode in tplNodeList)
            {
                flowTemplate = new FlowTemplate();
                // A missing attribute makes the indexer return null and .Value throw, which aborts
                // the whole load rather than just this template.
                flowTemplate.AreaCode = tplNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.AreaAttr)].Value;
                flowTemplate.Title = tplNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.TitleAttr)].Value;

                instances = new List<FlowInstance>();
                // Fills instances with one FlowInstance per class element below this template; the
                // overloads recurse down through nodes and states to paths.
                GetEntities(tplNode, instances);
                flowTemplate.Instances = instances;

                flowTemplateList.Add(flowTemplate);
            }

            return flowTemplateList;
        }

        /// <summary>
        /// 获取配置文件实体
        /// </summary>
        /// <param name="templateNode"></param>
        /// <param name="instances"></param>
        private static void GetEntities(XmlNode templateNode, List<FlowInstance> instances)
        {
            // Each class element becomes a FlowInstance whose fresh Guid is handed down as the
            // root id (Rid) of every node, state and path beneath it.
            XmlNodeList classList = templateNode.SelectNodes(XmlNodeHelper.GetNodeXPath(XmlNodeXPathType.ClassNode));
            Guid guid;
            FlowInstance instance;
            List<FlowNode> nodes;
            foreach (XmlNode classNode in classList)
            {
                // Guids are generated on every load, so the Uids of the same file differ between
                // loads and can't serve as stable keys outside the process.
                guid = Guid.NewGuid();
                instance = new FlowInstance();
                instance.Uid = guid;
                instance.Title = classNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.TitleAttr)].Value;
                // ClassId is the first half of the "ClassId@AreaCode" key that ConvertNodeList
                // builds and every query rebuilds.
                instance.ClassId = classNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.IdAttr)].Value;

                nodes = new List<FlowNode>();
                GetEntities(classNode, guid, nodes);
                instance.Nodes = nodes;

                instances.Add(instance);
            }
        }

        /// <summary>
        /// 获取配置文件实体
        /// </summary>
        /// <param name="classNode"></param>
        /// <param name="instanceGuid"></param>
        /// <param name="nodes"></param>
        private static void GetEntities(XmlNode classNode, Guid instanceGuid, List<FlowNode> nodes)
        {
            XmlNodeList nodeList = classNode.SelectNodes(XmlNodeHelper.GetNodeXPath(XmlNodeXPathType.Node));
            Guid guid;
            FlowNode node;
            List<FlowNodeState> states;
            foreach (XmlNode xmlNode in nodeList)
            {
                guid = Guid.NewGuid();
                node = new FlowNode();
                node.Uid = guid;
                // A node's Pid and Rid both point at its class instance, because that instance is
                // its direct parent as well as its root.
                node.Pid = instanceGuid;
                node.Rid = instanceGuid;
                node.Title = xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.TitleAttr)].Value;
                // int.Parse throws FormatException on a non-numeric Id and aborts the load; the
                // parsed NodeId is what path targets are matched against later.
                node.NodeId = int.Parse(xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.IdAttr)].Value);

                states = new List<FlowNodeState>();
                GetEntities(instanceGuid, xmlNode, guid, states);
                node.States = states;

                nodes.Add(node);
            }
        }

        /// <summary>
        /// 获取配置文件实体
        /// </summary>
        /// <param name="instanceGuid"></param>
        /// <param name="node"></param>
        /// <param name="nodeGuid"></param>
        /// <param name="states"></param>
        private static void GetEntities(Guid instanceGuid, XmlNode node, Guid nodeGuid, List<FlowNodeState> states)
        {

            XmlNodeList stateList = node.SelectNodes(XmlNodeHelper.GetNodeXPath(XmlNodeXPathType.StateNode));
            Guid guid;
            FlowNodeState state;
            List<FlowNodePath> paths;
            foreach (XmlNode xmlNode in stateList)
            {
                guid = Guid.NewGuid();
                state = new FlowNodeState();
                state.Uid = guid;
                // States hang off their node (Pid) and share the instance root (Rid); the state's
                // Uid later becomes the Uid of the flat Node built for this node/state pair.
                state.Pid = nodeGuid;
                state.Rid = instanceGuid;
                state.Title = xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.TitleAttr)].Value;
                // StateId together with the node's NodeId identifies one flat node, so the pair is
                // what paths and flow codes refer to.
                state.StateId = int.Parse(xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.IdAttr)].Value);

                paths = new List<FlowNodePath>();
                GetEntities(instanceGuid, xmlNode, guid, paths);
                state.NodePaths = paths;

                states.Add(state);
            }
        }

        /// <summary>
        /// 获取配置文件实体
        /// </summary>
        /// <param name="instanceGuid"></param>
        /// <param name="stateNode"></param>
        /// <param name="stateGuid"></param>
        /// <param name="paths"></param>
        private static void GetEntities(Guid instanceGuid, XmlNode stateNode, Guid stateGuid, List<FlowNodePath> paths)
        {
            XmlNodeList pathList = stateNode.SelectNodes(XmlNodeHelper.GetNodeXPath(XmlNodeXPathType.PathNode));
            Guid guid;
            FlowNodePath path;
            List<IAuthorization> auths;
            foreach (XmlNode xmlNode in pathList)
            {
                guid = Guid.NewGuid();
                path = new FlowNodePath();
                path.Uid = guid;
                path.Pid = stateGuid;
                path.Rid = instanceGuid;
                // A path names its target by NodeId and StateId rather than by Guid;
                // ConvertNodeList resolves the pair to a flat node and drops paths whose pair
                // matches none.
                path.NodeId = int.Parse(xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.NodeAttr)].Value);
                path.StateId = int.Parse(xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.StateAttr)].Value);
                // The enum cast accepts any integer, so an Opt value outside OptType's members
                // still loads as that number.
                path.OptType = (OptType)int.Parse(xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.OptAttr)].Value);

                auths = new List<IAuthorization>();
                // Role and User entries are both stored as User objects in one list; Type tells
                // them apart (0 for a Role, 1 for a User), as GetNextNode reads it.
                GetEntities(xmlNode, XmlNodeXPathType.RoleNode, auths);
                GetEntities(xmlNode, XmlNodeXPathType.UserNode, auths);
                path.Authorizations = auths;

                paths.Add(path);
            }
        }

        /// <summary>
        /// 获取配置文件实体
        /// </summary>
        /// <param name="pathNode"></param>
        /// <param name="xpathType"></param>
        /// <param name="authorization"></param>
        private static void GetEntities(XmlNode pathNode, XmlNodeXPathType xpathType, List<IAuthorization> authorization)
        {
            // Role and user elements share this loader; only the xpathType argument decides which
            // element is selected and which Type value is stored.
            XmlNodeList authorizationList = pathNode.SelectNodes(XmlNodeHelper.GetNodeXPath(xpathType));
            IAuthorization user;
            foreach (XmlNode xmlNode in authorizationList)
            {
                user = new User();
                user.Id = xmlNode.Attributes[XmlNodeHelper.GetNodeAttr(XmlNodeAttrType.IdAttr)].Value;
                user.Type = xpathType == XmlNodeXPathType.UserNode ? 1 : 0;
                authorization.Add(user);
            }
        }

        /// <summary>
        /// 将配置文件中的节点转换为工作流节点 方便使用Linq查询
        /// </summary>
        /// <param name="templates"></param>
        private static void ConvertNodeList(List<FlowTemplate> templates)
        {
            string mapKey;
            List<Node> flatNodes;
            // Works in two passes per instance: first one flat Node per node/state pair, then the
            // edges between them, because a path may name a pair that appears later in the file.
            foreach (FlowTemplate tpl in templates)
            {
                if (tpl == null) continue;

                foreach (FlowInstance instance in tpl.Instances)
                {
                    if (instance == null) continue;
                    // Example key: class "A1" in area "01" gives "A1@01"; queries rebuild the same
                    // string from their arguments.
                    mapKey = instance.ClassId + "@" + tpl.AreaCode;
                    // Removing an existing entry first means a reload replaces a class's flow, and
                    // a later class with the same ClassId and AreaCode replaces an earlier one;
                    // keys missing from a newly loaded file survive from earlier loads because the
                    // dictionary is never cleared.
                    if (_nodeList.ContainsKey(mapKey))
                    {
                        _nodeList.Remove(mapKey);
                    }
                    flatNodes = new List<Node>();
                    Node flatNode;
                    foreach (FlowNode node in instance.Nodes)
                    {
                        foreach (FlowNodeState state in node.States)
                        {
                            // A node with states 1 and 9 yields two Nodes, (NodeId, 1) and
                            // (NodeId, 9), each titled with the node title followed by the state
                            // title and carrying that state's Uid.
                            flatNode = new Node();
                            flatNode.State = state.StateId;
                            flatNode.Uid = state.Uid;
                            flatNode.NodeId = node.NodeId;
                            flatNode.Title = node.Title + state.Title;
                            flatNodes.Add(flatNode);
                        }
                    }
                    // Edges are built only when the instance produced at least one flat node; an
                    // instance with none is still stored below as an empty list.
                    if (flatNodes != null && flatNodes.Count > 0)
                    {
                        Node curNode;
                        foreach (FlowNode node in instance.Nodes)
                        {
                            foreach (FlowNodeState state in node.States)
                            {
                                // When two states share the same node/state pair, FirstOrDefault
                                // resolves to the first one, so all edges attach to it.
                                curNode = flatNodes.Where(l => l.NodeId == node.NodeId && l.State == state.StateId).FirstOrDefault();
                                // A state with no outgoing paths ends the flow; GetCurrentNode and
                                // GetProgressNodes look such final nodes up by IsFinal.
                                if (state.NodePaths == null || state.NodePaths.Count <= 0)
                                {
                                    curNode.IsFinal = true;//如果没寻找路径则为结束节点
                                }
                                foreach (FlowNodePath path in state.NodePaths)
                                {
                                    // Paths whose target pair has no flat node are skipped without
                                    // error.
                                    Node child = flatNodes.Where(l => l.NodeId == path.NodeId && l.State == path.StateId).FirstOrDefault();
                                    if (child == null)
                                        continue;
                                    if (path.OptType == OptType.UnlockReject)//解锁退回到结束节点
                                    {
                                        curNode.IsFinal = true;
                                    }
                                    // The operation and its role/user list are recorded on the
                                    // target node, so a node's OperationAuthorization says who may
                                    // perform the step that enters it; GetNextNode and the role
                                    // queries read it from there.
                                    OperationAuthorization oa = new OperationAuthorization();
                                    oa.Opt = path.OptType;
                                    oa.Authorizations = path.Authorizations;
                                    child.OperationAuthorization.Add(oa);
                                    // Each edge is stored twice: forward on the source with the
                                    // target's Uid and backward on the target with the source's
                                    // Uid, both tagged with the path's operation.
                                    curNode.NextId.Add(new InnerNode
                                    {
                                        Uid = child.Uid,
                                        State = child.State,
                                        Opt = path.OptType
                                    });
                                    child.PrevId.Add(new InnerNode {
                                        Uid = curNode.Uid,
                                        State = curNode.State,
                                        Opt = path.OptType
                                    });
                                }
                            }
                        }
                    }
                    if (!_nodeList.ContainsKey(mapKey))
                        _nodeList.Add(mapKey, flatNodes);
                }
            }
        }

        /// <summary>
        /// 加载XML文件
        /// </summary>
        /// <param name="filePath">文件物理路径（全路径）</param>
        public static void Load(string filePath)
        {
            // GetNextFlowCode checks this flag and refuses to answer while the cache is being
            // rebuilt; the other queries don't consult it.
            _isLoad = true;
            try
            {
                // Parsing finishes before ConvertNodeList touches _nodeList, so a file that fails
                // to parse leaves the cache as it was, with only xmlPath changed.
                List<FlowTemplate> flowTemplateList = LoadInternal(filePath);

                ConvertNodeList(flowTemplateList);
            }
            finally
            {
                // Reset in finally so that a failed load doesn't leave GetNextFlowCode refusing
                // every request afterwards.
                _isLoad = false;
            }
        }

        /// <summary>
        /// 根据当前节点编号与操作类型，返回下一操作节点的编号
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="manager">管理员角色</param>
        /// <param name="areaCode">地区编号</param>
        /// <param name="classId">业务类型编号</param>
        /// <param name="flowCode">当前节点编码</param>
        /// <param name="optType">操作类型</param>
        /// <returns></returns>
        public static FlowResult GetNextFlowCode(string roleId, string manager, string areaCode, string classId, string flowCode, OptType optType)
        {
            // While a load is running the result is a failure with an empty message, unlike the
            // messages for a missing flow or a refused operation.
            if (_isLoad) return new FlowResult {
                IsFinal = false,
                Message = "",
                Result = false,
                NextFlowCode=string.Empty
            };
            FlowResult result = new FlowResult();
            if (!_nodeList.ContainsKey(classId + "@" + areaCode))
            {
                result.IsFinal = false;
                result.Message = "未检测到该业务的流程配置！";
                result.Result = false;
                result.NextFlowCode = "";
                return result;
            }
            List<Node> list = _nodeList[classId + "@" + areaCode];
            // GetCurrentNode returns null for an unknown code, and GetNextNode then returns null
            // too, so an unknown code reports the same permission message as a refused operation.
            Node curNode = GetCurrentNode(areaCode, classId, flowCode);
            Node nextNode = GetNextNode(roleId, manager, optType, list, curNode);
            if (nextNode == null)
            {
                result.IsFinal = false;
                result.Message = "不具有该操作权限！";
                result.Result = false;
                result.NextFlowCode = "";
                return result;
            }
            result.IsFinal = nextNode.IsFinal;//是否是终结节点
            result.Message = "";
            result.Result = true;
            // Example: from "0,011", an allowed step into the non-final node (2,1) yields
            // "0,019,021"; CreateNextCode shows the steps.
            result.NextFlowCode = CreateNextCode(flowCode, nextNode);
            return result;
        }
        /// <summary>
        /// 获取当前状态标题
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="flowCode"></param>
        /// <returns></returns>
        public static string GetFlowCodeTitle(string areaCode, string classId, string flowCode) {
            // The title is the node title joined with the state title; an unknown flow or code
            // gives an empty string.
            Node curNode = GetCurrentNode(areaCode, classId, flowCode);
            if (curNode == null) return "";
            return curNode.Title;
        }
        /// <summary>
        /// 根据角色ID，获取该角色可以操作的节点信息
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static List<Node> GetNodesByRoleID(string roleID, string areaCode, string classId, out string msg)
        {
            // Returns null with msg set for blank input or an unknown flow; otherwise it returns a
            // list, which may be empty.
            msg = "";
            if (string.IsNullOrEmpty(roleID))
            {
                msg = "角色ID为空";
                return null;
            }
            if (string.IsNullOrEmpty(areaCode))
            {
                msg = "地区编号为空";
                return null;
            }
            if (string.IsNullOrEmpty(classId))
            {
                msg = "业务ID为空";
                return null;
            }
            string dicKey = classId + "@" + areaCode;
            if (_nodeList.ContainsKey(dicKey))
            {
                List<Node> nodeList = _nodeList[dicKey];
                // NodeId 0 is treated as the start; a role authorised on any node reached directly
                // from it counts as the creator.
                Node firstNode = nodeList.Where(n => n.NodeId == 0).FirstOrDefault();
                if (firstNode != null)
                {
                    // Joining the start node's NextId edges to the list by Uid turns edges into
                    // target nodes; the match checks only Id, so role and user entries with that
                    // Id both qualify.
                    var nodes = firstNode.NextId.Join(nodeList, nextInnerNode => nextInnerNode.Uid, nextNode => nextNode.Uid, (nextInnerNode, nextNode) => new { nextInnerNode, nextNode }).Where(a =>
                        a.nextNode.OperationAuthorization.Count(o => o.Authorizations.Count(f => f.Id == roleID) > 0) > 0);

                    var creatorNode = nodes.Select(a => a.nextNode).FirstOrDefault();
                    if (creatorNode != null)
                    {
                        // A creator gets every node, in a new list holding the cached Node
                        // objects.
                        return nodeList.ToList();
                    }
                }
                // Any other role gets only the nodes whose incoming operations list its id.
                var roleNodes = nodeList.Where(node => node.OperationAuthorization.Count(o => o.Authorizations.Count(a => a.Id == roleID) > 0) > 0);

                return roleNodes.ToList();
            }
            return null;
        }
        /// <summary>
        /// 根据角色Id，获取该角色在流程中对应处理节点的状态
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static Dictionary<string,bool> GetProcessingStatusByRoleID(string roleID, string areaCode, string classId, out string msg)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();

            msg = "";
            if (string.IsNullOrEmpty(roleID))
            {
                msg = "角色ID为空";
                return null;
            }
            if (string.IsNullOrEmpty(areaCode))
            {
                msg = "地区编号为空";
                return null;
            }
            if (string.IsNullOrEmpty(classId))
            {
                msg = "业务ID为空";
                return null;
            }
            //获取配置文件
            XDocument xDoc;
            // Reads the file again from xmlPath instead of the cache, so it sees what is on disk
            // now, which can differ from what the last Load cached; DTDs are ignored and nothing
            // external is resolved.
            using (XmlReader reader = XmlReader.Create(xmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                xDoc = XDocument.Load(reader);
            }
            //根据地区和业务类型 查询对应的业务Node
            XElement nodeClass= xDoc.Descendants("Template").Where(r => r.Attribute("AreaCode").Value == areaCode).Descendants("Class").Where(r=>r.Attribute("Id").Value==classId).FirstOrDefault();
            // When several templates share the area code, the first matching class in document
            // order is used; no match gives an empty dictionary rather than null.
            if (nodeClass != null)
            {
               //根据角色查询流程处理节点
                List<XElement> nodes = nodeClass.Descendants("Role").Where(r => r.Attribute("Id").Value == roleID).ToList();
                //获取所有流程处理节点
                if (nodes != null)
                {
                    XElement curNode;
                    XElement preNodeState;
                    string key ;
                    bool value; 
                    XElement pathNode;
                    // Each matching Role element sits under a Path inside a State inside a Node;
                    // the nearest Node and State ancestors supply the key.
                    foreach (XElement node in nodes)
                    {
                        curNode = node.Ancestors("Node").FirstOrDefault();
                        preNodeState = node.Ancestors("State").FirstOrDefault();
                        // The key is the node Id followed by the state Id without padding, e.g.
                        // node 2, state 1 gives "21"; a role listed under several paths of one
                        // state adds the key once, with the first value kept.
                        key = string.Format("{0}{1}",curNode.Attribute("Id").Value,preNodeState.Attribute("Id").Value);
                        value = false;
                        // Only the state's first Path element is examined; the value is true when
                        // its Opt attribute is "7", and GetAllBusinessStatusAndProcessing turns
                        // true into a leading "1" on the code.
                        pathNode=preNodeState.Element("Path");
                        if(pathNode!=null&&pathNode.Attribute("Opt").Value=="7")
                            value=true;
                        //只加入流程状态码
                        if(!result.ContainsKey(key))
                            result.Add(key, value);
                    }
                }
            }
            return result;
        }
       /// <summary>
        /// 根据规则返回地区和业务类型下的所有的归类前的状态和流转编码
       /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetAllStatusFlowCodes(string roleID, string areaCode, string classId, out string msg)
        {
            //判断是否是创建者
            List<Node> curNodes = GetNodesByRoleID(roleID, areaCode, classId, out msg);
            // Null here means blank input or an unknown flow, with msg already set by
            // GetNodesByRoleID.
            if (curNodes == null)
            {
                return null;
            }
            string dicKey = classId + "@" + areaCode;
            if (_nodeList.ContainsKey(dicKey))
            {
                List<Node> nodeList = _nodeList[dicKey];
                //根据地区和业务类型获取总的流程节点
                Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
                // An empty node list skips this block and returns null, the same as an unknown
                // flow.
                if (curNodes != null && curNodes.Count > 0)
                {
                    string key;
                    string value;
                    List<string> values;

                    foreach (Node curNode in curNodes)
                    {
                        // Each incoming edge of a visible node contributes one code, grouped under
                        // the number of that edge's operation.
                        foreach (InnerNode prevNode in curNode.PrevId)
                        {
                            key = ((int)prevNode.Opt).ToString(); //OptType状态对应的数字
                            Node preNode = nodeList.Where(n => n.Uid == prevNode.Uid).FirstOrDefault();
                            if (preNode != null)
                            {
                                // The predecessor's node and state digits padded to three
                                // characters, e.g. node 1, state 1 gives "011".
                                value = (preNode.NodeId.ToString() + preNode.State.ToString()).PadLeft(3, '0');
                                // TransFlow adds the finish marker and, for operation "6", appends
                                // the current node's own segment: predecessor "011" into (2,1)
                                // gives "0,011,021", which ClearUpFlowcode turns into "0,019,021".
                                value = TransFlow(value, key, curNode);
                                value = ClearUpFlowcode(value);//清理流程编码
                                if (dic.ContainsKey(key))
                                {
                                    values = dic[key];
                                    //如果包括多列中已经存在则跳过阶段
                                    if (values.Count(f => f == value) > 0) continue;
                                    
                                    // Codes already listed under this operation are skipped, so
                                    // each list holds distinct codes in the order they were first
                                    // met.
                                    values.Add(value);
                                }
                                else
                                {
                                    values = new List<string>();
                                    values.Add(value);
                                    dic.Add(key, values);
                                }
                            }
                        }
                    }                                    
                    return dic;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据规则返回地区和业务类型下的所有的归类前的状态和流转编码
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllStatusFlowCodes2(string roleID, string areaCode, string classId, out string msg)
        {
            // Starts from the caller's own groups; a null result (blank input, unknown flow, no
            // visible nodes) becomes an empty dictionary so the creator's groups can still be
            // merged in.
            Dictionary<string, List<string>> roDic= GetAllStatusFlowCodes(roleID, areaCode, classId, out msg);
            if (roDic == null) {
                roDic = new Dictionary<string, List<string>>();
            }
            string dicKey = classId + "@" + areaCode;
            if (_nodeList != null && !_nodeList.Keys.Contains(dicKey))
            {
                // An unknown flow returns null with this message, replacing whatever
                // GetAllStatusFlowCodes left in msg.
                msg = "地区与业务对应的流程不存在";
                return null;
            }

            List<Node> nodeList = _nodeList[dicKey];
            if (nodeList == null)
            {
                msg = "地区与业务对应的流程不存在";
                return null;
            }
            //根据地区和业务类型获取总的流程节点
            Node firstNode = nodeList.Where(n => n.NodeId == 0).FirstOrDefault();
            if (firstNode != null)
            {
                var node = firstNode.NextId.Join(nodeList, nextInnerNode => nextInnerNode.Uid, nextNode => nextNode.Uid, (nextInnerNode, nextNode) => nextNode);
                var lastNode = node.FirstOrDefault();
                // The creator role is taken from the first node after the start, that node's first
                // operation entry and the entry's first authorisation; if any of these is missing,
                // no merging happens.
                if (lastNode != null && lastNode.OperationAuthorization.FirstOrDefault() != null && lastNode.OperationAuthorization.FirstOrDefault().Authorizations.FirstOrDefault() != null)
                {
                    string roleId = lastNode.OperationAuthorization.FirstOrDefault().Authorizations.FirstOrDefault().Id;

                    // This second lookup overwrites msg with the message from the creator's
                    // lookup.
                    var roleDic = GetAllStatusFlowCodes(roleId, areaCode, classId, out msg);
                    List<string> states = new List<string>() { "6", "7" }; //获取需要判断的状态码

                    // For operation numbers "6" and "7", a list the creator has either replaces
                    // the caller's list or is added; when the creator has none, the caller's list
                    // stays, and other operations always keep the caller's codes.
                    foreach (string state in states)
                    {
                        if (roDic != null && roDic.ContainsKey(state))
                        {
                            if (roleDic != null && roleDic.ContainsKey(state))
                            {
                                roDic[state] = roleDic[state];
                            }
                        }
                        else
                        {
                            if (roleDic != null && roleDic.ContainsKey(state))
                            {
                                roDic.Add(state, roleDic[state]);
                            }
                        }
                    }
                }
            }
            if (roDic == null) {
                return null;
            }
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string key in roDic.Keys)
            {
                // Each group is flattened with "|", e.g. ["0,011", "0,019,021"] becomes
                // "0,011|0,019,021".
                result.Add(key, string.Join("|", roDic[key]));
            }

            return result;
        }
        /// <summary>
        /// 根据规则返回地区和业务类型下的所以的归类后的状态和流转编码
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetAllStatusFlowCodesByTitle(string roleID,string areaCode, string classId, out string msg)
        {
            msg = string.Empty;
            string dicKey = classId + "@" + areaCode;
            // With an empty classId the first flow whose key ends with "@" + areaCode is used.
            if (string.IsNullOrEmpty(classId))
            {
                dicKey = _nodeList.Keys.Where(o => o.EndsWith("@" + areaCode)).FirstOrDefault();
            }
            if (dicKey == null || !_nodeList.Keys.Contains(dicKey))
            {
                msg = "地区与业务对应的流程不存在";
                return null;
            }

            List<Node> nodeList = _nodeList[dicKey];
            //根据地区和业务类型获取总的流程节点

            //查询第一个节点）
            Node firstNode = nodeList.Where(n => n.NodeId == 0).FirstOrDefault();
            if (firstNode != null)
            {
                // Same creator test as in GetNodesByRoleID; a role that isn't a creator loses the
                // start node (NodeId 0) from the list, so its result has no entry for it.
                var nodes = firstNode.NextId.Join(nodeList, nextInnerNode => nextInnerNode.Uid, nextNode => nextNode.Uid, (nextInnerNode, nextNode) => new { nextInnerNode, nextNode }).Where(a =>
                    a.nextNode.OperationAuthorization.Count(o => o.Authorizations.Count(f => f.Id == roleID) > 0) > 0);

                var creatorNode = nodes.Select(a => a.nextNode).FirstOrDefault();
                if (creatorNode == null)
                {
                    nodeList = nodeList.Where(n => n.NodeId != 0).ToList();
                }

            }
            // Ordering by NodeId and then by the first operation (Add when a node has none)
            // decides which node's title a group takes: the first one met.
            List<Node> curNodes = nodeList.OrderBy(o=>o.NodeId).ThenBy(o=>o.OperationAuthorization.FirstOrDefault()==null?OptType.Add: o.OperationAuthorization.FirstOrDefault().Opt).ToList();

            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            //转换后的流程编码
            string flow;
            string title;
            List<Node> currentOperationNode;
            foreach(Node curNode in curNodes)
            {
                // Nodes are grouped by their first operation entry: every node with an entry for
                // the same operation that lists the same first id belongs with this one.
                OperationAuthorization currentAuthorization = curNode.OperationAuthorization.FirstOrDefault();
                currentOperationNode = null;
                if (currentAuthorization != null)
                {
                    currentOperationNode=nodeList.Where(o => 
                        o.OperationAuthorization.Count(o1 => 
                            o1.Opt == currentAuthorization.Opt && o1.Authorizations.Count(o2 => o2.Id == currentAuthorization.Authorizations.FirstOrDefault().Id) > 0

                        ) > 0
                    ).ToList();
                }
                // A node's own code, e.g. the non-final (3,1) gives "0,031", which ClearUpFlowcode
                // expands to "0,019,029,031".
                flow = Convert.ToString(GetNodeFlow(curNode));
                flow = ClearUpFlowcode(flow);//清理流程编码

                // CheckContainsKey looks for a title already used by any member of the group; on a
                // match this code goes under that title instead of the node's own.
                if (CheckContainsKey(currentOperationNode, curNode.Title, dic, out title))
                {
                    
                    // Example: (2,1) and (3,1) are both entered by the same operation for the same
                    // role; (2,1) comes first and creates its title with "0,019,021", then (3,1)
                    // finds that title and adds "0,019,029,031" to it.
                    List<string> values = dic[title];
                    if (values.Count(f => f == flow) > 0) continue;

                    values.Add(flow);
                }
                else
                {
                    List<string> values = new List<string>();
                    values.Add(flow);

                    // CheckContainsKey renames (1,9) the same way, so both places compare the same
                    // title.
                    if (curNode.State == 9 && curNode.NodeId == 1)//发起人退回的节点--未审核
                    {
                        title = "未审核";
                    }
                    else {
                        title = curNode.Title;
                    }
                    dic.Add(title, values);
                }
            }
            return dic;
        }
        /// <summary>
        /// 根据规则返回地区和业务类型下的所以的归类后的状态和流转编码
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllStatusFlowCodesByTitle2(string roleID, string areaCode, string classId, out string msg)
        {
            // Same groups as GetAllStatusFlowCodesByTitle with each list joined by "|"; null
            // passes through with msg set.
            Dictionary<string, List<string>> roDic = GetAllStatusFlowCodesByTitle(roleID, areaCode, classId, out msg);
            if (roDic == null) {
                return null;
            }
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string key in roDic.Keys)
            {
                result.Add(key, string.Join("|", roDic[key]));
            }

            return result;
        }
        
        /// <summary>
        /// Decodes a flow code into the flat node it points at, or returns null when the flow or
        /// the node/state pair is unknown.
        /// </summary>
        private static Node GetCurrentNode(string areaCode, string classId, string flowCode)
        {
            Node curNode;
            if (!_nodeList.ContainsKey(classId + "@" + areaCode))
            {
                return null;
            }
            List<Node> nodeList = _nodeList[classId + "@" + areaCode];
            // A new record has no code yet: like GetProgressNodes, it starts at "0" (node 0, state 0).
            flowCode = string.IsNullOrEmpty(flowCode) ? "0" : flowCode;
            // A leading "1" means the flow has finished, so the first final node in list order is
            // returned whatever the later segments say.
            if (flowCode.StartsWith("1"))
            {
                curNode = nodeList.Where(n => n.IsFinal).FirstOrDefault();//根据地区和业务类型获取总的流程节点
            }
            else
            {
                // Only the last segment matters: "0,019,021" gives "021", read as node 2 and state
                // 1. Trailing commas are trimmed first so that a code ending in a comma still
                // yields its last real segment.
                string[] pathArr = flowCode.TrimEnd(',').Split(',');
                string lastPath = pathArr[pathArr.Length - 1];
                int nodeId = 0;
                int state = 0;
                // The bare "0" and an empty segment both mean node 0, state 0; otherwise character
                // 1 is the node-id digit and character 2 the state digit, so each segment holds
                // single digits.
                if (!string.IsNullOrEmpty(lastPath) && lastPath != "0")
                {
                    nodeId = int.Parse(lastPath[1].ToString());
                    state = int.Parse(lastPath[2].ToString());
                }
                curNode = nodeList.Where(n => n.NodeId == nodeId && n.State == state).FirstOrDefault();//根据地区和业务类型获取总的流程节点
            }
            return curNode;
        }

        /// <summary>
        /// Returns the node the flow moves to, or null when this role or manager may not perform
        /// the operation from currentNode.
        /// </summary>
        private static Node GetNextNode(string roleId, string manager, OptType optType, List<Node> nodeList, Node currentNode)
        {
            if (currentNode == null) return null;
            switch (optType)
            {
                case OptType.Add:
                case OptType.Edit:
                case OptType.Delete:
                    // Add, Edit and Delete are allowed only in states 0 and 1, and only when some
                    // successor of the current node lists roleId as a role entry (Type 0) or
                    // manager as a user entry (Type 1).
                    if (currentNode.State == 0 || currentNode.State == 1)
                    {
                        var authorizedNextNodes = nodeList.Where(nodes => (currentNode.NextId.Count(cn => cn.Uid == nodes.Uid) > 0) && nodes.OperationAuthorization.Count(oa => (oa.Authorizations.Count(a1 => (a1.Id == roleId && a1.Type == 0) || (a1.Id == manager && a1.Type == 1))) > 0) > 0);
                        if (authorizedNextNodes.Count() > 0)
                        {
                            // These operations don't advance the flow, so the current node is
                            // returned and CreateNextCode rewrites the last segment with itself,
                            // which leaves e.g. "0,011" unchanged.
                            return currentNode;
                        }

                        return null;
                    }
                    return null;
                case OptType.Post:
                case OptType.Audit:
                case OptType.Reject:
                case OptType.UnlockReject:
                case OptType.CancelPost:
                case OptType.DirectReject:
                    // For the moving operations, an edge qualifies only when its own operation
                    // equals optType and its target lists optType with an entry whose Id is roleId
                    // or manager; Type is not checked here.
                    var matches = currentNode.NextId.Join(nodeList, nextN => nextN.Uid, nodes => nodes.Uid, (nextN, nodes) => new { nextN, nodes }).Where(a =>
                        (a.nextN.Opt == optType) && a.nodes.OperationAuthorization.Where(o => (o.Opt == optType) && (o.Authorizations.Where(
                                f => f.Id == roleId || f.Id == manager)).Count() > 0).Count() > 0);
                    // With several qualifying edges, the first in NextId order, which follows the
                    // order of the paths in the file, is taken.
                    return matches.Select(a => a.nodes).FirstOrDefault();
            }
            // Operation types not listed in the switch reach here and are refused.
            return null;
        }

        /// <summary>
        /// Builds the next code: the same node rewrites the last segment, a higher node appends
        /// one, and a lower node rewrites it or, for the start, resets to "0"; then the finish
        /// marker is set and the result normalised.
        /// </summary>
        private static string CreateNextCode(string flowCode, Node nextNode)
        {
            string result = "";
            if (string.IsNullOrEmpty(flowCode))
            {
                flowCode = "0";
            }
            string[] pathArr = flowCode.TrimEnd(',').Split(',');
            string lastPath = pathArr[pathArr.Length - 1];
            // prevId is the node-id digit of the last segment, e.g. "021" gives 2; "0" or an empty
            // segment gives 0.
            int prevId = string.IsNullOrEmpty(lastPath) ? 0 : lastPath == "0" ? 0 : int.Parse(lastPath[1].ToString());
            string nextId = (nextNode.NodeId.ToString() + nextNode.State.ToString()).PadLeft(3, '0');
            // The start pair (0,0) is written as the bare "0", the same code a new record starts
            // from.
            if (nextId == "000")
            {
                nextId = "0";
            }
            if (nextNode.NodeId == prevId)
            {
                // string.Replace swaps every occurrence of the last segment in the code, not just
                // the final one.
                result = flowCode.Replace(lastPath, nextId);
            }
            else if (nextNode.NodeId > prevId)
            {
                // Example: "0,011" to (2,1): 2 is greater than 1, so the result is "0,011,021",
                // which ClearUpFlowcode turns into "0,019,021".
                result = flowCode.TrimEnd(',') + "," + nextId;
            }
            else
            {
                // Going back to the start collapses the whole code to "0".
                if (nextId == "0")
                {
                    result = nextId;
                }
                else
                {
                    // Example: "0,019,021" back to (1,9) gives "0,019,019", which normalises to
                    // "0,019".
                    result = flowCode.Replace(lastPath, nextId);
                }
            }
            // Example: "0,019,021" to the final (3,1) gives "0,019,021,031", then "1,019,021,031",
            // then "1,019,029,031" after normalising.
            if (nextNode.IsFinal)
            {
                result = '1' + result.Substring(1);
            }
            else
            {
                // Leaving a final node clears the marker, so GetCurrentNode reads the segments
                // again instead of jumping to the final node.
                if (result.StartsWith("1"))
                {
                    result = '0' + result.Substring(1);
                }
            }
            return ClearUpFlowcode(result);
        }

        /// <summary>
        /// 清空流程编码中重复的部分
        /// </summary>
        /// <param name="flowcode"></param>
        /// <returns></returns>
        private static string ClearUpFlowcode(string flowCode)
        {
            // Normalises a code to its first entry (the finish marker), generated filler segments
            // and its last segment; any middle segments are dropped and rebuilt.
            string result = flowCode;

            if (string.IsNullOrEmpty(flowCode))
            {
                result = "0";
            }
            else
            {
                // Any one-character code, "1" included, becomes "0"; codes longer than one
                // character without a comma come back unchanged, e.g. "021".
                if (result.Length == 1)
                {
                    result = "0";
                }
                else if (result.Contains(','))
                {
                    string[] entries = result.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//通过','进行分割，去掉重复的部分
                    string first = entries.First();
                    string last = entries.Last();
                    result = string.Empty;

                    // The digit read is character 1 of the last segment, which in a padded "0NS"
                    // segment is the node-id digit; a one-character last segment counts as 0.
                    string lastStateStr = last.Length > 1 ? last.Substring(1, 1) : "0";//获取节点状态位

                    // int.Parse throws when that character isn't a digit.
                    int lastState = int.Parse(lastStateStr);
                    result += first + ",";

                    // Fills "0i9" for each i from 1 up to one less than that digit: last "031"
                    // gives "019" and "029", so "0,011,031" becomes "0,019,029,031"; a digit of 0
                    // or 1 adds nothing.
                    if (lastState > 1)
                    {
                        for (int i = 1; i < lastState; i++)
                        {
                            result += "0" + i + "9,";//补充中间缺失的步骤
                        }
                    }
                    result += last + ',';//加上当前流程的编号
                }
            }
            // Drops the trailing comma added by the loop, e.g. "0,011," becomes "0,011".
            return result.TrimEnd(',');
        }

        /// <summary>
        /// 转换流程状态---用于查询
        /// </summary>
        /// <param name="flowCode"></param>
        /// <param name="opt"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private static string TransFlow(string flowCode, string opt, Node node)
        {
            string result = "";
            // Operation numbers arrive as strings: "7" marks the code finished, "6" also appends
            // the given node's own segment, and anything else just prefixes "0,"; the start pair
            // "000" becomes "0" whatever the operation.
            if (flowCode == "000")
            {
                result = "0";
            }
            else
            {
                if (opt == "7")
                {
                    // Example: "011" with "7" gives "1,011".
                    result = "1," + flowCode;
                }
                else {
                    if (opt == "6") {
                        // Example: "011" with "6" and node (2,1) gives "0,011,021".
                        result = "0," + flowCode + "," + (node.NodeId.ToString() + node.State.ToString()).PadLeft(3, '0');
                    }
                    else result = "0," + flowCode;
                }
            }
            return result;
        }
        /// <summary>
        /// 判断是否包括
        /// </summary>
        /// <param name="nodes">根据角色查询的该角色可见性内的节点集合</param>
        /// <param name="key">节点名字</param>
        /// <param name="dic">流程集合</param>
        /// <param name="title">重命名后的名称</param>
        /// <returns></returns>
        private static bool CheckContainsKey(List<Node> nodes, string key, Dictionary<string, List<string>> dic,out string title)
        {
            // Without a group, the answer is whether the node's own title is already a key, and
            // title stays as that title.
            title = key;
            if (nodes == null || nodes.Count < 1) return dic.ContainsKey(key);
            
            // Returns the first group member, in list order, whose title (with (1,9) renamed to
            // "未审核") is already a key.
            foreach (Node node in nodes)
            {
                string nodeTitle = node.Title;//获取节点名字
                if (node.State == 9 && node.NodeId == 1)//发起人退回的节点--未审核 
                {
                    nodeTitle = "未审核";
                }
                if (dic.ContainsKey(nodeTitle))
                {
                    title = nodeTitle;
                    return true;
                }
            }
            return dic.ContainsKey(key);
        }

        /// <summary>
        /// 获取某一节点的流程编码
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static string GetNodeFlow(Node node)
        {
            // Example: the non-final (2,1) gives "0,021" and a final node gives "1,..." instead;
            // callers pass the result through ClearUpFlowcode.
            string last = (node.NodeId.ToString() + node.State.ToString()).PadLeft(3, '0');
            if (node.IsFinal)
            {
                return "1," + last;
            }
            else {
                return "0," + last;
            }
        }

        /// <summary>
        /// 获取当前地区和业务下的所有业务状态
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllBusinessStatus(string areaCode, string classId, out string msg)
        {
            // Null when the input is blank or the flow is unknown, with msg from
            // GetNodesByClassID.
            List<Node> nodeList = GetNodesByClassID(areaCode, classId, out msg);
            if (nodeList == null)
            {
                return null;
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The empty key is the "all" choice, and it is always the first entry.
            dic.Add("", "全部");
            foreach (Node o in nodeList)
            {
                string nodeState = o.NodeId.ToString() + o.State.ToString();
                // Builds the same code as GetNodeFlow: e.g. the non-final (2,9) gives "0,029",
                // which normalises to "0,019,029"; the start pair becomes "0".
                string newFlow = string.Format("{0},{1}", o.IsFinal ? "1" : "0", nodeState.PadLeft(3, '0'));
                newFlow = newFlow == "0,000" ? "0" : newFlow;
                string flow = ClearUpFlowcode(newFlow);
                // When several nodes normalise to the same code, the first node's title is kept.
                if (!string.IsNullOrEmpty(flow) && !dic.ContainsKey(flow))
                    dic.Add(flow, o.Title);
            }
            return dic;
        }

        /// <summary>
        /// 根据地区和业务类型查询所有的Node节点
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static List<Node> GetNodesByClassID(string areaCode, string classId, out string msg)
        {
            msg = "";
            if (string.IsNullOrEmpty(areaCode))
            {
                msg = "地区编号为空";
                return null;
            }
            if (string.IsNullOrEmpty(classId))
            {
                msg = "业务ID为空";
                return null;
            }
            string dicKey = classId + "@" + areaCode;
            if (_nodeList.ContainsKey(dicKey))
            {
                // The cached list itself is returned, so a caller that changes it changes the
                // cache for all later queries.
                return _nodeList[dicKey];
            }
            return null;
        }



        /// <summary>
        /// 获取业务状态---用于前端查询
        /// </summary>
        /// <param name="roleID"></param>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllBusinessStatusAndProcessing(string roleID, string areaCode, string classId, out string msg,bool contiansAll=false)
        {
            Dictionary<string, string> allDic = GetAllBusinessStatus(areaCode, classId, out msg);
            // Reads the file again; null (blank input) ends the method with null, and msg always
            // holds the message from this second call.
            Dictionary<string, bool> processDic = GetProcessingStatusByRoleID(roleID, areaCode, classId, out msg);
            if (processDic == null)
            {
                return null;
            }
            Dictionary<string, string> libDic = new Dictionary<string, string>();
            foreach (string code in processDic.Keys)
            {
                // Processing keys such as "21" are padded and marked: "0,021", which normalises to
                // "0,019,021"; a true value gives "1,021" instead.
                string newFlow = string.Format("{0},{1}", processDic[code] ? "1" : "0", code.PadLeft(3, '0'));
                newFlow = newFlow == "0,000" ? "0" : newFlow;
                string flow =ClearUpFlowcode(newFlow);
                if (!string.IsNullOrEmpty(flow) && !libDic.ContainsKey(flow))
                    libDic.Add(flow, "处理中");
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // If the role handles no state, the result is an empty dictionary, without even the
            // "all" entry.
            if(libDic != null && libDic.Count > 0)
            {
                string combinationKey = string.Empty;
                dic.Add("", "全部");
                StringBuilder combinationSb = new StringBuilder();
                foreach (string code in libDic.Keys)
                {
                    // All processing codes are joined with "@" into one key, e.g.
                    // "0,019,021@1,019,029,031", shown as a single processing entry.
                    combinationSb.AppendFormat("{0}@", code);
                }
                if (combinationSb.ToString().EndsWith("@"))
                {
                    combinationKey = combinationSb.ToString().TrimEnd('@');
                }
                else
                {
                    combinationKey = combinationSb.ToString();
                }
                dic.Add(combinationKey, "处理中");
                // Every other status from allDic is then added unless it is a processing code
                // (added anyway when contiansAll is true) or already present; allDic's empty "all"
                // key is skipped because dic already holds it.
                foreach (string code in allDic.Keys)
                {
                    if ((contiansAll||!libDic.ContainsKey(code))&&!dic.ContainsKey(code)) {
                        dic.Add(code, allDic[code]);
                    }
                }            
            }
            return dic;
        }

        #region 前端查询
        /// <summary>
        /// 判断角色是否是创建者
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="classId"></param>
        /// <param name="roleID"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int CheckCreater(string areaCode, string classId, string roleID, out string msg)
        {
            // Returns 1 for a creator, 2 for a role that appears elsewhere in the flow (or for
            // classId "-1"), and 0 otherwise, with msg describing which case applied.
            msg = "该角色不是创建者";
            if (string.IsNullOrEmpty(roleID))
            {
                msg = "角色ID为空";
                return 0;
            }
            if (string.IsNullOrEmpty(areaCode))
            {
                msg = "地区编号为空";
                return 0;
            }
            if (string.IsNullOrEmpty(classId))
            {
                msg = "业务ID为空";
                return 0;
            }
            // classId "-1" returns 2 without consulting the cache, and msg keeps its default text.
            if ("-1" == classId) return 2;
            string dicKey = classId + "@" + areaCode;

            if (_nodeList != null && _nodeList.ContainsKey(dicKey))
            {
                List<Node> nodeList = _nodeList[dicKey];
                Node firstNode = nodeList.Where(n => n.NodeId == 0).FirstOrDefault();
                if (firstNode != null)
                {
                    // Same creator test as in GetNodesByRoleID: the role must be authorised on a
                    // node reached directly from NodeId 0.
                    var nodes = firstNode.NextId.Join(nodeList, nextInnerNode => nextInnerNode.Uid, nextNode => nextNode.Uid, (nextInnerNode, nextNode) => new { nextInnerNode, nextNode }).Where(a =>
                        a.nextNode.OperationAuthorization.Count(o => o.Authorizations.Count(f => f.Id == roleID) > 0) > 0);

                    var creatorNode = nodes.Select(a => a.nextNode).FirstOrDefault();
                    if (creatorNode != null)
                    {
                        msg = "该角色是创建者";
                        return 1;
                    }
                }
                var roleNodes = nodeList.Where(node => node.OperationAuthorization.Count(o => o.Authorizations.Count(a => a.Id == roleID) > 0) > 0);
                if (!(roleNodes.Count() > 0))
                {
                    msg = "该角色不在流程内，可为查询者";
                    return 0;
                }
                else
                {
                    return 2;
                }
            }
            // An unknown flow also gives 0 with the default message.
            return 0;
        }

        /// <summary>
        /// 转换流程状态
        /// </summary>
        /// <param name="shortLastFlowCode"></param>
        /// <param name="isFinished"></param>
        /// <returns></returns>
        public static string Convert2LongFlowCode(string shortLastFlowCode, bool isFinished)
        {
            string result = string.Empty;

            // A code that already contains a comma after its first character counts as long, and
            // an empty string is returned for it.
            if (shortLastFlowCode.IndexOf(',') > 0) return result;

            
            // Any exception inside, such as a non-digit character reaching int.Parse during
            // normalising, is caught and the empty string returned.
            try
            {
                // Example: "21" not finished gives "0,021", which normalises to "0,019,021"; "0"
                // or "00" gives the bare "0".
                shortLastFlowCode = string.Format("{0},{1}", isFinished ? "1" : "0", shortLastFlowCode.PadLeft(3, '0'));
                shortLastFlowCode = shortLastFlowCode == "0,000" ? "0" : shortLastFlowCode;
                result = ClearUpFlowcode(shortLastFlowCode);
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// 根据业务类型显示不同的业务模块
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="type"></param>
        /// <param name="roleID"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static List<string> GetClassIDListbyType(string areaCode, string type, string roleID, out string msg)
        {
            List<string> result = new List<string>();
            msg = "";
            if (string.IsNullOrEmpty(areaCode))
            {
                msg = "地区编号为空";
                return null;
            }
            if (string.IsNullOrEmpty(type))
            {
                msg = "业务类型为空";
                return null;
            }
            //获取配置文件
            XDocument xDoc;
            // Reads the file again from xmlPath; only the first Template with the area code is
            // searched.
            using (XmlReader reader = XmlReader.Create(xmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                xDoc = XDocument.Load(reader);
            }
            XElement nodeTemp = xDoc.Descendants("Template").Where(r => r.Attribute("AreaCode").Value == areaCode).FirstOrDefault();
            if (nodeTemp != null)
            {
                // Type is compared without regard to case via ToLower; classes without a Type
                // attribute never match.
                List<XElement> nodeList = nodeTemp.Descendants("Class").Where(a => a.Attribute("Type") != null && a.Attribute("Type").Value.ToLower() == type.ToLower()).ToList();
                if (nodeList != null && nodeList.Count > 0)
                {
                    //根据角色过滤对应的业务Node
                    if (!string.IsNullOrEmpty(roleID))
                    {
                        // With a role id, only classes that contain at least one Role element with
                        // that Id anywhere below them are kept; user entries are not considered.
                        nodeList = nodeList.Where(r => r.Descendants("Role").Where(a => a.Attribute("Id").Value == roleID).ToList().Count > 0).ToList();
                    }

                    result =nodeList.Select(r=>r.Attribute("Id").Value).ToList();
                }
            }
            // An unknown area or no matching class gives an empty list; blank input gives null.
            return result;
        }
        #endregion

        /// <summary>
        /// 获取当前流程进度界面信息
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="areaCode"></param>
        /// <param name="flowCode"></param>
        /// <returns></returns>
        public static List<ProgressNode> GetProgressNodes(string classId, string areaCode, string flowCode)
        {
            // flowCode is later compared as a whole string against generated codes, so it has to
            // be in the normalised form CreateNextCode returns.
            flowCode = string.IsNullOrEmpty(flowCode) ? "0" : flowCode;
            List<ProgressNode> result = new List<ProgressNode>();
            string dicKey = classId + "@" + areaCode;
            //获取节点信息
            List<Node> nodeList = null;
            if (_nodeList != null && _nodeList.ContainsKey(dicKey))
            {
                nodeList = _nodeList[dicKey];
            }
            else return result;
            // One progress entry is built per node for each operation, in this order;
            // OperateProgressNodes merges them afterwards.
            List<OptType> optList = new List<OptType>() { OptType.Post,OptType.Audit,OptType.Reject};
            foreach (OptType opt in optList)
            {
                // The nodes entered by this operation, in ascending NodeId order.
                List<Node> nodes = nodeList.Where(o => o.OperationAuthorization.Count(oper => oper.Opt==opt)>0).OrderBy(o => o.NodeId).ToList();
                List<Node> newNodeList =new List<Node>();
                foreach (Node node in nodes)
                {
                    ProgressNode pNode = new ProgressNode();
                    pNode.Opt = opt;
                    pNode.NodeId = node.NodeId;
                    // Removing the two literal words lets titles that differ only by them read
                    // alike.
                    pNode.Title = node.Title.Replace("通过","").Replace("退回","");
                    // Predecessors come from PrevId, leaving out edges of the UnlockReject
                    // operation; each predecessor's code is built as in GetAllStatusFlowCodes,
                    // using this loop's operation number.
                    var temp = nodeList.Join(node.PrevId, pnode => pnode.Uid, preNode => preNode.Uid, (pnode, preNode) => new { pnode, preNode }).Where(a => a.preNode.Opt != OptType.UnlockReject).Select(a => a.pnode);
                    List<Node> currentTitleNodes = temp.ToList();
                    if (currentTitleNodes != null && currentTitleNodes.Count > 0)
                    {
                        foreach (Node ctNode in currentTitleNodes)
                        {
                            string value = (ctNode.NodeId.ToString() + ctNode.State.ToString()).PadLeft(3, '0');
                            value = TransFlow(value, ((int)opt).ToString(), ctNode);
                            string key = ClearUpFlowcode(value);
                            pNode.FlowCodes.Add(key);
                            // FlowCodes only grows, so once the current code appears, IsCurrent
                            // stays true for the rest of the loop.
                            if (pNode.FlowCodes.Contains(flowCode))
                                pNode.IsCurrent = true;
                            else
                                pNode.IsCurrent = false;
                        }
                    }
                    
                    result.Add(pNode);
                }
            }
            //获取解锁状态下的节点
            Node finalNode = nodeList.Where(o => o.IsFinal).FirstOrDefault();
            // A flow without a final node, such as an empty class, has no finishing entry.
            if (finalNode == null) return OperateProgressNodes(result);
            // The finish entry takes the first final node's code with the "7" treatment, e.g. the
            // final (3,1) gives "1,031", which normalises to "1,019,029,031".
            string last = (finalNode.NodeId.ToString() + finalNode.State.ToString()).PadLeft(3, '0');
            last = TransFlow(last, "7", finalNode);
            last = ClearUpFlowcode(last);
            ProgressNode fNode = new ProgressNode();
            fNode.Opt = OptType.UnlockReject;
            fNode.Title = "完成";
            fNode.NodeId = finalNode.NodeId;
            fNode.FlowCodes.Add(last);
            // The match is an exact string comparison with the caller's code.
            fNode.IsCurrent = last == flowCode;
            result.Add(fNode);

            return OperateProgressNodes(result);
        }
        /// <summary>
        /// Merges progress entries: each Post entry folds into the first Post entry, each
        /// UnlockReject entry into the first UnlockReject entry, and any other entry into the first
        /// earlier entry with the same NodeId, whatever that entry's operation.
        /// </summary>
        private static List<ProgressNode> OperateProgressNodes(List<ProgressNode> list)
        {
            List<ProgressNode> result=new List<ProgressNode>();
            foreach(ProgressNode pNode in list )
            {
                if(pNode.Opt==OptType.Post){
                    var postNode = result.Where(o => o.Opt == OptType.Post).FirstOrDefault();
                    if (postNode == null)
                    {
                        // The first entry of a kind is kept as the same object, so later merges
                        // change it in place, and the change is visible in the input list too.
                        postNode = pNode;
                        result.Add(postNode);
                    }
                    else
                    {
                        // A merged entry is current if any of its parts was, and its codes are the
                        // union in first-seen order.
                        if (pNode.IsCurrent) {
                            postNode.IsCurrent = true;
                        }
                        postNode.FlowCodes.AddRange(pNode.FlowCodes);
                        postNode.FlowCodes = postNode.FlowCodes.Distinct().ToList();
                    }
                }
                else if (pNode.Opt != OptType.UnlockReject){
                    // The search is by NodeId alone, so an Audit or Reject entry can fold into a
                    // Post entry that shares its NodeId.
                    var othernode = result.Where(o => o.NodeId == pNode.NodeId).FirstOrDefault();
                    if (othernode == null)
                    {
                        othernode = pNode;
                        result.Add(othernode);
                    }
                    else
                    {
                        if (pNode.IsCurrent)
                        {
                            othernode.IsCurrent = true;
                        }
                        othernode.FlowCodes.AddRange(pNode.FlowCodes);
                        othernode.FlowCodes = othernode.FlowCodes.Distinct().ToList();
                    }
                }
                else {//解锁节点处理
                    // The finishing entries gather under a single UnlockReject entry, which holds
                    // the final node's code.
                    var nlock = result.Where(o => o.Opt == OptType.UnlockReject).FirstOrDefault();
                    if (nlock == null)
                    {
                        nlock = pNode;
                        result.Add(nlock);
                    }
                    else
                    {
                        if (pNode.IsCurrent)
                        {
                            nlock.IsCurrent = true;
                        }
                        nlock.FlowCodes.AddRange(pNode.FlowCodes);
                        nlock.FlowCodes = nlock.FlowCodes.Distinct().ToList();
                    }
                }
            }
            return result;
        }
    }
}
