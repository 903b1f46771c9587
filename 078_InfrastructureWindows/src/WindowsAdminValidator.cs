using System.Security.Principal;
using Infrastructure.Abstractions;

namespace Infrastructure.Windows;

internal sealed class WindowsAdminValidator : IAdminAccessValidator
{
    public Task<bool> IsAdmin()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return Task.FromResult(new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator));
    }
}
