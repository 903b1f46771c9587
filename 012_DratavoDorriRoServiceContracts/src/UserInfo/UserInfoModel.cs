namespace Dratavo.DorriRo.Service.Contracts.UserInfo;

public enum UserInfoType
{
    LocalAccountBasic,
    Ldap,
    Manual,
    Anonymous,
    Windows,
    MobiControl,
}

/// <summary>
/// What a search of users does when the directory (LDAP) cannot be read.
/// </summary>
public enum LdapErrorBehavior
{
    Ignore,
    Throw,
}

public class UserInfoModel
{
    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public UserInfoType UserType { get; set; }

    public string ConnectionName { get; set; }

    public string DisplayName { get; set; }
}

/// <summary>
/// Published as "Users.Anonymized" once a user's data has been anonymised.
/// </summary>
public class UserAnonymizedNotification
{
    public Guid UserId { get; set; }
}
