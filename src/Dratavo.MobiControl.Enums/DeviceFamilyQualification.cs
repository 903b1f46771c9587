namespace Dratavo.MobiControl.Enums
{
    /// <summary>
    /// Narrows a device family down where the family alone is not enough.
    /// </summary>
    public enum DeviceFamilyQualification
    {
    }
}
