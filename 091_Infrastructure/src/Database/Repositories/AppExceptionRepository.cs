using Microsoft.EntityFrameworkCore;
using Domain.Entities;

namespace Infrastructure.Database.Repositories;

public sealed class AppExceptionRepository : GenericRepository<AppExceptionEntity>
{
    private readonly DorriRoDbContext _context;
    public AppExceptionRepository(DorriRoDbContext context) : base(context) { _context = context; }
    
    public override async Task<int> Insert(AppExceptionEntity entity, CancellationToken token = default)
    {
        var configCore = await _context.AppExceptionEntities
            .FirstOrDefaultAsync(x => x.AppId == entity.AppId, token);

        if (configCore is null)
        {
            _context.AppExceptionEntities.Add(entity);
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
