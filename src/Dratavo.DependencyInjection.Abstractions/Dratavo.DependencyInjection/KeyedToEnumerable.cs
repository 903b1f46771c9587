namespace Dratavo.DependencyInjection
{
    /// <summary>
    /// Whether a keyed registration is also added to the non-keyed enumerable of the service.
    /// </summary>
    public enum KeyedToEnumerable
    {
        Ignore,
        Allow,
        Forbidden
    }
}
