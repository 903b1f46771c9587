using System;

namespace Dratavo.DorriRo.Service.Contracts.DeviceWatcher
{
    /// <summary>
    /// Published when a user's device-management server token is about to expire.
    /// </summary>
    public class McConnectionCredentialsExpiring
    {
        public Guid UserPublicId { get; set; }

        public DateTime? CurrentTokenExpirationUtc { get; set; }
    }

    /// <summary>
    /// Published when a live client hands over a renewed token.
    /// </summary>
    public class McConnectionCredentialsRenewed
    {
        public Guid UserPublicId { get; set; }

        public string Token { get; set; }
    }
}
