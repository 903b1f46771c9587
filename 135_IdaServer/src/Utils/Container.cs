/*
 * Holds the application's service provider in a static property; Init must run before GetService,
 * which casts the lookup result to T.
 */
namespace Ida.Server.Utils;

internal static class Container
{
    public static IServiceProvider ApplicationServices { get; private set; }

    public static T GetService<T>()
    {
        return (T)ApplicationServices.GetService(typeof(T));
    }

    public static void Init(IServiceProvider applicationServices)
    {
        ApplicationServices = applicationServices;
    }
}
