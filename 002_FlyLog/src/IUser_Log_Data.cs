/*
 * Gives User_Log_Data the same contract as User_Log: lookups, changes and counts, each keyed by
 * integer Id or by a filter string plus DbParameter array. Extending IDisposable means callers
 * must dispose implementations.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Fly.Log
{
    interface IUser_Log_Data : IDisposable
    {
        bool Exists(int Id);
        bool Exists(string strWhere, DbParameter[] sqlParameters);

        int Add(User_Log_Data model);

        bool Update(User_Log_Data model);

        bool Delete(int Id);
        bool Delete(string strWhere, DbParameter[] sqlParameters);

        User_Log_Data GetModel(int Id);
        User_Log_Data GetModel(string strWhere, DbParameter[] sqlParameters);

        /// <summary>
        /// Unlike the other filter methods, this overload accepts no DbParameter array.
        /// </summary>
        IList<User_Log_Data> GetList(string strWhere);
        IList<User_Log_Data> GetList(string strWhere, DbParameter[] sqlParameters);
        IList<User_Log_Data> GetList(int startRecord, int maxRecord, string strWhere, DbParameter[] sqlParameters);

        int GetListCount(string strWhere, DbParameter[] sqlParameters);
    }
}
