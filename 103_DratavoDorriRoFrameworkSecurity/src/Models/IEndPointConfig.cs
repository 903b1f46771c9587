namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// A named end point of a REST API: the name callers pass to the connection and the path,
    /// relative to the API's base URI, that it stands for. The path may hold {0}, {1}... for the
    /// parameters of a call, for example "api/devices/{0}".
    /// </summary>
    public interface IEndPointConfig
    {
        string Name { get; }

        string Path { get; }
    }
}
