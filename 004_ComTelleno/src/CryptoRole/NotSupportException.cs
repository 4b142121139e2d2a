/*
 * Exception type that CryptoRole code can throw for an unsupported operation, with an optional
 * message and an optional inner cause.
 */
using System;

/// <summary>
/// NotSupportException 不支持的异常类
/// </summary>
namespace Com.Telleno.CryptoRole
{
    /// <summary>
    /// NotSupportException 不支持的异常类
    /// </summary>
    public class NotSupportException : ApplicationException
    {
        public NotSupportException()
        {
        }

        public NotSupportException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner cause must be an ApplicationException, not just any Exception.
        /// </summary>
        public NotSupportException(string message, ApplicationException exception)
            : base(message, exception)
        {
        }
    }
}
