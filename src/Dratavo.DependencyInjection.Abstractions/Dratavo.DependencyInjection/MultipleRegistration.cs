namespace Dratavo.DependencyInjection
{
    public enum MultipleRegistration
    {
        Ignore,
        Allow,
        Forbidden
    }
}
