/*
 * An asynchronous FluentValidation property check that rejects a camera name already used by
 * another camera with the same XcsId. Each check queries the database through a newly created
 * context.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

using FluentValidation;
using FluentValidation.Validators;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

internal class CamerasUniqueNameValidator : IAsyncPropertyValidator<Camera, string>
{
    private readonly IDbContextFactory _contextFactory;

    public CamerasUniqueNameValidator(IDbContextFactory contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<bool> IsValidAsync(ValidationContext<Camera> context, string cameraName, CancellationToken cancellation)
    {
        var dbcontext = _contextFactory.CreateContext();
        // Valid only when no other row matches. Rows are compared by Id, so saving a camera under
        // its own unchanged name passes, and names count as equal only when the database
        // comparison treats them as equal.
        return !await dbcontext.ExecuteQueryAsync<Camera, bool>(q =>
            q.AnyAsync(c => c.Name == cameraName && c.XcsId == context.InstanceToValidate.XcsId && c.Id != context.InstanceToValidate.Id, cancellation));
    }

    public string GetDefaultMessageTemplate(string errorCode)
    {
        return "Camera name must be unique within the selected XCS Instance";
    }

    public string Name => "CamerasUniqueNameValidator";
}
