/*
 * Declares the data-access contract for User_Log records: existence checks, add, update, delete,
 * single lookup, listing and counting, each by integer Id or by a filter string with DbParameter
 * values. Implementations are IDisposable, so callers should dispose them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Fly.Log
{
    interface IUser_Log : IDisposable
    {
        bool Exists(int Id);
        bool Exists(string strWhere, DbParameter[] sqlParameters);

        int Add(User_Log model);

        bool Update(User_Log model);

        bool Delete(int Id);
        bool Delete(string strWhere, DbParameter[] sqlParameters);

        User_Log GetModel(int Id);
        User_Log GetModel(string strWhere, DbParameter[] sqlParameters);

        IList<User_Log> GetList(string strWhere);
        IList<User_Log> GetList(string strWhere, DbParameter[] sqlParameters);
        /// <summary>
        /// Only list overload taking startRecord and maxRecord; GetListCount takes the same filter
        /// arguments.
        /// </summary>
        IList<User_Log> GetList(int startRecord, int maxRecord, string strWhere, DbParameter[] sqlParameters);

        int GetListCount(string strWhere, DbParameter[] sqlParameters);
    }
}
