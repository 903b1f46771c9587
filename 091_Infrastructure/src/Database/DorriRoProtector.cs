using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure.Database;

public static class DorriRoProtector
{
    private static IDataProtector CreateProtector()
    {
        return Sp.GetRequiredService<IDataProtectionProvider>().CreateProtector("DorriRoProtector");
    }

    private static ServiceProvider CreateServiceProvider()
    {
        var services = new ServiceCollection();
        services.AddDataProtection();
        return services.BuildServiceProvider();
    }

    private static readonly IServiceProvider Sp = CreateServiceProvider();
    private static readonly IDataProtector Protector = CreateProtector();

    public static string Protect(string payload)
    {
        return Protector.Protect(payload);
    }

    public static string Unprotect(string payload)
    {
        return Protector.Unprotect(payload);
    }
}
