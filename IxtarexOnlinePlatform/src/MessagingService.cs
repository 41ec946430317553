/*
 * Each call builds a new Messaging for the given transport, bound to the service's session, so two
 * calls with one transport give separate objects.
 */
using System.Collections.Generic;
using Ixtarex.Collections;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
    public class MessagingService : Service
    {
        private Dictionary<string, Messaging> messaging = new Dictionary<string, Messaging>();

        public Messaging GetMessaging(string transport)
        {
            return new Messaging(Session, transport);
        }
    }
}
