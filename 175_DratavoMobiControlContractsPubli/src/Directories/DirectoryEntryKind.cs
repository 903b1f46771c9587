/*
 * Directory entry kinds by position: User is 0, Group is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Directories
{
    public enum DirectoryEntryKind
    {
        User,
        Group,
    }
}
