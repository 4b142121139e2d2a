/*
 * Holds a workflow as nested data with no logic: a template owns instances, each instance owns
 * nodes, each node owns states, and each state owns path objects. Callers build and walk the tree
 * by filling these lists.
 */
using System;
using System.Collections.Generic;

namespace Fly.Common.WorkFlow
{
    /// <summary>
    /// 一个模版
    /// </summary>
    internal class FlowTemplate
    {
        /// <summary>
        /// 地区代码
        /// </summary>
        public string AreaCode { get; set; }

        /// <summary>
        /// 流程题目
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 调用模版产生的实例
        /// </summary>
        public List<FlowInstance> Instances
        {
            get { return _instances; }
            set { _instances = value; }
        }
        /// <summary>
        /// Starts empty so instances can be added to a new template without a null check. The
        /// setter keeps the caller's list itself, so changes through either reference are shared,
        /// and assigning null makes the getter return null.
        /// </summary>
        private List<FlowInstance> _instances = new List<FlowInstance>();
    }

    /// <summary>
    /// 节点
    /// </summary>
    internal class FlowNode
    {
        /// <summary>
        /// 节点的唯一标识
        /// </summary>
        public Guid Uid { get; set; }
        /// <summary>
        /// 包含此节点的实例的唯一标识
        /// </summary>
        public Guid Pid { get; set; }

        /// <summary>
        /// 对应模版中的节点唯一标识
        /// </summary>
        public Guid Rid { get; set; }

        /// <summary>
        /// 节点在实例中的顺序
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// 节点的标题
        /// </summary>
        public string Title { get; set; }


        /// <summary>
        /// Internal rather than public, but the class is internal too, so access inside the
        /// assembly is the same.
        /// </summary>
        internal List<FlowNodeState> States
        {
            get { return _states; }
            set { _states = value; }
        }
        /// <summary>
        /// Follows the same pattern as Instances: empty by default and replaced by reference.
        /// </summary>
        private List<FlowNodeState> _states = new List<FlowNodeState>();

    }

    /// <summary>
    /// 模版中的一个业务实例
    /// </summary>
    internal class FlowInstance
    {
        public Guid Uid { get; set; }

        public string Title { get; set; }

        public string ClassId { get; set; }

        public List<FlowNode> Nodes
        {
            get { return _nodes; }
            set { _nodes = value; }
        }
        /// <summary>
        /// Empty by default, and Nodes hands out this same list, so callers add nodes to it
        /// directly.
        /// </summary>
        private List<FlowNode> _nodes = new List<FlowNode>();
    }

    /// <summary>
    /// 节点的一个状态
    /// </summary>
    internal class FlowNodeState
    {
        public Guid Uid { get; set; }

        public Guid Pid { get; set; }

        public Guid Rid { get; set; }

        public string Title { get; set; }

        public int StateId { get; set; }

        public List<FlowNodePath> NodePaths
        {
            get { return _nodePaths; }
            set { _nodePaths = value; }
        }
        /// <summary>
        /// Empty by default, so a new state holds no path objects until some are added.
        /// </summary>
        private List<FlowNodePath> _nodePaths = new List<FlowNodePath>();
    }
}
