/*
 * Maps rows of the User_Log table to User_Log objects and back by sending parameterized SQL text
 * through Fly.SQLDataProvider, always on the one connection and transaction held by the instance.
 * Each public method builds its statement in a StringBuilder, hands it to the provider with that
 * shared connection and transaction, and turns the result into a bool, an int, or models built row
 * by row in FormatModel. A caller either supplies a connection string, so the instance owns the
 * connection, or passes its own connection and transaction so several calls join that transaction.
 * Dispose belongs after the last call, and it closes only an owned connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Fly;

namespace Fly.Log
{
	/// <summary>
	/// User_LogDAL
	/// </summary>
	internal class User_LogDAL : IUser_Log, IDisposable
	{

		#region 构造函数
		/// <summary>
		/// Every query passes this connection and transaction; the string constructor leaves the
		/// transaction null, and that null goes to each provider call.
		/// </summary>
		SqlConnection connection = null;
		SqlTransaction transaction = null;
		// Only a connection made here is closed by Dispose; a caller's stays open for its transaction.
		bool ownsConnection = false;

		/// <summary>
		/// The SqlConnection is created here but not opened.
		/// </summary>
		public User_LogDAL(string connectionString)
		{
			connection = new SqlConnection(connectionString);
			ownsConnection = true;
		}

		/// <summary>
		/// Both objects are passed unchanged to every provider call, so each statement here runs
		/// inside the caller's transaction.
		/// </summary>
		public User_LogDAL(SqlConnection connection, SqlTransaction transaction)
		{
			this.connection = connection;
			this.transaction = transaction;
		}
		#endregion 构造函数

		#region 对象实体绑定数据
		/// <summary>
		/// 对象实体绑定数据
		/// </summary>
		/// <param name="dr"></param>
		/// <returns></returns>
		private User_Log FormatModel(DataRow dr)
		{
			// Id and IsrtDate are set only when the column text is non-empty; a DBNull column
			// gives "" from ToString, so those fields keep the model's defaults, while null string
			// columns become "".
			User_Log model = new User_Log();
			// int.Parse throws if the Id text is not a whole number.
			if (dr["Id"].ToString() != "")
			{
				model.Id = int.Parse(dr["Id"].ToString());
			}
			model.IsrtUserName = dr["IsrtUserName"].ToString();
			model.IsrtUserRole = dr["IsrtUserRole"].ToString();
			model.IsrtUserDept = dr["IsrtUserDept"].ToString();
			model.IsrtUserArea = dr["IsrtUserArea"].ToString();
			model.FlowCheckUser = dr["FlowCheckUser"].ToString();
			model.FlowNodeId = dr["FlowNodeId"].ToString();
			model.FlowStatus = dr["FlowStatus"].ToString();
			model.ObjectId = dr["ObjectId"].ToString();
			model.AppId = dr["AppId"].ToString();
			// The table column is Code but the model property is FunctionType; Add and Update map
			// the same pair through @Code, so renaming either side must change all three places.
			model.FunctionType = dr["Code"].ToString();
			model.FunctionId = dr["FunctionId"].ToString();
			model.Content = dr["Content"].ToString();
			model.Notice = dr["Notice"].ToString();
			if (dr["IsrtDate"].ToString() != "")
			{
				// A null IsrtDate column is skipped by the check above, leaving IsrtDate at
				// whatever User_Log starts it with.
				model.IsrtDate = DateTime.Parse(dr["IsrtDate"].ToString());
			}
			model.IsrtUser = dr["IsrtUser"].ToString();

			return model;
		}
		#endregion 对象实体绑定数据

		#region 是否已存在

		/// <summary>
		/// 根据对象编号判断是否存在数据
		/// </summary>
		/// <returns>是否已存在</returns>
		public bool Exists(int Id)
		{
			// Counts rows with the given Id, so any count above zero, such as 1, gives true.
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select count(1) from User_Log");
			strSql.Append(" where ");
			strSql.Append(" Id = @Id  ");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)};
			parameters[0].Value = Id;


			object obj = Fly.SQLDataProvider.ExecuteScalar(this.connection, this.transaction, CommandType.Text, strSql.ToString(), parameters);
			int cmdresult;
			// A null or DBNull scalar is read as a count of 0, so it returns false.
			if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
			{
				cmdresult = 0;
			}
			else
			{
				cmdresult = int.Parse(obj.ToString());
			}
			if (cmdresult == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// 根据where条件判断是否存在数据
		/// </summary>
		/// <returns>是否已存在</returns>
		public bool Exists(string strWhere, DbParameter[] sqlParameters)
		{
			// If strWhere is null or empty, no where clause is added and the whole table is
			// counted, so the result is true whenever the table has any row; parameter names in
			// sqlParameters must match those used in strWhere.
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select count(1) from User_Log");
			if (!string.IsNullOrEmpty(strWhere))
			{
				strSql.Append(" where ");
				strSql.Append(strWhere);
			}
			object obj = Fly.SQLDataProvider.ExecuteScalar(this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			int cmdresult;
			if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
			{
				cmdresult = 0;
			}
			else
			{
				cmdresult = int.Parse(obj.ToString());
			}
			if (cmdresult == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		#endregion 是否已存在

		#region 增加记录

		/// <summary>
		/// 增加记录
		/// </summary>
		/// <param name="model">对象实体</param>
		/// <returns>新Id</returns>
		public int Add(User_Log model)
		{
			StringBuilder strSql = new StringBuilder();
			// With nocount on, the insert's row-count message is not sent, and the batch's scalar
			// result is the identity selected after the insert; nocount is switched off again at
			// the end.
			strSql.Append("set nocount on; ");
			strSql.Append("insert into User_Log(");
			strSql.Append("IsrtUserName,IsrtUserRole,IsrtUserDept,IsrtUserArea,FlowCheckUser,FlowNodeId,FlowStatus,ObjectId,AppId,Code,FunctionId,Content,Notice,IsrtDate,IsrtUser");
			strSql.Append(") values (");
			strSql.Append("@IsrtUserName,@IsrtUserRole,@IsrtUserDept,@IsrtUserArea,@FlowCheckUser,@FlowNodeId,@FlowStatus,@ObjectId,@AppId,@Code,@FunctionId,@Content,@Notice,@IsrtDate,@IsrtUser");
			strSql.Append(") ");
			strSql.Append(";select @@IDENTITY; set nocount off; ");
			// The order here fixes the indexes used below, so a new column must be added in the
			// column list, the values list, this array and the assignments at matching positions.
			SqlParameter[] parameters = {new SqlParameter("@IsrtUserName", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserRole", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserDept", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserArea", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowCheckUser", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowNodeId", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowStatus", SqlDbType.NVarChar,50),
					new SqlParameter("@ObjectId", SqlDbType.NVarChar,50),
					new SqlParameter("@AppId", SqlDbType.NVarChar,50),
					new SqlParameter("@Code", SqlDbType.NVarChar,50),
					new SqlParameter("@FunctionId", SqlDbType.NVarChar,50),
					new SqlParameter("@Content", SqlDbType.NVarChar,50),
					new SqlParameter("@Notice", SqlDbType.NVarChar,500),
					new SqlParameter("@IsrtDate", SqlDbType.DateTime),
					new SqlParameter("@IsrtUser", SqlDbType.NVarChar,50)};
			parameters[0].Value = model.IsrtUserName;
			parameters[1].Value = model.IsrtUserRole;
			parameters[2].Value = model.IsrtUserDept;
			parameters[3].Value = model.IsrtUserArea;
			parameters[4].Value = model.FlowCheckUser;
			parameters[5].Value = model.FlowNodeId;
			parameters[6].Value = model.FlowStatus;
			parameters[7].Value = model.ObjectId;
			parameters[8].Value = model.AppId;
			parameters[9].Value = model.FunctionType;
			parameters[10].Value = model.FunctionId;
			parameters[11].Value = model.Content;
			parameters[12].Value = model.Notice;
			parameters[13].Value = model.IsrtDate;
			parameters[14].Value = model.IsrtUser;


			// @@IDENTITY comes back as a numeric value, so Convert.ToInt32 turns, say, 42 as a
			// decimal into the int 42.
			object obj = Fly.SQLDataProvider.ExecuteScalar(this.connection, this.transaction, CommandType.Text, strSql.ToString(), parameters);
			if (obj == null)
			{
				// A null scalar yields 0 as the new Id.
				return 0;
			}
			else
			{
				return Convert.ToInt32(obj);
			}
		}
		#endregion 增加记录

		#region 修改记录
		/// <summary>
		/// 修改记录
		/// </summary>
		/// <param name="model">对象实体</param>
		/// <returns>Id</returns>
		public bool Update(User_Log model)
		{
			// Rewrites all fifteen data columns of the row whose Id is model.Id; true means at
			// least one row changed, false means no row had that Id.
			StringBuilder strSql = new StringBuilder();
			strSql.Append("update User_Log set ");
			strSql.Append(" IsrtUserName = @IsrtUserName , ");
			strSql.Append(" IsrtUserRole = @IsrtUserRole , ");
			strSql.Append(" IsrtUserDept = @IsrtUserDept , ");
			strSql.Append(" IsrtUserArea = @IsrtUserArea , ");
			strSql.Append(" FlowCheckUser = @FlowCheckUser , ");
			strSql.Append(" FlowNodeId = @FlowNodeId , ");
			strSql.Append(" FlowStatus = @FlowStatus , ");
			strSql.Append(" ObjectId = @ObjectId , ");
			strSql.Append(" AppId = @AppId , ");
			strSql.Append(" Code = @Code , ");
			strSql.Append(" FunctionId = @FunctionId , ");
			strSql.Append(" Content = @Content , ");
			strSql.Append(" Notice = @Notice , ");
			strSql.Append(" IsrtDate = @IsrtDate , ");
			strSql.Append(" IsrtUser = @IsrtUser  ");
			strSql.Append(" where Id=@Id ");
			SqlParameter[] parameters = {new SqlParameter("@Id", SqlDbType.Int,4),
					new SqlParameter("@IsrtUserName", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserRole", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserDept", SqlDbType.NVarChar,50),
					new SqlParameter("@IsrtUserArea", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowCheckUser", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowNodeId", SqlDbType.NVarChar,50),
					new SqlParameter("@FlowStatus", SqlDbType.NVarChar,50),
					new SqlParameter("@ObjectId", SqlDbType.NVarChar,50),
					new SqlParameter("@AppId", SqlDbType.NVarChar,50),
					new SqlParameter("@Code", SqlDbType.NVarChar,50),
					new SqlParameter("@FunctionId", SqlDbType.NVarChar,50),
					new SqlParameter("@Content", SqlDbType.NVarChar,50),
					new SqlParameter("@Notice", SqlDbType.NVarChar,500),
					new SqlParameter("@IsrtDate", SqlDbType.DateTime),
					new SqlParameter("@IsrtUser", SqlDbType.NVarChar,50)};
			// Index 0 is @Id here, so every other parameter sits one slot later than in Add.
			parameters[0].Value = model.Id;
			parameters[1].Value = model.IsrtUserName;
			parameters[2].Value = model.IsrtUserRole;
			parameters[3].Value = model.IsrtUserDept;
			parameters[4].Value = model.IsrtUserArea;
			parameters[5].Value = model.FlowCheckUser;
			parameters[6].Value = model.FlowNodeId;
			parameters[7].Value = model.FlowStatus;
			parameters[8].Value = model.ObjectId;
			parameters[9].Value = model.AppId;
			parameters[10].Value = model.FunctionType;
			parameters[11].Value = model.FunctionId;
			parameters[12].Value = model.Content;
			parameters[13].Value = model.Notice;
			parameters[14].Value = model.IsrtDate;
			parameters[15].Value = model.IsrtUser;

			int rows = Fly.SQLDataProvider.ExecuteNonQuery(this.connection, this.transaction, CommandType.Text, strSql.ToString(), parameters);
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion 修改记录

		#region 删除记录
		/// <summary>
		/// 根据Id删除记录
		/// </summary>
		/// <param name="Id">Id</param>
		/// <returns>是否成功</returns>
		public bool Delete(int Id)
		{

			// Returns true only if a row with that Id was removed.
			StringBuilder strSql = new StringBuilder();
			strSql.Append("delete from User_Log ");
			strSql.Append(" where Id=@Id");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
			parameters[0].Value = Id;

			int rows = Fly.SQLDataProvider.ExecuteNonQuery(this.connection, this.transaction, CommandType.Text, strSql.ToString(), parameters);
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
		/// 根据where条件删除记录
		/// </summary>
		/// <param name="strWhere">where条件</param>
		/// <returns>是否成功</returns>
		public bool Delete(string strWhere, DbParameter[] sqlParameters)
		{
			StringBuilder strSql = new StringBuilder();
			strSql.Append("delete from User_Log ");
			// The where keyword is always appended, so strWhere must hold a complete condition; an
			// empty one leaves a bare where and the statement cannot run.
			strSql.Append(" where " + strWhere);
			int rows = Fly.SQLDataProvider.ExecuteNonQuery(this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		#endregion 删除记录

		#region 得到对象实体
		/// <summary>
		/// 得到对象实体
		/// </summary>
		/// <param name="Id">Id</param>
		/// <returns>对象实体</returns>
		public User_Log GetModel(int Id)
		{

			// Returns the first row that matches, or null when none does.
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select Id, IsrtUserName, IsrtUserRole, IsrtUserDept, IsrtUserArea, FlowCheckUser, FlowNodeId, FlowStatus, ObjectId, AppId, Code, FunctionId, Content, Notice, IsrtDate, IsrtUser  ");
			strSql.Append("  from User_Log ");
			strSql.Append(" where Id=@Id");
			SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
			parameters[0].Value = Id;

			DataSet ds = Fly.SQLDataProvider.ExecuteDataset(this.connection, this.transaction, CommandType.Text, strSql.ToString(), parameters);
			if (ds.Tables[0].Rows.Count > 0)
			{
				return FormatModel(ds.Tables[0].Rows[0]);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// 根据sql条件得到对象实体
		/// </summary>
		/// <param name="strWhere">sql条件</param>
		/// <returns>对象实体</returns>
		public User_Log GetModel(string strWhere, DbParameter[] sqlParameters)
		{
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select Id, IsrtUserName, IsrtUserRole, IsrtUserDept, IsrtUserArea, FlowCheckUser, FlowNodeId, FlowStatus, ObjectId, AppId, Code, FunctionId, Content, Notice, IsrtDate, IsrtUser  ");
			strSql.Append("  from User_Log ");
			// As with the where-based Delete, strWhere must be a full, non-empty condition.
			strSql.Append(" where " + strWhere);

			DataSet ds = Fly.SQLDataProvider.ExecuteDataset(this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			// A model comes back only when exactly one row matches; zero rows or two or more rows
			// both give null.
			if (ds.Tables[0].Rows.Count == 1)
			{
				return FormatModel(ds.Tables[0].Rows[0]);
			}
			else
			{
				return null;
			}
		}
		#endregion 得到对象实体

		#region 得到对象实体集合

		/// <summary>
		/// 根据where条件得到对象实体集合
		/// </summary>
		/// <param name="strWhere">where条件</param>
		/// <returns>对象实体集合</returns>
		public IList<User_Log> GetList(string strWhere)
		{
			StringBuilder strSql = new StringBuilder();
			// The select lists every column, so FormatModel's indexer needs each column it reads
			// to exist in the table or it throws.
			strSql.Append("select * ");
			strSql.Append(" FROM User_Log ");
			// strWhere must not be null because Trim is called on it; an empty or all-space value
			// returns every row.
			if (strWhere.Trim() != "")
			{
				strSql.Append(" where " + strWhere);
			}
			IList<User_Log> models = new List<User_Log>();
			// No parameters are passed, so strWhere must not refer to any @ names.
			DataTable dt = Fly.SQLDataProvider.ExecuteDataTable(this.connection, this.transaction, CommandType.Text, strSql.ToString());
			foreach (DataRow dr in dt.Rows)
			{
				models.Add(FormatModel(dr));
			}
			return models;
		}

		/// <summary>
		/// 根据where条件得到对象实体集合
		/// </summary>
		/// <param name="strWhere">where条件</param>
		/// <returns>对象实体集合</returns>
		public IList<User_Log> GetList(string strWhere, DbParameter[] sqlParameters)
		{
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select * ");
			strSql.Append(" FROM User_Log ");
			if (strWhere.Trim() != "")
			{
				strSql.Append(" where " + strWhere);
			}
			IList<User_Log> models = new List<User_Log>();
			// Rows are converted in the order the provider returns them; an empty result gives an
			// empty list, not null.
			DataTable dt = Fly.SQLDataProvider.ExecuteDataTable(this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			foreach (DataRow dr in dt.Rows)
			{
				models.Add(FormatModel(dr));
			}
			return models;
		}
		/// <summary>
		/// 获得数据列表
		/// </summary>
		/// <param name="startRecord">从哪一条记录开始获取</param>
		/// <param name="maxRecord">最多获取条数</param>
		/// <param name="strWhere">查询条件</param>
		/// <returns>对象实体集合</returns>
		public IList<User_Log> GetList(int startRecord, int maxRecord, string strWhere, DbParameter[] sqlParameters)
		{
			StringBuilder strSql = new StringBuilder();
			strSql.Append("select * ");
			strSql.Append(" FROM User_Log ");
			if (strWhere.Trim() != "")
			{
				strSql.Append(" where " + strWhere);
			}
			IList<User_Log> models = new List<User_Log>();
			// startRecord and maxRecord go to the provider's paging overload; per the doc comment
			// above they are the first record to take and the most to return.
			DataTable dt = Fly.SQLDataProvider.ExecuteDataTable(startRecord, maxRecord, this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			foreach (DataRow dr in dt.Rows)
			{
				models.Add(FormatModel(dr));
			}
			return models;
		}
		#endregion 得到对象实体集合

		#region 得到总记录数

		public int GetListCount(string strWhere, DbParameter[] sqlParameters)
		{
			StringBuilder strSql = new StringBuilder();
			// Uses the same where handling as GetList, so a blank strWhere counts the whole table.
			strSql.Append("select count(1) ");
			strSql.Append(" FROM User_Log ");
			if (strWhere.Trim() != "")
			{
				strSql.Append(" where " + strWhere);
			}
			DataTable dt = Fly.SQLDataProvider.ExecuteDataTable(this.connection, this.transaction, CommandType.Text, strSql.ToString(), sqlParameters);
			int resultValue = 0;
			// If the first cell cannot be parsed, TryParse leaves resultValue at 0 and 0 is
			// returned.
			int.TryParse(dt.Rows[0][0].ToString(), out resultValue);
			return resultValue;
		}

		#endregion 得到总记录数

		#region 释放资源
		/// <summary>
		/// Set once the first Dispose runs, so later calls do nothing.
		/// </summary>
		private bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			// Finalization is skipped because Dispose(true) has already done the cleanup.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Called with false, this only marks the instance disposed; with true it also releases the
		/// connection when this instance created it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing && ownsConnection)
				{
					// The connection is closed and then disposed; after this any further query on
					// this instance uses a closed, disposed connection.
					connection.Close();
					connection.Dispose();
				}

				disposed = true;
			}
		}
		#endregion 释放资源
	}
}
