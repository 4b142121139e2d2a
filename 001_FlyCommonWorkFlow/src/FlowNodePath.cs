/*
 * A mutable record that pairs three Guid identifiers with a state id, a node id, an operation type
 * and a list of authorizations. Every property is a plain get/set over its backing field with no
 * validation or change tracking.
 */
using System;
using System.Collections.Generic;

namespace Fly.Common.WorkFlow
{
    internal class FlowNodePath
    {
        /// <summary>
        /// Guid fields start as Guid.Empty until assigned.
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

        private Guid _pid;
        public Guid Pid
        {
            get
            {
                return _pid;
            }
            set
            {
                _pid = value;
            }
        }

        private Guid _rid;
        public Guid Rid
        {
            get
            {
                return _rid;
            }
            set
            {
                _rid = value;
            }
        }

        private int _stateId;
        public int StateId
        {
            get
            {
                return _stateId;
            }
            set
            {
                _stateId = value;
            }
        }

        private int _nodeId;
        public int NodeId
        {
            get
            {
                return _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }

        /// <summary>
        /// Unless set, this reads as 0, which is OptType.Add rather than Unknow.
        /// </summary>
        private OptType _optType;
        public OptType OptType
        {
            get
            {
                return this._optType;
            }
            set
            {
                this._optType = value;
            }
        }

        /// <summary>
        /// Starts as an empty list so callers can add entries without a null check. The setter
        /// replaces the whole instance, so assigning null makes later reads return null.
        /// </summary>
        private List<IAuthorization> authorizations = new List<IAuthorization>();
        public List<IAuthorization> Authorizations
        {
            get { return authorizations; }
            set { authorizations = value; }
        }
    }
}
