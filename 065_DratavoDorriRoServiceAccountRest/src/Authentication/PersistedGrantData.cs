/*
 * Holds one stored grant row: its key, type, subject, session and client, its creation time, an
 * optional expiry and the serialized grant data.
 */
using System;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    public class PersistedGrantData
    {
        public int Id { get; set; }
        public string GrantKey { get; set; }
        public string Type { get; set; }
        public string SubjectId { get; set; }
        public string SessionId { get; set; }
        public string ClientId { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? Expiration { get; set; }
        public string Data { get; set; }
    }
}
