namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Profile
{
    /// <summary>
    /// Defines the type of the profile on which action is performed.
    /// </summary>
    public enum ProfileType
    {
        Call,
        Chat,
        Room
    }
}
