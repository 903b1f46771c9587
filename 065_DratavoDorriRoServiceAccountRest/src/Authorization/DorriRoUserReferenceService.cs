/*
 * Turns the user principals that IUserPrincipalService reports for an identity into
 * UserReferenceEntity records. Each record carries the DorriRo account's public id taken from the
 * identity, plus the principal's ConnectionId and ReferenceId. The result keeps one record per
 * ConnectionId.
 */
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authorization
{
    public class DorriRoUserReferenceService : IXSightUserReferenceService
    {

        private IUserPrincipalService _userPrincipalService;

        public DorriRoUserReferenceService(IUserPrincipalService userPrincipalService)
        {
            _userPrincipalService = userPrincipalService;
        }

        /// <summary>
        /// Gets a list of user references associated with the DorriRo user account.
        /// Each reference contains the McReferenceId and ConnectionId parameters.
        /// Results are distinct by ConnectionId.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public async Task<IEnumerable<UserReferenceEntity>> GetUserPrincipals(IIdentity identity)
        {
            // Only a ClaimsIdentity is accepted; any other identity, including null, throws
            // InvalidOperationException.
            if (!(identity is ClaimsIdentity claimsIdentity))
            {
                throw new InvalidOperationException();
            }

            var dorriroUserAccountPublicId = identity.GetUserInfoPublicId();

            var userPrincipals = await _userPrincipalService.GetUserPrincipalsInfoAsync(identity);

            // The projection is deferred, so principals are mapped only when the caller enumerates
            // the result. If two principals share a ConnectionId, only one of their records is
            // kept.
            return userPrincipals.Select(principal => new UserReferenceEntity
            {
                UserId = dorriroUserAccountPublicId,
                ConnectionId = principal.ConnectionId,
                McReferenceId = principal.ReferenceId
            }).DistinctBy(r => r.ConnectionId);
        }

    }
}
