/*
 * Operation result for SQL-script certificate operations, adding record index, record count and
 * script runtime. All three are kept as unparsed strings.
 */
using System;

using Com.Telleno.Util;

namespace Com.Telleno.Raapi.Result {
	using DateTime = System.DateTime;

	/// <summary>
	/// 执行SQL脚本的方式操作证书的时候，接口返回此对象
	/// </summary>
	public class SqlResult : OperationResult{
        private String sqlRecordsIndex;
        private String sqlRecordsCount;
        private String sqlScriptRuntime;

        public String SqlRecordsCount
        {
            get { return sqlRecordsCount; }
            set { sqlRecordsCount = value; }
        }

        public String SqlRecordsIndex
        {
            get { return sqlRecordsIndex; }
            set { sqlRecordsIndex = value; }
        }

        public String SqlScriptRuntime
        {
            get { return sqlScriptRuntime; }
            set { sqlScriptRuntime = value; }
        }
	}
}
