namespace Ida.Server.Common.Models;

/// <summary>
/// Live view types (LiveViewMessage.ViewType) the server treats apart.
/// </summary>
internal static class ExpressionType
{
    /// <summary>
    /// A view started by a REST API call of the back end: its results are collected and returned.
    /// </summary>
    public const int Api = 10;
}
