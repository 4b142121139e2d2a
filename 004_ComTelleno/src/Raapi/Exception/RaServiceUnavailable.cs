/*
 * Application exception for an unavailable RA service, offering the usual empty, message, and
 * message-with-cause constructors.
 */
using System;

namespace Com.Telleno.Raapi.Exception
{
    public class RaServiceUnavailable : ApplicationException
    {
        public RaServiceUnavailable() : base() { }
        public RaServiceUnavailable(String message) : base(message) { }
        public RaServiceUnavailable(String message, ApplicationException cause) : base(message, cause) { }
    }
}
