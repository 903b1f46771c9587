/*
 * Remote control compression levels: Off 0, Standard 1, Advanced 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public enum CompressionLevel
    {
        Off = 0,
        Standard,
        Advanced,
    }
}
