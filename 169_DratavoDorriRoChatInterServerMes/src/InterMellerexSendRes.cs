/*
 * Send outcome: an HTTP-style status code plus the ids of endpoints that were not reached.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public class InterMellerexSendRes
    {
        public int StatusCode { get; set; }

        public List<Guid> NonReachableEndpoints { get; set; }
    }
}
