/*
 * Defines the user activity log record and a static manager that stores it in the database through
 * DataAccess, with a file fallback. Log without data inserts one row through a provider. The
 * overloads with data open the shared transaction and insert the log row. They then use its
 * returned id as the key of a User_Log_Data row that holds the JSON of the current and original
 * data, and commit. On an exception during the database work, both paths write the record as JSON
 * to the User log file instead of rethrowing. GetLog builds a parameterized where clause from the
 * non-empty filters and hands it to the provider's GetList.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Fly.Log
{
    /// <summary>
    /// BSP_SYS_USER_LOG:业务日志表
    /// </summary>
    public class User_Log
    {
        public User_Log()
        { }
        #region Model
        private int _id;
        private string _objectid;
        private string _appid;
        private string _functionType;
        private string _functionid;
        private string _content;
        private string _notice;
        /// <summary>
        /// Nullable; both Log overloads overwrite it with the local current time, so any value set
        /// by the caller is discarded.
        /// </summary>
        private DateTime? _isrtdate;
        private string _isrtuser;
        private string _isrtusername;
        private string _isrtuserrole;
        private string _isrtuserdept;
        private string _isrtuserarea;
        private string _flowcheckuser;
        private string _flownodeid;
        private string _flowstatus;
        /// <summary>
        /// 编号
        /// </summary>
        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        /// <summary>
        /// 对象主键
        /// </summary>
        public string ObjectId
        {
            set { _objectid = value; }
            get { return _objectid; }
        }
        /// <summary>
        /// 应用编号
        /// </summary>
        public string AppId
        {
            set { _appid = value; }
            get { return _appid; }
        }
        /// <summary>
        /// 功能类型
        /// </summary>
        public string FunctionType
        {
            set { _functionType = value; }
            get { return _functionType; }
        }
        /// <summary>
        /// 功能编号
        /// </summary>
        public string FunctionId
        {
            set { _functionid = value; }
            get { return _functionid; }
        }
        /// <summary>
        /// 日志内容
        /// </summary>
        public string Content
        {
            set { _content = value; }
            get { return _content; }
        }
        /// <summary>
        /// 通知内容
        /// </summary>
        public string Notice
        {
            set { _notice = value; }
            get { return _notice; }
        }
        /// <summary>
        /// 录入时间
        /// </summary>
        public DateTime? IsrtDate
        {
            set { _isrtdate = value; }
            get { return _isrtdate; }
        }
        /// <summary>
        /// 录入用户
        /// </summary>
        public string IsrtUser
        {
            set { _isrtuser = value; }
            get { return _isrtuser; }
        }
        /// <summary>
        /// 录入用户名称
        /// </summary>
        public string IsrtUserName
        {
            set { _isrtusername = value; }
            get { return _isrtusername; }
        }
        /// <summary>
        /// 录入用户角色
        /// </summary>
        public string IsrtUserRole
        {
            set { _isrtuserrole = value; }
            get { return _isrtuserrole; }
        }
        /// <summary>
        /// 录入用户部门
        /// </summary>
        public string IsrtUserDept
        {
            set { _isrtuserdept = value; }
            get { return _isrtuserdept; }
        }
        /// <summary>
        /// 录入用户区域
        /// </summary>
        public string IsrtUserArea
        {
            set { _isrtuserarea = value; }
            get { return _isrtuserarea; }
        }
        /// <summary>
        /// 流程审批人
        /// </summary>
        public string FlowCheckUser
        {
            set { _flowcheckuser = value; }
            get { return _flowcheckuser; }
        }
        /// <summary>
        /// 流程当前节点
        /// </summary>
        public string FlowNodeId
        {
            set { _flownodeid = value; }
            get { return _flownodeid; }
        }
        /// <summary>
        /// 流程状态
        /// </summary>
        public string FlowStatus
        {
            set { _flowstatus = value; }
            get { return _flowstatus; }
        }
        #endregion Model
    }

    /// <summary>
    /// 提供对用户日志数据的相关操作
    /// </summary>
    public class UserLogManager
    {
        /// <summary>
        /// Read on each access and used only on the fallback path, so a missing section surfaces as
        /// an exception thrown from inside the catch block of Log.
        /// </summary>
        private static LoggerSetting _loggerSetting
        {
            get
            {
                LogConfigurationSection section = (LogConfigurationSection)System.Configuration.ConfigurationManager.GetSection("logConfigurationSectionGroup/logConfigurationSection");
                if (section == null)
                {
                    throw new Exception("日志记录未设置！");
                }

                return section.LoggerSetting;
            }
        }

        public static void Log(User_Log userLog)
        {
            // Stamped before the insert, so the fallback JSON also carries the time when the
            // insert fails.
            userLog.IsrtDate = DateTime.Now;

            try
            {
                // Unless a transaction opened through DataAccess is active, the provider is built
                // from the connection string alone; the using block disposes it whether or not Add
                // succeeds.
                using (IUser_Log dataProvider = DataAccess.CreateUser_Log())
                {
                    dataProvider.Add(userLog);
                }
            }
            catch (Exception)
            {
                // Any exception from creating the provider or from Add is caught, and the record
                // goes to the User log file as compact JSON instead; the original exception is not
                // rethrown.
                Log4NetHelper.Log(_loggerSetting, Newtonsoft.Json.JsonConvert.SerializeObject(userLog), LogType.User);
            }
        }

        /// <summary>
        /// Stores the data with no original snapshot, so the three-argument overload records an
        /// empty string as the original data.
        /// </summary>
        public static void Log(User_Log userLog, object data)
        {
            Log(userLog, data, null);
        }

        public static void Log(User_Log userLog, object data, object originalData)
        {
            // Indented JSON goes to the database; the fallback path below serializes again without
            // indentation.
            string strdata = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
            string stroriginalData = string.Empty;
            // A null original value stays an empty string rather than becoming the JSON text null.
            if (originalData != null)
            {
                stroriginalData = Newtonsoft.Json.JsonConvert.SerializeObject(originalData, Newtonsoft.Json.Formatting.Indented);
            }
            userLog.IsrtDate = DateTime.Now;

            try
            {
                // Opens the shared connection and transaction that both inserts below run in, so
                // they commit or roll back together.
                DataAccess.BeginTransaction();
                // Both providers must be created after BeginTransaction; created earlier, they
                // would get only the connection string and run outside the transaction.
                IUser_Log dataProvider = DataAccess.CreateUser_Log();
                IUser_Log_Data logDataProvider = DataAccess.CreateUser_Log_Data();

                // Add returns the new log row's id, which links the data row to it through LogId.
                int id = dataProvider.Add(userLog);

                User_Log_Data user_Log_Data = new User_Log_Data();
                user_Log_Data.LogId = id;
                user_Log_Data.CurrentData = strdata;
                user_Log_Data.OriginalData = stroriginalData;
                logDataProvider.Add(user_Log_Data);

                DataAccess.SubmitTransaction();
            }
            catch (Exception)
            {
                // When BeginTransaction failed before a transaction existed, this call does
                // nothing and only the file fallback runs.
                DataAccess.RollBackTransaction();
                // The fallback line joins the record, the marker DATA: and the data, and adds
                // ODATA: with the original data only when one was given, all as compact JSON.
                Log4NetHelper.Log(_loggerSetting, Newtonsoft.Json.JsonConvert.SerializeObject(userLog) + "DATA:" + Newtonsoft.Json.JsonConvert.SerializeObject(data) + (originalData == null ? string.Empty : "ODATA:" + Newtonsoft.Json.JsonConvert.SerializeObject(originalData)), LogType.User);
            }
            finally
            {
                // Runs on success and on failure alike, closing the shared connection so the next
                // caller, transactional or not, starts without one.
                DataAccess.EndTransaction();
            }
        }

        /// <summary>
        /// 根据查询条件获取日志
        /// </summary>
        /// <param name="appId">应用编号</param>
        /// <param name="functionId">功能编号</param>
        /// <returns>日志列表</returns>
        public static IList<User_Log> GetLog(string appId, string functionId)
        {
            // The shorter overloads pass an empty string for every omitted filter, and empty or
            // null filters add no condition.
            return GetLog(appId, functionId, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// 根据查询条件获取日志
        /// </summary>
        /// <param name="appId">应用编号</param>
        /// <param name="functionId">功能编号</param>
        /// <param name="functionType">功能类型</param>
        /// <returns>日志列表</returns>
        public static IList<User_Log> GetLog(string appId, string functionId, string functionType)
        {
            return GetLog(appId, functionId, functionType, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// 根据查询条件获取日志
        /// </summary>
        /// <param name="appId">应用编号</param>
        /// <param name="functionId">功能编号</param>
        /// <param name="functionType">功能类型</param>
        /// <param name="objectId">对象主键</param>
        /// <param name="isrtUser">操作人</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">截止时间</param>
        /// <returns>日志列表</returns>
        public static IList<User_Log> GetLog(string appId, string functionId, string functionType, string objectId, string isrtUser, string startDate, string endDate)
        {
            return GetLog(appId, functionId, functionType, objectId, isrtUser, startDate, endDate, string.Empty);
        }

        /// <summary>
        /// 根据查询条件获取日志
        /// </summary>
        /// <param name="appId">应用编号</param>
        /// <param name="functionId">功能编号</param>
        /// <param name="functionType">功能类型</param>
        /// <param name="objectId">对象主键</param>
        /// <param name="isrtUser">操作人</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">截止时间</param>
        /// <param name="isrtUserArea">操作人所属区域</param>
        /// <returns>日志列表</returns>
        public static IList<User_Log> GetLog(string appId, string functionId, string functionType, string objectId, string isrtUser, string startDate, string endDate, string isrtUserArea)
        {
            // Starting with an always-true condition lets each filter append an and-clause without
            // checking whether it is the first. Example: appId A1 and area East give ' 1=1  and
            // appid=@appid  and IsrtUserArea like @isrtUserArea ' with the area parameter set to
            // %East%.
            string whereClause = " 1=1 ";
            List<SqlParameter> parameterList = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(appId))
            {
                SqlParameter pAppId = new SqlParameter("@appid", System.Data.SqlDbType.NVarChar, 50);
                pAppId.Value = appId;
                parameterList.Add(pAppId);
                whereClause += " and appid=@appid ";
            }
            if (!string.IsNullOrEmpty(functionId))
            {
                // The function id is stored in the functionId column.
                SqlParameter pFunctionId = new SqlParameter("@functionId", System.Data.SqlDbType.NVarChar, 50);
                pFunctionId.Value = functionId;
                parameterList.Add(pFunctionId);
                whereClause += " and functionId=@functionId ";
            }
            if (!string.IsNullOrEmpty(functionType))
            {
                // The function type is stored in the code column, as User_LogDAL writes it.
                SqlParameter pFunctionType = new SqlParameter("@code", System.Data.SqlDbType.NVarChar, 50);
                pFunctionType.Value = functionType;
                parameterList.Add(pFunctionType);
                whereClause += " and code=@code ";
            }
            if (!string.IsNullOrEmpty(objectId))
            {
                SqlParameter pObjectId = new SqlParameter("@objectId", System.Data.SqlDbType.NVarChar, 50);
                pObjectId.Value = objectId;
                parameterList.Add(pObjectId);
                whereClause += " and objectId=@objectId ";
            }
            if (!string.IsNullOrEmpty(isrtUser))
            {
                SqlParameter pIsrtUser = new SqlParameter("@isrtUser", System.Data.SqlDbType.NVarChar, 50);
                pIsrtUser.Value = isrtUser;
                parameterList.Add(pIsrtUser);
                whereClause += " and isrtUser=@isrtUser ";
            }
            if (!string.IsNullOrEmpty(startDate))
            {
                SqlParameter pStartDate = new SqlParameter("@isrtDate1", System.Data.SqlDbType.DateTime);
                // The string is handed to a DateTime parameter, so SqlClient converts it only when
                // GetList runs the query.
                pStartDate.Value = startDate;
                parameterList.Add(pStartDate);
                whereClause += " and isrtDate>=@isrtDate1 ";
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                SqlParameter pEndDate = new SqlParameter("@isrtDate2", System.Data.SqlDbType.DateTime);
                pEndDate.Value = endDate;
                parameterList.Add(pEndDate);
                // The start date is inclusive and the end date exclusive, so adjacent ranges do
                // not overlap.
                whereClause += " and isrtDate<@isrtDate2 ";
            }
            if (!string.IsNullOrEmpty(isrtUserArea))
            {
                SqlParameter pIsrtUserArea = new SqlParameter("@isrtUserArea", System.Data.SqlDbType.NVarChar, 50);
                // Wrapping the value in % makes this a contains match on the area text rather than
                // an equality test.
                pIsrtUserArea.Value = "%" + isrtUserArea + "%";
                parameterList.Add(pIsrtUserArea);
                whereClause += " and IsrtUserArea like @isrtUserArea ";
            }

            // Outside a transaction the provider gets only the connection string; the using block
            // disposes it after GetList returns the list.
            using (IUser_Log dataProvider = DataAccess.CreateUser_Log())
            {
                return dataProvider.GetList(whereClause, parameterList.ToArray());
            }
        }
    }
}
