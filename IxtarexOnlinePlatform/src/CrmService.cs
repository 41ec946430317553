/*
 * Hands out one Crm per credential: each is created on the first request and the same cached
 * instance is returned afterwards, and the parameterless overload uses Credential.Me.
 */
using System.Collections.Generic;
using Ixtarex.Collections;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
    public class CrmService : Service
    {
        private Dictionary<Credential, Crm> configurations = new Dictionary<Credential, Crm>();

        public Crm GetCRM()
        {
            return GetCRM(Credential.Me);
        }

        public Crm GetCRM(Credential credential)
        {
            if (!configurations.ContainsKey(credential))
            {
                configurations[credential] = new Crm(Session, credential);
            }
            return configurations[credential];
        }
    }
}
