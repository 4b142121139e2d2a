/*
 * Holds one comparison: value V and operator O, which ParameterBuilder reads by these exact names
 * through reflection.
 */
namespace Fly.Common.Linq
{
    public class ParameterValue<T> : IParameterValue, IParameterValue<T>
    {
        private T _V;
        private OptEnum _O;

        public T V
        {
            get { return _V; }
            set { _V = value; }
        }

        public OptEnum O
        {
            get { return _O; }
            set { _O = value; }
        }
    }
}
