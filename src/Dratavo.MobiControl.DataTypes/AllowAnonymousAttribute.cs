namespace Dratavo.MobiControl.DataTypes
{
    /// <summary>
    /// Marks a service method that runs without the authentication its service asks for, such as
    /// the call that authenticates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AllowAnonymousAttribute : Attribute
    {
    }
}
