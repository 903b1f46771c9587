namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.Controllers;

/// <summary>
/// Route names the controllers link to. No room action carries a route name, so the room id
/// route is the unnamed one: the link is made from the route values alone.
/// </summary>
internal static class Resource
{
    internal static class LiveSupport
    {
        internal static class Room
        {
            internal const string Id = null;
        }
    }
}
