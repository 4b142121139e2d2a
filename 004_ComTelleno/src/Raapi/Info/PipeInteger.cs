/*
 * Mutable wrapper around one int, starting at zero, read and replaced through Value.
 */
namespace Com.Telleno.Raapi.Info
{
    public class PipeInteger
    {
        private int value = 0;

        public int Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

    }
}
