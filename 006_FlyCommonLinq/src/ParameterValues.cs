using System.Collections.Generic;

namespace Fly.Common.Linq
{
    /// <summary>
    /// 逻辑类型
    /// </summary>
    public enum LogicEnum
    {
        /// <summary>
        /// 或逻辑
        /// </summary>
        Or = 0,
        /// <summary>
        /// 并逻辑
        /// </summary>
        And
    }
    /// <summary>
    /// 比较运算符
    /// </summary>
    public enum OptEnum
    {
        /// <summary>
        /// 等于，值类型|字符串。针对空值的值类型无法使用该方法。
        /// </summary>
        Equal,
        /// <summary>
        /// 不等，值类型|字符串。针对空值的值类型无法使用该方法。
        /// </summary>
        NotEqual,
        /// <summary>
        /// 大于:值类型|字符串
        /// </summary>
        GreaterThan,
        /// <summary>
        /// 小于:值类型|字符串
        /// </summary>
        LessThan,
        /// <summary>
        /// 大于等于,值类型|字符串
        /// </summary>
        GreaterThanOrEqual,
        /// <summary>
        /// 小于等于,值类型|字符串
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// 相似,字符串
        /// </summary>
        Like,
        /// <summary>
        /// 不相似,字符串
        /// </summary>
        NotLike,
        /// <summary>
        /// 相似,字符串
        /// </summary>
        StartWith = 10,
        /// <summary>
        /// 相似,字符串
        /// </summary>
        EndWith,
        /// <summary>
        /// 相似,字符串
        /// </summary>
        NotStartWith,
        /// <summary>
        /// 相似,字符串
        /// </summary>
        NotEndWith,
    }
    /// <summary>
    /// 相同类型限制多个参数间的逻辑关系，例如Age:{18|20}就表示年龄等于18或者20，而实际情况中逻辑多种多样 Age:{大于20或者小于等于18}， Age:{在18至20之间}等多种。
    /// 这样我们只需要扩展我们的逻辑运算符，而不需要扩展整个 ParameterValues<> 类，并且能应对99.9%的条件查询。
    /// 如果你的条件不在以上种类中的话，请认证思考你的业务设计合理性。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ParameterValues<T> : IParameterValue
    {
        /// <summary>
        /// Defaults to Or, the enum's zero value.
        /// </summary>
        private LogicEnum _logic;
        /// <summary>
        /// 多参数逻辑设定。
        /// </summary>
        public LogicEnum Logic
        {
            get { return _logic; }
            set { _logic = value; }
        }

        /// <summary>
        /// Starts as an empty list; with no values the builder produces a null term for this field.
        /// </summary>
        private IList<ParameterValue<T>> _values = new List<ParameterValue<T>>();
        /// <summary>
        /// 关联字段值集合。
        /// </summary>
        public IList<ParameterValue<T>> Values
        {
            get { return _values; }
            set { _values = value; }
        }
    }
}
