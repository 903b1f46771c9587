/*
 * Scheduled job whose run step starts one VPN cook pass, while its pre-run and post-run steps do
 * nothing.
 */
using Application.Abstractions;

namespace Application.Core.Vpn;

public class VpnCookJob(VpnCookerService vpnCookerService) : IJob
{
    public Task PreRun()
    {
        return Task.CompletedTask;
    }

    public async Task Run()
    {
        await vpnCookerService.InitiateCook();
    }

    public Task PostRun()
    {
        return Task.CompletedTask;
    }
}
