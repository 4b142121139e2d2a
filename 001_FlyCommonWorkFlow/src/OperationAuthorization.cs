/*
 * Pairs one operation type with its authorization entries, in the same shape as FlowNodePath's
 * OptType and Authorizations.
 */
using System.Collections.Generic;

namespace Fly.Common.WorkFlow
{
    internal class OperationAuthorization
    {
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
        /// Starts empty rather than null, and the setter replaces the whole list.
        /// </summary>
        private List<IAuthorization> authorizations = new List<IAuthorization>();
        public List<IAuthorization> Authorizations
        {
            get { return authorizations; }
            set { authorizations = value; }
        }

    }
}
