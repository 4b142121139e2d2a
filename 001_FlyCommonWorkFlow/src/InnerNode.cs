/*
 * A mutable holder that combines an integer state, an operation type and a Guid, each exposed as a
 * plain get/set property with no validation.
 */
using System;

namespace Fly.Common.WorkFlow
{
    internal class InnerNode
    {
        private int _state;
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        /// <summary>
        /// Unless set, this reads as 0, which is OptType.Add rather than Unknow.
        /// </summary>
        private OptType _opt;
        public OptType Opt
        {
            get
            {
                return _opt;
            }
            set
            {
                _opt = value;
            }
        }

        /// <summary>
        /// Defaults to Guid.Empty.
        /// </summary>
        private Guid _uid;
        public Guid Uid
        {
            get
            {
                return _uid;
            }
            set
            {
                _uid = value;
            }
        }
    }
}
