/*
 * Numeric response codes grouped by purpose: general status, license outcomes, agent lifecycle
 * commands, negative values for connection failures, and one large value for shutdown.
 */
using System;
namespace DotNetAgent.Communication
{
    public class ResponseCodeConstants
    {
        //general codes
        public const Int32 NORMAL = 1;
        public const Int32 EMPTY = 0;
        public const Int32 EXCEPTION = 4;

        //license codes        
        public const Int32 LICENSE_OK = 700;
        public const Int32 LICENSE_EXPIRED = 701;
        public const Int32 LICENSE_INSTANCES_EXCEEDED = 702;
        public const Int32 INSTANCE_ADD_FAILED = 703;
        public const Int32 INSUFFICIENT_CREDITS = 704;

        //agent codes
        public const Int32 DELETE_AGENT = 900;
        public const Int32 INVALID_AGENT = 901;
        public const Int32 UNMANAGE_AGENT = 910;
        public const Int32 MANAGE_AGENT = 911;
        public const Int32 AGENT_CONFIG_UPDATED = 920;

        //response code for no connection
        public const Int32 NOT_CONNECTED = -1;
        /// <summary>
        /// The codes in this group are all negative, which keeps them apart from the non-negative
        /// ranges above.
        /// </summary>
        public const Int32 RESPONSE_OBJ_NULL = -2;
        public const Int32 CONNECT_TO_SERVICE_NOT_TO_COLLECTOR = -3;
        public const Int32 UNINSTALL_AGENT = -4;

        public const Int32 AGENT_SHUTDOWN = 999999;
    }
}
