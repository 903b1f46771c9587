namespace Dratavo.DependencyInjection
{
    public enum MultipleKeyedRegistration
    {
        Ignore,
        Allow,
        Forbidden
    }
}
