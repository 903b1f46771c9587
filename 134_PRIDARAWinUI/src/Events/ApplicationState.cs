/*
 * Names four application lifecycle states as plain enum values.
 */
namespace PRIDARA.WinUI.Events
{
    internal enum ApplicationState
    {
        OPENING,
        CLOSING,
        DESTROYING,
        CHANGING
    };
}
