namespace Dratavo.DorriRo.LiveSupport.ChatService.Host.Common.Services;

/// <summary>
/// HTTP status codes the chat handler passes as the status of its error replies.
/// </summary>
internal static class HttpCode
{
    public const int BadRequest = 400;
    public const int Forbidden = 403;
    public const int NotFound = 404;
    public const int InternalServerError = 500;
}
