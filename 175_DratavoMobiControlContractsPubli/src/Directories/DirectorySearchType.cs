/*
 * Directory search scopes; Both is 0, so it is the default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Directories
{
    public enum DirectorySearchType
    {
        Both,
        User,
        Group
    }
}
