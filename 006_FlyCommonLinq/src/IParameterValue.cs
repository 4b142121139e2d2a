namespace Fly.Common.Linq
{
    /// <summary>
    /// 参数值的标记接口。
    /// </summary>
    public interface IParameterValue
    {
    }

    /// <summary>
    /// 类型为 T 的参数值的标记接口。
    /// </summary>
    public interface IParameterValue<T>
    {
    }
}
