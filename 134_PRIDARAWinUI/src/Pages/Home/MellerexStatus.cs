/*
 * Values run from -2 to 2, with DISCONNECTED at zero.
 */
namespace PRIDARA.WinUI.Pages.Home;

public enum MellerexStatus
{
    NOT_INSTALLED = -2,
    DISABLED      = -1,
    DISCONNECTED  = 0,
    CONNECTING    = 1,
    CONNECTED     = 2
}
