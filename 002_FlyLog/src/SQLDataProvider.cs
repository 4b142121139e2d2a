/*
 * Static helpers each run one SQL Server command and return a scalar, an affected-row count, a
 * DataSet, its first table or a window of rows. Every helper goes through PrepareCommand and
 * clears the command's parameters before the command is disposed, so the caller's DbParameter
 * objects can be added to another command afterwards. The connection is left open after each call,
 * and closing it is the caller's job.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Fly
{
    /// <summary>
    /// SQL Server数据访问帮助类：在给定的连接和事务上执行命令，连接关闭时先打开它。
    /// </summary>
    public class SQLDataProvider
    {
        /// <summary>
        /// The parameters must really be SqlParameter instances, because SqlParameterCollection.Add
        /// rejects other DbParameter types.
        /// </summary>
        private static SqlCommand PrepareCommand(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, DbParameter[] commandParameters)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            SqlCommand command = new SqlCommand(commandText, connection, transaction);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (DbParameter parameter in commandParameters)
                {
                    // 空值以DBNull传给数据库
                    if (parameter.Value == null)
                    {
                        // This writes into the caller's own parameter object, so its Value stays
                        // DBNull after the call returns.
                        parameter.Value = System.DBNull.Value;
                    }
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        public static object ExecuteScalar(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, params DbParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, transaction, commandType, commandText, commandParameters))
            {
                object result = command.ExecuteScalar();
                command.Parameters.Clear();
                return result;
            }
        }

        public static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, params DbParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, transaction, commandType, commandText, commandParameters))
            {
                int rows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rows;
            }
        }

        public static DataSet ExecuteDataset(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, params DbParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, transaction, commandType, commandText, commandParameters))
            {
                DataSet dataSet = new DataSet();
                // Fill makes one table for each result set the command returns.
                new SqlDataAdapter(command).Fill(dataSet);
                command.Parameters.Clear();
                return dataSet;
            }
        }

        public static DataTable ExecuteDataTable(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, params DbParameter[] commandParameters)
        {
            // Only the first result set's table is returned; a command that yields no result set
            // leaves the DataSet empty, and Tables[0] then throws.
            return ExecuteDataset(connection, transaction, commandType, commandText, commandParameters).Tables[0];
        }

        /// <summary>
        /// 返回从第startRecord条（从0开始）起的最多maxRecord条记录
        /// </summary>
        public static DataTable ExecuteDataTable(int startRecord, int maxRecord, SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, params DbParameter[] commandParameters)
        {
            using (SqlCommand command = PrepareCommand(connection, transaction, commandType, commandText, commandParameters))
            {
                DataSet dataSet = new DataSet();
                // Fill reads past the first startRecord rows and keeps at most maxRecord rows in a
                // table named "Table". For example, startRecord 20 and maxRecord 10 give rows 21
                // to 30, and maxRecord 0 keeps every row after the start.
                new SqlDataAdapter(command).Fill(dataSet, startRecord, maxRecord, "Table");
                command.Parameters.Clear();
                return dataSet.Tables[0];
            }
        }
    }
}
