/*
 * Named FMD error codes. Each property builds a new FMDError on every read, and because FMDError
 * is a record, two reads of the same property compare equal.
 */
namespace Application.Features.FMD.Errors;


public static class FMDErrors
{
    public static FMDError NotYetCollected =>
        new(1);

    public static FMDError FailedToCollect =>
        new(2);

    public static FMDError JsonReadFailed =>
        new(6);

    public static FMDError JsonParseFailed =>
        new(7);

    public static FMDError SockConnFailed =>
        new(8);

    public static FMDError DataTypeMismatch =>
        new(9);
}
