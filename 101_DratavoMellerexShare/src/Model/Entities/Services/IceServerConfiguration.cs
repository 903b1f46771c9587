/*
 * One ICE server entry with its URL, key, key expiry and credential type.
 */
using System;

using Dratavo.Mellerex.Share.Model.Configuration;

namespace Dratavo.Mellerex.Share.Model.Entities.Services
{
    public class IceServerConfiguration
    {
        public string Url { get; set; }
        /// <summary>
        /// Stays 3600 when no value is supplied.
        /// </summary>
        public int Ttl { get; set; } = 3600;
        public string Key { get; set; }
        public DateTime? KeyExpiration { get; set; }
        public IceCredentialType CredentialType { get; set; }
    }
}
