namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests;

/// <summary>One system health test; Run throws when the checked part is not healthy.</summary>
public interface IHealthCheckTest
{
    Task Run();
}
