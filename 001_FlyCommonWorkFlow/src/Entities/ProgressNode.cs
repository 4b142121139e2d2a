/*
 * Describes one node in a flow's progress view: the operation, node id, title, the flow codes it
 * holds and whether it is current.
 */
using System.Collections.Generic;

namespace Fly.Common.WorkFlow.Entities
{
    /// <summary>
    /// 流程进度节点
    /// </summary>
    public class ProgressNode
    {
        public OptType Opt { get; set; }

        public int NodeId { get; set; }

        public string Title { get; set; }

        private List<string> _flowCodes = new List<string>();
        public List<string> FlowCodes
        {
            get { return _flowCodes; }
            set { _flowCodes = value; }
        }

        public bool IsCurrent { get; set; }
    }
}
