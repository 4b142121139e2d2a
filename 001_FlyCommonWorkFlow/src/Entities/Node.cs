/*
 * Data holder for one workflow node: its ids, state, title and final flag, with lists of next and
 * previous InnerNode entries and of operation authorizations.
 */
using System;
using System.Collections.Generic;

namespace Fly.Common.WorkFlow.Entities
{
    /// <summary>
    /// 工作流节点：配置文件中的一个节点与状态
    /// </summary>
    internal class Node
    {
        public Guid Uid { get; set; }

        public int NodeId { get; set; }

        public int State { get; set; }

        public string Title { get; set; }

        public bool IsFinal { get; set; }

        /// <summary>
        /// Each list starts empty, so a new Node can be read or appended to at once; only the
        /// setter can make it null.
        /// </summary>
        private List<InnerNode> _nextId = new List<InnerNode>();
        public List<InnerNode> NextId
        {
            get { return _nextId; }
            set { _nextId = value; }
        }

        private List<InnerNode> _prevId = new List<InnerNode>();
        public List<InnerNode> PrevId
        {
            get { return _prevId; }
            set { _prevId = value; }
        }

        private List<OperationAuthorization> _operationAuthorization = new List<OperationAuthorization>();
        public List<OperationAuthorization> OperationAuthorization
        {
            get { return _operationAuthorization; }
            set { _operationAuthorization = value; }
        }
    }
}
