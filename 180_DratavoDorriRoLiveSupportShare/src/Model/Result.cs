/*
 * Generic holder for a success value and an error value; the IsError flag, set by the caller, says
 * which one applies.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model;

public class Result<TSuccess, TError>
{
    public TSuccess SuccessResult { get; set; }

    public TError ErrorResult { get; set; }

    public bool IsError { get; set; }

    public Result() { }

    public Result(TSuccess success, TError error, bool isError)
    {
        SuccessResult = success;
        ErrorResult = error;
        IsError = isError;
    }
}
