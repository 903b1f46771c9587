/*
 * FluentValidation rule that passes when no stored record of the data model type has the same name
 * under a different id.
 */
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Database.Access.Core;

internal class UniqueNameValidator<TModel, TDataModel> : 
    IAsyncPropertyValidator<TModel, string>
    where TModel : class, INamedModel
    where TDataModel : class, INamedModel
{
    private readonly IDbContextFactory _contextFactory;

    public UniqueNameValidator(IDbContextFactory contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public virtual async Task<bool> IsValidAsync(ValidationContext<TModel> context, string value, CancellationToken cancellation)
    {
        var dbContext = _contextFactory.CreateContext();
        // Excluding the instance's own Id lets an existing record be saved with its unchanged
        // name, while a new record whose name is already stored fails. The factory supplies a new
        // context for every check.
        return ! await dbContext.ExecuteQueryAsync<TDataModel, bool>(q =>
            q.AnyAsync(e => e.Name == value && e.Id != context.InstanceToValidate.Id, cancellation)
        );
    }

    public virtual string GetDefaultMessageTemplate(string errorCode) => "{PropertyName} must be unique";
    public virtual string Name => nameof(UniqueNameValidator<TModel, TDataModel>);
}
