using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    public static class GroupHeaderConnectionExtensions
    {
        /// <summary>
        /// The header the services read the caller's group from (the self-host's group middleware).
        /// </summary>
        public const string XGroupIdHeaderName = "X-Group-Id";

        public static void ApplyGroupHeader(this IRestApiConnection connection, int groupId)
        {
            connection.DefaultHeadersDictionary[XGroupIdHeaderName] = new[] { groupId.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }
    }
}
