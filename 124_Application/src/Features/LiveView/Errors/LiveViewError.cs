namespace Application.Features.LiveView.Errors;

/// <summary>
/// Error codes are sent to the console, so existing numbers must keep their meaning.
/// </summary>
public record LiveViewError(int Code);

/// <summary>
/// Each access creates a new instance; as records, instances compare equal by their code.
/// </summary>
public static class LiveViewErrors
{
    public static LiveViewError NotYetCollected => new(1);
    public static LiveViewError FailedToCollect => new(2);

    public static LiveViewError ErrorFieldTypeMissingOrWrong => new(5);

    public static LiveViewError JsonReadFailed => new(6);
    public static LiveViewError JsonParseFailed => new(7);
    public static LiveViewError SockConnFailed => new(8);
    public static LiveViewError DataTypeMismatch => new(9);
    
    public static LiveViewError LowAccuracyError => new(10);
    public static LiveViewError OutOfFenceError => new(11);
    public static LiveViewError NoVirusScanError => new(12);
    public static LiveViewError SignatureMisMatch => new(13);
}
