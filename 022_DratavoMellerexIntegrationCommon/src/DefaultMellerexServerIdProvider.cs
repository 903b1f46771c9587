/*
 * Maps ids to server ids without any lookup and always reports success. An int id becomes its
 * invariant-culture text, so 42 becomes "42", and a string id is returned unchanged.
 */
using System.Globalization;

namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public class DefaultMellerexServerIdProvider : IMellerexServerIdProvider
    {
        public bool TryGetMellerexServerIdByLandanixId(int landanixId, out string mellerexServerId)
        {
            mellerexServerId = landanixId.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        public bool TryGetMellerexServerIdByXdsId(string xdsId, out string mellerexServerId)
        {
            mellerexServerId = xdsId;
            return true;
        }
    }
}
