/*
 * Holds one transition's outcome: success, message, the next flow code and whether it is final.
 */
namespace Fly.Common.WorkFlow.Entities
{
    /// <summary>
    /// 流转结果
    /// </summary>
    public class FlowResult
    {
        public bool IsFinal { get; set; }

        public string Message { get; set; }

        public bool Result { get; set; }

        public string NextFlowCode { get; set; }
    }
}
