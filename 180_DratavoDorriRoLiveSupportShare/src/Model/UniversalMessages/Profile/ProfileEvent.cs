namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Profile;

using System;

/// <summary>
/// Notice that a profile changed. Name applies to contacts only, so expect it to be null for users.
/// </summary>
public class ProfileEvent : MellerexMessage
{
    /// <summary>
    /// Who profile type (User userId / Contact cid)
    /// </summary>
    public ProfileType ProfileType { get; set; }

    /// <summary>
    /// Action on Profile (Modified/Deleted)
    /// </summary>
    public ProfileAction ProfileAction { get; set; }

    /// <summary>
    /// id get modified
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Hs Name get modified (applicable for Contact only)
    /// </summary>
    public string? Name { get; set; }
}
