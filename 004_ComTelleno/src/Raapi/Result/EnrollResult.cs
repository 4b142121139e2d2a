/*
 * Enrollment result with no data beyond the common OperationResult status.
 */
namespace Com.Telleno.Raapi.Result
{
    public class EnrollResult : OperationResult
    {
        public EnrollResult()
            : base()
        {
        }
    }
}
