/*
 * Connection sensitivity levels by position: High 0, Medium 1, Low 2, Off 3.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public enum ConnectionSensitivity
    {
        High = 0,
        Medium,
        Low,
        Off,
    }
}
