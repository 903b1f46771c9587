/*
 * Maps a ClosenessLevel to one of four string keys.
 */
namespace PRIDARA.WinUI.FindMyDevice.Models;

public class ClosenessState
{
    public const string MISSING_DEVICE = "fd_missing_device";
    public const string CLOSE = "fd_close";
    public const string VERY_CLOSE = "fd_very_close";
    public const string DISTANT = "fd_distant";

    /// <summary>
    /// Any level other than Close, VeryClose or Distant, including undefined enum values, yields
    /// MISSING_DEVICE.
    /// </summary>
    public static string ToState(ClosenessLevel level) =>
        level switch
        {
            ClosenessLevel.Close => CLOSE,
            ClosenessLevel.VeryClose => VERY_CLOSE,
            ClosenessLevel.Distant => DISTANT,
            _ => MISSING_DEVICE,
        };
}
