namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Commands of a <see cref="ServerAdminMsg"/>.
    /// </summary>
    public enum ServerAdminType
    {
        CheckIn,
        CheckOut
    }
}
