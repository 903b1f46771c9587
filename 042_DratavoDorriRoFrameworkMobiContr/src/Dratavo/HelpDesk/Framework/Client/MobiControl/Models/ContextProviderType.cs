namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models;

/// <summary>
/// Provides information about which kind of directory server the domain is using.
/// </summary>
public enum ContextProviderType
{
    Undefined = 0,
    // Windows Active Directory.
    ActiveDirectory = 1,
    // Mac OSX OpenDirectory.
    OpenDirectory = 2,
    // Lotus Domino.
    Domino = 3,
    // Azure Active Directory.
    AzureActiveDirectory = 4,
}
