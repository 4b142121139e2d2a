namespace Fly.Common.Linq
{
    /// <summary>
    /// 条件参数对象的标记接口，其属性为 ParameterValue&lt;T&gt; 或 ParameterValues&lt;T&gt;。
    /// </summary>
    public interface IParameterCondition
    {
    }
}
