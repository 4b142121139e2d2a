/*
 * Reads and writes rows of the User_Log_Data table. Each method builds SQL text, hands it to
 * SQLDataProvider together with this instance's connection and optional transaction, and maps the
 * returned rows to User_Log_Data objects through FormatModel. The filtered overloads append the
 * caller's condition text after "where" exactly as given and pass the caller's parameters along
 * with it. One constructor creates and owns a private connection, and the other borrows a
 * connection and transaction from the caller. Dispose closes the connection only when this
 * instance owns it.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;

namespace Fly.Log
{
    /// <summary>
    /// User_Log_Data数据访问层
    /// </summary>
	internal class User_Log_DataDAL : IUser_Log_Data, IDisposable
	{
         /// <summary>
         /// Every query in this class runs on this connection, whichever constructor set it.
         /// </summary>
         private SqlConnection connection = null;
         /// <summary>
         /// Stays null when the connection-string constructor is used. When it is set, it is passed
         /// to every SQLDataProvider call so the commands run inside the caller's transaction.
         /// </summary>
         private SqlTransaction transaction = null;
         private bool disposed = false;
         /// <summary>
         /// Only the connection-string constructor sets this to true, and Dispose checks it before
         /// closing the connection.
         /// </summary>
         private bool ownsConnection = false;

         public User_Log_DataDAL(string connectionString)
         {
             // The connection is only created here. Nothing in this class calls Open on it.
             connection = new SqlConnection(connectionString);
             ownsConnection = true;
         }

        /// <summary>
        /// This constructor shares the caller's connection and transaction so several DAL calls can
        /// join one transaction. Dispose leaves this connection to the caller.
        /// </summary>
        public User_Log_DataDAL(SqlConnection connection, SqlTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
        }

         #region 格式化实体对象数据

        /// <summary>
        /// The row must contain the columns Id, LogId, CurrentData and OriginalData.
        /// DBNull.ToString() yields "", so a null Id or LogId is skipped and keeps the default 0,
        /// and null text columns become empty strings.
        /// </summary>
        private User_Log_Data FormatModel(DataRow dr)
        {
            User_Log_Data model = new User_Log_Data();

            if (dr["Id"].ToString() != "")
            {
                model.Id = int.Parse(dr["Id"].ToString());
            }

            if (dr["LogId"].ToString() != "")
            {
                model.LogId = int.Parse(dr["LogId"].ToString());
            }

            model.CurrentData = dr["CurrentData"].ToString();

            model.OriginalData = dr["OriginalData"].ToString();


            return model;
        }

        #endregion


		#region  基本方法

		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public bool Exists(int Id)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(1) from User_Log_Data");
			strSql.Append(" where ");
			strSql.Append(" Id = @Id  ");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
			parameters[0].Value = Id;

			object obj = SQLDataProvider.ExecuteScalar(connection, transaction, CommandType.Text, strSql.ToString(),parameters);
			// count(1) returns a number. A null or DBNull scalar is treated as no match, and any
			// non-zero count, for example 2, gives true.
			if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
			{
				return false;
			}
			else
			{
				return int.Parse(obj.ToString()) == 0 ? false : true;
			}
		}

        public bool Exists(string strWhere, DbParameter[] sqlParameters)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from User_Log_Data");
            // With a null or empty condition, the count covers the whole table, so the result is
            // true whenever the table has any row.
            if (!string.IsNullOrEmpty(strWhere))
            {
                strSql.Append(" where ");
                strSql.Append(strWhere);
            }

            object obj = SQLDataProvider.ExecuteScalar(connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);
            if (object.Equals(obj, null) || object.Equals(obj, System.DBNull.Value))
            {
                return false;
            }
            else
            {
                return int.Parse(obj.ToString()) == 0 ? false : true;
            }
        }

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int  Add(User_Log_Data model)
		{
			StringBuilder strSql=new StringBuilder();
            strSql.Append("set nocount on; ");
			strSql.Append("insert into User_Log_Data(");
			strSql.Append("LogId,CurrentData,OriginalData");
			strSql.Append(") values (");
			strSql.Append("@LogId,@CurrentData,@OriginalData");
			strSql.Append(") ");
            // @@IDENTITY is the last identity value generated on the connection, including one
            // produced by a trigger, and ExecuteScalar reads it back as the new Id.
            strSql.Append(";select @@IDENTITY; set nocount off; ");
			SqlParameter[] parameters = {
					new SqlParameter("@LogId", SqlDbType.Int,4),
					new SqlParameter("@CurrentData", SqlDbType.NText),
					new SqlParameter("@OriginalData", SqlDbType.NText)};
			parameters[0].Value = model.LogId;
			parameters[1].Value = model.CurrentData;
			parameters[2].Value = model.OriginalData;

            object obj = SQLDataProvider.ExecuteScalar(connection, transaction, CommandType.Text, strSql.ToString(), parameters);
            // @@IDENTITY comes back as a decimal, which Convert.ToInt32 narrows to an int. A null
            // scalar maps to 0.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
		}
		/// <summary>
		/// 更新一条数据
		/// </summary>
		public bool Update(User_Log_Data model)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update User_Log_Data set ");
			strSql.Append(" LogId = @LogId , ");
			strSql.Append(" CurrentData = @CurrentData , ");
			strSql.Append(" OriginalData = @OriginalData  ");
			strSql.Append(" where Id=@Id ");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4),
					new SqlParameter("@LogId", SqlDbType.Int,4),
					new SqlParameter("@CurrentData", SqlDbType.NText),
					new SqlParameter("@OriginalData", SqlDbType.NText)};
			// The parameters are matched to the SQL by name, so their order in the array does not
			// need to follow the order in the statement text.
			parameters[0].Value = model.Id;
			parameters[1].Value = model.LogId;
			parameters[2].Value = model.CurrentData;
			parameters[3].Value = model.OriginalData;

			int rows=SQLDataProvider.ExecuteNonQuery(connection, transaction, CommandType.Text, strSql.ToString(),parameters);
			// Returns false when no row has the model's Id, so a missing record is reported rather
			// than inserted.
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 删除一条数据
		/// </summary>
		public bool Delete(int Id)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from User_Log_Data ");
			strSql.Append(" where Id=@Id");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
			parameters[0].Value = Id;

			int rows=SQLDataProvider.ExecuteNonQuery(connection, transaction, CommandType.Text, strSql.ToString(),parameters);
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        public bool Delete(string strWhere, DbParameter[] sqlParameters)
        {
            StringBuilder strSql = new StringBuilder();
			strSql.Append("delete from User_Log_Data ");
			// " where " is always appended here, so strWhere must be a non-empty condition. Every
			// row it matches is deleted, and the result is true if at least one was removed.
			strSql.Append(" where " + strWhere);
            int rows = SQLDataProvider.ExecuteNonQuery(connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// 得到一个对象实体
		/// </summary>
		public User_Log_Data GetModel(int Id)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select Id, LogId, CurrentData, OriginalData  ");
			strSql.Append("  from User_Log_Data ");
			strSql.Append(" where Id=@Id");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
			parameters[0].Value = Id;

			DataSet ds=SQLDataProvider.ExecuteDataset(connection, transaction, CommandType.Text, strSql.ToString(),parameters);
			// Only the first returned row is mapped. For a missing Id, the table is empty and null
			// is returned.
			if(ds.Tables[0].Rows.Count>0)
			{
				return FormatModel(ds.Tables[0].Rows[0]);
			}
			else
			{
				return null;
			}
		}

        public User_Log_Data GetModel(string strWhere, DbParameter[] sqlParameters)
        {

            StringBuilder strSql = new StringBuilder();
			strSql.Append("select Id, LogId, CurrentData, OriginalData  ");
			strSql.Append("  from User_Log_Data ");
			strSql.Append(" where " + strWhere);

			DataSet ds = SQLDataProvider.ExecuteDataset(connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			// A model is returned only when exactly one row matches. Zero matches or several
			// matches, for example 3, both give null.
			if(ds.Tables[0].Rows.Count == 1)
			{
				return FormatModel(ds.Tables[0].Rows[0]);
			}
			else
			{
				return null;
			}
        }

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public IList<User_Log_Data> GetList(string strWhere)
		{
            IList<User_Log_Data> list = new List<User_Log_Data>();

			StringBuilder strSql=new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM User_Log_Data ");
			// strWhere must not be null, because Trim is called on it. A blank or whitespace-only
			// condition selects all rows.
			if(strWhere.Trim()!="")
			{
				strSql.Append(" where " + strWhere);
			}
            // No parameters are sent with this query, so any values in strWhere must be written
            // into the text itself.
            DataTable dt = SQLDataProvider.ExecuteDataTable(connection, transaction, CommandType.Text, strSql.ToString());
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(FormatModel(dr));
            }

            return list;
		}

        public IList<User_Log_Data> GetList(string strWhere, DbParameter[] sqlParameters)
        {
            IList<User_Log_Data> list = new List<User_Log_Data>();

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM User_Log_Data ");
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            DataTable dt = SQLDataProvider.ExecuteDataTable(connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(FormatModel(dr));
            }

            return list;
        }

        /// <SUMMARY>
        /// 分页获取数据列表
        /// </SUMMARY>
        public IList<User_Log_Data> GetList(int startRecord, int maxRecord, string strWhere, DbParameter[] sqlParameters)
        {
            IList<User_Log_Data> list = new List<User_Log_Data>();

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM User_Log_Data ");
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            // Paging is done by the SQLDataProvider overload that takes startRecord and maxRecord.
            // This method only builds the filtered select, which has no ORDER BY.
            DataTable dt = SQLDataProvider.ExecuteDataTable(startRecord, maxRecord, connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(FormatModel(dr));
            }

            return list;
        }

        /// <summary>
        /// 获取数据总数
        /// </summary>
        public int GetListCount(string strWhere, DbParameter[] sqlParameters)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) ");
            strSql.Append(" FROM User_Log_Data ");
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }

            DataTable dt = SQLDataProvider.ExecuteDataTable(connection, transaction, CommandType.Text, strSql.ToString(), sqlParameters);

            int result = 0;
            // The count is read from the first cell of the first row. If that text does not parse,
            // TryParse leaves the result at 0.
            int.TryParse(dt.Rows[0][0].ToString(), out result);
            return result;
        }

        /// <SUMMARY>
        /// 释放资源
        /// </SUMMARY>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because cleanup has already run and this class has
            // nothing further for a finalizer to release.
            GC.SuppressFinalize(this);
        }

        /// <SUMMARY>
        /// 释放资源
        /// </SUMMARY>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag turns any later Dispose call into a no-op, so the connection is
            // closed at most once.
            if (!this.disposed)
            {
                // With disposing false, the connection is not touched, because it may already be
                // finalized; a caller's connection is left to the caller.
                if (disposing && this.ownsConnection)
                {
                    this.connection.Close();
                    this.connection.Dispose();
                }
                this.disposed = true;
            }
        }

        #endregion

    }
}
