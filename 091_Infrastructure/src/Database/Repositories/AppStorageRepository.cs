using Microsoft.EntityFrameworkCore;
using Domain.Entities;

namespace Infrastructure.Database.Repositories;

public sealed class AppStorageRepository : GenericRepository<AppStorageUseEntity>
{
    private readonly DorriRoDbContext _context;
    public AppStorageRepository(DorriRoDbContext context) : base(context) { _context = context; }
    
    public override async Task<int> Insert(AppStorageUseEntity entity, CancellationToken token = default)
    {
        var configCore = await _context.AppStorageUseEntities
            .FirstOrDefaultAsync(x => x.AppId == entity.AppId, token);

        if (configCore is null)
        {
            _context.AppStorageUseEntities.Add(entity);
        }
        else
        {
            var values = _context.Entry(configCore).CurrentValues;
            var incomingEntity = entity with { Id = configCore.Id, CreatedAt = configCore.CreatedAt };
            values.SetValues(incomingEntity);
        }
        
        return await _context.SaveChangesAsync(token);
    }
}
