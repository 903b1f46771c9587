using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Users;

/// <summary>
/// User Entity Trimmed down to increase performance
/// </summary>
public class UserEntity : RequestBody
{
    /// <summary>
    /// Identity used across messages for this user.
    /// </summary>
    public Guid UserId { get; set; }
}
