/*
 * Carries a settable error message and an optional exception, both assigned from the constructor.
 */
namespace Dratavo.DorriRo.VideoAgent.RTSP;
public class RtspError(string message, Exception? exception = null)
{
    public string Message { get; set; } = message;
    public Exception? Exception { get; set; } = exception;
}
