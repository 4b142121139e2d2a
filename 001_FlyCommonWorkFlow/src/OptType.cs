/*
 * Operation kinds: Unknow is -1, so Add through DirectReject run from 0 to 9.
 */
namespace Fly.Common.WorkFlow
{
    public enum OptType
    {
        Unknow = -1,
        Add,
        Edit,
        Delete,
        Search,
        Post,
        Audit,
        Reject,
        UnlockReject,
        CancelPost,
        DirectReject
    }
}
