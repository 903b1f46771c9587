namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Profile
{
    /// <summary>
    /// Defines the action performed on the profile.
    /// </summary>
    public enum ProfileAction
    {
        Create,
        Update,
        Delete
    }
}
