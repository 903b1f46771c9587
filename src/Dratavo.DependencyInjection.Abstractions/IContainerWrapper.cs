namespace Dratavo.DependencyInjection.Abstractions
{
    /// <summary>
    /// Registration surface handed to a library's ConfigureServices, so the library does not depend
    /// on a particular container.
    /// </summary>
    public interface IContainerWrapper
    {
        void AddTransient<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;
    }
}
