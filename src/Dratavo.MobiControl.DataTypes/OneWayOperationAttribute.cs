namespace Dratavo.MobiControl.DataTypes
{
    /// <summary>
    /// Marks a service method whose calls are sent without waiting for the peer; the caller gets
    /// the default result at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OneWayOperationAttribute : Attribute
    {
    }
}
