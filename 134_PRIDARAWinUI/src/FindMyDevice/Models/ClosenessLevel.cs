/*
 * Three closeness grades, declared in the order Close, VeryClose, Distant.
 */
namespace PRIDARA.WinUI.FindMyDevice.Models;

public enum ClosenessLevel
{
    Close,
    VeryClose,
    Distant
}
