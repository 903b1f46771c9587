using System.Security.Cryptography;
using MediatR;
using Domain.Entities;
using Microsoft.Extensions.Logging;
using Application.Features.OI.Cook;
using Application.Core.PridaraBus;

namespace Infrastructure.Database.Repositories;

public sealed class ConfigsRepository : GenericRepository<ConfigEntity>
{
    private readonly ISender _sender;
    private readonly ILogger<ConfigsRepository> _logger;
    

    public ConfigsRepository(DorriRoDbContext context, ISender sender, ILogger<ConfigsRepository> logger) : base(context)
    {
        _sender = sender;
        _logger = logger;
    }

    public override async Task<ConfigEntity?> GetById(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            return await base.GetById(id, cancellationToken);
        }
        catch (Exception e) when (e.InnerException is CryptographicException)
        {
            await WipeAllConfigs(cancellationToken);
        }

        return null;
    }

    public override async Task<List<ConfigEntity>> GetAll(CancellationToken cancellationToken = default)
    {
        try
        {
            return await base.GetAll(cancellationToken);
        }
        catch (Exception e) when (e.InnerException is CryptographicException)
        {
            await WipeAllConfigs(cancellationToken);
        }
        
        return [];
    }

    public override async Task<List<ConfigEntity>> GetByPeriod(TimePeriod period, CancellationToken cancellationToken = default)
    {
        try
        {
            return await base.GetByPeriod(period, cancellationToken);
        }
        catch (Exception e) when (e.InnerException is CryptographicException)
        {
            await WipeAllConfigs(cancellationToken);
        }
        
        return [];
    }

    public override async Task<ConfigEntity?> GetBeforeOrAt(DateTimeOffset time, CancellationToken token = default)
    {
        try
        {
            return await base.GetBeforeOrAt(time, token);
        }
        catch (Exception e) when (e.InnerException is CryptographicException)
        {
            await WipeAllConfigs(token);
        }
        
        return null;
    }

    public override async Task<ConfigEntity?> GetBefore(DateTimeOffset time, CancellationToken token = default)
    {
        try
        {
            return await base.GetBefore(time, token);
        }
        catch (Exception e) when (e.InnerException is CryptographicException)
        {
            await WipeAllConfigs(token);
        }
        
        return null;
    }
    
    private async Task WipeAllConfigs(CancellationToken cancellationToken)
    {
        _logger.LogWarning("Payload encryption / decryption faulted, wiping all");
        await DeleteAll(cancellationToken);
        await _sender.Send(new CheckInCommand(), cancellationToken);
    }
}
