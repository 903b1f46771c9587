namespace Dratavo.DorriRo.Framework.Configuration
{
    /// <summary>
    /// The numeric values may be stored or compared, so keep them fixed.
    /// </summary>
    public enum UserAccessTypes
    {
        Global = 0,
        User = 1,
        Anonymous = 2,
        UserWithFallback = 3
    }
}
