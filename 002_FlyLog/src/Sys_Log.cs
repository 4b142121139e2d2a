/*
 * Holds one system error record: a date, a message and a code. SysLogManager serializes the whole
 * object to JSON, so every public property appears in the log line. Neither class sets LogDate, so
 * the caller must fill it in.
 */
using System;

namespace Fly.Log
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public class Sys_Log
    {
        public Sys_Log()
        { }
        #region Model
        private DateTime _logDate;
        private string _errorMessage;
        private string _errorCode;
        /// <summary>
        /// 日志日期
        /// </summary>
        public DateTime LogDate
        {
            set { _logDate = value; }
            get { return _logDate; }
        }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage
        {
            set { _errorMessage = value; }
            get { return _errorMessage; }
        }
        /// <summary>
        /// 错误代号
        /// </summary>
        public string ErrorCode
        {
            set { _errorCode = value; }
            get { return _errorCode; }
        }
        #endregion Model
    }
}
