/*
 * Generic holder for a success value, an error value and an IsError flag; all three are set
 * independently, so nothing forces them to agree.
 */
namespace Dratavo.Mellerex.Share.Model;

public class Result<TSuccess, TError>
{
    public TSuccess SuccessResult { get; set; }
    public TError ErrorResult { get; set; }
    public bool IsError { get; set; }

    public Result()
    {

    }

    public Result(TSuccess success, TError error, bool isError)
    {
        SuccessResult = success;
        ErrorResult = error;
        IsError = isError;
    }
}
