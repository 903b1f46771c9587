/*
 * Remote control connection modes: Auto 0, the default, and Standard 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public enum ConnectionMode
    {
        Auto = 0,
        Standard
    }
}
