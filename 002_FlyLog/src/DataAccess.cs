/*
 * Manages one process-wide ADO.NET connection and transaction, and hands out the User_Log and
 * User_Log_Data providers that either join it or open their own connection. Settings come from the
 * logConfigurationSection in the application configuration and are read on each access. A
 * transactional caller must call BeginTransaction, then the Create methods, then SubmitTransaction
 * or RollBackTransaction, and finally EndTransaction. Providers created outside that window get
 * only the connection string. Because both fields are static, every caller in the process shares
 * the same connection and transaction.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Fly.Log
{
    /// <summary>
    /// 数据访问类
    /// </summary>
    internal sealed class DataAccess
    {
        /// <summary>
        /// Set by BeginTransaction and cleared by EndTransaction; while it is non-null, the Create
        /// methods hand out providers bound to the shared transaction.
        /// </summary>
        static IDbConnection _dbConnection;
        static IDbTransaction _dbTransaction;
        static DbConnectionSetting _dbConnectionSetting
        {
            // Throws when the section is missing, so every method that reads this property fails
            // the same way, including the Create methods.
            get
            {
                LogConfigurationSection section = (LogConfigurationSection)System.Configuration.ConfigurationManager.GetSection("logConfigurationSectionGroup/logConfigurationSection");
                if (section == null)
                {
                    throw new Exception("数据库连接字符串未设置！");
                }

                return section.DbConnectionSetting;
            }
        }
        /// <summary>
        /// 开始事务
        /// </summary>
        /// <returns></returns>
        public static IDbConnection BeginTransaction()
        {
            // The switch has only a default branch, so every connection type, including an empty
            // one, yields a SqlConnection.
            switch (_dbConnectionSetting.ConnectionType.ToLower())
            {
                default:
                    _dbConnection = new SqlConnection(_dbConnectionSetting.ConnectionString);
                    break;
            }
            _dbConnection.Open();

            _dbTransaction = _dbConnection.BeginTransaction();

            return _dbConnection;
        }

        /// <summary>
        /// 提交
        /// </summary>
        public static void SubmitTransaction()
        {
            // Does nothing when BeginTransaction was never called or EndTransaction already ran.
            if (_dbConnection != null && _dbTransaction != null)
            {
                _dbTransaction.Commit();
            }
        }

        /// <summary>
        /// 回滚
        /// </summary>
        public static void RollBackTransaction()
        {
            if (_dbConnection != null && _dbTransaction != null)
            {
                _dbTransaction.Rollback();
            }
        }

        /// <summary>
        /// 结束事务
        /// </summary>
        public static void EndTransaction()
        {
            // The transaction is cleared too, so a later BeginTransaction that fails to open
            // does not leave a finished transaction for RollBackTransaction.
            _dbTransaction = null;
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection = null;
            }
        }

        public static IUser_Log CreateUser_Log()
        {
            IUser_Log dbProvider = null;
            switch (_dbConnectionSetting.ConnectionType.ToLower())
            {
                default:
                    // With an open shared connection the provider joins its transaction, which
                    // relies on the connection and transaction being the SqlClient types that
                    // BeginTransaction creates.
                    if (_dbConnection != null)
                    {
                        dbProvider = new User_LogDAL((SqlConnection)_dbConnection, (SqlTransaction)_dbTransaction);
                    }
                    else
                    {
                        dbProvider = new User_LogDAL(_dbConnectionSetting.ConnectionString);
                    }
                    break;
            }
            return dbProvider;
        }
        public static IUser_Log_Data CreateUser_Log_Data()
        {
            IUser_Log_Data dbProvider = null;
            switch (_dbConnectionSetting.ConnectionType.ToLower())
            {
                default:
                    if (_dbConnection != null)
                    {
                        dbProvider = new User_Log_DataDAL((SqlConnection)_dbConnection, (SqlTransaction)_dbTransaction);
                    }
                    else
                    {
                        dbProvider = new User_Log_DataDAL(_dbConnectionSetting.ConnectionString);
                    }
                    break;
            }
            return dbProvider;
        }
    }
}
