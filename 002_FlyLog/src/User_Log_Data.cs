/*
 * A plain model of one user-log data row: its id, the id of the log it belongs to, and the current
 * and original data as strings.
 */
using System;

namespace Fly.Log
{
    /// <summary>
    /// 用户日志数据
    /// </summary>
    public class User_Log_Data
    {
        /// <summary>
        /// Leaves every field at its default, which means zero ids and null strings.
        /// </summary>
        public User_Log_Data()
        { }
        #region Model
        private int _id;
        private int _logid;
        /// <summary>
        /// Both data strings are stored as given; nothing here parses or compares them.
        /// </summary>
        private string _currentdata;
        private string _originaldata;
        /// <summary>
        /// 编号
        /// </summary>
        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        /// <summary>
        /// 所属日志编号
        /// </summary>
        public int LogId
        {
            set { _logid = value; }
            get { return _logid; }
        }
        /// <summary>
        /// 当前数据
        /// </summary>
        public string CurrentData
        {
            set { _currentdata = value; }
            get { return _currentdata; }
        }
        /// <summary>
        /// 原始数据
        /// </summary>
        public string OriginalData
        {
            set { _originaldata = value; }
            get { return _originaldata; }
        }
        #endregion Model
    }
}
